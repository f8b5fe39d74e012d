using ERP_PrinterCommom.Enums;
using ERP_PrinterCommom.Extensions;
using ERP_PrinterCommom.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace ERP_PrintIntegrator.Services
{
    public class ParametersService
    {
        private static Dictionary<string, string> GetParamsDictionary(string argument)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(argument ?? string.Empty, $"{AppSettingsService.CustomProtocolName}:", string.Empty, RegexOptions.IgnoreCase)))
                .ToLower().Split('?')
                .ToDictionary(x => x.Split('=')[0], x => x.Split('=').Length == 1 ? string.Empty : x.Split('=')[1]);
        }

        private static Dictionary<string, string> GetParamsDictionary(InvokeParams parameters)
        {
            return parameters.GetType().GetProperties().ToDictionary(x => x.Name.ToLower(), x => x.GetValue(parameters, null) is List<InvokeType> types ? string.Join(",", types.Select(t => (int)t)) : x.GetValue(parameters, null)?.ToString() ?? string.Empty);
        }

        public static string GetParamsBase64(InvokeParams parameters)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join("?", GetParamsDictionary(parameters).Select(x => $"{x.Key}={x.Value}").ToArray())));
        }

        public static InvokeParams GetParams(string argument)
        {
            Dictionary<string, string> paramsDiciotnary = GetParamsDictionary(argument);

            InvokeParams parameters = new InvokeParams
            {
                MustConfig = paramsDiciotnary.TryGetValue("MustConfig".ToLower(), out var mustConfig) && mustConfig != "false"
            };
            if (paramsDiciotnary.ContainsKey("Type".ToLower()))
            {
                foreach (var item in paramsDiciotnary["Type".ToLower()].Split(','))
                {
                    Enum.TryParse(item, out InvokeType type);
                    parameters.Type.Add(type);
                }
            }
            if (paramsDiciotnary.ContainsKey("ShowWindow".ToLower()))
            {
                bool.TryParse(paramsDiciotnary["ShowWindow".ToLower()], out bool showWindow);
                parameters.ShowWindow = showWindow;
            }
            if (paramsDiciotnary.ContainsKey("UserId".ToLower()))
            {
                parameters.UserId = paramsDiciotnary["UserId".ToLower()];
            }
            if (paramsDiciotnary.ContainsKey("SaleId".ToLower()))
            {
                parameters.SaleId = paramsDiciotnary["SaleId".ToLower()];
            }
            if (paramsDiciotnary.ContainsKey("TagId".ToLower()))
            {
                parameters.TagId = paramsDiciotnary["TagId".ToLower()];
            }
            if (paramsDiciotnary.ContainsKey("Copies".ToLower()))
            {
                if (int.TryParse(paramsDiciotnary["Copies".ToLower()], out int result))
                    parameters.Copies = result;
            }
            if (paramsDiciotnary.ContainsKey("PdvOperationId".ToLower()))
            {
                parameters.PdvOperationId = paramsDiciotnary["PdvOperationId".ToLower()];
            }
            if (paramsDiciotnary.ContainsKey("NfeId".ToLower()))
            {
                parameters.NfeId = paramsDiciotnary["NfeId".ToLower()];
            }
            return parameters;
        }
    }
}

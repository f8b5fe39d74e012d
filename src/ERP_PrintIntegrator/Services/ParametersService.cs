/*
 * Converts InvokeParams to and from the compact argument passed through the custom URL protocol.
 * That argument is key=value pairs joined by '?', encoded as UTF-8 and then as Base64. Encoding
 * reads every public property by reflection. Decoding strips the protocol prefix, decodes the
 * text, lowercases all of it, and maps the known keys back onto a new InvokeParams. Keys the
 * decoder does not know are ignored.
 */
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
            // Lowercasing applies to values as well as keys, so ids come back lowercased. A part
            // without '=' maps to an empty value: "a=1?b" gives a → "1" and b → "". A repeated key
            // makes ToDictionary throw.
            return Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(argument ?? string.Empty, $"{AppSettingsService.CustomProtocolName}:", string.Empty, RegexOptions.IgnoreCase)))
                .ToLower().Split('?')
                .ToDictionary(x => x.Split('=')[0], x => x.Split('=').Length == 1 ? string.Empty : x.Split('=')[1]);
        }

        private static Dictionary<string, string> GetParamsDictionary(InvokeParams parameters)
        {
            // Keys are the lowercased property names. A List<InvokeType> becomes its numeric
            // values joined by commas, and a null property becomes an empty string.
            return parameters.GetType().GetProperties().ToDictionary(x => x.Name.ToLower(), x => x.GetValue(parameters, null) is List<InvokeType> types ? string.Join(",", types.Select(t => (int)t)) : x.GetValue(parameters, null)?.ToString() ?? string.Empty);
        }

        public static string GetParamsBase64(InvokeParams parameters)
        {
            // Example: MustConfig false and Copies 2 give "mustconfig=False?copies=2" before
            // Base64. On decoding, the value is lowercased to "false", which is what the
            // MustConfig check compares against.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join("?", GetParamsDictionary(parameters).Select(x => $"{x.Key}={x.Value}").ToArray())));
        }

        public static InvokeParams GetParams(string argument)
        {
            Dictionary<string, string> paramsDictionary = GetParamsDictionary(argument);

            InvokeParams parameters = new InvokeParams
            {
                MustConfig = paramsDictionary.TryGetValue("MustConfig".ToLower(), out var mustConfig) && mustConfig != "false"
            };
            if (paramsDictionary.ContainsKey("Type".ToLower()))
            {
                foreach (var item in paramsDictionary["Type".ToLower()].Split(','))
                {
                    // Numeric strings parse, which matches how types are encoded. An item that
                    // fails to parse still adds the enum's default value.
                    Enum.TryParse(item, out InvokeType type);
                    parameters.Type.Add(type);
                }
            }
            if (paramsDictionary.ContainsKey("ShowWindow".ToLower()))
            {
                // bool.TryParse ignores case. An unparsable value sets ShowWindow to false.
                bool.TryParse(paramsDictionary["ShowWindow".ToLower()], out bool showWindow);
                parameters.ShowWindow = showWindow;
            }
            if (paramsDictionary.ContainsKey("UserId".ToLower()))
            {
                parameters.UserId = paramsDictionary["UserId".ToLower()];
            }
            if (paramsDictionary.ContainsKey("SaleId".ToLower()))
            {
                parameters.SaleId = paramsDictionary["SaleId".ToLower()];
            }
            if (paramsDictionary.ContainsKey("TagId".ToLower()))
            {
                parameters.TagId = paramsDictionary["TagId".ToLower()];
            }
            if (paramsDictionary.ContainsKey("Copies".ToLower()))
            {
                // A non-numeric count leaves Copies at its default.
                if (int.TryParse(paramsDictionary["Copies".ToLower()], out int result))
                    parameters.Copies = result;
            }
            if (paramsDictionary.ContainsKey("PdvOperationId".ToLower()))
            {
                parameters.PdvOperationId = paramsDictionary["PdvOperationId".ToLower()];
            }
            if (paramsDictionary.ContainsKey("NfeId".ToLower()))
            {
                parameters.NfeId = paramsDictionary["NfeId".ToLower()];
            }
            return parameters;
        }
    }
}

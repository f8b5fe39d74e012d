/*
 * Checks how ParametersService parses the custom-protocol argument, and that GetParamsBase64
 * produces text that GetParams reads back to the same values.
 */
using System;
using System.Linq;
using System.Text;
using ERP_PrinterCommom.Enums;
using ERP_PrinterCommom.Models;
using ERP_PrintIntegrator.Services;
using Xunit;

namespace ERP_PrintIntegrator.Tests
{
    public class ParametersServiceTests
    {
        private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        [Fact]
        public void GetParams_ReadsTheBrowsersProtocolArgument()
        {
            // The argument is the protocol name, a colon, then Base64 of UTF-8 text whose
            // key=value fields are separated by '?', with the type values separated by commas.
            var argument = $"{AppSettingsService.CustomProtocolName}:{Base64("type=1,3?userid=user-1?saleid=1001?copies=2")}";

            var parameters = ParametersService.GetParams(argument);

            // Order matters: 1 must come back first as Nfce, then 3 as SalesReceipt.
            Assert.Equal(new[] { InvokeType.Nfce, InvokeType.SalesReceipt }, parameters.Type.ToArray());
            Assert.Equal("user-1", parameters.UserId);
            Assert.Equal("1001", parameters.SaleId);
            Assert.Equal(2, parameters.Copies);
            // MustConfig is absent from the argument and must read as false.
            Assert.False(parameters.MustConfig);
        }

        [Fact]
        public void GetParamsBase64_RoundTripsForTheRestart()
        {
            var parameters = new InvokeParams
            {
                Type = { InvokeType.Cfe, InvokeType.ExchangeCoupon },
                UserId = "user-1",
                SaleId = "1001",
                TagId = "tag-1",
                PdvOperationId = "op-1",
                NfeId = "nfe-1",
                Copies = 3,
                MustConfig = false
            };

            var restarted = ParametersService.GetParams(ParametersService.GetParamsBase64(parameters));

            Assert.Equal(parameters.Type, restarted.Type);
            Assert.Equal(("user-1", "1001", "tag-1", "op-1", "nfe-1"), (restarted.UserId, restarted.SaleId, restarted.TagId, restarted.PdvOperationId, restarted.NfeId));
            Assert.Equal(3, restarted.Copies);
            Assert.False(restarted.MustConfig);
            // MustConfig set to true is checked on its own, with every other field at its default.
            Assert.True(ParametersService.GetParams(ParametersService.GetParamsBase64(new InvokeParams { MustConfig = true })).MustConfig);
        }
    }
}

/*
 * Calls ApiService.Get<string> on the server's GetSale route and checks that the raw JSON body
 * comes back as text that parses to sale 1001.
 */
using ERP_PrinterCommom.Services;
using ERP_PrintIntegrator.Services;
using Newtonsoft.Json.Linq;
using Xunit;
using static ERP_PrintIntegrator.Tests.PrinterFixture;

namespace ERP_PrintIntegrator.Tests
{
    [Collection("Impressora")]
    public class ApiServiceTests
    {
        [Fact]
        public void GetString_ReturnsAJsonObjectAsItsText()
        {
            var body = new ApiService().Get<string>($"{AppSettingsService.NovaApiV2Url}PrintOrder/GetSale?userId={UserId}&saleId=1001");

            Assert.Equal(1001, (int)JObject.Parse(body)["Codigo"]);
        }
    }
}

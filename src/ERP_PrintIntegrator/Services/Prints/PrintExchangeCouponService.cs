/*
 * Prints an exchange coupon for one sale: it stores the user and sale ids, then hands control to
 * the inherited Print(type), which draws data from the API through the overrides here.
 * GetSaleToPrint records the issuer's logo URL, which GetCompanyLogo later downloads, so the logo
 * is returned only if the sale was fetched first on the same instance. The Nfce, Cfe and entries
 * getters throw NotSupportedException. That leaves the sale, its Sitef data and the local
 * configuration as the data this coupon can use.
 */
using ERP_PrinterCommom.Enums;
using ERP_PrinterCommom.Models;
using ERP_PrinterCommom.Services;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ERP_PrintIntegrator.Services.Prints
{
    public class PrintExchangeCouponService : CommomPrintOrderService
    {
        /// <summary>
        /// Static, so every instance shares the ids, and the getters read whatever the latest Print
        /// call stored.
        /// </summary>
        private static string UserId = String.Empty;
        private static string SaleId = String.Empty;
        private string LogoUrl;
        private string QrCodeUrl;
        private string BarcodeUrl;
        /// <summary>
        /// Version of the executing assembly, sent as the version query parameter on each API
        /// request.
        /// </summary>
        private string PrinterVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public void Print(InvokeType type, string userId, string saleId)
        {
            // This check is outside the try, so its message reaches the caller unwrapped.
            if (String.IsNullOrEmpty(userId) || String.IsNullOrEmpty(saleId))
            {
                throw new Exception("Não foi possível imprimir a troca. Verifique sua conexão e se a venda existe no sistema");
            }

            try
            {
                PrintExchangeCouponService.UserId = userId;
                PrintExchangeCouponService.SaleId = saleId;

                LogsService.Write("Imprimindo Cupom de Troca da Venda: " + PrintExchangeCouponService.SaleId);
                Print(type);

                // These are cleared only after Print(type) returns; if it throws, the URLs keep
                // their values until reassigned.
                LogoUrl = string.Empty;
                QrCodeUrl = string.Empty;
                BarcodeUrl = string.Empty;
                LogsService.Write("Impressão Concluída");
            }
            catch (Exception ex)
            {
                // Wraps any failure with the API base URL and both ids, keeping the original as
                // the inner exception.
                throw new Exception("Falha ao imprimir Cupom de Troca." + Environment.NewLine + "URL: " + AppSettingsService.NovaApiV2Url + " - SaleId: " + PrintExchangeCouponService.SaleId + " - UserId: " + PrintExchangeCouponService.UserId, ex);
            }
        }

        public override SaleSitefResponse GetSaleSitef()
        {
            var service = new ApiService();
            // For user 7 and sale 42 this builds
            // "<base>PrintOrder/GetSaleSitef?userId=7&saleId=42&version=<assembly version>".
            var Url = AppSettingsService.NovaApiV2Url + "PrintOrder/GetSaleSitef?userId=" + UserId + "&saleId=" + SaleId + "&version=" + PrinterVersion;
            var response = service.Get<SaleSitefResponse>(Url);

            return response;
        }

        public override byte[] GetCompanyLogo()
        {
            // With no stored URL this returns an empty array instead of calling the API.
            if (!String.IsNullOrEmpty(LogoUrl))
            {
                return new ApiService().Get<byte[]>(LogoUrl);
            }

            return new byte[0];
        }

        public override byte[] GetQrcode()
        {
            if (!String.IsNullOrEmpty(QrCodeUrl))
            {
                return new ApiService().Get<byte[]>(QrCodeUrl);
            }

            return new byte[0];
        }

        public override byte[] GetBarcode()
        {
            if (!String.IsNullOrEmpty(BarcodeUrl))
            {
                return new ApiService().Get<byte[]>(BarcodeUrl);
            }

            return new byte[0];
        }

        public override PrintConfiguration GetConfiguration()
        {
            return ConfigurationService.Get();
        }

        public override NfceResponse GetNfceToPrint()
        {
            throw new NotSupportedException();
        }

        public override CfeResponse GetCfeToPrint()
        {
            throw new NotSupportedException();
        }

        public override List<EntriesResponse> GetEntries()
        {
            throw new NotSupportedException();
        }

        public override SaleResponse GetSaleToPrint()
        {
            var service = new ApiService();
            var Url = AppSettingsService.NovaApiV2Url + "PrintOrder/GetSale?userId=" + UserId + "&saleId=" + SaleId + "&version=" + PrinterVersion;
            var response = service.Get<SaleResponse>(Url);

            // Stores the logo URL for GetCompanyLogo; response.Emitente must be non-null, or this
            // line throws.
            LogoUrl = response.Emitente.LogoUrl;

            return response;
        }
    }
}

/*
 * Prints a sale document: it stores the user and sale ids, then runs the inherited Print(type),
 * which uses these overrides to fetch data from the API. Each getter builds a query URL from the
 * base API address, the shared ids and the assembly version, then deserializes the reply into the
 * matching response model. The Nfce, Cfe and sale getters also record logo, QR code and barcode
 * URLs for the byte-array getters to download afterwards. Those images come back empty unless a
 * document getter ran first on the same instance. Per-print state is reset once printing succeeds.
 */
using ERP_PrinterCommom.Enums;
using ERP_PrinterCommom.Models;
using ERP_PrinterCommom.Services;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ERP_PrintIntegrator.Services.Prints
{
    public class PrintOrderService : CommomPrintOrderService
    {
        /// <summary>
        /// Static, so all instances share the ids, and whichever Print call ran last decides which
        /// sale every getter queries.
        /// </summary>
        private static string UserId = String.Empty;
        private static string SaleId = String.Empty;
        private string LogoUrl;
        private string QrCodeUrl;
        private string BarcodeUrl;
        /// <summary>
        /// Customer and operator copies taken from the last GetSaleSitef reply.
        /// </summary>
        private List<string> SitefViaCliente;
        private List<string> SitefViaOperador;
        private string PrinterVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public void Print(InvokeType type, string userId, string saleId)
        {
            // This check comes before the try, so its message is thrown as is rather than wrapped.
            if (String.IsNullOrEmpty(userId) || String.IsNullOrEmpty(saleId))
            {
                throw new Exception("Não foi possível imprimir a venda. Verifique sua conexão e se a venda existe no sistema");
            }

            try
            {
                PrintOrderService.UserId = userId;
                PrintOrderService.SaleId = saleId;

                // Logs "Venda" only for InvokeType.SalesReceipt; every other type is labelled
                // "NFe".
                LogsService.Write("Imprimindo " + (type == InvokeType.SalesReceipt ? "Venda" : "NFe") + ": " + PrintOrderService.SaleId);
                Print(type);

                // The reset runs only when Print(type) returns normally; after an exception the
                // previous URLs and lists remain.
                LogoUrl = string.Empty;
                QrCodeUrl = string.Empty;
                BarcodeUrl = string.Empty;
                SitefViaCliente = new List<string>();
                SitefViaOperador = new List<string>();
                LogsService.Write("Impressão Concluída");
            }
            catch (Exception ex)
            {
                // Any failure during printing is rethrown with the API base URL and both ids, with
                // the original as the inner exception.
                throw new Exception("Falha ao imprimir documento da venda." + Environment.NewLine + "URL: " + AppSettingsService.NovaApiV2Url + " - SaleId: " + PrintOrderService.SaleId + " - UserId: " + PrintOrderService.UserId, ex);
            }
        }

        public override NfceResponse GetNfceToPrint()
        {
            var service = new ApiService();
            var Url = AppSettingsService.NovaApiV2Url + "PrintOrder/GetNfce?userId=" + UserId + "&saleId=" + SaleId + "&version=" + PrinterVersion;
            var response = service.Get<NfceResponse>(Url);

            // response.Emitente must be non-null here, or this access throws a
            // NullReferenceException.
            LogoUrl = response.Emitente.LogoUrl;
            QrCodeUrl = response.QrCodeUrl;

            return response;
        }

        public override List<EntriesResponse> GetEntries()
        {
            var service = new ApiService();
            var Url = AppSettingsService.NovaApiV2Url + "PrintOrder/GetEntries?userId=" + UserId + "&saleId=" + SaleId + "&version=" + PrinterVersion;
            var response = service.Get<List<EntriesResponse>>(Url);

            return response;
        }
        public override SaleResponse GetSaleToPrint()
        {
            var service = new ApiService();
            var Url = AppSettingsService.NovaApiV2Url + "PrintOrder/GetSale?userId=" + UserId + "&saleId=" + SaleId + "&version=" + PrinterVersion;
            var response = service.Get<SaleResponse>(Url);

            LogoUrl = response.Emitente.LogoUrl;

            return response;
        }

        public override CfeResponse GetCfeToPrint()
        {
            var service = new ApiService();
            var Url = AppSettingsService.NovaApiV2Url + "PrintOrder/GetCfe?userId=" + UserId + "&saleId=" + SaleId + "&version=" + PrinterVersion;
            var response = service.Get<CfeResponse>(Url);

            LogoUrl = response.Emitente.LogoUrl;
            QrCodeUrl = response.QrCodeUrl;
            // In this class only the Cfe reply sets BarcodeUrl, so GetBarcode returns data only
            // after this getter has run.
            BarcodeUrl = response.BarcodeUrl;

            return response;
        }

        public override SaleSitefResponse GetSaleSitef()
        {
            var service = new ApiService();
            var Url = AppSettingsService.NovaApiV2Url + "PrintOrder/GetSaleSitef?userId=" + UserId + "&saleId=" + SaleId + "&version=" + PrinterVersion;
            var response = service.Get<SaleSitefResponse>(Url);

            SitefViaCliente = response.ViaCliente;
            SitefViaOperador = response.ViaOperador;

            return response;
        }

        public override byte[] GetCompanyLogo()
        {
            if (!String.IsNullOrEmpty(LogoUrl))
            {
                return new ApiService().Get<byte[]>(LogoUrl);
            }

            return new byte[0];
        }

        public override byte[] GetQrcode()
        {
            // A null or empty URL yields a zero-length array without any request.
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
    }
}

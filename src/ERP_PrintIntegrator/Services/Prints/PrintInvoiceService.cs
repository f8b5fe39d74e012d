/*
 * Feeds one NFe's data, barcode bytes and print configuration into the printing flow of
 * CommomPrintInvoiceService. Print checks and stores the ids, and the overrides build their
 * request URLs from those ids before Print delegates to base.Print. GetBarcode relies on the
 * BarcodeUrl that GetNfeToPrint saves, so it returns an empty array when called first or when the
 * NFe has no barcode URL. Failures are rethrown with the NFe and user ids.
 */
using ERP_PrinterCommom.Models;
using ERP_PrinterCommom.Services;
using System;

namespace ERP_PrintIntegrator.Services.Prints
{
    public class PrintInvoiceService : CommomPrintInvoiceService
    {
        #region Properties

        /// <summary>
        /// These fields hold state on the instance between Print and the overrides, and each call
        /// to Print overwrites them.
        /// </summary>
        private string UserId = string.Empty;
        private string NfeId = string.Empty;
        private string BarcodeUrl;

        #endregion

        #region Print

        public void Print(string userId, string nfeId)
        {
            // Throws before any state is stored, outside the try, so this message is not wrapped.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(nfeId))
            {
                throw new Exception("Não foi possível imprimir a NFe. Verifique sua conexão e se a NFe existe no sistema");
            }

            try
            {
                UserId = userId;
                NfeId = nfeId;
                LogsService.Write($"Imprimindo NFe: {NfeId}");
                base.Print();
                LogsService.Write("Impressão Concluída");
            }
            catch (Exception ex)
            {
                throw new Exception("Falha ao imprimir DANFE da NFe." + Environment.NewLine +
                                    $"URL: {AppSettingsService.NovaApiV2Url} - NfeId: {NfeId} - UserId: {UserId}", ex);
            }
        }

        #endregion

        #region Get

        /// <summary>
        /// Saves the barcode URL as a side effect for the later GetBarcode call.
        /// </summary>
        public override NfeResponse GetNfeToPrint()
        {
            var apiService = new ApiService();
            var requestUri = $"{AppSettingsService.NovaApiV2Url}PrintOrder/GetNfe?userId={UserId}&nfeId={NfeId}";
            var nfe = apiService.Get<NfeResponse>(requestUri);

            BarcodeUrl = nfe.BarCodeUrl;
            return nfe;
        }

        /// <summary>
        /// An empty array, not null, signals that there is no barcode.
        /// </summary>
        public override byte[] GetBarcode()
        {
            if (!string.IsNullOrEmpty(BarcodeUrl))
            {
                var apiService = new ApiService();
                return apiService.Get<byte[]>(BarcodeUrl);
            }
            return new byte[0];
        }

        public override PrintConfiguration GetConfiguration()
        {
            return ConfigurationService.Get();
        }

        #endregion
    }
}

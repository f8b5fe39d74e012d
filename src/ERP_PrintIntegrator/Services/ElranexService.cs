/*
 * Polls a print-order web API on a dedicated thread. Every two minutes it reads the stored print
 * configuration, asks the API for a user id and saves it when none is stored yet, then fetches the
 * queued sales for this printer, prints each one and deletes its queue entry. The UI is reached
 * only through the three Action callbacks, which report status, reload the log view and reset
 * parameters. StartedIntegration and ConnectionStatus are public static state written here. Any
 * exception ends the polling thread, and a replacement thread is started a minute later.
 */
using ERP_PrintIntegrator.Services.Prints;
using ERP_PrinterCommom.Models;
using ERP_PrinterCommom.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using ERP_PrintIntegrator.Enums;
using ERP_PrintIntegrator.Models;

namespace ERP_PrintIntegrator.Services
{
    public static class ElranexService
    {
        private static ConcurrentBag<string> PrintHistory = new ConcurrentBag<string>();
        public static void InitIntegrationAsync(Action SetConnectionStatus, Action RefreshLogs, Action ClearParameters)
        {
            // The loop and its error handling run on a new thread, so the caller returns at once.
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        InitIntegration(SetConnectionStatus, RefreshLogs, ClearParameters);
                        // 120000 ms gives a two-minute pause between polling passes.
                        Thread.Sleep(120000);
                    }
                }
                catch (Exception ex)
                {
                    // Connection-refused socket errors, judged by the innermost exception, are not
                    // logged, while every other failure is. The UI callbacks run in both cases.
                    if (!(typeof(SocketException) == ex.GetBaseException()?.GetType() && ((SocketException)ex.GetBaseException()).ErrorCode == (int)SocketError.ConnectionRefused))
                    {
                        LogsService.Write(ex, "Falha na integração com o app Elranex");
                    }
                    RefreshLogs();
                    ClearParameters();
                    Thread.Sleep(60000);
                    // After the 60000 ms (one minute) pause, a fresh thread is started with the
                    // same callbacks. This thread then ends, and polling continues on the new one.
                    InitIntegrationAsync(SetConnectionStatus, RefreshLogs, ClearParameters);
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Runs one pass. With no printer name configured it does nothing. With a stored user id it
        /// prints pending sales at once. Otherwise it asks the API for a user id, at most once per
        /// hour after a failed attempt.
        /// </summary>
        public static void InitIntegration(Action SetConnectionStatus, Action RefreshLogs, Action ClearParameters)
        {
            try
            {
                PrintConfiguration config = ConfigurationService.Get();

                if (string.IsNullOrEmpty(config?.PrinterName))
                {
                    return;
                }
                StartedIntegration = true;
                if (!string.IsNullOrEmpty(config.ElranexUserId))
                {
                    ConnectionStatus = ElranexConnectionStatus.Connected;
                    SetConnectionStatus();
                    InitClientListener();
                    return;
                }
                // Limits failed lookups to one per hour. Example: the last failed request was at
                // 10:30. At 11:00 the cutoff is 10:00, and 10:30 is later, so it returns. At 11:31
                // the cutoff is 10:31, so the lookup runs again.
                if (config.TimeLastRequestSent > DateTime.Now.AddHours(-1))
                {
                    StartedIntegration = false;
                    return;
                }

                string userId = GetUserId();

                if (string.IsNullOrEmpty(userId))
                {
                    // Stamping the failure time is what arms the one-hour check above.
                    config.TimeLastRequestSent = DateTime.Now;
                    ConfigurationService.Save(config);
                    ConnectionStatus = ElranexConnectionStatus.Disconnected;
                    SetConnectionStatus();
                }
                else
                {
                    ConnectionStatus = ElranexConnectionStatus.Connected;
                    SetConnectionStatus();
                    // The new id is saved before printing, because GetSalesToPrint and the delete
                    // calls read it back from the configuration.
                    ConfigurationService.Save(userId);
                    InitClientListener();
                }

                StartedIntegration = false;
            }
            catch (Exception)
            {
                StartedIntegration = false;
                throw;
            }
        }

        /// <summary>
        /// Prints the pending queue synchronously, then starts the printer-name update on its own
        /// thread.
        /// </summary>
        public static void InitClientListener()
        {
            PrintSales(GetSalesToPrint());
            UpdateElranexPrinterName();
        }

        public static void UpdateElranexPrinterName()
        {
            // Fire-and-forget: failures are only logged and do not reach the polling loop.
            Thread thread = new Thread(() =>
            {
                try
                {
                    PrintConfiguration config = ConfigurationService.Get();
                    var apiService = new ApiService();
                    string url = $"{AppSettingsService.NovaApiV2Url}PrintOrder/UpdateElranexPrinterName?userId={config.ElranexUserId}";
                    apiService.Put<string>(url, new { Uid = config.Uid, PrinterName = config.PrinterName });
                }
                catch (Exception ex)
                {
                    LogsService.Write(ex, "Falha ao atualizar nome da impressora no Elranex");
                }
            });
            thread.Start();
        }

        public static string GetUserId()
        {
            var apiService = new ApiService();

            // Sends the currently stored user id, possibly empty, with the printer Uid.
            // InitIntegration treats a null or empty reply as not linked.
            string url = $"{AppSettingsService.NovaApiV2Url}PrintOrder/GetUserId?printerId={ConfigurationService.Get().Uid}&userId={ConfigurationService.Get().ElranexUserId}";
            return apiService.Get<string>(url);
        }

        private static List<PrintIntegratorQueue> GetSalesToPrint()
        {
            var apiService = new ApiService();

            PrintConfiguration config = ConfigurationService.Get();
            string url = $"{AppSettingsService.NovaApiV2Url}PrintOrder/GetSalesToPrint?userId={config.ElranexUserId}&printerId={config.Uid}";
            return apiService.Get<List<PrintIntegratorQueue>>(url);
        }

        private static void RemovePrinter(string entityId)
        {
            var apiService = new ApiService();

            PrintConfiguration config = ConfigurationService.Get();
            string url = $"{AppSettingsService.NovaApiV2Url}PrintOrder/DeletePrintIntegratorPrinter?entityId={entityId}&userId={config.ElranexUserId}";
            apiService.Delete<string>(url);
        }

        private static void RemoveQueue(string entityId)
        {
            var apiService = new ApiService();

            string url = $"{AppSettingsService.NovaApiV2Url}PrintOrder/DeletePrintIntegratorQueue?userId={ConfigurationService.Get().ElranexUserId}&entityId={entityId}";
            apiService.Delete<string>(url);
        }

        private static void PrintMultipleSales()
        {
            PrintSales(GetSalesToPrint());
        }

        /// <summary>
        /// Each sale is printed in its own try block, so one failure is logged and the rest still
        /// print. The queue entry is deleted only after Print returns. A sale whose print throws
        /// stays queued on the server and comes back in the next fetch.
        /// </summary>
        private static void PrintSales(List<PrintIntegratorQueue> sales)
        {
            PrintConfiguration config = ConfigurationService.Get();
            foreach (var sale in sales)
            {
                try
                {
                    new PrintOrderService().Print(sale.Type, config.ElranexUserId, sale.SaleId);
                    RemoveQueue(sale.Id);
                }
                catch (Exception ex)
                {
                    LogsService.Write(ex, $"Falha ao imprimir a venda: {sale?.Id}");
                }
            }
        }

        private static bool VerifyHistory(string itemId)
        {
            foreach (var item in PrintHistory)
            {
                if (item == itemId)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Set to true during an InitIntegration pass. It is cleared by the throttle return, after
        /// a lookup, and on error.
        /// </summary>
        public static bool StartedIntegration = false;
        /// <summary>
        /// Separate from SignalRService.ConnectionStatus; the two fields are updated independently.
        /// </summary>
        public static ElranexConnectionStatus ConnectionStatus = ElranexConnectionStatus.Disconnected;
    }
}

/*
 * Opens a SignalR hub connection for this printer. It keeps the shared ConnectionStatus in step
 * with the connection's lifecycle and reports each change through SetConnectionStatus. Once
 * started, it prints pending sales when a user id is configured, routes messages on the listening
 * method to onReceiveResponse, and calls InitWatcher on the hub. The caller blocks until the start
 * attempt and its continuation have run. When the connection closes with no stored user id, or
 * with mustReconnect set, the Elranex polling loop is restarted after a minute unless the status
 * changed meanwhile.
 */
using ERP_PrinterCommom.Models;
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Threading;
using ERP_PrintIntegrator.Enums;

namespace ERP_PrintIntegrator.Services
{
    public static class SignalRService
    {
        public static ElranexConnectionStatus ConnectionStatus = ElranexConnectionStatus.Disconnected;
        public static void InitClientHub<T>(string listeningMethod, string sendingMethod, Action<HubConnection, T> onReceiveResponse, Action SetConnectionStatus, Action PrintMultipleSales, Action RefreshLogs, Action ClearParameters, bool mustReconnect = false)
        {
            string userId = string.Empty;
            PrintConfiguration config = ConfigurationService.Get();
            if (!string.IsNullOrEmpty(config.ElranexUserId))
                userId = config.ElranexUserId;

            // The printer Uid, the sending method and the user id travel in the connection query
            // string. The user id is empty when not configured.
            HubConnection connection = new HubConnection(AppSettingsService.DaldarenUrl, $"printerId={ConfigurationService.Get().Uid}&sendingMethod={sendingMethod}&userId={userId}");
            IHubProxy myHub = connection.CreateHubProxy("PrintIntegratorHub");

            connection.TraceLevel = Microsoft.AspNet.SignalR.Client.TraceLevels.All;
            connection.TraceWriter = Console.Out;
            connection.TransportConnectTimeout = TimeSpan.FromMinutes(5);

            connection.Closed += () =>
            {
                ConnectionStatus = ElranexConnectionStatus.Disconnected;
                SetConnectionStatus();
                // This is a non-short-circuit OR, so both sides are evaluated. The 60000 ms wait
                // runs on the thread raising Closed.
                if (string.IsNullOrEmpty(ConfigurationService.Get().ElranexUserId) | mustReconnect)
                {
                    Thread.Sleep(60000);
                    // Any status change during the wait, such as a reconnection, cancels the
                    // restart.
                    if (ConnectionStatus == ElranexConnectionStatus.Disconnected)
                    {
                        ElranexService.InitIntegrationAsync(SetConnectionStatus, RefreshLogs, ClearParameters);
                    }
                }
            };

            connection.Reconnecting += () =>
            {
                ConnectionStatus = ElranexConnectionStatus.Reconnecting;
                SetConnectionStatus();
            };
            connection.Reconnected += () =>
            {
                ConnectionStatus = ElranexConnectionStatus.Connected;
                SetConnectionStatus();
                // Fetches and prints the pending queue again after a reconnect.
                PrintMultipleSales();
            };

            connection.Start().ContinueWith(task =>
            {
                // A failed start is only written to the console, and ConnectionStatus keeps its
                // previous value.
                if (task.IsFaulted)
                {
                    Console.WriteLine("There was an error opening the connection:{0}", task.Exception.GetBaseException());
                }
                else
                {
                    bool printOrders = false;
                    // Uses the configuration read before connecting, not a fresh copy.
                    if (string.IsNullOrEmpty(config.ElranexUserId))
                    {
                        ConnectionStatus = ElranexConnectionStatus.NotConfigured;
                    }
                    else
                    {
                        ConnectionStatus = ElranexConnectionStatus.Connected;
                        printOrders = true;
                    }
                    SetConnectionStatus();
                    if (printOrders)
                    {
                        PrintMultipleSales();
                    }
                    // Each server message on listeningMethod is passed to onReceiveResponse
                    // together with this connection.
                    myHub.On<T>(listeningMethod, result => onReceiveResponse(connection, result));
                    // Not waited on: the Wait below covers only the start continuation.
                    // InitWatcher's result or error is only written to the console.
                    myHub.Invoke<string>("InitWatcher", sendingMethod, userId).ContinueWith(task1 =>
                    {
                        if (task1.IsFaulted)
                        {
                            Console.WriteLine("There was an error calling send: {0}", task1.Exception.GetBaseException());
                        }
                        else
                        {
                            Console.WriteLine(task1.Result);
                        }
                    });
                }
            }).Wait();
        }
    }
}

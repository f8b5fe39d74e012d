/*
 * Drives ElranexService.InitIntegration against the server's Store. A test pairs this machine's
 * Uid by adding a printers entry and queues sales in the queue array, then checks the saved
 * configuration, the connection status, the store and the logs. The server thread reads Store
 * while holding a lock on it, so every change here takes the same lock and is undone in finally.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ERP_PrintIntegrator.Enums;
using ERP_PrintIntegrator.Services;
using Newtonsoft.Json.Linq;
using Xunit;
using static ERP_PrintIntegrator.Tests.PrinterFixture;

namespace ERP_PrintIntegrator.Tests
{
    /// <summary>The Elranex pairing and print queue, as MainWindow's InitIntegrationAsync runs it.</summary>
    [Collection("Impressora")]
    public class ElranexServiceTests
    {
        private readonly PrinterFixture _fixture;
        /// <summary>
        /// Counts calls of the first callback that InitIntegration receives; the other two
        /// callbacks do nothing.
        /// </summary>
        private int _statusCalls;

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// Clearing ElranexUserId leaves the machine unpaired, and DateTime.MinValue makes the last
        /// request old enough that the next InitIntegration asks the server.
        /// </summary>
        public ElranexServiceTests(PrinterFixture fixture)
        {
            _fixture = fixture;

            UsePrinter("80 mm");
            var config = ConfigurationService.Get();
            config.ElranexUserId = null;
            config.TimeLastRequestSent = DateTime.MinValue;
            ConfigurationService.Save(config);
        }

        private void InitIntegration() => ElranexService.InitIntegration(() => _statusCalls++, () => { }, () => { });

        [Fact]
        public void UnpairedPrinter_IsDisconnected_AndAsksAgainOnlyAfterAnHour()
        {
            // With no printers entry for this Uid, the server answers GetUserId with an empty
            // body. So no user is saved, but the time of the request is.
            InitIntegration();

            var config = ConfigurationService.Get();
            Assert.True(string.IsNullOrEmpty(config.ElranexUserId));
            Assert.True(config.TimeLastRequestSent > DateTime.Now.AddMinutes(-1));
            Assert.Equal(ElranexConnectionStatus.Disconnected, ElranexService.ConnectionStatus);
            Assert.Equal(1, _statusCalls);

            // paired now, but within the hour the server is not asked
            var printer = Pair(config.Uid);
            try
            {
                InitIntegration();

                // The pairing now in the store is not seen, because TimeLastRequestSent is recent,
                // and the callback count stays at 1.
                Assert.True(string.IsNullOrEmpty(ConfigurationService.Get().ElranexUserId));
                Assert.Equal(1, _statusCalls);
            }
            finally
            {
                // Taking the entry out of the printers array keeps later tests unpaired.
                lock (_fixture.Server.Store) printer.Remove();
            }
        }

        [Fact]
        public void PairedPrinter_PrintsEachQueuedSaleOnce_AndSendsItsName()
        {
            var uid = ConfigurationService.Get().Uid;
            // Pairing before the first run, with the old request time set by the constructor, lets
            // that run find the user at once.
            var printer = Pair(uid);
            var queue = (JArray)_fixture.Server.Store["queue"];
            lock (_fixture.Server.Store)
            {
                // Both entries name this user and Uid, which is what the GetSalesToPrint filter
                // matches. SaleId points to documents kept in the store.
                queue.Add(new JObject { ["Id"] = "q1", ["UserId"] = UserId, ["PrinterId"] = uid, ["SaleId"] = "1001", ["Type"] = 3 });
                queue.Add(new JObject { ["Id"] = "q2", ["UserId"] = UserId, ["PrinterId"] = uid, ["SaleId"] = "1002", ["Type"] = 8 });
            }

            try
            {
                // Each sale's text must appear exactly once, so neither entry is printed twice.
                var texts = PrintAndReadAll(InitIntegration, 2);

                Assert.Equal(UserId, ConfigurationService.Get().ElranexUserId);
                Assert.Equal(ElranexConnectionStatus.Connected, ElranexService.ConnectionStatus);
                Assert.Single(texts, text => text.Contains("VENDA NÚMERO 1001"));
                Assert.Single(texts, text => text.Contains("ORÇAMENTO NÚMERO 1002"));
                // An empty queue shows that each printed entry was deleted through the DELETE
                // queue route.
                lock (_fixture.Server.Store) Assert.Empty(queue);

                var stopwatch = Stopwatch.StartNew();
                // The name update may arrive after the prints, so the test polls every 100 ms for
                // up to 10 s before asserting.
                while ((string)printer["PrinterName"] != Printer && stopwatch.Elapsed < TimeSpan.FromSeconds(10))
                    Thread.Sleep(100);
                Assert.Equal(Printer, (string)printer["PrinterName"]);

                // the next poll finds the queue empty
                PrintsNothing(InitIntegration);
            }
            finally
            {
                lock (_fixture.Server.Store)
                {
                    printer.Remove();
                    // Clearing the queue also drops whatever a failed assertion left behind.
                    queue.Clear();
                }
            }
        }

        [Fact]
        public void PairedPrinter_KeepsAQueuedSaleThatFailsToPrint()
        {
            var uid = ConfigurationService.Get().Uid;
            var printer = Pair(uid);
            var queue = (JArray)_fixture.Server.Store["queue"];
            // The first argument is the receipt printer name; this test expects printing to fail
            // with it, while the size and tag printer stay as given.
            ConfigurationService.Save("Impressora removida", "80 mm", Printer);
            lock (_fixture.Server.Store)
                queue.Add(new JObject { ["Id"] = "q1", ["UserId"] = UserId, ["PrinterId"] = uid, ["SaleId"] = "1001", ["Type"] = 3 });

            try
            {
                InitIntegration();

                // A failed print must leave the entry queued and log the queue entry's Id, q1,
                // rather than its SaleId.
                lock (_fixture.Server.Store) Assert.Single(queue);
                Assert.Contains(LogsService.GetAll(), log => log.Text.StartsWith("Falha ao imprimir a venda: q1"));
            }
            finally
            {
                lock (_fixture.Server.Store)
                {
                    printer.Remove();
                    queue.Clear();
                }
            }
        }

        private JObject Pair(string uid)
        {
            // PrinterId must equal the machine's Uid for the GetUserId lookup to return UserId; Id
            // is what the DELETE printer route matches.
            var printer = new JObject { ["Id"] = "printer-1", ["UserId"] = UserId, ["PrinterId"] = uid };
            lock (_fixture.Server.Store) ((JArray)_fixture.Server.Store["printers"]).Add(printer);
            return printer;
        }
    }
}

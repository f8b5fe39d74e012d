/*
 * Calls ConfigurationService and LogsService directly. The configuration test checks that a Save
 * keeps earlier values it is not given and that the Uid is made only once. The log test checks
 * newest-first listing and full deletion. Tests in the same xUnit collection never run in
 * parallel, so the shared configuration and logs are not touched by the printing tests meanwhile.
 */
using System;
using System.Linq;
using System.Threading;
using ERP_PrintIntegrator.Services;
using Xunit;

namespace ERP_PrintIntegrator.Tests
{
    /// <summary>The program's LiteDB: printer configuration and logs.</summary>
    [Collection("Impressora")]
    public class LocalStateTests
    {
        [Fact]
        public void ConfigurationService_SaveKeepsWhatIsNotGiven_AndMakesTheUidOnce()
        {
            // The ?? covers a Get that returns null. Clearing Uid makes the next Save create one.
            var config = ConfigurationService.Get() ?? new ERP_PrinterCommom.Models.PrintConfiguration();
            config.Uid = null;
            ConfigurationService.Save(config);

            ConfigurationService.Save("Recibos", "80 mm", "Etiquetas");
            var uid = ConfigurationService.Get().Uid;
            // An empty string and null keep "Recibos" and "Etiquetas"; only the size changes, to
            // "58 mm".
            ConfigurationService.Save(string.Empty, "58 mm", null);
            ConfigurationService.Save("user-9");

            config = ConfigurationService.Get();
            Assert.False(string.IsNullOrEmpty(uid));
            Assert.Equal(uid, config.Uid);
            Assert.Equal(("Recibos", "58 mm", "Etiquetas", "user-9"), (config.PrinterName, config.PrintSize, config.TagPrinterName, config.ElranexUserId));
        }

        [Fact]
        public void LogsService_WritesListsNewestFirstAndDeletes()
        {
            LogsService.Write("Nenhuma venda na fila ou app Elranex conectado.");
            // The pause gives the two entries different times, so the newest-first order can be
            // checked.
            Thread.Sleep(20);
            LogsService.Write(new Exception("Falha ao imprimir documento da venda.", new Exception("Documento 9999 não encontrado")), "Falha ao imprimir a venda: q1");

            var logs = LogsService.GetAll().Select(log => log.Text).ToList();
            var older = logs.IndexOf("Nenhuma venda na fila ou app Elranex conectado.");
            var newer = logs.FindIndex(text => text.Contains("Falha ao imprimir a venda: q1"));
            // The newer entry must be listed before the older one, at an index from 0 to older -
            // 1.
            Assert.InRange(newer, 0, older - 1);
            Assert.Contains("Falha ao imprimir documento da venda.", logs[newer]);
            Assert.Contains("Documento 9999 não encontrado", logs[newer]);

            Thread.Sleep(20);
            LogsService.DeleteAll();
            Assert.Empty(LogsService.GetAll());
        }
    }
}

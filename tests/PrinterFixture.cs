/*
 * Runs a test print through the local cups-pdf queue and reads back what it produced. The fixture
 * starts the ERP API server and fixes the culture. Each helper takes a snapshot of ~/PDF, runs the
 * print action, and then compares the folder with the snapshot to find the PDFs that action added.
 * The text comes from pdftotext. Because the snapshot covers the whole folder, the tests share one
 * collection that runs alone.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ErpApi;
using ERP_PrintIntegrator.Services;
using Xunit;

namespace ERP_PrintIntegrator.Tests
{
    /// <summary>
    /// The ERP stand-in with the sample store, the program's LiteDB in a folder of its own, the pt-BR culture
    /// that App sets, and the cups-pdf printer "PDF", whose jobs land in ~/PDF.
    /// </summary>
    public sealed class PrinterFixture : IDisposable
    {
        public const string Printer = "PDF";
        public const string UserId = "user-1";

        private static readonly string PdfFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each fixture instance gets its
        /// own temp folder.
        /// </summary>
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "erp-print-tests-" + Guid.NewGuid().ToString("N"));

        public ErpApiServer Server { get; }

        public PrinterFixture()
        {
            // This is set before the server starts, so anything that resolves its data folder from
            // XDG_DATA_HOME uses this temp folder, which Dispose deletes.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataFolder);
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("pt-BR");
            // DefaultThreadCurrentCulture only reaches threads created later, so the current
            // thread is set by hand.
            Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture;

            Server = new ErpApiServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "store", "store.json"));
            Server.Start();
        }

        public static void UsePrinter(string printSize)
        {
            // The thread running the test may have existed before the constructor ran, so it gets
            // the default culture copied to it before the configuration is saved.
            Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture;
            ConfigurationService.Save(Printer, printSize, Printer);
        }

        /// <summary>Runs a print job and returns the text of the PDF that it printed.</summary>
        public static string PrintAndRead(Action print) => PrintAndReadAll(print, 1)[0];

        /// <summary>Runs what prints <paramref name="count"/> PDFs and returns their texts.</summary>
        public static string[] PrintAndReadAll(Action print, int count)
        {
            var before = PdfFiles();
            print();

            // The polling runs every 200 ms for up to 60 s. A result needs at least count new
            // files, so with count 2 and one file seen the loop keeps polling.
            var stopwatch = Stopwatch.StartNew();
            while (stopwatch.Elapsed < TimeSpan.FromSeconds(60))
            {
                var files = PdfFiles().Except(before).ToArray();
                // Every new file is returned, so there may be more than count.
                if (files.Length >= count)
                {
                    var lengths = files.Select(file => new FileInfo(file).Length).ToArray();
                    Thread.Sleep(500);
                    // A file counts as finished when every length is nonzero and none changed
                    // across the 500 ms pause. A file still being written fails this check and is
                    // polled again.
                    if (lengths.All(length => length > 0) && lengths.SequenceEqual(files.Select(file => new FileInfo(file).Length)))
                        return files.Select(PdfText).ToArray();
                }
                Thread.Sleep(200);
            }

            throw new TimeoutException($"Menos de {count} PDF impressos em {PdfFolder}");
        }

        /// <summary>Runs what must print nothing; returns its exception, if any.</summary>
        public static Exception PrintsNothing(Action print)
        {
            var before = PdfFiles();
            // Record.Exception catches what print throws instead of letting it fail the test. It
            // returns null when nothing is thrown.
            var exception = Record.Exception(print);
            // The three-second wait lets a job that was queued late still land before the folder
            // is checked.
            Thread.Sleep(3000);
            Assert.Empty(PdfFiles().Except(before));
            return exception;
        }

        /// <summary>
        /// A missing folder reads as empty, so a first job that creates the folder is still seen as
        /// new.
        /// </summary>
        private static string[] PdfFiles() => Directory.Exists(PdfFolder) ? Directory.GetFiles(PdfFolder, "*.pdf") : new string[0];

        private static string PdfText(string file)
        {
            // The path is quoted so names with spaces stay one argument, and "-" sends the text to
            // standard output.
            var process = Process.Start(new ProcessStartInfo("pdftotext", $"\"{file}\" -")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            });
            // Standard output is read to the end before WaitForExit, so a full pipe cannot block
            // the child process.
            var text = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return text;
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(_dataFolder, true);
        }
    }

    /// <summary>
    /// The collection shares one fixture and never runs alongside other collections, because
    /// parallel jobs in ~/PDF would be credited to the wrong test.
    /// </summary>
    [CollectionDefinition("Impressora", DisableParallelization = true)]
    public class PrinterCollection : ICollectionFixture<PrinterFixture>
    {
    }
}

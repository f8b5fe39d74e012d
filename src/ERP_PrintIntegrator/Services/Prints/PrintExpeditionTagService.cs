/*
 * Fetches one sale's expedition tag from the API at print time and prints it, choosing one of two
 * paths from the configured tag printer name. If the name contains "ZEBRA" (case-insensitive),
 * PrintForZebra fills the two raw command templates once per unit of each product. It joins the
 * results into one text, saves that to a temp file and has cmd copy the file to the printer's
 * share, which it finds and shares if needed through WMI. Any other printer gets a single GDI+
 * page drawn by PrintGeneral. The sale and user ids are checked and fixed in the constructor. Any
 * failure in Print is rethrown with those ids attached.
 */
using ERP_PrinterCommom.Models;
using ERP_PrinterCommom.Services;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;

namespace ERP_PrintIntegrator.Services.Prints
{
    public class PrintExpeditionTagService
    {
        #region Properties

        /// <summary>
        /// Set only by the constructor; used in the API request and in the error message Print
        /// builds.
        /// </summary>
        public string UserId { get; private set; }
        public string SaleId { get; private set; }

        /// <summary>
        /// Set to true by Done when the WMI observer reports that an asynchronous Get or Put has
        /// completed.
        /// </summary>
        private bool IsCompleted { get; set; }

        /// <summary>
        /// One copy of this text is emitted per volume, so the setup block opened by ^XA and closed
        /// by ^XZ is repeated before every label. Each token in angle brackets is replaced in
        /// PrintForZebra, and &lt;saleCode&gt; appears twice, as text and as a barcode.
        /// &lt;invoice&gt; becomes either the filled invoice fragment or an empty string.
        /// </summary>
        private readonly string _ExpeditionTagTemplate =
@"CT~~CD,~CC^~CT~
^XA
~TA000
~JSN
^LT0
^MNW
^MTD
^PON
^PMN
^LH0,0
^JMA
^PR4,4
~SD15
^JUS
^LRN
^CI27
^PA0,1,1,0
^XZ
^XA
^MMT
^PW799
^LL559
^LS0
^FO2,12^GB778,47,31^FS
^FPH,1^FT11,47^A0N,25,25^FH\^FR^CI28^FDIDENTIFICADOR VOLUMES^FS^CI27
^FPH,1^FT389,47^A0N,25,25^FH\^FR^CI28^FD<companyName>^FS^CI27
^FPH,1^FT11,79^A0N,14,15^FH\^CI28^FDTransportadora:^FS^CI27
^FPH,1^FT11,110^A0N,31,30^FH\^CI28^FD<shippingCompanyCode><shippingCompanyName>^FS^CI27
^FO2,113^GB773,0,8^FS
^FPH,1^FT11,139^A0N,14,15^FH\^CI28^FDPedido:^FS^CI27
^FPH,1^FT29,180^A0N,39,38^FH\^CI28^FD<saleCode>^FS^CI27
^BY2,3,88^FT29,274^BCN,,Y,N
^FH\^FD>;<saleCode>^FS
<invoice>
^FPH,1^FT440,248^A0N,14,15^FH\^CI28^FDNumero Volume:^FS^CI27
^FPH,1^FT440,283^A0N,39,38^FH\^CI28^FD<volumeCount>  /  <volumeTotal>^FS^CI27
^FPH,1^FT11,416^A0N,14,15^FH\^CI28^FDProduto: ^FS^CI27
^FPH,1^FT11,476^A0N,39,38^FH\^CI28^FD<productCode>^FS^CI27
^BY2,2,77^FT526,486^BEN,,Y,N
^FH\^FD<productBarcode>^FS
^FO0,295^GB678,90,74^FS
^FPH,1^FT786,405^A0B,17,18^FH\^CI28^FD<date>^FS^CI27
^FPH,1^FT92,322^A0N,23,23^FR^FH\^CI28^FD<customerCode><customerName>^FS^CI27
^FPH,1^FT11,320^A0N,17,18^FR^FH\^CI28^FDCliente: ^FS^CI27
^FPH,1^FT11,345^A0N,17,18^FR^FH\^CI28^FD<customerAddress>^FS^CI27
^FPH,1^FT11,371^A0N,23,23^FH\^CI28^FR^FD<customerCity&State>^FS^CI27
^PQ1,0,1,Y
^XZ
";
        /// <summary>
        /// Inserted at &lt;invoice&gt; only when both the NFe number and the series are present.
        /// Replace swaps every occurrence, so the text line and the barcode both get the series and
        /// code.
        /// </summary>
        private readonly string _InvoiceTagTemplate =
@"^FPH,1^FT440,139^A0N,14,15^FH\^CI28^FDNota Fiscal:^FS^CI27
^FPH,1^FT440,175^A0N,34,33^FH\^CI28^FD<invoiceSeries>-<invoiceCode>^FS^CI27
^BY2,3,48^FT440,226^BCN,,N,N
^FH\^FD>:<invoiceSeries>-<invoiceCode>^FS";
        #endregion

        #region Constructor

        public PrintExpeditionTagService(string userId, string saleId)
        {
            // Rejects null or empty ids before any property is set, so a constructed instance
            // always has both.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(saleId))
            {
                throw new Exception("Não foi possível imprimir a etiqueta de Expedição. Verifique sua conexão e se a etiqueta existe no sistema");
            }

            UserId = userId;
            SaleId = saleId;
        }

        #endregion

        #region Print

        /// <summary>
        /// Print is the single entry point. The API fetch happens inside the chosen path, so a
        /// network failure surfaces here wrapped with the URL, SaleId and UserId, with the original
        /// kept as the inner exception.
        /// </summary>
        public void Print()
        {
            try
            {
                LogsService.Write($"Imprimindo Etiqueta de Expedição: {SaleId}");
                var config = ConfigurationService.Get();
                // Uppercasing first makes the test match "Zebra", "zebra" and so on.
                if (config.TagPrinterName.ToUpper().Contains("ZEBRA"))
                {
                    PrintForZebra(config);
                }
                else
                {
                    var printDocument = new PrintDocument();
                    // PrintDocument(config) adapts PrintGeneral to the PrintPage signature. The
                    // handler must be attached before Print is called, because Print raises
                    // PrintPage synchronously.
                    printDocument.PrintPage += new PrintPageEventHandler(PrintDocument(config).Invoke);
                    printDocument.PrinterSettings.PrinterName = config.TagPrinterName;

                    // The paper is declared as 8 by 4 cm through CmToHi, the same 8 by 4 cm that
                    // PrintGeneral uses through CmToPx for its drawing area.
                    printDocument.PrinterSettings.DefaultPageSettings.PaperSize = new PaperSize("80 x 40 mm",
                                                                UnitConversionService.CmToHi(8),
                                                                UnitConversionService.CmToHi(4));
                    printDocument.PrinterSettings.DefaultPageSettings.Landscape = false;

                    // The handler never sets HasMorePages, so exactly one page is produced, and
                    // every product block is drawn on it.
                    printDocument.Print();
                }

                LogsService.Write("Impressão Concluída");
            }
            catch (Exception ex)
            {
                throw new Exception("Falha ao imprimir etiqueta de expedição." + Environment.NewLine +
                                    $"URL: {AppSettingsService.NovaApiV2Url} - TagId: {SaleId} - UserId: {UserId}", ex);
            }
        }

        /// <summary>
        /// Returns a lambda that passes only the event's Graphics to PrintGeneral.
        /// </summary>
        private Action<object, PrintPageEventArgs> PrintDocument(PrintConfiguration config)
        {
            Action<Graphics> printAction = PrintGeneral;

            return (sender, args) => printAction(args.Graphics);
        }

        /// <summary>
        /// Draws one block per product, stacked downward, with linePosition carrying the running y.
        /// Within a block, the header bar, carrier, sale code and barcode come first. Then come the
        /// optional invoice, the volume number, the inverted customer band, and the product code
        /// and barcode.
        /// </summary>
        private void PrintGeneral(Graphics graphics)
        {
            var expeditionTag = GetExpeditionTag();

            // Label size in pixels. Horizontal positions are fractions of width, such as width / 2
            // for the company name and width / 1.9 for the right column.
            int width = UnitConversionService.CmToPx(8);
            int height = UnitConversionService.CmToPx(4);

            Font fontStandardHeaderTitle = new Font(FontFamily.GenericSerif, 6f, System.Drawing.FontStyle.Bold);
            Font fontHeaderTitle = new Font(FontFamily.GenericSerif, 9f, System.Drawing.FontStyle.Bold);
            Font fontStandardTitleTag = new Font(FontFamily.GenericSansSerif, 6f, System.Drawing.FontStyle.Regular);
            Font fontStandard = new Font(FontFamily.GenericSansSerif, 9f, System.Drawing.FontStyle.Regular);

            // Many calls below pass linePosition += n as the y argument, so the position advances
            // before the text is drawn. Starting from a header bar of height h = (int)(height *
            // 0.16), "Transportadora:" lands at h + 1, the carrier name at h + 9 and the rule at h
            // + 22.
            int linePosition = 0;

            for (int i = 0; i < expeditionTag.Products.Count(); i++)
            {
                var product = expeditionTag.Products[i];

                // A black bar with white text forms the header. Its height, 16% of the label
                // height, is also added to linePosition afterwards.
                graphics.FillRectangle(new SolidBrush(Color.Black), 0, linePosition, width, (int)(height * 0.16));
                graphics.DrawString($"IDENTIFICADOR DE VOLUMES", fontStandardHeaderTitle, Brushes.White, 3, linePosition + 8);
                graphics.DrawString(expeditionTag.Company.CompanyName, fontStandardHeaderTitle, Brushes.White, width / 2, linePosition + 8);
                linePosition += (int)(height * 0.16);

                graphics.DrawString($"Transportadora:", fontStandardTitleTag, Brushes.Black, 3, linePosition += 1);
                graphics.DrawString(expeditionTag.ShippingCompany?.CompanyName, fontStandard, Brushes.Black, 3, linePosition += 8);
                graphics.FillRectangle(new SolidBrush(Color.Black), 0, linePosition += 13, width, 3);

                graphics.DrawString($"Pedido:", fontStandardTitleTag, Brushes.Black, 3, linePosition += 5);
                graphics.DrawString(expeditionTag.Code.ToString(), fontHeaderTitle, Brushes.Black, 10, linePosition += 8);

                var barcodeSale = BarcodeService.GenerateEan13Img(expeditionTag.Code.ToString());
                // The sale barcode goes 15 px below the sale code and is 15% of the label width
                // across.
                graphics.DrawImage(barcodeSale, 3, linePosition += 15, (int)(width * 0.15), 35);

                // Drawn only when both the number and the series are non-empty. It uses offsets
                // from linePosition without changing it (label 23 above, text 15 above, barcode at
                // the current y), so it sits beside the sale barcode in the right column.
                if (!string.IsNullOrEmpty(expeditionTag.NfeNumber) && !string.IsNullOrEmpty(expeditionTag.NfeSeries))
                {
                    graphics.DrawString($"Nota Fiscal:", fontStandardTitleTag, Brushes.Black, (int)(width / 1.9), linePosition - 23);
                    graphics.DrawString($"{expeditionTag.NfeSeries}-{expeditionTag.NfeNumber}", fontHeaderTitle, Brushes.Black, (int)(width / 1.9), linePosition - 15);

                    var barcodeNfe = BarcodeService.GenerateEan13Img($"{expeditionTag.NfeSeries}-{expeditionTag.NfeNumber}");
                    graphics.DrawImage(barcodeNfe, (int)(width / 1.9), linePosition, (int)(width * 0.3), 10);
                }

                graphics.DrawString($"Número Volume:", fontStandardTitleTag, Brushes.Black, (int)(width / 1.9), linePosition += 15);
                // Numbers the block by product index against that product's Quantity. For example,
                // the second product with Quantity 5 prints "002 / 005".
                graphics.DrawString($"{(i + 1).ToString("000")} / {product.Quantity.ToString("000")}", fontHeaderTitle, Brushes.Black, (int)(width / 1.9), linePosition += 6);

                // The customer band is black, 40 px high and 20 px narrower than the label. The
                // customer text on it is drawn in white.
                graphics.FillRectangle(new SolidBrush(Color.Black), 0, linePosition += 20, width - 20, 40);
                graphics.DrawString($"Cliente:", fontStandardHeaderTitle, Brushes.White, 3, linePosition += 3);
                graphics.DrawString($"{expeditionTag.Customer.CompanyName}", fontHeaderTitle, Brushes.White, 35, linePosition - 3);
                // When there is no address, the else branch adds 22, which is the 12 + 10 the two
                // address lines would have added, so "Produto:" starts at the same y either way.
                if (expeditionTag.Customer.Address != null)
                {
                    graphics.DrawString($"{expeditionTag.Customer.Address.AddressPublicPlace}, {expeditionTag.Customer.Address.AddressNumber}, {expeditionTag.Customer.Address.AddressNeighbourhood}", fontStandardHeaderTitle, Brushes.White, 3, linePosition += 12);
                    graphics.DrawString($"{expeditionTag.Customer.Address.AddressCity} - {expeditionTag.Customer.Address.AddressState}", fontStandardHeaderTitle, Brushes.White, 3, linePosition += 10);
                }
                else
                {
                    linePosition += 22;
                }

                graphics.DrawString($"Produto:", fontStandardTitleTag, Brushes.Black, 3, linePosition += 20);
                graphics.DrawString(product.Code, fontStandard, Brushes.Black, 3, linePosition += 7);

                var barcodeProduct = BarcodeService.GenerateEan13Img(product.Barcode);
                graphics.DrawImage(barcodeProduct, (int)(width / 1.4), linePosition, (int)(width * 0.2), 30);

                // Leaves a 40 px gap before the next product's header bar.
                linePosition += 40;
            }

            fontStandardHeaderTitle.Dispose();
            fontHeaderTitle.Dispose();
            fontStandardTitleTag.Dispose();
            fontStandard.Dispose();
        }

        /// <summary>
        /// Builds one label per unit of each product's Quantity, numbered within that product. For
        /// example, quantities 2 and 3 give five labels: 001/002, 002/002, 001/003, 002/003 and
        /// 003/003.
        /// </summary>
        private void PrintForZebra(PrintConfiguration config)
        {
            var expeditionTag = GetExpeditionTag();
            var tagContent = string.Empty;
            var invoiceContent = string.Empty;

            // The invoice fragment is filled once and reused in every label, because it does not
            // vary by product.
            if (!string.IsNullOrEmpty(expeditionTag.NfeNumber) && !string.IsNullOrEmpty(expeditionTag.NfeSeries))
            {
                invoiceContent = _InvoiceTagTemplate.Replace("<invoiceCode>", expeditionTag.NfeNumber)
                                                    .Replace("<invoiceSeries>", expeditionTag.NfeSeries);
            }

            foreach (var product in expeditionTag.Products)
            {
                // The loop counts whole units from 1 up to Quantity, so a fractional quantity such
                // as 2.5 yields two labels.
                for (decimal quantity = 1; quantity <= product.Quantity; quantity++)
                {
                    // Each empty carrier or customer code drops its " - " separator, so the name
                    // prints alone. The state is uppercased, and the date uses a fixed
                    // day/month/year 24-hour format.
                    tagContent += _ExpeditionTagTemplate.Replace("<companyName>", expeditionTag.Company.CompanyName)
                                                        .Replace("<shippingCompanyCode>", string.IsNullOrEmpty(expeditionTag.ShippingCompany.Code) ? string.Empty : " - " + expeditionTag.ShippingCompany.Code)
                                                        .Replace("<shippingCompanyName>", expeditionTag.ShippingCompany.CompanyName)
                                                        .Replace("<saleCode>", expeditionTag.Code.ToString())
                                                        .Replace("<volumeCount>", quantity.ToString("000"))
                                                        .Replace("<volumeTotal>", product.Quantity.ToString("000"))
                                                        .Replace("<productCode>", product.Code)
                                                        .Replace("<productBarcode>", product.Barcode)
                                                        .Replace("<date>", expeditionTag.Date.ToString("dd/MM/yyyy HH:mm:ss"))
                                                        .Replace("<customerCode>", string.IsNullOrEmpty(expeditionTag.Customer.Code) ? string.Empty : " - " + expeditionTag.Customer.Code)
                                                        .Replace("<customerName>", expeditionTag.Customer.CompanyName)
                                                        .Replace("<customerAddress>", (expeditionTag.Customer.Address != null) ? $"{expeditionTag.Customer.Address.AddressPublicPlace}, {expeditionTag.Customer.Address.AddressNumber}, {expeditionTag.Customer.Address.AddressNeighbourhood}" : string.Empty)
                                                        .Replace("<customerCity&State>", (expeditionTag.Customer.Address != null) ? $"{expeditionTag.Customer.Address.AddressCity} - {expeditionTag.Customer.Address.AddressState.ToUpper()}" : string.Empty)
                                                        .Replace("<invoice>", invoiceContent);
                }
            }

            // The GUID name keeps simultaneous prints from writing to the same temp file.
            var file = Path.GetTempPath() + Guid.NewGuid().ToString() + ".prn";

            // Backslashes are doubled because WQL string literals treat a backslash as an escape,
            // so \\srv\tag becomes \\\\srv\\tag in the query.
            var printer = FindPrinter(config.TagPrinterName.Replace(@"\", @"\\"));
            // The observer runs an asynchronous Get whose completion Done records. The synchronous
            // Get below is the one whose result is used. ElementAt(0) throws when no printer
            // matches, and Print wraps that exception.
            var observer = new ManagementOperationObserver();
            observer.ObjectReady += new ObjectReadyEventHandler(NewObject);
            observer.Completed += new CompletedEventHandler(Done);
            printer.Get(observer);
            var printerFound = printer.Get().Cast<ManagementObject>().ElementAt(0);

            // cmd writes to \\server\share, so an unshared printer is first marked Shared with its
            // configured name as ShareName. The Put is issued asynchronously through the observer
            // with UpdateOnly.
            if (!Convert.ToBoolean(printerFound.Properties["Shared"].Value?.ToString() ?? "false"))
            {
                printerFound.Properties["Shared"].Value = true;
                printerFound.Properties["ShareName"].Value = config.TagPrinterName;
                var options = new PutOptions();
                options.Type = PutType.UpdateOnly;
                printerFound.Put(observer, options);
            }

            // Quotes are stripped from the share name because the command line adds its own.
            // ServerName falls back to \\localhost when WMI reports it as null.
            var shareName = printerFound.Properties["ShareName"].Value?.ToString().Replace("\"", string.Empty);
            var serverName = printerFound.Properties["ServerName"].Value?.ToString() ?? @"\\localhost";
            // With file C:\T\a.prn, server \\localhost and share Tag, this yields: /C type
            // "C:\T\a.prn" >> \\localhost\"Tag".
            var arguments = string.Format("/C type \"{0}\" >> {1}\\\"{2}\"", file, serverName, shareName);

            File.WriteAllText(file, tagContent);
            try
            {
                // WaitForExit ensures cmd has finished reading the file before the finally block
                // deletes it.
                using var processExecution = System.Diagnostics.Process.Start("cmd.exe", arguments);
                processExecution.WaitForExit();
            }
            finally
            {
                // Runs even when Process.Start throws, so the temp file is not left behind.
                if (File.Exists(file))
                    File.Delete(file);
            }
        }

        private void NewObject(object sender, ObjectReadyEventArgs obj)
        {
        }

        /// <summary>
        /// Completion handler for the observer used by both the Get and the Put.
        /// </summary>
        private void Done(object sender, CompletedEventArgs obj)
        {
            IsCompleted = true;
        }

        /// <summary>
        /// Builds, but does not run, a WQL query on Win32_Printer that matches the name against
        /// either DeviceID or ShareName. Single quotes are escaped here, while the caller has
        /// already doubled backslashes.
        /// </summary>
        private ManagementObjectSearcher FindPrinter(string printerName)
        {
            // find printer device on system
            ManagementScope scope = new ManagementScope(ManagementPath.DefaultPath);
            scope.Connect();

            var escapedPrinterName = printerName.Replace("'", "\\'");
            ObjectQuery query = new SelectQuery($"SELECT * FROM Win32_Printer WHERE DeviceID = '{escapedPrinterName}' OR ShareName = '{escapedPrinterName}'");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            return searcher;
        }

        #endregion //Print

        #region Get

        /// <summary>
        /// Called by both print paths, so every Print fetches fresh data. Products, Company and
        /// Customer are dereferenced without null checks by the drawing code.
        /// </summary>
        private ExpeditionTagResponse GetExpeditionTag()
        {
            var requestUri = $"{AppSettingsService.NovaApiV2Url}PrintExpeditionTag/GetExpeditionTag?userId={UserId}&entityId={SaleId}";
            var apiService = new ApiService();
            var expeditionTag = apiService.Get<ExpeditionTagResponse>(requestUri);
            return expeditionTag;
        }

        #endregion //Get
    }
}

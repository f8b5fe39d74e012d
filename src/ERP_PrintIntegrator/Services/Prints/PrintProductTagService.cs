/*
 * Prints product labels for one tag record fetched from the ERP API, choosing one of three output
 * paths by the configured label printer name. Print reads the configuration and dispatches: a name
 * holding both "203dpi" and "PPLA" builds PPLA command text, one holding "203dpi" and "PPLB"
 * builds PPLB command text, and any other name lays the labels out with System.Drawing on a
 * PrintDocument. Both command paths lay labels out in rows of PaperWidth / PrintWidth columns.
 * They collect each row in _ProductTagFinal and send it as its own job, by copying a temp file to
 * the printer's Windows share through cmd. The drawing path spreads labels over pages, using
 * _PrintedTags to carry the count already drawn from one PrintPage call to the next. Every path
 * calls GetTag first, so Tag and the size properties only hold meaningful values once a print has
 * started.
 */
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using ERP_PrinterCommom.Enums;
using ERP_PrinterCommom.Extensions;
using ERP_PrinterCommom.Models;
using ERP_PrinterCommom.Services;

namespace ERP_PrintIntegrator.Services.Prints
{
    /// <summary>
    /// Holds one print request plus the layout state of the path being run; the public size
    /// properties are recomputed from Tag.Pattern by each path before use, in that path's own
    /// units.
    /// </summary>
    public class PrintProductTagService
    {
        public InvokeType Type { get; private set; }

        public string UserId { get; private set; }

        public string TagId { get; private set; }

        /// <summary>
        /// Label definition returned by GetTag; each print path assigns it before layout, and the
        /// PrintPage handler reads it on every page.
        /// </summary>
        public ProductTagResponse Tag { get; private set; }

        /// <summary>
        /// The paper and label sizes below use different units per path: the CmToMm result times 10
        /// for PPLA, times 8 for PPLB, and CmToPx for the drawing path; in all three, PaperWidth /
        /// PrintWidth gives the columns per row.
        /// </summary>
        public int PaperWidth { get; private set; }

        public int PaperHeight { get; private set; }

        public int PrintWidth { get; private set; }

        public int PrintHeight { get; private set; }

        /// <summary>
        /// Barcode height in pixels, set only by the drawing path; the command paths use HeightEAN
        /// instead.
        /// </summary>
        public int EANHeight { get; private set; }

        /// <summary>
        /// Border box sizes for the command paths, derived from the label size minus fixed insets.
        /// </summary>
        public int PrintWidthBorda { get; private set; }

        public int PrintHeightBorda { get; private set; }

        public int MarginTop { get; private set; }

        public int MarginLeft { get; private set; }

        /// <summary>
        /// Fixed Y shared by every PPLA border box; the PPLB path uses a local border top instead.
        /// </summary>
        public int YBorda { get; private set; }

        /// <summary>
        /// Left edge of the first border box: the raw left margin, without the inset that
        /// MarginLeft adds for text.
        /// </summary>
        public int MarginLeftBorda { get; private set; }

        public int HorizontalSpace { get; private set; }

        public int VerticalSpace { get; private set; }

        public int HeightEAN { get; private set; }

        /// <summary>
        /// Printer font selectors for the command paths; the pattern's size, defaulting to 5, is
        /// folded into the range 1 to 6 before use.
        /// </summary>
        public int FontSize { get; private set; }

        public int PriceSize { get; private set; }

        /// <summary>
        /// PPLA job header; &lt;PrintHeight&gt; is replaced with the label height as four digits
        /// each time a row buffer starts, and PrintPPLA appends _ProductTagTemplateEnd when that
        /// row is sent.
        /// </summary>
        private readonly string _ProductTagTemplateStart = "\u0002m\r\n\u0002M3000\r\n\u0002c<PrintHeight>\r\n\u0002f330\r\n\u0002L\r\nH10\r\nD11\r\nSE\r\nPD\r\nR0000\r\nz\r\n";

        private readonly string _ProductTagTemplateEnd = "Q0001\r\nE\r\n\u0002Q";

        /// <summary>
        /// PPLB job header; its three placeholders are replaced with unpadded numbers each time a
        /// row buffer starts, and PrintPPLB appends _ProductTagTemplatePPLBEnd.
        /// </summary>
        private readonly string _ProductTagTemplatePPLBStart = "N\r\nD6\r\nS3\r\nJF\r\nZB\r\nQ<PrintHeight>,<VerticalSpace>\r\nq<PrintWidth>\r\n";

        private readonly string _ProductTagTemplatePPLBEnd = "P1\r\n";

        /// <summary>
        /// Command text for the row being built; it is reset to a fresh header after each row is
        /// sent, so it holds at most one row.
        /// </summary>
        private string _ProductTagFinal = string.Empty;

        /// <summary>
        /// Number of labels already drawn on earlier pages by the drawing path; Print(Graphics)
        /// sets it back to zero when the last page is done.
        /// </summary>
        private int _PrintedTags;

        /// <summary>
        /// Rejects a null or empty user or tag id before any printer or API work starts, since both
        /// ids go into the API query in GetTag.
        /// </summary>
        public PrintProductTagService(InvokeType type, string userId, string tagId)
        {
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(tagId))
            {
                throw new Exception(
                    "Não foi possível imprimir a etiqueta de produtos. Verifique sua conexão e se a etiqueta existe no sistema");
            }

            this.Type = type;
            this.UserId = userId;
            this.TagId = tagId;
        }

        /// <summary>
        /// Dispatches on substrings of the configured printer name, matched case-sensitively by
        /// string.Contains; a name with "203dpi" but neither "PPLA" nor "PPLB" falls through to the
        /// drawing path.
        /// </summary>
        public void Print()
        {
            try
            {
                LogsService.Write($"Imprimindo Etiqueta de Produtos: {this.TagId}");

                // The configuration is read again inside Printpdf and in the send methods rather
                // than being passed down to them.
                PrintConfiguration config = ConfigurationService.Get();

                if (config.TagPrinterName.Contains("203dpi") && config.TagPrinterName.Contains("PPLA"))
                {
                    this.Print203dpi_PPLA();
                }
                else if (config.TagPrinterName.Contains("203dpi") && config.TagPrinterName.Contains("PPLB"))
                {
                    this.Print203dpi_PPLB();
                }
                else
                {
                    this.Printpdf();
                }

                LogsService.Write("Impressão Concluída");
            }
            catch (Exception exception)
            {
                // Any failure in the chosen path is rethrown with the API base URL and both ids in
                // the message, and the original exception is kept as InnerException.
                throw new Exception(
                    $"Falha ao imprimir etiqueta de produto." + Environment.NewLine + "URL: " +
                    $"{AppSettingsService.NovaApiV2Url} - TagId: {this.TagId} - UserId: {this.UserId}",
                    exception);
            }
        }

        /// <summary>
        /// Prints through the Windows driver; PrintDocument raises PrintPage once per page and
        /// hands each page's Graphics to Print(Graphics).
        /// </summary>
        private void Printpdf()
        {
            using var printDocument = new PrintDocument();
            PrintConfiguration config = ConfigurationService.Get();

            // Tag must be set before printDocument.Print runs, because the PrintPage handler reads
            // it on every page.
            this.Tag = this.GetTag();

            // HasMorePages takes the handler's result, so PrintDocument keeps raising PrintPage
            // until Print(Graphics) returns false.
            printDocument.PrintPage += (sender, args) => { args.HasMorePages = this.Print(args.Graphics); };

            printDocument.PrinterSettings.PrinterName = config.TagPrinterName;

            // PaperSize takes its width and height in hundredths of an inch, so the pattern's
            // centimetre sizes go through CmToHi; the name string is only a label for the size.
            printDocument.PrinterSettings.DefaultPageSettings.PaperSize = new PaperSize(
                $"{UnitConversionService.CmToMm(this.Tag.Pattern.PaperWidth)} x {UnitConversionService.CmToMm(this.Tag.Pattern.PaperHeight)} mm",
                UnitConversionService.CmToHi(this.Tag.Pattern.PaperWidth),
                UnitConversionService.CmToHi(this.Tag.Pattern.PaperHeight));
            // Pages are not rotated, so the pattern's widths run across the page.
            printDocument.PrinterSettings.DefaultPageSettings.Landscape = false;

            printDocument.Print();
        }

        /// <summary>
        /// Builds PPLA command text row by row and sends each full row as its own job through
        /// PrintPPLA. Y values shrink as lines are added, so the first element of a label gets the
        /// largest Y.
        /// </summary>
        private void Print203dpi_PPLA()
        {
            this.Tag = this.GetTag();

            this.PaperWidth = UnitConversionService.CmToMm(this.Tag.Pattern.PaperWidth) * 10;
            this.PaperHeight = UnitConversionService.CmToMm(this.Tag.Pattern.PaperHeight) * 10;
            this.PrintWidth = UnitConversionService.CmToMm(this.Tag.Pattern.Width) * 10;
            this.PrintHeight = UnitConversionService.CmToMm(this.Tag.Pattern.Height) * 10;

            // Reads MarginLeft, and in the next statement MarginTop, before either is assigned
            // below, so on a new instance both are still zero here; moving those assignments above
            // would change these border sizes.
            this.PrintWidthBorda = UnitConversionService.CmToMm(this.Tag.Pattern.Width) *
                                   10 - this.MarginLeft - 16;

            this.PrintHeightBorda = UnitConversionService.CmToMm(this.Tag.Pattern.Height) *
                                    10 - this.MarginTop - 16 - 8;

            this.HorizontalSpace = UnitConversionService.CmToMm(this.Tag.Pattern.HorizontalSpace) * 
                                   10;

            this.VerticalSpace = UnitConversionService.CmToMm(this.Tag.Pattern.VerticalSpace) * 
                                 10;

            // Text origin inside the label: the margin plus a fixed inset of 15 at the top and 5
            // at the left, plus 16 more on each side when a border is drawn. Example: a 0.2 cm top
            // margin with a border gives 20 + 15 + 16 = 51.
            this.MarginTop = (UnitConversionService.CmToMm(this.Tag.Pattern.MarginTop) * 10) + 15 +
                               (this.Tag.ShowBorder ? 16 : 0);

            this.MarginLeft = (UnitConversionService.CmToMm(this.Tag.Pattern.MarginLeft) * 10) + 5 + 
                               (this.Tag.ShowBorder ? 16 : 0);

            this.YBorda = 5;

            this.MarginLeftBorda = UnitConversionService.CmToMm(this.Tag.Pattern.MarginLeft) * 10;

            this.HeightEAN = UnitConversionService.CmToMm(this.Tag.Pattern.HeightEAN) * 10;

            // A missing size in the pattern defaults to 5, which the mapping below turns into
            // printer font 2.
            this.FontSize = this.Tag.Pattern.FontSize ?? 5;

            this.PriceSize = this.Tag.Pattern.PriceSize ?? 5;

            // Integer division: 10 cm paper (1000) over labels of 330 gives 3 columns. A label
            // wider than the paper gives 0, and then every label becomes its own job; a label
            // width of zero throws DivideByZeroException, which Print wraps.
            var itensPerRow = this.PaperWidth / this.PrintWidth;
            // Prices are formatted as currency in the thread's culture, so the currency symbol and
            // separators follow the machine settings.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;

            var nameOrCodeHeight = 0;
            var priceHeight = 0;

            var itemCounter = 1;
            var rowMarginTop = 0;
            var barcodeFontSize = 0;
            var borderX = 0;
            var barcodeX = 0;
            // True only when the last label processed closed a row and sent it; the check after
            // the loop uses it to decide whether a partial row is still waiting to be sent.
            var execute = false;

            // Maps the pattern font size to a printer font number and a line height: 4 or less
            // gives font 1 with height 15, above 8 gives font 6 with height 90, and 5 to 8
            // subtract 3 and use 15 per step. Example: 6 becomes font 3 with line height 45.
            if (this.FontSize <= 4)
            {
                this.FontSize = 1;
                nameOrCodeHeight = 15;
            }
            else if (this.FontSize > 8)
            {
                this.FontSize = 6;
                nameOrCodeHeight = 90;
            }
            else
            {
                this.FontSize -= 3;
                nameOrCodeHeight = this.FontSize * 15;
            }

            // Same mapping for the price line, kept separate so the price can use a different font
            // from the other texts.
            if (this.PriceSize <= 4)
            {
                this.PriceSize = 1;
                priceHeight = 15;
            }
            else if (this.PriceSize > 8)
            {
                this.PriceSize = 6;
                priceHeight = 90;
            }
            else
            {
                this.PriceSize -= 3;
                priceHeight = this.PriceSize * 15;
            }

            // Starts the first row buffer; the same header is written again after each row is
            // sent.
            this._ProductTagFinal = this._ProductTagTemplateStart.Replace("<PrintHeight>", this.PrintHeight.ToString("0000"));

            // Rows run across products: a row closes on column count, not at a product change, so
            // one row can hold labels of different products.
            foreach (TagProduct product in this.Tag.Products)
            {
                // Each unit of Amount prints one label, so a product with an amount of zero or
                // less prints none.
                for (var i = 0; i < product.Amount; i++)
                {
                    execute = false;

                    // Starting Y for the first element: the label height, less the top margin,
                    // less the height of whichever element comes first. Example: PrintHeight 250,
                    // MarginTop 20, no barcode and a name with line height 30 give 200.
                    rowMarginTop = this.PrintHeight - this.MarginTop -
                                   (this.Tag.ShowBarcode
                                       ? this.HeightEAN
                                       : (this.Tag.ShowCode || this.Tag.ShowName ? nameOrCodeHeight : priceHeight));

                    //Define marginleft
                    if (itemCounter == 1)
                    {
                        // The first column starts at MarginLeft; each later column steps by one
                        // label width plus the gap, minus 8 when borders are on.
                        borderX = this.MarginLeft;
                    }
                    else if (itensPerRow > 1 && itemCounter <= itensPerRow)
                    {
                        // borderX accumulates from the previous label in the row and only goes
                        // back to MarginLeft when itemCounter returns to 1.
                        borderX += this.PrintWidth + this.HorizontalSpace - (this.Tag.ShowBorder ? 8 : 0);
                    }

                    // Counting up here leaves itemCounter one past the current column for the rest
                    // of the iteration, which is why the row-end test below is itemCounter >
                    // itensPerRow.
                    itemCounter++;

                    //Escreve o código de barras
                    if (this.Tag.ShowBarcode)
                    {
                        // Chooses a barcode font by label width and centres a barcode taken as
                        // 870, 730, 590, 480, 310 or 230 wide, with the shift clamped to zero on
                        // narrower labels. Example: PrintWidth 330 falls to the 300 branch: font
                        // 52, barcodeX = borderX + (330 - 310) / 2 = borderX + 10, and Y drops by
                        // 20.
                        if (this.PrintWidth > 790)
                        {
                            barcodeFontSize = 56;
                            barcodeX = borderX + ((this.PrintWidth - 870) <= 0
                                                  ? 0
                                                  : (this.PrintWidth - 870) / 2);

                            rowMarginTop -= 60;
                        }
                        else if (this.PrintWidth > 660)
                        {
                            barcodeFontSize = 55;
                            barcodeX = borderX + ((this.PrintWidth - 730) <= 0
                                                  ? 0
                                                  : (this.PrintWidth - 730) / 2);

                            rowMarginTop -= 50;
                        }
                        else if (this.PrintWidth > 530)
                        {
                            barcodeFontSize = 54;
                            barcodeX = borderX + ((this.PrintWidth - 590) <= 0
                                                  ? 0
                                                  : (this.PrintWidth - 590) / 2);

                            rowMarginTop -= 40;
                        }
                        else if (this.PrintWidth > 420)
                        {
                            barcodeFontSize = 53;
                            barcodeX = borderX + ((this.PrintWidth - 480) <= 0
                                                  ? 0
                                                  : (this.PrintWidth - 480) / 2);

                            rowMarginTop -= 30;
                        }
                        else if (this.PrintWidth >= 300)
                        {
                            barcodeFontSize = 52;
                            barcodeX = borderX + ((this.PrintWidth - 310) <= 0
                                                  ? 0
                                                  : (this.PrintWidth - 310) / 2);

                            rowMarginTop -= 20;
                        }
                        else
                        {
                            barcodeFontSize = 51;
                            barcodeX = borderX + ((this.PrintWidth - 230) <= 0
                                                  ? 0
                                                  : (this.PrintWidth - 230) / 2);

                            rowMarginTop -= 10;
                        }

                        //Base do EAN - N8802
                        //1{f ou  F}{Orientação 00-11}{Altura 000-999}{Y 0000-9999}{X 0000-9999}{ean}
                        this._ProductTagFinal +=
                            $"1{(this.Tag.ShowBarcodeNumber ? "F" : "f")}{barcodeFontSize:00}{this.HeightEAN:000}{rowMarginTop:0000}{barcodeX:0000}{product.Barcode}\r\n";

                        // Leaves 1.3 text lines of space below the barcode before the next text;
                        // the cast truncates, so line height 45 gives 58.
                        rowMarginTop -= (int)(nameOrCodeHeight * 1.3);
                    }

                    // Each text line is written only while Y is above 16, so once the stack
                    // reaches the bottom edge the remaining fields are dropped. Code and serial
                    // are written without SimpleEscapeText, while name, brand and lot go through
                    // it.
                    if (this.Tag.ShowCode && rowMarginTop > 16)
                    {
                        //Escreve o código
                        this._ProductTagFinal +=
                            $"1{this.FontSize:0}11000{rowMarginTop:0000}{borderX:0000}{product.Code}\r\n";

                        rowMarginTop -= nameOrCodeHeight;
                    }

                    if (this.Tag.ShowName && rowMarginTop > 16)
                    {
                        //Escreve o nome
                        this._ProductTagFinal +=
                            $"1{this.FontSize:0}11000{rowMarginTop:0000}{borderX:0000}{UtilsService.SimpleEscapeText(product.Name)}\r\n";

                        rowMarginTop -= nameOrCodeHeight;
                    }

                    // The price replaces the line height just stepped with its own: adding back
                    // nameOrCodeHeight and subtracting priceHeight moves its Y by the difference
                    // between the two, so a name height of 30 and a price height of 60 put the
                    // price 30 lower.
                    if (this.Tag.ShowPrice && rowMarginTop > 16)
                    {
                        //Escreve o preço
                        rowMarginTop += nameOrCodeHeight;
                        rowMarginTop -= priceHeight;

                        this._ProductTagFinal +=
                            $"1{this.PriceSize:0}11000{rowMarginTop:0000}{borderX:0000}Valor: {product.Price.ToString("C2", culture)}\r\n";

                        // After the price, the step is the normal line height, not priceHeight.
                        rowMarginTop -= nameOrCodeHeight;
                    }

                    if (this.Tag.ShowBrand && rowMarginTop > 16)
                    {
                        //Escreve a marca
                        this._ProductTagFinal +=
                            $"1{this.FontSize:0}11000{rowMarginTop:0000}{borderX:0000}Marca: {UtilsService.SimpleEscapeText(product.Brand)}\r\n";

                        rowMarginTop -= nameOrCodeHeight;
                    }

                    if (this.Tag.ShowLot && rowMarginTop > 16)
                    {
                        //Escreve o lote
                        this._ProductTagFinal +=
                            $"1{this.FontSize:0}11000{rowMarginTop:0000}{borderX:0000}Lote: {UtilsService.SimpleEscapeText(product.Lot)}\r\n";

                        rowMarginTop -= nameOrCodeHeight;
                    }

                    if (this.Tag.ShowSerial && rowMarginTop > 16)
                    {
                        //Escreve o Serial
                        this._ProductTagFinal +=
                            $"1{this.FontSize:0}11000{rowMarginTop:0000}{borderX:0000}Serie: {product.Serial}\r\n";

                        rowMarginTop -= nameOrCodeHeight;
                    }

                    // Row complete: reset the column counter, add one border box per column, send
                    // the row, and start a new buffer.
                    if (itemCounter > itensPerRow)
                    {
                        itemCounter = 1;
                        
                        if (this.Tag.ShowBorder)
                        {
                            // Border boxes start at the raw left margin and step by box width plus
                            // gap plus 10, all at Y YBorda.
                            borderX = this.MarginLeftBorda;

                            for (int j = 0; j < itensPerRow; j++)
                            {
                                this._ProductTagFinal +=
                                    $"1X11000{this.YBorda:0000}{borderX:0000}B{this.PrintWidthBorda:000}{this.PrintHeightBorda:000}005005\r\n";

                                borderX += this.PrintWidthBorda + this.HorizontalSpace + 10;
                            }
                        }

                        // Each row is a separate job; PrintPPLA appends the end block and sends
                        // the buffer before it is replaced.
                        this.PrintPPLA();
                        
                        this._ProductTagFinal = this._ProductTagTemplateStart.Replace("<PrintHeight>", this.PrintHeight.ToString("0000"));

                        execute = true;
                    }
                }
            }

            // Reached when the last label did not close a row, or when no label was processed at
            // all. The partial row still gets a border box for every column and is sent; with no
            // labels, the job holds only the header, any borders and the end block.
            if (!execute)
            {
                if (this.Tag.ShowBorder)
                {
                    borderX = this.MarginLeftBorda;

                    for (int j = 0; j < itensPerRow; j++)
                    {
                        this._ProductTagFinal +=
                            $"1X11000{this.YBorda:0000}{borderX:0000}B{this.PrintWidthBorda:000}{this.PrintHeightBorda:000}005005\r\n";

                        borderX += this.PrintWidthBorda + this.HorizontalSpace + 10;
                    }
                }

                this.PrintPPLA();
            }
        }

        /// <summary>
        /// Sends the current buffer as raw text to the label printer's Windows share, first setting
        /// the printer as shared if it is not.
        /// </summary>
        private void PrintPPLA()
        {
            this._ProductTagFinal += this._ProductTagTemplateEnd;

            string pplString = this._ProductTagFinal ?? "";

            // A unique temp file per job, so rows sent one after another never write over each
            // other's file.
            string path = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + ".prn";

            PrintConfiguration config = ConfigurationService.Get();

            // WQL string literal: backslashes are doubled and single quotes escaped so the printer
            // name is matched exactly; ElementAt(0) throws if no printer has that name.
            var query = $"SELECT * FROM Win32_Printer WHERE Name = '{config.TagPrinterName.Replace("\\", "\\\\").Replace("'", "\\'")}'";

            using var searcher = new ManagementObjectSearcher(query);
            var objPrinter = searcher.Get().Cast<ManagementObject>().ElementAt(0);

            // A missing Shared value is read as false.
            var shared = bool.Parse(objPrinter.Properties["Shared"].Value?.ToString() ?? "false");

            // Sharing changes the printer's Windows configuration, and Put is needed to store it;
            // the share name is the printer name with its spaces removed.
            if (!shared)
            {
                objPrinter.Properties["Shared"].Value = true;
                objPrinter.Properties["ShareName"].Value =
                    config.TagPrinterName.Replace(" ", string.Empty);

                objPrinter.Put();
            }

            // Read after the optional Put, so a printer shared just now uses the name set above,
            // while a printer that was already shared keeps its existing share name.
            var prnRemoteName = objPrinter.Properties["ShareName"].Value;

            // When ServerName is null, the share is addressed through \\localhost.
            var serverName = objPrinter.Properties["ServerName"].Value?.ToString() ?? "\\\\localhost";

            // cmd /C type appends the file's bytes to \\server\"share", so the commands reach the
            // printer without the driver rendering them.
            var arguments = $@"/C type ""{path}"" >> {serverName}\""{prnRemoteName}""";

            // The file is written only after the WMI steps, so a failed lookup leaves no temp file
            // behind.
            System.IO.File.WriteAllText(path, pplString);

            try
            {
                // WaitForExit keeps the temp file in place until cmd has finished copying it; the
                // exit code is not read, so a failed copy raises nothing here.
                using var printProcess = System.Diagnostics.Process.Start("CMD.exe", arguments);

                printProcess.WaitForExit();
            }
            finally
            {
                // Runs even when Process.Start throws, so the temp file is removed once it has
                // been written.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Builds PPLB command text with the same one-job-per-row scheme as the PPLA path, but at 8
        /// units per CmToMm unit and with Y growing downward from the top margin.
        /// </summary>
        private void Print203dpi_PPLB()
        {
            this.Tag = this.GetTag();

            // Top of the border boxes: the raw top margin plus 5, without the border inset that
            // MarginTop adds.
            int borderTop = UnitConversionService.CmToMm(this.Tag.Pattern.MarginTop) * 8 + 5;

            this.PaperWidth = UnitConversionService.CmToMm(this.Tag.Pattern.PaperWidth) * 8; //Espaço utilizado na impressora
            this.PaperHeight =
                UnitConversionService.CmToMm(this.Tag.Pattern.PaperHeight) *
                8; //Espaço utilizado na impressora
            this.PrintWidth = UnitConversionService.CmToMm(this.Tag.Pattern.Width) *
                              8; //Largura da etiqueta em cm convertido em mm - 203dpi(8dpi) é a resolução de impressão da impressora
            this.PrintHeight = UnitConversionService.CmToMm(this.Tag.Pattern.Height) *
                               8; //Altura da etiqueta em cm convertido em mm 
            // Border boxes are 8 units smaller than the label in each direction.
            this.PrintWidthBorda = UnitConversionService.CmToMm(this.Tag.Pattern.Width) *
                                   8 - 8; //Largura do Border da etiqueta em cm convertido em mm

            this.PrintHeightBorda =
                UnitConversionService.CmToMm(this.Tag.Pattern.Height) * 8 -
                8; //Altura da etiqueta em cm convertido em mm
            this.HorizontalSpace = UnitConversionService.CmToMm(this.Tag.Pattern.HorizontalSpace) *
                                   8; //Espaçamento horizontal configurado em mm - 200dpi(8dpi) é a resolução de impressão da impressora
            this.VerticalSpace = UnitConversionService.CmToMm(this.Tag.Pattern.VerticalSpace) *
                                 8; //Espaçamento vertical configurado em mm - 203dpi(8dpi) é a resolução de impressão da impressora
            // A border inset of 8 on each margin keeps text inside the box; rowMarginTop adds 4
            // more below.
            this.MarginTop = ((UnitConversionService.CmToMm(this.Tag.Pattern.MarginTop) * 8) +
                               (this.Tag.ShowBorder ? 8 : 0));
            this.MarginLeft = ((UnitConversionService.CmToMm(this.Tag.Pattern.MarginLeft) * 8) +
                                (this.Tag.ShowBorder ? 8 : 0));

            this.MarginLeftBorda =
                UnitConversionService.CmToMm(this.Tag.Pattern.MarginLeft) *
                8;

            this.HeightEAN = UnitConversionService.CmToMm(this.Tag.Pattern.HeightEAN) * 8;

            this.FontSize = this.Tag.Pattern.FontSize ?? 5;

            this.PriceSize = this.Tag.Pattern.PriceSize ?? 5;

            // Columns per row, as in the PPLA path: 10 cm paper (800) over labels of 264 gives 3.
            var itensPerRow = this.PaperWidth / this.PrintWidth;
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;

            int nameOrCodeHeight;
            int priceHeight;
            var itemCounter = 1;
            var rowMarginTop = 0;
            var rowMarginLeft = 0;
            var barcodeFontSize = 0;
            var borderY = 0;
            var borderX = 0;
            var borderX2 = 0;
            var borderY2 = 0;
            var barcodeX = 0;
            var execute = false;

            // PPLB mapping: 4 or less gives font 1 with line height 16, above 8 gives font 6 with
            // height 80, and 5 to 8 subtract 3 and use 14 per step; the default of 5 becomes font
            // 2 with height 28.
            if (this.FontSize <= 4)
            {
                this.FontSize = 1;
                nameOrCodeHeight = 16;
            }
            else if (this.FontSize > 8)
            {
                this.FontSize = 6;
                nameOrCodeHeight = 80;
            }
            else
            {
                this.FontSize -= 3;
                nameOrCodeHeight = this.FontSize * 14;
            }

            if (this.PriceSize <= 4)
            {
                this.PriceSize = 1;
                priceHeight = 16;
            }
            else if (this.PriceSize > 8)
            {
                this.PriceSize = 6;
                priceHeight = 80;
            }
            else
            {
                this.PriceSize -= 3;
                priceHeight = this.PriceSize * 14;
            }

            // Header values are inserted without padding, unlike the four-digit height in the PPLA
            // header.
            this._ProductTagFinal = this._ProductTagTemplatePPLBStart
                                        .Replace("<PrintHeight>", this.PrintHeight.ToString())
                                        .Replace("<VerticalSpace>", this.VerticalSpace.ToString())
                                        .Replace("<PrintWidth>", this.PrintWidth.ToString());

            foreach (TagProduct product in this.Tag.Products)
            {
                for (var i = 0; i < product.Amount; i++)
                {
                    execute = false;

                    //Inicial
                    rowMarginTop = this.MarginTop + (this.Tag.ShowBorder ? 4 : 0);

                    //Define marginleft
                    if (itemCounter == 1)
                    {
                        // Column X is computed from the column index rather than accumulated:
                        // MarginLeft plus (column - 1) times label width plus gap, minus 4 per
                        // column when borders are on. Example: MarginLeft 24 (0.2 cm plus the
                        // border inset), width 264, gap 16, third label: 24 + 2 × 280 - 8 = 576.
                        rowMarginLeft = this.MarginLeft;
                    }
                    else if (itensPerRow > 1 && itemCounter <= itensPerRow)
                    {
                        rowMarginLeft = this.MarginLeft + (itemCounter - 1) *
                                (this.PrintWidth + this.HorizontalSpace) - (this.Tag.ShowBorder ? 4 * (itemCounter - 1) : 0);
                    }

                    // Counted up before the fields, as in the PPLA path, so the row-end test below
                    // compares itemCounter > itensPerRow.
                    itemCounter++;

                    //Escreve o código de barras
                    if (this.Tag.ShowBarcode)
                    {
                        // Side by side places the barcode at the label's left and moves
                        // rowMarginLeft past it by a fixed barcode width plus the gap, so all the
                        // text goes to its right and starts at the same top.
                        if (this.Tag.SideBySide)
                        {
                            if (this.PrintWidth > 630)
                            {
                                barcodeFontSize = 3;
                                barcodeX = rowMarginLeft;
                                rowMarginLeft += 320 + this.HorizontalSpace;
                            }
                            else if (this.PrintWidth > 400)
                            {
                                barcodeFontSize = 2;
                                barcodeX = rowMarginLeft;
                                rowMarginLeft += 195 + this.HorizontalSpace;
                            }
                            else
                            {
                                barcodeFontSize = 1;
                                barcodeX = rowMarginLeft;
                                rowMarginLeft += 100 + this.HorizontalSpace;
                            }

                            // Centres the barcode on a quarter of the label height, falling back
                            // to MarginTop when that Y would pass the label height. Example:
                            // rowMarginTop 28, PrintHeight 200, HeightEAN 80 gives 28 + 50 - 40 =
                            // 38.
                            var yBarcode = rowMarginTop + (this.PrintHeight / 4) - (this.HeightEAN / 2) > this.PrintHeight ? this.MarginTop : (rowMarginTop + (this.PrintHeight / 4) - (this.HeightEAN / 2));
                            
                            // The digits are requested with B only when ShowBarcodeNumber is on
                            // and the size is not 1; size 1 is sent with N, and its digits are
                            // written as text further down.
                            this._ProductTagFinal +=
                                $"B{barcodeX},{yBarcode},0,E30,{barcodeFontSize},5,{this.HeightEAN},{(this.Tag.ShowBarcodeNumber && barcodeFontSize != 1 ? "B" : "N")},\"{product.Barcode}\"\r\n";
                        }
                        else
                        {
                            // Stacked layout: the barcode size follows the label width, and a
                            // barcode taken as 690, 580, 470, 360, 270 or 180 wide is centred,
                            // with the shift clamped to zero. Example: PrintWidth 264 uses size 2,
                            // and 264 - 270 ≤ 0, so barcodeX equals rowMarginLeft.
                            if (this.PrintWidth > 630)
                            {
                                barcodeFontSize = 6;

                                barcodeX = rowMarginLeft + ((this.PrintWidth - 690) <= 0
                                                      ? 0
                                                      : (this.PrintWidth - 690) / 2);
                            }
                            else if (this.PrintWidth > 520)
                            {
                                barcodeFontSize = 5;

                                barcodeX = rowMarginLeft + ((this.PrintWidth - 580) <= 0
                                                      ? 0
                                                      : (this.PrintWidth - 580) / 2);
                            }
                            else if (this.PrintWidth > 420)
                            {
                                barcodeFontSize = 4;

                                barcodeX = rowMarginLeft + ((this.PrintWidth - 470) <= 0
                                                      ? 0
                                                      : (this.PrintWidth - 470) / 2);
                            }
                            else if (this.PrintWidth > 330)
                            {
                                barcodeFontSize = 3;

                                barcodeX = rowMarginLeft + ((this.PrintWidth - 360) <= 0
                                                      ? 0
                                                      : (this.PrintWidth - 360) / 2);
                            }
                            else if (this.PrintWidth >= 240)
                            {
                                barcodeFontSize = 2;

                                barcodeX = rowMarginLeft + ((this.PrintWidth - 270) <= 0
                                                      ? 0
                                                      : (this.PrintWidth - 270) / 2);
                            }
                            else
                            {
                                barcodeFontSize = 1;

                                barcodeX = rowMarginLeft + ((this.PrintWidth - 180) <= 0
                                                      ? 0
                                                      : (this.PrintWidth - 180) / 2);
                            }

                            this._ProductTagFinal +=
                                $"B{barcodeX},{rowMarginTop},0,E30,{barcodeFontSize},5,{this.HeightEAN},{(this.Tag.ShowBarcodeNumber && barcodeFontSize != 1 ? "B" : "N")},\"{product.Barcode}\"\r\n";

                            // Moves below the barcode by its height plus 5 percent and one text
                            // line; HeightEAN 80 with line height 28 gives 28 + 84 = 112.
                            rowMarginTop += (int) (nameOrCodeHeight + (this.HeightEAN * 1.05));
                        }
                    }

                    // barcodeFontSize carries over between labels and stays 0 until a barcode is
                    // printed, so this line appears only after a size 1 barcode, whose record was
                    // sent with N.
                    if (this.Tag.ShowBarcodeNumber && barcodeFontSize == 1 && (this.PrintHeight - rowMarginTop) > nameOrCodeHeight)
                    {
                        //Escreve o número do código de barras
                        this._ProductTagFinal +=
                            $"A{rowMarginLeft},{rowMarginTop},0,1,{this.FontSize},{this.FontSize},N,\"{product.Barcode}\"\r\n";

                        rowMarginTop += nameOrCodeHeight;
                    }

                    // Each text field needs more than one line height left between its Y and
                    // PrintHeight; otherwise it is dropped.
                    if (this.Tag.ShowCode && (this.PrintHeight - rowMarginTop) > nameOrCodeHeight)
                    {
                        //Escreve o código
                        this._ProductTagFinal +=
                            $"A{rowMarginLeft},{rowMarginTop},0,1,{this.FontSize},{this.FontSize},N,\"{product.Code}\"\r\n";

                        rowMarginTop += nameOrCodeHeight;
                    }

                    // Names are wrapped by fixed character counts: 17 per line side by side, up to
                    // three lines, or 25 per line otherwise, up to two; each extra line needs room
                    // for two more lines. Example: a 40-character name side by side prints
                    // characters 0–16, 17–33 and 34–39.
                    if (this.Tag.ShowName && (this.PrintHeight - rowMarginTop) > nameOrCodeHeight)
                    {
                        if (this.Tag.SideBySide)
                        {
                            //Escreve o nome
                            if (string.IsNullOrEmpty(product.Name) || product.Name.Length <= 17)
                            {
                                this._ProductTagFinal +=
                                    $"A{rowMarginLeft},{rowMarginTop},0,1,{this.FontSize},{this.FontSize},N,\"{UtilsService.SimpleEscapeText(product.Name)}\"\r\n";
                            }
                            else
                            {
                                this._ProductTagFinal +=
                                    $"A{rowMarginLeft},{rowMarginTop},0,1,{this.FontSize},{this.FontSize},N,\"{UtilsService.SimpleEscapeText(product.Name.Substring(0, 17))}\"\r\n";

                                if ((this.PrintHeight - rowMarginTop - nameOrCodeHeight) > nameOrCodeHeight)
                                {
                                    rowMarginTop += nameOrCodeHeight;

                                    // The third line holds everything from character 34 on, with
                                    // no limit on its length.
                                    if (product.Name.Length > 34)
                                    {
                                        this._ProductTagFinal +=
                                            $"A{rowMarginLeft},{rowMarginTop},0,1,{this.FontSize},{this.FontSize},N,\"{UtilsService.SimpleEscapeText(product.Name.Substring(17, 17))}\"\r\n";

                                        if ((this.PrintHeight - rowMarginTop - nameOrCodeHeight) > nameOrCodeHeight)
                                        {
                                            rowMarginTop += nameOrCodeHeight;

                                            this._ProductTagFinal +=
                                                $"A{rowMarginLeft},{rowMarginTop},0,1,{this.FontSize},{this.FontSize},N,\"{UtilsService.SimpleEscapeText(product.Name.Substring(34, product.Name.Length - 34))}\"\r\n";
                                        }
                                    }
                                    else
                                    {
                                        // Names of 18 to 34 characters put their remainder on the
                                        // second line.
                                        this._ProductTagFinal +=
                                            $"A{rowMarginLeft},{rowMarginTop},0,1,{this.FontSize},{this.FontSize},N,\"{UtilsService.SimpleEscapeText(product.Name.Substring(17, product.Name.Length - 17))}\"\r\n";
                                    }
                                }
                            }
                        }
                        else
                        {
                            //Escreve o nome
                            if (string.IsNullOrEmpty(product.Name) || product.Name.Length <= 25)
                            {
                                this._ProductTagFinal +=
                                    $"A{rowMarginLeft},{rowMarginTop},0,1,{this.FontSize},{this.FontSize},N,\"{UtilsService.SimpleEscapeText(product.Name)}\"\r\n";
                            }
                            else
                            {
                                this._ProductTagFinal +=
                                    $"A{rowMarginLeft},{rowMarginTop},0,1,{this.FontSize},{this.FontSize},N,\"{UtilsService.SimpleEscapeText(product.Name.Substring(0, 25))}\"\r\n";

                                if ((this.PrintHeight - rowMarginTop - nameOrCodeHeight) > nameOrCodeHeight)
                                {
                                    rowMarginTop += nameOrCodeHeight;

                                    // The second line holds the rest of the name from character
                                    // 25, however long it is.
                                    this._ProductTagFinal +=
                                        $"A{rowMarginLeft},{rowMarginTop},0,1,{this.FontSize},{this.FontSize},N,\"{UtilsService.SimpleEscapeText(product.Name.Substring(25, product.Name.Length - 25))}\"\r\n";
                                }
                            }
                        }

                        // One final step after the last name line written, whether the name took
                        // one line or more.
                        rowMarginTop += nameOrCodeHeight;
                    }

                    // The price uses its own height for both the room check and the step, and has
                    // no text prefix on this path.
                    if (this.Tag.ShowPrice && (this.PrintHeight - rowMarginTop) > priceHeight)
                    {
                        //Escreve o preço
                        this._ProductTagFinal +=
                            $"A{rowMarginLeft},{rowMarginTop},0,1,{this.PriceSize},{this.PriceSize},N,\"{product.Price.ToString("C2", culture)}\"\r\n";

                        rowMarginTop += priceHeight;
                    }

                    if (this.Tag.ShowBrand && (this.PrintHeight - rowMarginTop) > nameOrCodeHeight)
                    {
                        //Escreve a marca
                        this._ProductTagFinal +=
                            $"A{rowMarginLeft},{rowMarginTop},0,1,{this.FontSize},{this.FontSize},N,\"Marca: {UtilsService.SimpleEscapeText(product.Brand)}\"\r\n";

                        rowMarginTop += nameOrCodeHeight;
                    }

                    if (this.Tag.ShowLot && (this.PrintHeight - rowMarginTop) > nameOrCodeHeight)
                    {
                        //Escreve o lote
                        this._ProductTagFinal +=
                            $"A{rowMarginLeft},{rowMarginTop},0,1,{this.FontSize},{this.FontSize},N,\"Lote: {UtilsService.SimpleEscapeText(product.Lot)}\"\r\n";

                        rowMarginTop += nameOrCodeHeight;
                    }

                    if (this.Tag.ShowSerial && (this.PrintHeight - rowMarginTop) > nameOrCodeHeight)
                    {
                        //Escreve o Serial
                        this._ProductTagFinal +=
                            $"A{rowMarginLeft},{rowMarginTop},0,1,{this.FontSize},{this.FontSize},N,\"Serie: {product.Serial}\"\r\n";

                        rowMarginTop += nameOrCodeHeight;
                    }

                    // Row complete: same sequence as the PPLA path, with rectangle records in
                    // place of the box records.
                    if (itemCounter > itensPerRow)
                    {
                        itemCounter = 1;
                        
                        if (this.Tag.ShowBorder)
                        {
                            borderX = this.MarginLeftBorda;
                            borderY = borderTop;

                            // Each box runs from (borderX, borderTop) to 8 less than the box width
                            // and 16 less than its height. Example: MarginLeftBorda 16 and
                            // PrintWidthBorda 256 give a first box from X 16 to 264, and the next
                            // box starts at 16 + 256 + gap + 4.
                            borderY2 = borderY + this.PrintHeightBorda - 16;

                            borderX2 = borderX + this.PrintWidthBorda - 8;

                            for (int j = 0; j < itensPerRow; j++)
                            {
                                this._ProductTagFinal +=
                                    $"X{borderX},{borderY},3,{borderX2},{borderY2}\r\n";

                                borderX += this.PrintWidthBorda + this.HorizontalSpace + 4;

                                borderX2 = borderX + this.PrintWidthBorda - 8;
                            }
                        }

                        this.PrintPPLB();
                        
                        this._ProductTagFinal = this._ProductTagTemplatePPLBStart
                                                    .Replace("<PrintHeight>", this.PrintHeight.ToString())
                                                    .Replace("<VerticalSpace>", this.VerticalSpace.ToString())
                                                    .Replace("<PrintWidth>", this.PrintWidth.ToString());

                        execute = true;
                    }
                }
            }

            // Sends a partial or empty final row, as in the PPLA path.
            if (!execute)
            {
                if (this.Tag.ShowBorder)
                {
                    borderX = this.MarginLeftBorda;
                    borderY = borderTop;

                    borderY2 = borderY + this.PrintHeightBorda - 16;

                    borderX2 = borderX + this.PrintWidthBorda - 8;

                    for (int j = 0; j < itensPerRow; j++)
                    {
                        this._ProductTagFinal +=
                            $"X{borderX},{borderY},3,{borderX2},{borderY2}\r\n";

                        borderX += this.PrintWidthBorda + this.HorizontalSpace + 4;

                        borderX2 = borderX + this.PrintWidthBorda - 8;
                    }
                }

                this.PrintPPLB();
            }
        }

        /// <summary>
        /// Same delivery as PrintPPLA, differing only in the end block appended to the buffer.
        /// </summary>
        private void PrintPPLB()
        {
            this._ProductTagFinal += this._ProductTagTemplatePPLBEnd;

            string pplString = this._ProductTagFinal ?? "";

            string path = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + ".prn";

            PrintConfiguration config = ConfigurationService.Get();

            var query = $"SELECT * FROM Win32_Printer WHERE Name = '{config.TagPrinterName.Replace("\\", "\\\\").Replace("'", "\\'")}'";

            using var searcher = new ManagementObjectSearcher(query);
            var objPrinter = searcher.Get().Cast<ManagementObject>().ElementAt(0);

            var shared = bool.Parse(objPrinter.Properties["Shared"].Value?.ToString() ?? "false");

            if (!shared)
            {
                objPrinter.Properties["Shared"].Value = true;
                objPrinter.Properties["ShareName"].Value =
                    config.TagPrinterName.Replace(" ", string.Empty);

                objPrinter.Put();
            }

            var prnRemoteName = objPrinter.Properties["ShareName"].Value;

            var serverName = objPrinter.Properties["ServerName"].Value?.ToString() ?? "\\\\localhost";

            var arguments = $@"/C type ""{path}"" >> {serverName}\""{prnRemoteName}""";

            System.IO.File.WriteAllText(path, pplString);

            try
            {
                using var printProcess = System.Diagnostics.Process.Start("CMD.exe", arguments);

                printProcess.WaitForExit();
            }
            finally
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        /// <returns>Whether tags are left for another page.</returns>
        private bool Print(Graphics graphics)
        {
            //Convert CM to PX
            this.PaperWidth = UnitConversionService.CmToPx(this.Tag.Pattern.PaperWidth);
            // Runs once per page from the PrintPage handler. It walks every label copy in order,
            // skips the first _PrintedTags already drawn, and lays labels out top-down in pixel
            // rows, stopping at the first row start that does not fit. Sizes are recomputed on
            // every call, so each page uses the same layout.
            this.PaperHeight = UnitConversionService.CmToPx(this.Tag.Pattern.PaperHeight);
            this.PrintWidth = UnitConversionService.CmToPx(this.Tag.Pattern.Width);
            this.PrintHeight = UnitConversionService.CmToPx(this.Tag.Pattern.Height);
            this.EANHeight = UnitConversionService.CmToPx(this.Tag.Pattern.HeightEAN);

            this.HorizontalSpace = UnitConversionService.CmToPx(this.Tag.Pattern.HorizontalSpace);
            this.VerticalSpace = UnitConversionService.CmToPx(this.Tag.Pattern.VerticalSpace);

            // A border inset of 5 pixels, matching the 5 taken off when the border box is drawn.
            this.MarginTop = UnitConversionService.CmToPx(this.Tag.Pattern.MarginTop) +
                             (this.Tag.ShowBorder ? 5 : 0);

            this.MarginLeft = UnitConversionService.CmToPx(this.Tag.Pattern.MarginLeft) +
                              (this.Tag.ShowBorder ? 5 : 0);

            // Dashed pen for the cut line drawn after the last label.
            using var pen = new Pen(Color.Black, 1) { DashPattern = new[] { 2.0f, 2.0f } };
            using var font = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
            using var variableStringFont = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Regular);
            using var variableValueFont = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Bold);
            // Centre alignment, so each text is drawn around borderX + centerX, the middle of its
            // label.
            using var variableFormat = new StringFormat
            {
                Alignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisWord
            };
            // Columns per row; 0 when the label is wider than the paper, in which case each label
            // forms its own row.
            var itensPerRow = this.PaperWidth / this.PrintWidth;
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Running Y for the page; it restarts at the top margin on every page, because the
            // locals are rebuilt on each call.
            var marginTopOffset = this.MarginTop; //Margem de Cima
            // Fixed 10-pixel step, used both as the text line height and as the margin in the room
            // checks.
            var barcodeNumberOffset = 10;
            var centerX = this.PrintWidth / 2;
            // Bottom of the current row: a text field starts only while the next line stays above
            // it, and the limit grows by one row height plus the gap at each row end.
            var rowLimit = this.PrintHeight + this.MarginTop;
            // Labels drawn on this page; added to _PrintedTags when the page ends early.
            var counter = 0;
            var itemCounter = 1;
            var borderX = 0;
            // Top of the label just drawn, so later labels in the same row start at the same Y.
            var lineTopOnLastItem = 0;
            // Position of the current copy across all products, compared with _PrintedTags to
            // resume where the previous page stopped.
            var tagIndex = 0;

            foreach (var product in this.Tag.Products)
            {
                for (var i = 0; i < product.Amount; i++)
                {
                    //Tags printed on the pages before
                    if (tagIndex++ < this._PrintedTags)
                    {
                        continue;
                    }

                    // New row. The page break check runs only from the second row of a page on, so
                    // every page gets at least one row even when a row is taller than the paper.
                    // Example: PaperHeight 1000, a row bottom at 900, gap 10 and label 100 give
                    // 1010 > 1000, so the page ends here.
                    if (itemCounter == 1)
                    {
                        borderX = this.MarginLeft;

                        if (counter > 0)
                        {
                            //The row does not fit on this page: the next page starts with it
                            if (marginTopOffset + this.VerticalSpace + this.PrintHeight > this.PaperHeight)
                            {
                                // tagIndex already counted the current copy but it was not drawn,
                                // so the next page skips exactly the drawn ones and starts with
                                // it.
                                this._PrintedTags += counter;
                                return true;
                            }

                            marginTopOffset += this.VerticalSpace;
                        }
                    }
                    else if (itensPerRow > 1 && itemCounter <= itensPerRow)
                    {
                        // Next column: X advances by one label plus the gap, and Y returns to the
                        // row's top.
                        borderX += this.PrintWidth + this.HorizontalSpace;

                        marginTopOffset = lineTopOnLastItem;
                    }

                    counter++;
                    itemCounter++;

                    lineTopOnLastItem = marginTopOffset;

                    var initMarginTopOffset = marginTopOffset;

                    // Barcode height: HeightEAN when it is positive and below the label height,
                    // otherwise two thirds of the label height, and never under 38. Example: a
                    // label height of 120 with no EAN height gives 80.
                    var barcodeHeight = this.EANHeight > 0 && this.EANHeight < this.PrintHeight
                        ? this.EANHeight
                        : (int) (this.PrintHeight / 1.5);

                    //Min Barcode Height
                    if (barcodeHeight < 38)
                    {
                        barcodeHeight = 38;
                    }

                    //Print Barcode
                    if (this.Tag.ShowBarcode)
                    {
                        using Bitmap ean13 = BarcodeService.GenerateEan13Img(product.Barcode);

                        // The bottom sixth of the generated bitmap's height is painted white after
                        // drawing, and the offset moves back up over it, so the digits drawn next
                        // (if shown) sit in that strip.
                        var eanNumbersHeight = ean13.Height / 6;

                        // With no text fields the barcode alone fills the label: HeightEAN if it
                        // is valid, otherwise 90 percent of the label height, and the 38 minimum
                        // no longer applies. Example: a label height of 100 gives 90.
                        if (!this.Tag.ShowCode && !this.Tag.ShowName && !this.Tag.ShowPrice && !this.Tag.ShowBrand && !this.Tag.ShowLot && !this.Tag.ShowSerial)
                        {
                            barcodeHeight = this.EANHeight > 0 && this.EANHeight < this.PrintHeight
                                ? this.EANHeight
                                : (int) Math.Round(this.PrintHeight * 0.9);

                            // Drawn starting 8 percent of the bitmap width left of the label edge
                            // and 5 percent wider than the label.
                            graphics.DrawImage(ean13,
                                (borderX - (int) (ean13.Width * 0.08)), marginTopOffset,
                                this.PrintWidth + (int) (this.PrintWidth * 0.05), barcodeHeight);

                            marginTopOffset += barcodeHeight;

                            graphics.FillRectangle(Brushes.White,
                                borderX - (int) (ean13.Width * 0.08),
                                marginTopOffset - eanNumbersHeight,
                                this.PrintWidth + (int) (ean13.Width * 0.05), eanNumbersHeight);

                            marginTopOffset -= eanNumbersHeight;
                        }
                        else
                        {
                            graphics.DrawImage(ean13,
                                (borderX - (int) (ean13.Width * 0.08)), marginTopOffset,
                                this.PrintWidth + (int) (this.PrintWidth * 0.05), barcodeHeight);

                            marginTopOffset += barcodeHeight;

                            graphics.FillRectangle(Brushes.White,
                                borderX - (int) (ean13.Width * 0.08),
                                marginTopOffset - eanNumbersHeight,
                                this.PrintWidth + (int) (ean13.Width * 0.05), eanNumbersHeight);

                            marginTopOffset -= eanNumbersHeight;
                        }
                    }

                    // The digits are drawn whenever ShowBarcodeNumber is set, even without a
                    // barcode, and without the row limit check.
                    if (this.Tag.ShowBarcodeNumber)
                    {
                        graphics.DrawString(product.Barcode ?? "",
                            font,
                            Brushes.Black, borderX + centerX, marginTopOffset, variableFormat);

                        marginTopOffset += barcodeNumberOffset;
                    }

                    //Print Code
                    if (this.Tag.ShowCode && (marginTopOffset + barcodeNumberOffset) < rowLimit)
                    {
                        graphics.DrawString($"Código: {product.Code}", font, Brushes.Black,
                            borderX + centerX, marginTopOffset, variableFormat);

                        marginTopOffset += barcodeNumberOffset;
                    }

                    //Print Name
                    if (this.Tag.ShowName && (marginTopOffset + barcodeNumberOffset) < rowLimit)
                    {
                        var height = 0;

                        // UtilsService.BreakLine returns the text to draw and reports a height
                        // through its ref argument, which is added to the usual step; it is given
                        // font, while the name is drawn in variableStringFont.
                        var nameResult = UtilsService.BreakLine(graphics, product.Name, font, this.PrintWidth, 10, ref height);

                        graphics.DrawString(nameResult, variableStringFont, Brushes.Black,
                            borderX + centerX, marginTopOffset, variableFormat);

                        marginTopOffset += barcodeNumberOffset + height;
                    }

                    //Print Price
                    if (this.Tag.ShowPrice && (marginTopOffset + barcodeNumberOffset) < rowLimit)
                    {
                        // Price in bold, formatted as currency in the thread's culture.
                        graphics.DrawString($"Valor: {product.Price.ToString("C2", culture)}",
                            variableValueFont,
                            Brushes.Black, borderX + centerX, marginTopOffset, variableFormat);

                        marginTopOffset += barcodeNumberOffset;
                    }

                    //Print Brand
                    if (this.Tag.ShowBrand && (marginTopOffset + barcodeNumberOffset) < rowLimit)
                    {
                        graphics.DrawString($"Marca: {product.Brand}", font, Brushes.Black,
                            borderX + centerX, marginTopOffset, variableFormat);

                        marginTopOffset += barcodeNumberOffset;
                    }

                    //Print Lot
                    if (this.Tag.ShowLot && (marginTopOffset + barcodeNumberOffset) < rowLimit)
                    {
                        graphics.DrawString($"Lote: {product.Lot}", font, Brushes.Black,
                            borderX + centerX, marginTopOffset, variableFormat);

                        marginTopOffset += barcodeNumberOffset;
                    }

                    //Print Serial
                    if (this.Tag.ShowSerial && (marginTopOffset + barcodeNumberOffset) < rowLimit)
                    {
                        graphics.DrawString($"Serie: {product.Serial}", font, Brushes.Black,
                            borderX + centerX, marginTopOffset, variableFormat);

                        marginTopOffset += barcodeNumberOffset;
                    }

                    // The border starts 5 above the label's first line and reaches its last line,
                    // stretched to the full label height when the content is shorter. Example: top
                    // 15, content ending at 75 and PrintHeight 100 move the bottom to 115.
                    if (this.Tag.ShowBorder)
                    {
                        var top = initMarginTopOffset - 5;
                        var bottom = marginTopOffset;

                        var itemHeight = bottom - top;

                        if (itemHeight < this.PrintHeight)
                        {
                            bottom += this.PrintHeight - itemHeight;
                        }

                        // DrawBorder is an extension on Graphics that takes two corner points; X
                        // runs from 5 left of the label to its right edge.
                        graphics.DrawBorder(Color.Black, 1, new Point(borderX - 5, top),
                            new Point(borderX + this.PrintWidth, bottom));
                    }

                    //Defines new row
                    if (itemCounter > itensPerRow)
                    {
                        // itemCounter - 1 equals the column count here, so item is the number of
                        // full rows drawn on this page, and the offset jumps to that row's bottom:
                        // MarginTop + item × PrintHeight + (item - 1) × VerticalSpace. Example:
                        // MarginTop 20, label 100 and gap 10 after two rows give 20 + 200 + 10 =
                        // 230.
                        var item = counter / (itemCounter - 1);

                        var addMargin = item == 1
                            ? this.PrintHeight + this.MarginTop - marginTopOffset
                            : this.MarginTop + (item * this.PrintHeight) +
                              ((item - 1) * this.VerticalSpace) - marginTopOffset;

                        marginTopOffset += addMargin;

                        itemCounter = 1;
                        // The next row's limit lies one label height plus the gap further down.
                        rowLimit += this.PrintHeight + this.VerticalSpace;
                    }
                }
            }

            graphics.DrawLine(pen, this.MarginLeft, marginTopOffset + 10, this.PrintWidth + this.MarginLeft,
                marginTopOffset + 10);
            // Resetting lets a later print on this instance start again from the first label.
            this._PrintedTags = 0;
            return false;
        }

        /// <summary>
        /// Fetches the tag from the ERP API by user id and tag id; both ids go into the query
        /// string as given, without URL encoding.
        /// </summary>
        private ProductTagResponse GetTag()
        {
            var api = new ApiService();

            var response = api.Get<ProductTagResponse>(
                $"{AppSettingsService.NovaApiV2Url}PrintProductTag/GetProductTag" +
                $"?userId={this.UserId}&entityId={this.TagId}");

            return response;
        }
    }
}

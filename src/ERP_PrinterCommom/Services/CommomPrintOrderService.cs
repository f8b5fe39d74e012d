/*
 * Draws sales documents on a single printed page with System.Drawing: NFC-e receipts in two paper
 * widths, SAT CF-e extracts, sales receipts, budgets and exchange coupons. A subclass supplies
 * every piece of data through the abstract getters. Print reads the configuration and chooses a
 * layout through PrintDocument. The chosen layout fetches its data only when the printer raises
 * PrintPage. Each layout draws from top to bottom, adding a running vertical offset to fixed base
 * coordinates, so an optional or wrapped section pushes everything below it down. Four of the six
 * layouts end by appending the TEF receipt text through PrintSitefData.
 */
using ERP_PrinterCommom.Enums;
using ERP_PrinterCommom.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace ERP_PrinterCommom.Services
{
    /// <summary>
    /// Base class for a printing service; a concrete subclass decides where the fiscal data, images
    /// and printer settings come from, and this class only lays them out. Every layout fetches its
    /// data inside the print callback, so the getters run while PrintDocument.Print is executing,
    /// not when Print is entered.
    /// </summary>
    public abstract class CommomPrintOrderService
    {
        // Abstract methods - responsibility of the implementation
        public abstract NfceResponse GetNfceToPrint();
        public abstract SaleResponse GetSaleToPrint();
        public abstract CfeResponse GetCfeToPrint();
        /// <summary>
        /// A null result, or null ViaCliente and ViaOperador lists, simply prints no TEF section,
        /// because PrintSitefData tests them with null-conditional Any checks.
        /// </summary>
        public abstract SaleSitefResponse GetSaleSitef();
        /// <summary>
        /// Image getters return encoded image bytes, which the layouts decode with
        /// Image.FromStream; a null or empty array skips that image.
        /// </summary>
        public abstract byte[] GetCompanyLogo();
        public abstract byte[] GetQrcode();
        public abstract byte[] GetBarcode();
        /// <summary>
        /// Called once per Print; PrinterName selects the device, and PrintSize picks the 58 mm
        /// NFC-e layout only when it equals the exact text "58 mm".
        /// </summary>
        public abstract PrintConfiguration GetConfiguration();
        /// <summary>
        /// Read only by the sales receipt; a null or empty list omits the installment table.
        /// </summary>
        public abstract List<EntriesResponse> GetEntries();

        /// <summary>
        /// Prints one document of the requested type synchronously. The PrintDocument is disposed
        /// by the using declaration after Print returns.
        /// </summary>
        public void Print (InvokeType type)
        {
            using PrintDocument doc = new PrintDocument();
            // Configuration is read before the handler is built, because PrintDocument uses it to
            // choose between the two NFC-e widths.
            var config = GetConfiguration();
            // The Action returned by PrintDocument is turned into a PrintPageEventHandler through
            // its Invoke method group. The handler must be attached before doc.Print, which raises
            // PrintPage.
            doc.PrintPage += new PrintPageEventHandler(PrintDocument(config, type).Invoke);

            doc.PrinterSettings.PrinterName = config.PrinterName;
            // Zero margins let the layouts' absolute coordinates start at the physical page edge
            // instead of inside a default margin.
            doc.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            // Keeps the printer's default paper width but sets the height to 5000 hundredths of an
            // inch, about 50 inches. A receipt of any normal length then fits on the single page
            // the handler draws, since HasMorePages is never set and only one page is produced.
            doc.DefaultPageSettings.PaperSize = new PaperSize("Custom", doc.DefaultPageSettings.PaperSize.Width, 5000);
            doc.Print();
        }

        /// <summary>
        /// Maps the invoke type to a layout method and wraps it as a PrintPage callback that passes
        /// only the page Graphics on. The explicit types SalesReceipt, Cfe, SimpleBudget and
        /// ExchangeCoupon are checked first. Any other type falls through to NFC-e, whose width
        /// depends on config.PrintSize.
        /// </summary>
        private Action<object, PrintPageEventArgs> PrintDocument(PrintConfiguration config, InvokeType type)
        {
            Action<System.Drawing.Graphics> printAction;

            // Use type or order type and size 58 mm or 80 mm                               
            if (type == InvokeType.SalesReceipt)
                printAction = PrintSalesReceipt;

            else if (type == InvokeType.Cfe)
                printAction = PrintCfe;

            else if (type == InvokeType.SimpleBudget)
                printAction = PrintBudget;

            else if (type == InvokeType.ExchangeCoupon)
                printAction = PrintExchangeCoupon;

            else if (config.PrintSize == "58 mm")
                printAction = PrintNfce58;

            else
                printAction = PrintNfce80;

            // The lambda captures printAction, so the layout is fixed when Print builds the
            // handler, and sender and the other event data are ignored.
            return (sender, args) =>
            {
                printAction(args.Graphics);
            };
        }

        /// <summary>
        /// Lays out an NFC-e auxiliary document for 80 mm paper. It draws a header with logo and
        /// issuer data, an item table, totals and payments, additional information wrapped at 55
        /// characters, the access key, consumer data, a QR code, the protocol, tax approximations
        /// and the TEF receipts. The running value height starts at 0 and is added to every y
        /// coordinate below the table header, so each item row, payment or wrapped line moves the
        /// remaining sections down.
        /// </summary>
        private void PrintNfce80(Graphics graphics)
        {
            var nfce = GetNfceToPrint();
            // The TEF data is fetched up front here, but only used at the very end by
            // PrintSitefData.
            SaleSitefResponse sitefData = GetSaleSitef();

            // regular and regular6 are both 6 point and differ only in weight; regular5 is the
            // smaller 5 point font used for fine print.
            var regular = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Regular);
            var regular5 = new Font(FontFamily.GenericSansSerif, 5, FontStyle.Regular);
            var regular6 = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Bold);

            // Dash pattern 2 on and 2 off, used for every rule and column divider in this layout.
            var blackPen = new Pen(Color.Black, 1)
            {
                DashPattern = new float[] { 2, 2 }
            };

            // Center alignment is applied around the x coordinate given to DrawString, so centered
            // text is drawn at horizontalCenterPosition.
            var centerStringFormat = new StringFormat() { Alignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisWord };
            var rightAlignment = new StringFormat() { Alignment = StringAlignment.Far };
            var leftAlignment = new StringFormat { Alignment = StringAlignment.Near };

            // When AmbienteDeEnvio is "2", a rotated grey "SEM VALOR FISCAL" watermark is drawn
            // before everything else, so the receipt text is painted over it.
            if (nfce.AmbienteDeEnvio == "2")
            {
                // The rotation is applied first and the translation appended after it. The
                // transform must be reset before drawing anything else, or all following text
                // would be rotated too.
                graphics.RotateTransform(-55);
                graphics.TranslateTransform(-85, 200, MatrixOrder.Append);
                graphics.DrawString("SEM VALOR FISCAL", new Font(FontFamily.GenericSansSerif, 25, FontStyle.Bold), Brushes.LightSlateGray, -85, 200);
                graphics.ResetTransform();
            }

            // 142 is half of 284, so centered text sits in the middle of the area whose right
            // edge, 284, is used for right-aligned amounts.
            var horizontalCenterPosition = 142;
            var finalPagHorizontal = 284;

            var image = GetCompanyLogo();
            // The logo is optional. When present it is scaled into a 60 by 60 box at the top left,
            // which is why the issuer text starts at x 70.
            if (image != null && image.Any())
            {
                using (var picture = Image.FromStream(new MemoryStream(image))) graphics.DrawImage(picture, 5, 5, 60, 60);
            }

            // The company name is uppercased before drawing; a null RazaoSocial would throw here.
            graphics.DrawString(nfce.Emitente.RazaoSocial.ToUpper(), regular6, Brushes.Black, 70, 10);

            graphics.DrawString($"CNPJ - {nfce.Emitente.Cnpj}", regular, Brushes.Black, 70, 20);
            graphics.DrawString($"Inscrição Estadual - {nfce.Emitente.InscricaoEstadual}", regular, Brushes.Black, 70, 30);
            int totalSize = 0;
            // The address is wrapped by UtilsService.BreakLine for a width of 210. The count
            // BreakLine writes to totalSize is not added to height, so the header lines below stay
            // at fixed positions.
            graphics.DrawString(UtilsService.BreakLine(graphics, $"{nfce.Emitente.Endereco.Logradouro}, {nfce.Emitente.Endereco.Numero} - {nfce.Emitente.Endereco.Bairro}, {nfce.Emitente.Endereco.Municipio}, {nfce.Emitente.Endereco.Uf?.ToUpper()} - CEP : {nfce.Emitente.Endereco.Cep}", regular, 210, 10, ref totalSize), regular, Brushes.Black, 70, 40);

            graphics.DrawString("DOCUMENTO AUXILIAR DA NOTA FISCAL DE CONSUMIDOR\nELETRÔNICA", regular6, Brushes.Black, horizontalCenterPosition, 75, centerStringFormat);
            graphics.DrawString("NÃO PERMITE APROVEITAMENTO DE CRÉDITO DE ICMS", regular, Brushes.Black, horizontalCenterPosition, 100, centerStringFormat);
            // The contingency notice also appears again above the QR code further down the page.
            graphics.DrawString(nfce.EmContingencia ? "EMITIDA EM CONTINGÊNCIA\nPendente de Autorização" : "EMISSÃO NORMAL", regular6, Brushes.Black, horizontalCenterPosition, 115, centerStringFormat);

            // Table header: the titles are at y 150, and short dashed dividers from 148 to 165
            // separate the columns at x 40, 125, 175, 200 and 230. The item rows reuse these same
            // x positions.
            graphics.DrawString("Código", regular6, Brushes.Black, 5, 150);
            graphics.DrawLine(blackPen, 40, 148, 40, 165);
            graphics.DrawString("Descrição", regular6, Brushes.Black, 45, 150);
            graphics.DrawLine(blackPen, 125, 148, 125, 165);
            graphics.DrawString("Vlr. Unit.", regular6, Brushes.Black, 130, 150);
            graphics.DrawLine(blackPen, 175, 148, 175, 165);
            graphics.DrawString("Un.", regular6, Brushes.Black, 180, 150);
            graphics.DrawLine(blackPen, 200, 148, 200, 165);
            graphics.DrawString("Qtd.", regular6, Brushes.Black, 205, 150);
            graphics.DrawLine(blackPen, 230, 148, 230, 165);
            graphics.DrawString("Vlr. Total", regular6, Brushes.Black, 235, 150);

            // height accumulates the vertical space taken by rows. sizeBreakLine receives from
            // BreakLine the extra space a wrapped code or description needs.
            var height = 0;
            var sizeBreakLine = 0;

            double totalItems = 0;
            foreach (var produto in nfce.Produtos)
            {
                // Each row starts 20 below the previous position. For the first item, height
                // becomes 20, so its top rule is at y 165 and its text at y 170.
                height += 20;
                totalItems += Convert.ToDouble(produto.Quantidade);

                graphics.DrawLine(blackPen, 5, 145 + height, 280, 145 + height);
                // The same counter is reset once per row and passed to both BreakLine calls, so
                // the code and the description wrapping add into one value for the row.
                sizeBreakLine = 0;
                graphics.DrawString(UtilsService.BreakLine(graphics, produto.ProdCod, regular, 30, 6, ref sizeBreakLine), regular, Brushes.Black, 5, 150 + height);
                graphics.DrawString(UtilsService.BreakLine(graphics, produto.ProdDesc, regular, 75, 6, ref sizeBreakLine), regular, Brushes.Black, 45, 150 + height);
                graphics.DrawString(produto.ValorUnitario, regular, Brushes.Black, 130, 150 + height);
                graphics.DrawString(produto.Unidade, regular, Brushes.Black, 180, 150 + height);
                graphics.DrawString(produto.Quantidade, regular, Brushes.Black, 205, 150 + height);
                graphics.DrawString(produto.ValorTotal, regular, Brushes.Black, 235, 150 + height);

                // The row dividers run from the row's top rule down to 170 + height +
                // sizeBreakLine, so they extend to the bottom of wrapped text.
                graphics.DrawLine(blackPen, 40, 145 + height, 40, 170 + height + sizeBreakLine);
                graphics.DrawLine(blackPen, 125, 145 + height, 125, 170 + height + sizeBreakLine);
                graphics.DrawLine(blackPen, 175, 145 + height, 175, 170 + height + sizeBreakLine);
                graphics.DrawLine(blackPen, 200, 145 + height, 200, 170 + height + sizeBreakLine);
                graphics.DrawLine(blackPen, 230, 145 + height, 230, 170 + height + sizeBreakLine);

                // After the row, height grows by the wrap space plus 7. An unwrapped row therefore
                // takes 27 in total (20 + 7); a row whose wrapping reported 12 takes 39.
                height += sizeBreakLine + 7;
            }


            // The totals block starts at base 180, which leaves room below the last row because
            // height already includes every row's advance.
            graphics.DrawString($"QTD. TOTAL DE ITENS", regular, Brushes.Black, 5, 180 + height);
            graphics.DrawString(totalItems.ToString(), regular, Brushes.Black, finalPagHorizontal, 180 + height, rightAlignment);

            graphics.DrawString($"VALOR TOTAL", regular, Brushes.Black, 5, 195 + height);
            // Totais values are printed as given, with "R$ " in front and no numeric formatting
            // here.
            graphics.DrawString($"R$ {nfce.Totais.ProdutosValor}", regular, Brushes.Black, finalPagHorizontal, 195 + height, rightAlignment);

            graphics.DrawString($"VALOR DESCONTO", regular, Brushes.Black, 5, 210 + height);
            graphics.DrawString($"R$ {nfce.Totais.ItensDescontoValor}", regular, Brushes.Black, finalPagHorizontal, 210 + height, rightAlignment);

            // Only the amount due uses the bold font, to set it apart from the other totals.
            graphics.DrawString($"VALOR A PAGAR", regular6, Brushes.Black, 5, 225 + height);
            graphics.DrawString($"R$ {nfce.Totais.ValorFinalAPagar}", regular6, Brushes.Black, finalPagHorizontal, 225 + height, rightAlignment);

            graphics.DrawString($"FORMA DE PAGAMENTO", regular, Brushes.Black, 5, 240 + height);
            graphics.DrawString($"VALOR PAGO", regular, Brushes.Black, finalPagHorizontal, 240 + height, rightAlignment);
            // Each payment line uses the same base 255 and then adds 15 to height, so payments
            // stack at 255, 270, 285 and so on from the current height.
            foreach (var pagamento in nfce.Fatura.Pagamentos)
            {
                graphics.DrawString($"{pagamento.TipoTextoDescricao}", regular, Brushes.Black, 5, 255 + height);
                graphics.DrawString($"R$ {pagamento.Valor}", regular, Brushes.Black, finalPagHorizontal, 255 + height, rightAlignment);
                height += 15;
            }

            // The change row is printed for every Versao except "2.00" and "3.10". It continues
            // the payment stack at the same base 255.
            if (nfce.Versao != "2.00" && nfce.Versao != "3.10")
            {
                graphics.DrawString($"TROCO R$", regular, Brushes.Black, 5, 255 + height);
                graphics.DrawString($"R$ {nfce.Fatura.ValorTroco}", regular, Brushes.Black, finalPagHorizontal, 255 + height, rightAlignment);
                height += 15;
            }

            // Additional information is printed as free text after the tax approximation phrases
            // are removed, because those values are printed separately in the "Trib aprox." line
            // near the bottom.
            if (!string.IsNullOrEmpty(nfce.Info.InformacoesAdicionais))
            {
                // The lazy (.*?) removes the shortest span from "Trib aprox " up to the next "
                // IBPT". For example, "Obs A Trib aprox R$ 1,00 IBPT fim" becomes "Obs A  fim".
                // Without RegexOptions.Singleline the match cannot cross a newline.
                string pattern = @"Trib aprox (.*?) IBPT";
                var info = Regex.Replace(nfce.Info.InformacoesAdicionais, pattern, string.Empty);
                pattern = @"Val Aprox Tributos (.*?) IBPT";
                info = Regex.Replace(info, pattern, string.Empty);
                // If the text was made up only of removed phrases, nothing is printed and height
                // is not changed.
                if (!string.IsNullOrEmpty(info))
                {
                    height += 10;
                    // "<br/>" marks a paragraph break. It is mapped to '|' and split on, so each
                    // paragraph starts on a new line.
                    foreach (var paragraph in info.Replace("<br/>", "|").Split('|'))
                    {
                        // Greedy word wrap: totalchar counts the characters already in textFinal,
                        // including the single spaces between words.
                        int totalchar = 0;
                        string textFinal = string.Empty;
                        for (int i = 0; i < paragraph.Split(' ').ToList().Count(); i++)
                        {
                            string word = paragraph.Split(' ')[i];
                            // A word is appended if the line is empty or the new length stays
                            // under 55. A word longer than 55 is still accepted on an empty line,
                            // so the loop cannot stall. For example, with 50 characters held, a
                            // 4-letter word is refused because 50 + 4 + 1 is compared as 50 + 4 =
                            // 54 < 55, which passes; a 5-letter word gives 55, which fails.
                            if (totalchar == 0 || totalchar + word.Length < 55)
                            {
                                textFinal += totalchar == 0 ? word : " " + word;
                                totalchar += totalchar == 0 ? word.Length : word.Length + 1;
                            }
                            else
                            {
                                // When a word does not fit, the current line is drawn and cleared,
                                // and i is stepped back so the loop reads the same word again at
                                // the start of the new line.
                                graphics.DrawString(textFinal, regular, Brushes.Black, 5, 255 + height, leftAlignment);
                                height += 12;
                                textFinal = "";
                                totalchar = 0;
                                i--;
                            }
                            // After the last word is handled, the rest of the line is drawn. If
                            // the last word triggered a flush, i was decremented, so this only
                            // fires on the pass that appends it. An empty paragraph yields one
                            // empty word, so it still draws a blank line and advances 12.
                            if (paragraph.Split(' ').Count() - 1 == i)
                            {
                                graphics.DrawString(textFinal, regular, Brushes.Black, 5, 255 + height, leftAlignment);
                                height += 12;
                            }
                        }
                    }
                }
            }

            // Reset so only the URL wrapping below is counted in sizeBreakLine.
            sizeBreakLine = 0;

            graphics.DrawString($"NFC-e Número {nfce.NumeroNfe} Série {nfce.SerieNfe} Emissão em {nfce.DataNfe:dd/MM/yyyy HH:mm:ss}", regular, Brushes.Black, horizontalCenterPosition, 265 + height, centerStringFormat);
            // The consultation URL is wrapped to the full 280 width, and its wrap count moves the
            // access key label and value down.
            graphics.DrawString(UtilsService.BreakLine(graphics, $"Consulte pela Chave de Acesso em {nfce.UrlConsulta}", regular, 280, 10, ref sizeBreakLine), regular, Brushes.Black, horizontalCenterPosition, 275 + height, centerStringFormat);
            height += sizeBreakLine;
            graphics.DrawString("CHAVE DE ACESSO", regular, Brushes.Black, horizontalCenterPosition, 290 + height, centerStringFormat);
            graphics.DrawString(nfce.NfeId, regular, Brushes.Black, horizontalCenterPosition, 300 + height, centerStringFormat);

            // Without a consumer, one fixed line is printed and height is not changed. With a
            // consumer, each wrapped line adds its own wrap count, and the 30 added after the
            // branch covers the fixed spacing of the consumer lines.
            if (nfce.Consumidor == null)
            {
                graphics.DrawString("CONSUMIDOR NÃO IDENTIFICADO", regular, Brushes.Black, horizontalCenterPosition, 315 + height, centerStringFormat);
            }
            else
            {
                sizeBreakLine = 0;
                graphics.DrawString("CONSUMIDOR", regular, Brushes.Black, horizontalCenterPosition, 315 + height, centerStringFormat);
                graphics.DrawString(UtilsService.BreakLine(graphics, nfce.Consumidor.Cliente, regular, 280, 10, ref sizeBreakLine), regular, Brushes.Black, horizontalCenterPosition, 330 + height, centerStringFormat);
                height += sizeBreakLine;
                sizeBreakLine = 0;
                // The document line and name are printed in the 5 point font, which fits more text
                // in a line than the other consumer lines.
                graphics.DrawString(UtilsService.BreakLine(graphics, $"CNPJ/CPF/ID Estrangeiro - {nfce.Consumidor.Cnpj} {nfce.Consumidor.RazaoSocial}", regular5, 280, 10, ref sizeBreakLine), regular5, Brushes.Black, horizontalCenterPosition, 345 + height, centerStringFormat);
                height += sizeBreakLine;
                sizeBreakLine = 0;
                // The address line is optional. When printed it adds 15 plus its wrap count to
                // height; otherwise nothing is added.
                if (nfce.Consumidor.Endereco != null)
                {
                    graphics.DrawString(UtilsService.BreakLine(graphics, $"{nfce.Consumidor.Endereco.Logradouro}, {nfce.Consumidor.Endereco.Numero}, {nfce.Consumidor.Endereco.Bairro}, {nfce.Consumidor.Endereco.Municipio}/{nfce.Consumidor.Endereco.Uf?.ToUpper()} - {nfce.Consumidor.Endereco.Cep}", regular, 280, 10, ref sizeBreakLine), regular, Brushes.Black, horizontalCenterPosition, 360 + height, centerStringFormat);
                    height += 15;
                    height += sizeBreakLine;
                }
            }

            // Adds 30 for the consumer block only when one was printed. An anonymous consumer adds
            // nothing.
            height += nfce.Consumidor == null ? 0 : 30;
            // The contingency note takes the slot at base 335. The 30 added just after pushes the
            // QR caption below it; without contingency the caption takes that slot.
            if (nfce.EmContingencia)
            {
                graphics.DrawString("EMITIDA EM CONTINGÊNCIA\nPendente de Autorização", regular6, Brushes.Black, horizontalCenterPosition, 335 + height, centerStringFormat);
            }

            height += nfce.EmContingencia ? 30 : 0;
            graphics.DrawString($"Consulta via leitor de QR Code", regular, Brushes.Black, horizontalCenterPosition, 335 + height, centerStringFormat);
            // The QR image is drawn 120 by 120 at x 80, which centers it on 142 (80 + 60 = 140).
            // The protocol line at base 465 assumes this 120-high box starting at base 345.
            var qrCode = GetQrcode();
            if (qrCode != null && qrCode.Any())
            {
                using (var picture = Image.FromStream(new MemoryStream(qrCode))) graphics.DrawImage(picture, 80, 345 + height, 120, 120);
            }

            // Protocol number and status time share one centered line in the small font.
            graphics.DrawString($"Protocolo de Autorização: {nfce.NumeroProtocolo} {nfce.DataStatus:dd/MM/yyyy HH:mm:ss}", regular5, Brushes.Black, horizontalCenterPosition, 465 + height, centerStringFormat);

            // The tax line is printed only if at least one of the three approximate values is
            // positive, and it lists only the positive ones. For example, Federal 1.5, Estadual 0
            // and Municipal 0.3 yield the Federal and Municipal parts joined by ", ", each with
            // two decimals in the current culture.
            if (nfce.ValorMedioImpostos > 0 || nfce.ValorMedioImpostosEstaduais > 0 || nfce.ValorMedioImpostosMunicipais > 0)
            {
                var infoImpostos = new List<string>();
                if (nfce.ValorMedioImpostos > 0)
                    infoImpostos.Add($"R$ {nfce.ValorMedioImpostos.ToString("N2")} Federal");
                if (nfce.ValorMedioImpostosEstaduais > 0)
                    infoImpostos.Add($"R$ {nfce.ValorMedioImpostosEstaduais.ToString("N2")} Estadual");
                if (nfce.ValorMedioImpostosMunicipais > 0)
                    infoImpostos.Add($"R$ {nfce.ValorMedioImpostosMunicipais.ToString("N2")} Municipal");
                // Drawing the embedded newline puts "Fonte: IBPT" on a second line. The following
                // 15 added to height keeps the next item clear of it.
                graphics.DrawString($"Trib aprox.: {string.Join(", ", infoImpostos)}\nFonte: IBPT", regular5, Brushes.Black, horizontalCenterPosition, 475 + height, centerStringFormat);
                height += 15;
            }
            // This optional note uses the same base 475 as the tax line, so it relies on the 15
            // just added to sit below it.
            if (!string.IsNullOrEmpty(nfce.NotaPremiadaMs))
            {
                graphics.DrawString(nfce.NotaPremiadaMs, regular5, Brushes.Black, horizontalCenterPosition, 475 + height, centerStringFormat);
            }
            // Adds 10 only if the note was printed, so the footer moves down just when there is a
            // note.
            height += !string.IsNullOrEmpty(nfce.NotaPremiadaMs) ? 10 : 0;
            graphics.DrawString($"Emissor Fiscal ERP v5.55", regular5, Brushes.Black, horizontalCenterPosition, 480 + height, centerStringFormat);

            // TEF receipts begin 20 below the footer and use the width 280 for their separator
            // rules. Nothing is drawn after them, so their height is not needed back.
            PrintSitefData(graphics, sitefData, blackPen, regular, regular5, horizontalCenterPosition, centerStringFormat, 500 + height, 280);

            // Fonts are disposed by hand at the end; the pen and string formats created above are
            // left to the garbage collector.
            regular.Dispose();
            regular5.Dispose();
            regular6.Dispose();
        }

        /// <summary>
        /// Lays out the NFC-e document for 58 mm paper. It has the same sections and data as the 80
        /// mm layout, but a narrower page (203 wide, centered at 101), no logo, a centered header,
        /// smaller item text and wrapping at 40 characters. The TEF data is fetched at the end
        /// instead of the start.
        /// </summary>
        private void PrintNfce58(Graphics graphics)
        {
            var nfce = GetNfceToPrint();

            var regular = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Regular);
            var regular5 = new Font(FontFamily.GenericSansSerif, 5, FontStyle.Regular);
            var regular6 = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Bold);

            var blackPen = new Pen(Color.Black, 1)
            {
                DashPattern = new float[] { 2, 2 }
            };

            var centerStringFormat = new StringFormat() { Alignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisWord };
            var rightAlignment = new StringFormat() { Alignment = StringAlignment.Far };
            var leftAlignment = new StringFormat { Alignment = StringAlignment.Near };

            // The watermark uses a slightly smaller font and a different offset than the 80 mm
            // layout, to fit the narrower page. The transform is reset before the rest is drawn.
            if (nfce.AmbienteDeEnvio == "2")
            {
                graphics.RotateTransform(-55);
                graphics.TranslateTransform(-110, 200, MatrixOrder.Append);
                graphics.DrawString("SEM VALOR FISCAL", new Font(FontFamily.GenericSansSerif, 23, FontStyle.Bold), Brushes.LightSlateGray, -110, 200);
                graphics.ResetTransform();
            }

            // 101 is half of 203, rounded down, and 203 is the right edge used for right-aligned
            // values and row rules.
            var horizontalCenterPosition = 101;
            var finalPagHorizontal = 203;
            var height = 0;

            // Without a logo, all header lines are centered. The address is split over two lines
            // by an embedded newline instead of BreakLine.
            graphics.DrawString($"{nfce.Emitente.RazaoSocial.ToUpper()}", regular6, Brushes.Black, horizontalCenterPosition, 10, centerStringFormat);

            graphics.DrawString($"CNPJ - {nfce.Emitente.Cnpj}", regular, Brushes.Black, horizontalCenterPosition, 20, centerStringFormat);
            graphics.DrawString($"Inscrição Estadual - {nfce.Emitente.InscricaoEstadual}", regular, Brushes.Black, horizontalCenterPosition, 30, centerStringFormat);
            graphics.DrawString($"{nfce.Emitente.Endereco.Logradouro}, {nfce.Emitente.Endereco.Numero} - {nfce.Emitente.Endereco.Bairro}\n{nfce.Emitente.Endereco.Municipio}, {nfce.Emitente.Endereco.Uf?.ToUpper()} - CEP : {nfce.Emitente.Endereco.Cep}", regular, Brushes.Black, horizontalCenterPosition, 40, centerStringFormat);
            graphics.DrawString("DOCUMENTO AUXILIAR DA NOTA FISCAL\nDE CONSUMIDOR ELETRÔNICA", regular6, Brushes.Black, horizontalCenterPosition, 75, centerStringFormat);
            graphics.DrawString("NÃO PERMITE APROVEITAMENTO DE\nCRÉDITO DE ICMS", regular, Brushes.Black, horizontalCenterPosition, 100, centerStringFormat);
            graphics.DrawString(nfce.EmContingencia ? "EMITIDA EM CONTINGÊNCIA\nPendente de Autorização" : "EMISSÃO NORMAL", regular6, Brushes.Black, horizontalCenterPosition, 125, centerStringFormat);

            // The contingency header text takes two lines here, so the table header moves down by
            // 10 when it is shown.
            if (nfce.EmContingencia)
                height += 10;

            // Header cells with two-line titles start at y 150, and one-line titles at 155. The
            // dividers span 148 to 175 to cover both.
            graphics.DrawString("Cód.", regular6, Brushes.Black, 5, 155 + height);
            graphics.DrawLine(blackPen, 35, 148 + height, 35, 175 + height);
            graphics.DrawString("Descrição", regular6, Brushes.Black, 36, 155 + height);
            graphics.DrawLine(blackPen, 95, 148 + height, 95, 175 + height);
            graphics.DrawString("Vlr.\nUnit.", regular6, Brushes.Black, 96, 150 + height);
            graphics.DrawLine(blackPen, 125, 148 + height, 125, 175 + height);
            graphics.DrawString("Un.", regular6, Brushes.Black, 126, 155 + height);
            graphics.DrawLine(blackPen, 145, 148 + height, 145, 175 + height);
            graphics.DrawString("Qtd.", regular6, Brushes.Black, 146, 155 + height);
            graphics.DrawLine(blackPen, 165, 148 + height, 165, 175 + height);
            graphics.DrawString("Vlr.\nTotal", regular6, Brushes.Black, 166, 150 + height);

            // The extra 10 makes room for the two-line column titles before the first row.
            height += 10;
            var sizeBreakLine = 0;
            double totalItems = 0;
            // Same row scheme as the 80 mm layout: 20 before each row plus the wrap space after.
            // There is no extra 7, so an unwrapped row here takes exactly 20.
            foreach (var produto in nfce.Produtos)
            {
                height += 20;
                totalItems += Convert.ToDouble(produto.Quantidade);

                graphics.DrawLine(blackPen, 5, 145 + height, 203, 145 + height);

                sizeBreakLine = 0;
                // Code and description use the 5 point font with narrower wrap widths (27 and 60),
                // sharing one sizeBreakLine per row.
                graphics.DrawString(UtilsService.BreakLine(graphics, produto.ProdCod, regular5, 27, 6, ref sizeBreakLine), regular5, Brushes.Black, 5, 150 + height);
                graphics.DrawString(UtilsService.BreakLine(graphics, produto.ProdDesc, regular5, 60, 6, ref sizeBreakLine), regular5, Brushes.Black, 36, 150 + height);
                graphics.DrawString(produto.ValorUnitario, regular5, Brushes.Black, 96, 150 + height);
                graphics.DrawString(produto.Unidade, regular5, Brushes.Black, 126, 150 + height);
                graphics.DrawString(produto.Quantidade, regular5, Brushes.Black, 146, 150 + height);
                graphics.DrawString(produto.ValorTotal, regular5, Brushes.Black, 166, 150 + height);

                // Dividers end at 165 + height + sizeBreakLine, 5 shorter than in the 80 mm
                // layout, matching the smaller row.
                graphics.DrawLine(blackPen, 35, 145 + height, 35, 165 + height + sizeBreakLine);
                graphics.DrawLine(blackPen, 95, 145 + height, 95, 165 + height + sizeBreakLine);
                graphics.DrawLine(blackPen, 125, 145 + height, 125, 165 + height + sizeBreakLine);
                graphics.DrawLine(blackPen, 145, 145 + height, 145, 165 + height + sizeBreakLine);
                graphics.DrawLine(blackPen, 165, 145 + height, 165, 165 + height + sizeBreakLine);

                height += sizeBreakLine;
            }


            graphics.DrawString($"QTD. TOTAL DE ITENS", regular, Brushes.Black, 5, 180 + height);
            graphics.DrawString(totalItems.ToString(), regular, Brushes.Black, finalPagHorizontal, 180 + height, rightAlignment);

            graphics.DrawString($"VALOR TOTAL", regular, Brushes.Black, 5, 195 + height);
            graphics.DrawString($"R$ {nfce.Totais.ProdutosValor}", regular, Brushes.Black, finalPagHorizontal, 195 + height, rightAlignment);

            graphics.DrawString($"VALOR DESCONTO", regular, Brushes.Black, 5, 210 + height);
            graphics.DrawString($"R$ {nfce.Totais.ItensDescontoValor}", regular, Brushes.Black, finalPagHorizontal, 210 + height, rightAlignment);

            graphics.DrawString($"VALOR A PAGAR", regular6, Brushes.Black, 5, 225 + height);
            graphics.DrawString($"R$ {nfce.Totais.ValorFinalAPagar}", regular6, Brushes.Black, finalPagHorizontal, 225 + height, rightAlignment);

            graphics.DrawString($"FORMA DE PAGAMENTO", regular, Brushes.Black, 5, 240 + height);
            graphics.DrawString($"VALOR PAGO", regular, Brushes.Black, finalPagHorizontal, 240 + height, rightAlignment);
            // Payments stack exactly as in the 80 mm layout: each line at base 255 with 15 added
            // after it.
            foreach (var pagamento in nfce.Fatura.Pagamentos)
            {
                graphics.DrawString($"{pagamento.TipoTextoDescricao}", regular, Brushes.Black, 5, 255 + height);
                graphics.DrawString($"R$ {pagamento.Valor}", regular, Brushes.Black, finalPagHorizontal, 255 + height, rightAlignment);
                height += 15;
            }

            // Same version rule for the change row as the 80 mm layout, with the shorter label
            // "TROCO".
            if (nfce.Versao != "2.00" && nfce.Versao != "3.10")
            {
                graphics.DrawString($"TROCO", regular, Brushes.Black, 5, 255 + height);
                graphics.DrawString($"R$ {nfce.Fatura.ValorTroco}", regular, Brushes.Black, finalPagHorizontal, 255 + height, rightAlignment);
                height += 15;
            }

            // Tax approximation phrases are stripped with the same two patterns as in the 80 mm
            // layout, because the tax totals are printed later.
            if (!string.IsNullOrEmpty(nfce.Info.InformacoesAdicionais))
            {
                string pattern = @"Trib aprox (.*?) IBPT";
                var info = Regex.Replace(nfce.Info.InformacoesAdicionais, pattern, string.Empty);
                pattern = @"Val Aprox Tributos (.*?) IBPT";
                info = Regex.Replace(info, pattern, string.Empty);
                // Bare '|' characters are turned into "<br/>" here and back into '|' below, so
                // both markers split paragraphs in this layout.
                info = info.Replace("|", "<br/>");

                if (!string.IsNullOrEmpty(info))
                {
                    height += 10;

                    foreach (var paragraph in info.Replace("<br/>", "|").Split('|'))
                    {
                        int totalchar = 0;
                        string textFinal = string.Empty;
                        for (int i = 0; i < paragraph.Split(' ').ToList().Count(); i++)
                        {
                            string word = paragraph.Split(' ')[i];
                            // Same greedy wrap as the 80 mm layout with a limit of 40 characters.
                            // A word that does not fit flushes the line and is read again through
                            // i--, and an over-long word is still placed alone on an empty line.
                            if (totalchar == 0 || totalchar + word.Length < 40)
                            {
                                textFinal += totalchar == 0 ? word : " " + word;
                                totalchar += totalchar == 0 ? word.Length : word.Length + 1;
                            }
                            else
                            {
                                graphics.DrawString(textFinal, regular, Brushes.Black, 5, 255 + height, leftAlignment);
                                height += 12;
                                textFinal = "";
                                totalchar = 0;
                                i--;
                            }
                            if (paragraph.Split(' ').Count() - 1 == i)
                            {
                                graphics.DrawString(textFinal, regular, Brushes.Black, 5, 255 + height, leftAlignment);
                                height += 12;
                            }
                        }
                    }
                }
            }

            // The number and issue time are drawn on two lines through the newline, so 10 is added
            // after it. The consultation URL below does the same.
            graphics.DrawString($"NFC-e Número {nfce.NumeroNfe} Série {nfce.SerieNfe}\nEmissão em {nfce.DataNfe:dd/MM/yyyy HH:mm:ss}", regular, Brushes.Black, horizontalCenterPosition, 265 + height, centerStringFormat);
            height += 10;
            graphics.DrawString($"Consulte pela Chave de Acesso em\n{nfce.UrlConsulta}", regular, Brushes.Black, horizontalCenterPosition, 280 + height, centerStringFormat);
            height += 10;
            graphics.DrawString("CHAVE DE ACESSO", regular, Brushes.Black, horizontalCenterPosition, 295 + height, centerStringFormat);
            sizeBreakLine = 0;
            // The access key is wrapped for a width of 180 and its wrap count moves the consumer
            // block down.
            graphics.DrawString(UtilsService.BreakLine(graphics, nfce.NfeId, regular, 180, 10, ref sizeBreakLine), regular6, Brushes.Black, horizontalCenterPosition, 310 + height, centerStringFormat);
            height += sizeBreakLine;

            // Consumer handling mirrors the 80 mm layout but wraps to the full 203 width. After
            // the branch, 45 is added for a shown consumer instead of 30.
            if (nfce.Consumidor == null)
            {
                graphics.DrawString("CONSUMIDOR NÃO IDENTIFICADO", regular, Brushes.Black, horizontalCenterPosition, 325 + height, centerStringFormat);
            }
            else
            {
                sizeBreakLine = 0;
                graphics.DrawString("CONSUMIDOR", regular, Brushes.Black, horizontalCenterPosition, 325 + height, centerStringFormat);
                graphics.DrawString(UtilsService.BreakLine(graphics, nfce.Consumidor.Cliente, regular, 203, 10, ref sizeBreakLine), regular, Brushes.Black, horizontalCenterPosition, 340 + height, centerStringFormat);
                height += sizeBreakLine;
                sizeBreakLine = 0;
                graphics.DrawString(UtilsService.BreakLine(graphics, $"CNPJ/CPF/ID Estrangeiro - {nfce.Consumidor.Cnpj} {nfce.Consumidor.RazaoSocial}", regular, 203, 10, ref sizeBreakLine), regular, Brushes.Black, horizontalCenterPosition, 355 + height, centerStringFormat);
                height += sizeBreakLine;
                sizeBreakLine = 0;
                // Only the address draw depends on Endereco being present. The following height +=
                // sizeBreakLine adds 0 when it was skipped, because sizeBreakLine was just reset.
                if (nfce.Consumidor.Endereco != null)
                    graphics.DrawString(UtilsService.BreakLine(graphics, $"{nfce.Consumidor.Endereco.Logradouro}, {nfce.Consumidor.Endereco.Numero}, {nfce.Consumidor.Endereco.Bairro}, {nfce.Consumidor.Endereco.Municipio}/{nfce.Consumidor.Endereco.Uf?.ToUpper()} - {nfce.Consumidor.Endereco.Cep}", regular, 203, 10, ref sizeBreakLine), regular, Brushes.Black, horizontalCenterPosition, 370 + height, centerStringFormat);
                height += sizeBreakLine;
            }

            // 45 is added only when a consumer block was printed, to clear its fixed-offset lines.
            height += nfce.Consumidor == null ? 0 : 45;
            if (nfce.EmContingencia)
            {
                graphics.DrawString("EMITIDA EM CONTINGÊNCIA\nPendente de Autorização", regular6, Brushes.Black, horizontalCenterPosition, 345 + height, centerStringFormat);
            }

            // The contingency note pushes the QR caption down by 30, as in the 80 mm layout.
            height += nfce.EmContingencia ? 30 : 0;
            graphics.DrawString($"Consulta via leitor de QR Code", regular, Brushes.Black, horizontalCenterPosition, 345 + height, centerStringFormat);
            var qrCode = GetQrcode();
            if (qrCode != null && qrCode.Any())
            {
                // x 41 places the 120-wide QR code around the 101 center (41 + 60 = 101).
                using (var picture = Image.FromStream(new MemoryStream(qrCode))) graphics.DrawImage(picture, 41, 355 + height, 120, 120);
            }

            // The protocol time is put on a second line. The 10 added below accounts for that
            // extra line before the tax block.
            graphics.DrawString($"Protocolo de Autorização: {nfce.NumeroProtocolo}\n{nfce.DataStatus:dd/MM/yyyy HH:mm:ss}", regular5, Brushes.Black, horizontalCenterPosition, 475 + height, centerStringFormat);
            height += 10;
            // Same rule for which tax parts appear as the 80 mm layout. Here the joined text is
            // wrapped to a width of 200, and its wrap count plus 15 is added to height.
            if (nfce.ValorMedioImpostos > 0 || nfce.ValorMedioImpostosEstaduais > 0 || nfce.ValorMedioImpostosMunicipais > 0)
            {
                var infoImpostos = new List<string>();
                if (nfce.ValorMedioImpostos > 0)
                    infoImpostos.Add($"R$ {nfce.ValorMedioImpostos.ToString("N2")} Federal");
                if (nfce.ValorMedioImpostosEstaduais > 0)
                    infoImpostos.Add($"R$ {nfce.ValorMedioImpostosEstaduais.ToString("N2")} Estadual");
                if (nfce.ValorMedioImpostosMunicipais > 0)
                    infoImpostos.Add($"R$ {nfce.ValorMedioImpostosMunicipais.ToString("N2")} Municipal");
                sizeBreakLine = 0;
                graphics.DrawString($"{UtilsService.BreakLine(graphics, $"Trib aprox.: {string.Join(", ", infoImpostos)}", regular5, 200, 10, ref sizeBreakLine)}\nFonte: IBPT", regular5, Brushes.Black, horizontalCenterPosition, 485 + height, centerStringFormat);
                height += 15 + sizeBreakLine;
            }
            if (!string.IsNullOrEmpty(nfce.NotaPremiadaMs))
            {
                // Shares base 485 with the tax block and relies on the height already added for
                // it.
                graphics.DrawString(nfce.NotaPremiadaMs, regular5, Brushes.Black, horizontalCenterPosition, 485 + height, centerStringFormat);
            }

            height += !string.IsNullOrEmpty(nfce.NotaPremiadaMs) ? 10 : 0;
            // The trailing newline is only drawn as blank space; the TEF section below starts 40
            // lower, at base 530.
            graphics.DrawString($"Emissor Fiscal ERP v5.55\n", regular5, Brushes.Black, horizontalCenterPosition, 490 + height, centerStringFormat);

            // TEF data is fetched only now, after the rest of the page has been drawn.
            SaleSitefResponse sitefData = GetSaleSitef();
            PrintSitefData(graphics, sitefData, blackPen, regular, regular5, horizontalCenterPosition, centerStringFormat, 530 + height, finalPagHorizontal);

            regular.Dispose();
            regular5.Dispose();
            regular6.Dispose();
        }

        /// <summary>
        /// Prints an exchange coupon for a sale: issuer header, title, sale number and date, a
        /// barcode image, the optional exchange deadline and the salesperson. Unlike the other
        /// layouts it has no item table and no TEF section.
        /// </summary>
        private void PrintExchangeCoupon(Graphics graphics)
        {
            var simpleSale = GetSaleToPrint();

            var regular = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
            var regular5 = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Regular);
            var regular6 = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Bold);
            var italicBold = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);
            var boldInvoice = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold);

            var centerStringFormat = new StringFormat() { Alignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisWord };
            var horizontalCenterPosition = 142;
            var height = 0;
            var sizeBreakLine = 0;

            var image = GetCompanyLogo();
            if (image != null && image.Any())
            {
                using (var picture = Image.FromStream(new MemoryStream(image))) graphics.DrawImage(picture, 5, 5, 60, 60);
            }

            graphics.DrawString($"{simpleSale.Emitente.RazaoSocial.ToUpper()}", regular6, Brushes.Black, 70, 10);

            graphics.DrawString($"CNPJ - {simpleSale.Emitente.Cnpj}", regular, Brushes.Black, 70, 20);
            graphics.DrawString($"IE - {simpleSale.Emitente.InscricaoEstadual}", regular, Brushes.Black, 70, 30);
            // The issuer address wrap count is the only thing added to height in this layout, so a
            // wrapped address moves the title and the lines under it down.
            graphics.DrawString(UtilsService.BreakLine(graphics, $"{simpleSale.Emitente.Endereco.Logradouro}, {simpleSale.Emitente.Endereco.Numero} - {simpleSale.Emitente.Endereco.Bairro}, {simpleSale.Emitente.Endereco.Municipio}, {simpleSale.Emitente.Endereco.Uf?.ToUpper()} - CEP : {simpleSale.Emitente.Endereco.Cep}", regular, 210, 10, ref sizeBreakLine), regular, Brushes.Black, 70, 40);

            height += sizeBreakLine;

            // The title uses the 8 point bold font and the sale number uses 9 point bold, the
            // largest text on this coupon.
            graphics.DrawString("CUPOM DE TROCA", italicBold, Brushes.Black, horizontalCenterPosition, 75 + height, centerStringFormat);
            graphics.DrawString($"VENDA NÚMERO {simpleSale.Codigo}", boldInvoice, Brushes.Black, horizontalCenterPosition, 100 + height, centerStringFormat);
            graphics.DrawString($"EMISSÃO EM {simpleSale.DataVenda:dd/MM/yyyy HH:mm:ss}", regular5, Brushes.Black, horizontalCenterPosition, 120 + height, centerStringFormat);
            // BarCodeImage is decoded without a null or empty check, unlike the other images. It
            // is drawn 225 wide from x 30 (142 - 112), at a fixed y of 155 that does not follow
            // height.
            using (var picture = Image.FromStream(new MemoryStream(simpleSale.BarCodeImage))) graphics.DrawImage(picture, horizontalCenterPosition - 112, 155, 225, 50);

            // The deadline is printed only when it is later than DateTime.MinValue, so a default,
            // unset date shows no line.
            if (simpleSale.MaxDateToChangeProduct > DateTime.MinValue)
            {
                graphics.DrawString($"PRAZO MAXIMO PARA ACEITAR TROCA DA VENDA {simpleSale.MaxDateToChangeProduct:dd/MM/yyyy}", regular5, Brushes.Black, horizontalCenterPosition, 200 + height, centerStringFormat);
            }

            sizeBreakLine = 0;
            graphics.DrawString($"VENDEDOR", regular5, Brushes.Black, horizontalCenterPosition, 220 + height, centerStringFormat);
            // The salesperson name is wrapped for a width of 315, wider than the 284 layout width
            // used elsewhere.
            graphics.DrawString(UtilsService.BreakLine(graphics, simpleSale.SalemanName, regular5, 315, 10, ref sizeBreakLine), regular5, Brushes.Black, horizontalCenterPosition, 235 + height, centerStringFormat);

            regular.Dispose();
            regular5.Dispose();
            regular6.Dispose();
            italicBold.Dispose();
            boldInvoice.Dispose();
        }

        /// <summary>
        /// Prints a non-fiscal sales or budget receipt. It draws an issuer header, item table,
        /// totals, change and payment forms, an optional installment table built from GetEntries,
        /// the document number and date, the customer block and finally the TEF receipts. Money
        /// values from the sale object are formatted as currency in the current thread culture,
        /// while item and payment amounts are printed as given with "R$ " in front.
        /// </summary>
        private void PrintSalesReceipt(Graphics graphics)
        {
            var simpleSale = GetSaleToPrint();
            // All three data sources are fetched before anything is drawn. Only the sale is
            // required; the entries and TEF data may be null.
            var entries = GetEntries();
            var sitefData = GetSaleSitef();

            var regular = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
            var regular5 = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Regular);
            var regular6 = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Bold);
            var italicBold = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);
            var boldInvoice = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold);

            var blackPen = new Pen(Color.Black, 1)
            {
                DashPattern = new float[] { 2, 2 }
            };

            var centerStringFormat = new StringFormat() { Alignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisWord };
            StringFormat rightAlignment = new StringFormat { Alignment = StringAlignment.Far };
            // The culture is passed to every "C2" format, so a value such as 12.5 prints as "R$
            // 12,50" when the thread culture is pt-BR.
            var culture = Thread.CurrentThread.CurrentCulture;
            var horizontalCenterPosition = 142;
            var finalPagHorizontal = 284;
            var height = 0;
            var sizeBreakLine = 0;

            var image = GetCompanyLogo();
            if (image != null && image.Any())
            {
                using (var picture = Image.FromStream(new MemoryStream(image))) graphics.DrawImage(picture, 5, 5, 60, 60);
            }

            graphics.DrawString($"{simpleSale.Emitente.RazaoSocial.ToUpper()}", regular6, Brushes.Black, 70, 10);

            graphics.DrawString($"CNPJ - {simpleSale.Emitente.Cnpj}", regular, Brushes.Black, 70, 20);
            graphics.DrawString($"IE - {simpleSale.Emitente.InscricaoEstadual}", regular, Brushes.Black, 70, 30);
            // A wrapped issuer address moves the whole document down by its wrap count.
            graphics.DrawString(UtilsService.BreakLine(graphics, $"{simpleSale.Emitente.Endereco.Logradouro}, {simpleSale.Emitente.Endereco.Numero} - {simpleSale.Emitente.Endereco.Bairro}, {simpleSale.Emitente.Endereco.Municipio}, {simpleSale.Emitente.Endereco.Uf?.ToUpper()} - CEP : {simpleSale.Emitente.Endereco.Cep}", regular, 210, 10, ref sizeBreakLine), regular, Brushes.Black, 70, 40);

            height += sizeBreakLine;

            // EhPedido chooses the word in the title, and the same choice is repeated for the
            // number line further down.
            graphics.DrawString($"COMPROVANTE DE {(simpleSale.EhPedido ? "VENDA" : "ORÇAMENTO")}", italicBold, Brushes.Black, horizontalCenterPosition, 75 + height, centerStringFormat);
            graphics.DrawString($">>>>>>>>>> SEM VALOR FISCAL <<<<<<<<<<", regular, Brushes.Black, horizontalCenterPosition, 100 + height, centerStringFormat);

            graphics.DrawString($"Itens da Venda", regular, Brushes.Black, horizontalCenterPosition, 130 + height, centerStringFormat);

            graphics.DrawLine(blackPen, 5, 145 + height, 280, 145 + height);
            graphics.DrawString($"Descrição", regular6, Brushes.Black, 5, 150 + height);
            graphics.DrawString($"Vlr. Unit.", regular6, Brushes.Black, 135, 150 + height);
            graphics.DrawString("Un.", regular6, Brushes.Black, 180, 150 + height);
            graphics.DrawString("Qtd.", regular6, Brushes.Black, 205, 150 + height);
            graphics.DrawString("Vlr. Total", regular6, Brushes.Black, 235, 150 + height);

            double totalItems = 0;
            // Each product adds 20 plus its description wrap space to height. The table draws only
            // the top rule of each row and no column dividers.
            foreach (var product in simpleSale.Produtos)
            {
                height += 20;
                totalItems += Convert.ToDouble(product.Quantidade);

                graphics.DrawLine(blackPen, 5, 145 + height, 280, 145 + height);


                sizeBreakLine = 0;
                // Only the description is wrapped, to a width of 115. The other columns are single
                // strings at fixed x positions matching the header.
                graphics.DrawString(UtilsService.BreakLine(graphics, product.ProdDesc, regular5, 115, 9, ref sizeBreakLine), regular5, Brushes.Black, 5, 150 + height);
                graphics.DrawString($"R$ {product.ValorUnitario}", regular5, Brushes.Black, 135, 150 + height);
                graphics.DrawString(product.Unidade, regular5, Brushes.Black, 180, 150 + height);
                graphics.DrawString(product.Quantidade, regular5, Brushes.Black, 205, 150 + height);
                graphics.DrawString($"R$ {product.ValorTotal}", regular5, Brushes.Black, 235, 150 + height);

                height += sizeBreakLine;
            }

            // The closing rule and the first totals use bases 170 to 195 relative to the
            // accumulated row height.
            graphics.DrawLine(blackPen, 5, 170 + height, 280, 170 + height);
            graphics.DrawString($"QTD. TOTAL DE ITENS", regular5, Brushes.Black, 5, 180 + height);
            graphics.DrawString(totalItems.ToString(), regular5, Brushes.Black, finalPagHorizontal, 180 + height, rightAlignment);
            graphics.DrawString($"VALOR TOTAL", regular5, Brushes.Black, 5, 195 + height);
            graphics.DrawString(simpleSale.ValorTotal.ToString("C2", culture), regular5, Brushes.Black, finalPagHorizontal, 195 + height, rightAlignment);

            // Discount, amount due and change all use base 210 and each adds 15 to height, so they
            // stack. For example, with a discount and a positive amount due, they land at 210, 225
            // and 240 plus the prior height. With neither, the change row takes 210.
            if (simpleSale.TotalDesconto > 0)
            {
                graphics.DrawString($"VALOR DESCONTO", regular5, Brushes.Black, 5, 210 + height);
                graphics.DrawString(simpleSale.TotalDesconto.ToString("C2", culture), regular5, Brushes.Black, finalPagHorizontal, 210 + height, rightAlignment);
                height += 15;
            }

            if (simpleSale.ValorFinal > 0)
            {
                graphics.DrawString($"VALOR A PAGAR", regular5, Brushes.Black, 5, 210 + height);
                graphics.DrawString(simpleSale.ValorFinal.ToString("C2", culture), regular5, Brushes.Black, finalPagHorizontal, 210 + height, rightAlignment);
                height += 15;
            }

            // The change row is always printed, even when ValorTroco is zero.
            graphics.DrawString($"VALOR TROCO", regular5, Brushes.Black, 5, 210 + height);
            graphics.DrawString(simpleSale.ValorTroco.ToString("C2", culture), regular5, Brushes.Black, finalPagHorizontal, 210 + height, rightAlignment);
            height += 15;

            // The payment list is skipped when Pagamentos is null or empty. After the list,
            // another 15 is added as spacing before the next section.
            if (simpleSale.Pagamentos?.Count > 0)
            {
                graphics.DrawString($"FORMA DE PAGAMENTO", regular5, Brushes.Black, 5, 230 + height);
                graphics.DrawString($"Valor Pago (R$)", regular5, Brushes.Black, finalPagHorizontal, 230 + height, rightAlignment);
                foreach (var pagamento in simpleSale.Pagamentos)
                {
                    graphics.DrawString($"{pagamento.TipoTextoDescricao}", regular5, Brushes.Black, 5, 245 + height);
                    graphics.DrawString($"R$ {pagamento.Valor}", regular5, Brushes.Black, finalPagHorizontal, 245 + height, rightAlignment);
                    height += 15;
                }
                height += 15;
            }

            // The installment section appears only when entries exist. Each step below adds a
            // fixed amount to height and draws at base 220, giving rule, heading, rule, column
            // titles, rule, then one row per entry.
            if (entries?.Count > 0)
            {
                height += 15;
                graphics.DrawLine(blackPen, 5, 220 + height, 280, 220 + height);
                height += 5;

                // The condition heading is decided by the first entry alone, so mixed conditions
                // print with the first entry's label.
                if (entries.FirstOrDefault().PaymentCondition == CondicaoPagamento.APrazo)
                    graphics.DrawString("À PRAZO", regular, Brushes.Black, horizontalCenterPosition, 220 + height, centerStringFormat);
                else
                    graphics.DrawString("À VISTA", regular, Brushes.Black, horizontalCenterPosition, 220 + height, centerStringFormat);

                height += 15;

                graphics.DrawLine(blackPen, 5, 220 + height, 280, 220 + height);

                height += 5;

                graphics.DrawString($"Parcela", regular6, Brushes.Black, 5, 220 + height);
                graphics.DrawString($"Data vencimento", regular6, Brushes.Black, 50, 220 + height);
                graphics.DrawString($"Forma Pagamto", regular6, Brushes.Black, 150, 220 + height);
                graphics.DrawString($"Valor", regular6, Brushes.Black, 245, 220 + height);

                height += 15;
                graphics.DrawLine(blackPen, 5, 220 + height, 280, 220 + height);

                // i numbers the installments from 1 in the order of the entries list.
                int i = 1;
                height += 5;

                foreach (var payment in entries)
                {
                    // The amount for an installment is worked out, not read: the value of the
                    // payment whose TipoTextoDescricao equals this entry's PaymentForm, divided by
                    // the number of entries with that same form. It stays 0.00 when no payment
                    // matches.
                    double sumPayment = 0.00;
                    sizeBreakLine = 0;
                    graphics.DrawString($"{i}", regular5, Brushes.Black, 15, 220 + height);
                    graphics.DrawString($"{payment.DueDate:dd/MM/yyyy}" ?? string.Empty, regular5, Brushes.Black, 65, 220 + height);
                    graphics.DrawString($"{payment.PaymentForm}", regular5, Brushes.Black, 160, 220 + height);

                    // Pagamentos may be null, so an empty list is used and the amount stays 0.00.
                    foreach (var item in simpleSale.Pagamentos ?? new List<Pagamento>())
                    {
                        var qtd = 0;
                        if (payment.PaymentForm == item.TipoTextoDescricao)
                        {
                            // qtd counts every entry with the same form, including this one, so it
                            // is at least 1 whenever a match is found and the division is defined.
                            // For example, a payment of 300 and three matching entries give 100.00
                            // on each row.
                            foreach (var entry in entries)
                            {
                                if (entry.PaymentForm == item.TipoTextoDescricao)
                                {
                                    qtd++;
                                }
                            }
                            // If several payments share the same description, the last one in the
                            // list sets the amount.
                            sumPayment = Convert.ToDouble(item.Valor) / qtd;
                        }
                    }

                    // Each installment row takes 10 plus a rule and 5 more, 15 in total.
                    graphics.DrawString($"{sumPayment.ToString("C2", culture)}", regular5, Brushes.Black, 235, 220 + height);
                    i++;
                    height += 10;
                    graphics.DrawLine(blackPen, 5, 220 + height, 280, 220 + height);

                    height += 5;
                }
            }

            graphics.DrawString($"{(simpleSale.EhPedido ? "VENDA" : "ORÇAMENTO")} NÚMERO {simpleSale.Codigo}", boldInvoice, Brushes.Black, horizontalCenterPosition, 235 + height, centerStringFormat);
            graphics.DrawString($"EMISSÃO EM {simpleSale.DataVenda:dd/MM/yyyy HH:mm:ss}", regular5, Brushes.Black, horizontalCenterPosition, 255 + height, centerStringFormat);

            // Uses the trimmed Cliente name unless it is blank or equals "consumidor não
            // identificado" in any letter case; in that case RazaoSocial is used, or null when
            // there is no consumer.
            var customerName = !string.IsNullOrWhiteSpace(simpleSale.Consumidor?.Cliente) && !simpleSale.Consumidor.Cliente.Equals("consumidor não identificado", StringComparison.OrdinalIgnoreCase)
                ? simpleSale.Consumidor.Cliente.Trim()
                : simpleSale.Consumidor?.RazaoSocial;

            // The anonymous block is printed for a missing consumer, a blank name or the anonymous
            // text from either field. Its CNPJ/CPF line is still printed and is empty without a
            // consumer.
            if (simpleSale.Consumidor == null || string.IsNullOrWhiteSpace(customerName) || customerName.Equals("consumidor não identificado", StringComparison.OrdinalIgnoreCase))
            {
                graphics.DrawString($"CONSUMIDOR NÃO IDENTIFICADO", regular5, Brushes.Black, horizontalCenterPosition, 270 + height, centerStringFormat);
                graphics.DrawString($"CNPJ/CPF - {simpleSale.Consumidor?.Cnpj}", regular5, Brushes.Black, horizontalCenterPosition, 285 + height, centerStringFormat);
            }
            else
            {
                sizeBreakLine = 0;
                graphics.DrawString($"CONSUMIDOR", regular5, Brushes.Black, horizontalCenterPosition, 270 + height, centerStringFormat);
                // The named customer wraps at 315 and its wrap count moves the optional address
                // line down. The address wrap count and 15 more are then added before the TEF
                // section.
                graphics.DrawString(UtilsService.BreakLine(graphics, customerName, regular5, 315, 10, ref sizeBreakLine), regular5, Brushes.Black, horizontalCenterPosition, 285 + height, centerStringFormat);
                height += sizeBreakLine;
                if (simpleSale.Consumidor.Endereco != null)
                    graphics.DrawString(UtilsService.BreakLine(graphics, $"{simpleSale.Consumidor.Endereco.Logradouro}, {simpleSale.Consumidor.Endereco.Numero}, {simpleSale.Consumidor.Endereco.Bairro}, {simpleSale.Consumidor.Endereco.Municipio}/{simpleSale.Consumidor.Endereco.Uf?.ToUpper()} - {simpleSale.Consumidor.Endereco.Cep}", regular5, 280, 10, ref sizeBreakLine), regular5, Brushes.Black, horizontalCenterPosition, 300 + height, centerStringFormat);
                height += sizeBreakLine;
                height += 15;
            }

            // TEF receipts start at base 330, below the customer lines drawn at 270 to 300.
            PrintSitefData(graphics, sitefData, blackPen, regular, regular5, horizontalCenterPosition, centerStringFormat, 330 + height, 280);

            regular.Dispose();
            regular5.Dispose();
            regular6.Dispose();
            italicBold.Dispose();
            boldInvoice.Dispose();
        }

        /// <summary>
        /// Appends the TEF customer and operator receipt texts below the given position, centered,
        /// one line per '\n' in each stored receipt, with 12 between lines. The two sections are
        /// independent: each is drawn only when its list is non-empty, starts with a dashed rule up
        /// to finalPagHorizontal, then a title. The position is a value parameter, so the caller
        /// does not get the final height back.
        /// </summary>
        private void PrintSitefData(Graphics graphics, SaleSitefResponse sitefData, Pen blackPen, Font regular, Font regular6, int horizontalCenterPosition, StringFormat centerStringFormat, int alturaEscrita, int finalPagHorizontal)
        {
            // One fixed line step is used for rules, titles and text, whatever font size the
            // caller passes.
            int alturaEspaço = 12;

            // The == true comparison turns a null from the ?. chain into false, so null data or a
            // null list skips the section.
            if (sitefData?.ViaCliente?.Any() == true)
            {
                graphics.DrawLine(blackPen, 5, alturaEscrita, finalPagHorizontal, alturaEscrita);
                alturaEscrita += alturaEspaço;
                graphics.DrawString(">>>>>>> COMPROVANTE TEF CLIENTE <<<<<<<<", regular, Brushes.Black, horizontalCenterPosition, alturaEscrita, centerStringFormat);
                alturaEscrita += alturaEspaço;
                foreach (var viaCliente in sitefData.ViaCliente)
                {
                    // Text is split only on '\n'. A trailing '\r' from a "\r\n" ending stays in
                    // the line and is passed to DrawString as is.
                    foreach (var linhas in viaCliente.Split('\n'))
                    {
                        graphics.DrawString(linhas, regular6, Brushes.Black, horizontalCenterPosition, alturaEscrita, centerStringFormat);
                        alturaEscrita += alturaEspaço;
                    }
                    // An extra step after each receipt string separates consecutive receipts in
                    // the same section.
                    alturaEscrita += alturaEspaço;
                }
            }

            // The operator section continues from wherever the customer section ended, or from the
            // original position if that section was skipped.
            if (sitefData?.ViaOperador?.Any() == true)
            {
                graphics.DrawLine(blackPen, 5, alturaEscrita, finalPagHorizontal, alturaEscrita);
                alturaEscrita += alturaEspaço;
                graphics.DrawString(">>>>>> COMPROVANTE TEF OPERADOR <<<<<<<", regular, Brushes.Black, horizontalCenterPosition, alturaEscrita, centerStringFormat);
                alturaEscrita += alturaEspaço;
                foreach (var viaOperador in sitefData.ViaOperador)
                {
                    foreach (var linhas in viaOperador.Split('\n'))
                    {
                        graphics.DrawString(linhas, regular6, Brushes.Black, horizontalCenterPosition, alturaEscrita, centerStringFormat);
                        alturaEscrita += alturaEspaço;
                    }
                    alturaEscrita += alturaEspaço;
                }
            }
        }

        /// <summary>
        /// Prints a SAT CF-e extract: issuer header, registrations, extract number, consumer
        /// document, one wrapped line per item with optional discount, totals, change and payments,
        /// fiscal notes, delivery and contributor notes, tax approximation, SAT number and keys,
        /// barcode, QR code and the TEF receipts. Running height works as in the other layouts,
        /// added to fixed base offsets.
        /// </summary>
        private void PrintCfe(Graphics graphics)
        {
            var cfe = GetCfeToPrint();

            var regular = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
            var regular5 = new Font(FontFamily.GenericSansSerif, 5, FontStyle.Regular);
            var regular6 = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Regular);
            // Despite its name, regular7 is 8 point; it is used for the consumer document and the
            // totals block.
            var regular7 = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
            var boldTitle = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Bold);
            var boldTitle6 = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Bold);
            var boldInfo = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);
            var italicBold2 = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);

            var blackPen = new Pen(Color.Black, 1)
            {
                DashPattern = new float[] { 2, 2 }
            };

            var centerStringFormat = new StringFormat() { Alignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisWord };
            var rightAlignment = new StringFormat() { Alignment = StringAlignment.Far };

            var horizontalCenterPosition = 142;
            var finalPagHorizontal = 284;
            var height = 0;

            var image = GetCompanyLogo();
            if (image != null && image.Any())
            {
                // The logo box here is 70 by 70, so the issuer text starts at x 80 instead of 70.
                using (var picture = Image.FromStream(new MemoryStream(image))) graphics.DrawImage(picture, 5, 5, 70, 70);
            }

            graphics.DrawString($"{cfe.Emitente.Fantasia}", boldTitle, Brushes.Black, 80, 10);
            graphics.DrawString($"{cfe.Emitente.RazaoSocial}", boldTitle, Brushes.Black, 80, 22);
            graphics.DrawString($"Inscrição Estadual - {cfe.Emitente.InscricaoEstadual}", regular, Brushes.Black, 80, 34);

            int totalSize = 0;
            // The address wraps at width 140 with step 12, and its wrap count moves the centered
            // CNPJ line and everything after it down.
            graphics.DrawString(UtilsService.BreakLine(graphics, $"{cfe.Emitente.Endereco.Logradouro}, {cfe.Emitente.Endereco.Numero} - {cfe.Emitente.Endereco.Bairro}, {cfe.Emitente.Endereco.Municipio}, {cfe.Emitente.Endereco.Uf?.ToUpper()} - CEP : {cfe.Emitente.Endereco.Cep}", regular, 140, 12, ref totalSize), regular, Brushes.Black, 80, 46);
            height += totalSize;

            graphics.DrawString($"CNPJ - {cfe.Emitente.Cnpj}", regular, Brushes.Black, horizontalCenterPosition, 70 + height, centerStringFormat);

            // Registrations skip a value that is empty or exactly "0". For example, IE "123" with
            // IM "0" gives "IE 123". IE empty with IM "45" gives "  IM 45" with two leading
            // spaces, and when both are skipped no line is drawn and height is unchanged.
            var registrations = string.Empty;
            if (!string.IsNullOrEmpty(cfe.Emitente.InscricaoEstadual) && cfe.Emitente.InscricaoEstadual != "0")
            {
                registrations = $"IE {cfe.Emitente.InscricaoEstadual}";
            }
            if (!string.IsNullOrEmpty(cfe.Emitente.InscricaoMunicipal) && cfe.Emitente.InscricaoMunicipal != "0")
            {
                registrations += $"  IM {cfe.Emitente.InscricaoMunicipal}";
            }
            if (!string.IsNullOrEmpty(registrations))
            {
                graphics.DrawString(registrations, regular, Brushes.Black, horizontalCenterPosition, 85 + height, centerStringFormat);
                height += 10;
            }

            graphics.DrawLine(blackPen, 5, 90 + height, 280, 90 + height);
            // The extract number and the CF-e title are drawn at fixed offsets from the header
            // height.
            graphics.DrawString($"Extrato No. {cfe.NumeroCfe}", boldInfo, Brushes.Black, horizontalCenterPosition, 95 + height, centerStringFormat);
            graphics.DrawString("CUPOM FISCAL ELETRÔNICO - SAT", italicBold2, Brushes.Black, horizontalCenterPosition, 110 + height, centerStringFormat);
            // A cancellation extract gets an extra title line, and every section below moves down
            // by 15.
            if (cfe.CfeCancelamento)
            {
                graphics.DrawString("CANCELAMENTO", italicBold2, Brushes.Black, horizontalCenterPosition, 125 + height, centerStringFormat);
                height += 15;
            }
            graphics.DrawLine(blackPen, 5, 130 + height, 280, 130 + height);
            // Consumidor is read without a null check, so this layout needs a consumer object even
            // when its document field is empty.
            graphics.DrawString($"CPF/CNPJ do Consumidor: {cfe.Consumidor.Cnpj}", regular7, Brushes.Black, 5, 138 + height);
            graphics.DrawLine(blackPen, 5, 160 + height, 280, 160 + height);

            // Column titles are separated by solid dividers (Pens.Black), unlike the dashed rules
            // elsewhere. The last title is right-aligned to the 284 edge.
            graphics.DrawString("#", regular6, Brushes.Black, 5, 170 + height);
            graphics.DrawLine(Pens.Black, 15, 168 + height, 15, 183 + height);
            graphics.DrawString("COD", regular6, Brushes.Black, 17, 170 + height);
            graphics.DrawLine(Pens.Black, 40, 168 + height, 40, 183 + height);
            graphics.DrawString("DESC", regular6, Brushes.Black, 42, 170 + height);
            graphics.DrawLine(Pens.Black, 80, 168 + height, 80, 183 + height);
            graphics.DrawString("QTDE", regular6, Brushes.Black, 82, 170 + height);
            graphics.DrawLine(Pens.Black, 110, 168 + height, 110, 183 + height);
            graphics.DrawString("UN", regular6, Brushes.Black, 112, 170 + height);
            graphics.DrawLine(Pens.Black, 130, 168 + height, 130, 183 + height);
            graphics.DrawString("VL UN R$", regular6, Brushes.Black, 132, 170 + height);
            graphics.DrawLine(Pens.Black, 180, 168 + height, 180, 183 + height);
            graphics.DrawString("(VL TR R$)*", regular6, Brushes.Black, 182, 170 + height);
            graphics.DrawLine(Pens.Black, 233, 168 + height, 233, 183 + height);
            graphics.DrawString("VL ITEM R$", regular6, Brushes.Black, finalPagHorizontal, 170 + height, rightAlignment);

            graphics.DrawLine(blackPen, 5, 190 + height, 280, 190 + height);

            // Items are indexed so the running number can be printed; each item is one text line
            // built from all its fields and wrapped as a whole.
            for (int i = 0; i < cfe.Produtos.Count; i++)
            {
                var produto = cfe.Produtos[i];
                totalSize = 0;
                // Descriptions longer than 20 characters are cut to their first 20 before being
                // put into the line.
                string descProduto = produto.ProdDesc.Length > 20 ? produto.ProdDesc.Substring(0, 20) : produto.ProdDesc;
                // The item number is zero-padded to three digits, so item 7 prints "007". The line
                // text is wrapped to width 210, leaving room for the right-aligned total.
                graphics.DrawString(UtilsService.BreakLine(graphics, (i + 1).ToString("000") + ' ' + produto.ProdCod + ' ' + descProduto + ' ' + produto.Quantidade + ' ' + produto.Unidade + " x R$ " + produto.ValorUnitario + " (R$ " + produto.ValorTributos + ")", regular, 210, 10, ref totalSize), regular, Brushes.Black, 5, 195 + height);
                graphics.DrawString($"R$ {produto.ValorTotal}", regular, Brushes.Black, finalPagHorizontal, 195 + height, rightAlignment);
                // The wrap count moves the optional discount line and the next item down.
                height += totalSize;
                // The discount line is skipped when ValorDesconto is empty or exactly "0". A value
                // such as "0,00" is not equal to "0" and is still printed.
                if (!string.IsNullOrEmpty(produto.ValorDesconto) && produto.ValorDesconto != "0")
                {
                    graphics.DrawString($"Desconto sobre item", regular5, Brushes.Black, 5, 205 + height);
                    graphics.DrawString($"R$ -{produto.ValorDesconto}", regular5, Brushes.Black, finalPagHorizontal, 205 + height, rightAlignment);
                    height += 10;
                }
                // Each item takes at least 15, plus its wrap count and 10 when a discount line is
                // shown.
                height += 15;
            }

            // "C2" here has no culture argument, so it formats with the current thread culture,
            // just like the explicit-culture calls in the other layouts.
            graphics.DrawString($"Total Bruto dos Itens", regular7, Brushes.Black, 5, 205 + height);
            graphics.DrawString($"{cfe.TotalBruto.ToString("C2")}", regular7, Brushes.Black, finalPagHorizontal, 205 + height, rightAlignment);

            // The item-level and subtotal-level adjustment rows both use base 220 and add 15 each,
            // so they stack; a zero value omits its row.
            if (cfe.TotalDescAcres != 0)
            {
                graphics.DrawString($"Total de Descontos/Acréscimos sobre Item", regular7, Brushes.Black, 5, 220 + height);
                graphics.DrawString($"{cfe.TotalDescAcres.ToString("C2")}", regular7, Brushes.Black, finalPagHorizontal, 220 + height, rightAlignment);
                height += 15;
            }

            if (cfe.TotalDescAcrescSubTotal != 0)
            {
                graphics.DrawString($"Acréscimos sobre subtotal", regular7, Brushes.Black, 5, 220 + height);
                graphics.DrawString($"{cfe.TotalDescAcrescSubTotal.ToString("C2")}", regular7, Brushes.Black, finalPagHorizontal, 220 + height, rightAlignment);
                height += 15;
            }

            graphics.DrawString($"TOTAL R$", boldInfo, Brushes.Black, 5, 220 + height);
            graphics.DrawString($"{cfe.ValorFinal.ToString("C2")}", boldInfo, Brushes.Black, finalPagHorizontal, 220 + height, rightAlignment);

            // Change is printed only when positive and takes the first slot at base 245. The
            // payment lines below continue at the same base after it.
            if(cfe.ValorTroco > 0)
            {
                graphics.DrawString($"TROCO", regular7, Brushes.Black, 5, 245 + height);
                graphics.DrawString($"{cfe.ValorTroco.ToString("C2")}", regular7, Brushes.Black, finalPagHorizontal, 245 + height, rightAlignment); 
                height += 15; 
            }
           
            foreach (var pagamento in cfe.Fatura.Pagamentos)
            {
                graphics.DrawString($"{pagamento.TipoTextoDescricao}", regular7, Brushes.Black, 5, 245 + height);
                graphics.DrawString($"R$ {pagamento.Valor}", regular7, Brushes.Black, finalPagHorizontal, 245 + height, rightAlignment);
                height += 15;
            }

            // The fiscal note is drawn at base 255 and adds 20, without wrapping.
            if (!string.IsNullOrEmpty(cfe.Info.ObservacoesFisco))
            {
                graphics.DrawString($"{cfe.Info.ObservacoesFisco}", regular, Brushes.Black, 5, 255 + height);
                height += 20;
            }

            graphics.DrawLine(blackPen, 5, 250 + height, 280, 250 + height);

            // The delivery block is printed only when a delivery address exists, and adds a fixed
            // 60 for its three lines and closing rule.
            if (cfe.EnderecoEntrega != null)
            {
                graphics.DrawString($"DADOS PARA ENTREGA", regular, Brushes.Black, 5, 260 + height);
                graphics.DrawString($"{cfe.EnderecoEntrega.Logradouro}, {cfe.EnderecoEntrega.Numero}, {cfe.EnderecoEntrega.Bairro}, {cfe.EnderecoEntrega.Municipio}", regular, Brushes.Black, 5, 275 + height);
                graphics.DrawString($"{cfe.Consumidor.RazaoSocial}", regular, Brushes.Black, 5, 290 + height);
                graphics.DrawLine(blackPen, 5, 310 + height, 280, 310 + height);
                height += 60;
            }

            // Contributor notes are drawn unwrapped at base 272 and add a fixed 35.
            if (!string.IsNullOrEmpty(cfe.Info.InformacoesAdicionais))
            {
                graphics.DrawString($"OBSERVAÇÕES DO CONTRIBUINTE", regular, Brushes.Black, 5, 260 + height);
                graphics.DrawString($"{cfe.Info.InformacoesAdicionais}", regular, Brushes.Black, 5, 272 + height);
                height += 35;
            }

            // Tax text comes from the three approximate values when their sum is positive, listing
            // only the positive ones with two decimals; otherwise it falls back to ValorTributos
            // as currency.
            string impostos;
            if (cfe.ValorMedioImpostos + cfe.ValorMedioImpostosEstaduais + cfe.ValorMedioImpostosMunicipais > 0)
            {
                var infoImpostos = new List<string>();
                if (cfe.ValorMedioImpostos > 0)
                    infoImpostos.Add($"R$ {cfe.ValorMedioImpostos.ToString("N2")} Federal");
                if (cfe.ValorMedioImpostosEstaduais > 0)
                    infoImpostos.Add($"R$ {cfe.ValorMedioImpostosEstaduais.ToString("N2")} Estadual");
                if (cfe.ValorMedioImpostosMunicipais > 0)
                    infoImpostos.Add($"R$ {cfe.ValorMedioImpostosMunicipais.ToString("N2")} Municipal");
                impostos = string.Join(", ", infoImpostos);
            }
            else
            {
                impostos = cfe.ValorTributos.ToString("C2");
            }

            totalSize = 0;
            // The tax sentence is wrapped to width 280 and its wrap count moves the rule, SAT data
            // and images down.
            graphics.DrawString($"*Valor Aproximado dos tributos do Item", regular, Brushes.Black, 5, 260 + height);
            graphics.DrawString($"{UtilsService.BreakLine(graphics, $"Trib aprox {impostos} (conforme Lei Fed.12.741/2012)", regular, 280, 10, ref totalSize)}", regular, Brushes.Black, 5, 275 + height);
            height += totalSize;
            graphics.DrawLine(blackPen, 5, 295 + height, 280, 295 + height);

            // Cancelled extracts get a two-line heading before the SAT data, which adds 40.
            if (cfe.CfeCancelamento)
            {
                graphics.DrawString("DADOS DO CUPOM FISCAL ELETRÔNICO DE\nCANCELAMENTO", boldInfo, Brushes.Black, horizontalCenterPosition, 305 + height, centerStringFormat);
                height += 40;
            }

            // The SAT number, the DataCfe value as stored, Id and CfeId are drawn at fixed steps
            // from the current height.
            graphics.DrawString($"SAT No. {cfe.NumeroSat}", boldTitle, Brushes.Black, horizontalCenterPosition, 305 + height, centerStringFormat);
            graphics.DrawString($"{cfe.DataCfe}", regular, Brushes.Black, horizontalCenterPosition, 320 + height, centerStringFormat);

            graphics.DrawString($"{cfe.Id}", boldTitle6, Brushes.Black, horizontalCenterPosition, 340 + height, centerStringFormat);
            graphics.DrawString($"{cfe.CfeId}", boldTitle6, Brushes.Black, horizontalCenterPosition, 355 + height, centerStringFormat);

            // The barcode is optional. When drawn, 250 by 30 at x 15, it adds 45, so the QR code
            // below moves under it.
            var barcode = GetBarcode();
            if (barcode != null && barcode.Any())
            {
                using (var picture = Image.FromStream(new MemoryStream(barcode))) graphics.DrawImage(picture, 15, 370 + height, 250, 30);
                height += 45;
            }

            // The QR code is drawn 150 by 150 at x 65, centered on 140. The TEF section at base
            // 540 starts below a QR code drawn at base 370.
            var qrCode = GetQrcode();
            if (qrCode != null && qrCode.Any())
            {
                using (var picture = Image.FromStream(new MemoryStream(qrCode))) graphics.DrawImage(picture, 65, 370 + height, 150, 150);
            }

            var sitefData = GetSaleSitef();

            // The 5 point font is passed for the TEF lines, matching the other layouts.
            PrintSitefData(graphics, sitefData, blackPen, regular, regular5, horizontalCenterPosition, centerStringFormat, 540 + height, 280);

            regular.Dispose();
            regular5.Dispose();
            regular6.Dispose();
            regular7.Dispose();
            boldTitle.Dispose();
            boldInfo.Dispose();
            boldTitle6.Dispose();
            italicBold2.Dispose();
        }

        /// <summary>
        /// Prints a budget or order summary: issuer header, title with number, item table, total
        /// quantity, total and amount due, a print timestamp and the client block. It has no TEF
        /// section and no payment lines. The timestamp is taken from DateTime.Now at print time,
        /// not from the sale.
        /// </summary>
        private void PrintBudget(Graphics graphics)
        {
            var simpleSale = GetSaleToPrint();

            var regular = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
            var regular6 = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Regular);
            var regular6bold = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Bold);
            var italicBold2 = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);

            var blackPen = new Pen(Color.Black, 1)
            {
                DashPattern = new float[] { 2, 2 }
            };

            var centerStringFormat = new StringFormat() { Alignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisWord };
            StringFormat rightAlignment = new StringFormat { Alignment = StringAlignment.Far };
            // Currency values below are formatted with the current thread culture.
            var culture = Thread.CurrentThread.CurrentCulture;
            var horizontalCenterPosition = 142;
            var finalPagHorizontal = 284;
            var height = 0;
            var sizeBreakLine = 0;

            var image = GetCompanyLogo();
            if (image != null && image.Any())
            {
                using (var picture = Image.FromStream(new MemoryStream(image))) graphics.DrawImage(picture, 5, 5, 60, 60);
            }

            graphics.DrawString($"{simpleSale.Emitente.RazaoSocial.ToUpper()}", regular6bold, Brushes.Black, 70, 10);

            graphics.DrawString($"CNPJ - {simpleSale.Emitente.Cnpj}", regular, Brushes.Black, 70, 20);
            graphics.DrawString($"IE - {simpleSale.Emitente.InscricaoEstadual}", regular, Brushes.Black, 70, 30);
            // A wrapped issuer address moves the title and everything after it down by its wrap
            // count.
            graphics.DrawString(UtilsService.BreakLine(graphics, $"{simpleSale.Emitente.Endereco.Logradouro}, {simpleSale.Emitente.Endereco.Numero} - {simpleSale.Emitente.Endereco.Bairro}, {simpleSale.Emitente.Endereco.Municipio}, {simpleSale.Emitente.Endereco.Uf?.ToUpper()} - CEP : {simpleSale.Emitente.Endereco.Cep}", regular, 210, 10, ref sizeBreakLine), regular, Brushes.Black, 70, 40);

            height += sizeBreakLine;

            // EhPedido chooses between "PEDIDO" and "ORÇAMENTO" for the heading.
            graphics.DrawString(((simpleSale.EhPedido ? "PEDIDO" : "ORÇAMENTO") + $" NÚMERO {simpleSale.Codigo}"), italicBold2, Brushes.Black, horizontalCenterPosition, 75 + height, centerStringFormat);

            graphics.DrawString($"Itens do Pedido", regular, Brushes.Black, horizontalCenterPosition, 120 + height, centerStringFormat);

            graphics.DrawLine(blackPen, 5, 135 + height, 280, 135 + height);
            graphics.DrawString($"Descrição", regular6bold, Brushes.Black, 5, 140 + height);
            graphics.DrawString($"Vlr. Unit.", regular6bold, Brushes.Black, 130, 140 + height);
            graphics.DrawString("Un.", regular6bold, Brushes.Black, 180, 140 + height);
            graphics.DrawString("Qtd.", regular6bold, Brushes.Black, 205, 140 + height);
            graphics.DrawString("Vlr. Total", regular6bold, Brushes.Black, 235, 140 + height);

            double totalItems = 0;
            // Rows work like the sales receipt but 5 higher (rule at base 140, text at 145), with
            // the description wrapped to width 110.
            foreach (var product in simpleSale.Produtos)
            {
                height += 20;
                totalItems += Convert.ToDouble(product.Quantidade);

                graphics.DrawLine(blackPen, 5, 140 + height, 280, 140 + height);

                sizeBreakLine = 0;
                graphics.DrawString(UtilsService.BreakLine(graphics, product.ProdDesc, regular6, 110, 9, ref sizeBreakLine), regular6, Brushes.Black, 5, 145 + height);
                graphics.DrawString($"R$ {product.ValorUnitario}", regular6, Brushes.Black, 130, 145 + height);
                graphics.DrawString(product.Unidade, regular6, Brushes.Black, 180, 145 + height);
                graphics.DrawString(product.Quantidade, regular6, Brushes.Black, 205, 145 + height);
                graphics.DrawString($"R$ {product.ValorTotal}", regular6, Brushes.Black, 235, 145 + height);

                height += sizeBreakLine;
            }

            // The totals block is fixed at three rows with no discount or change lines, so it
            // needs no extra height.
            graphics.DrawLine(blackPen, 5, 160 + height, 280, 160 + height);
            graphics.DrawString($"QTD. TOTAL DE ITENS", regular6, Brushes.Black, 5, 170 + height);
            graphics.DrawString(totalItems.ToString(), regular6, Brushes.Black, finalPagHorizontal, 170 + height, rightAlignment);
            graphics.DrawString($"VALOR TOTAL", regular6, Brushes.Black, 5, 185 + height);
            graphics.DrawString($"{simpleSale.ValorTotal.ToString("C2", culture)}", regular6, Brushes.Black, finalPagHorizontal, 185 + height, rightAlignment);
            graphics.DrawString($"VALOR A PAGAR", regular6, Brushes.Black, 5, 200 + height);
            graphics.DrawString($"{simpleSale.ValorFinal.ToString("C2", culture)}", regular6, Brushes.Black, finalPagHorizontal, 200 + height, rightAlignment);

            graphics.DrawString($"IMPRESSO EM {DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")}", regular6, Brushes.Black, horizontalCenterPosition, 225 + height, centerStringFormat);

            // The anonymous branch is taken for a missing consumer or a RazaoSocial equal to
            // "consumidor não identificado" after lowercasing. RazaoSocial is dereferenced without
            // a null check when a consumer exists.
            if (simpleSale.Consumidor == null || simpleSale.Consumidor.RazaoSocial.ToLower() == "consumidor não identificado")
            {
                // With a consumer present, its own RazaoSocial text is printed; the fixed
                // uppercase label is used only when there is no consumer.
                graphics.DrawString($"{(simpleSale.Consumidor?.RazaoSocial ?? "CONSUMIDOR NÃO IDENTIFICADO")}", regular6, Brushes.Black, horizontalCenterPosition, 260 + height, centerStringFormat);
                graphics.DrawString($"CNPJ/CPF - {simpleSale.Consumidor?.Cnpj}", regular6, Brushes.Black, horizontalCenterPosition, 270 + height, centerStringFormat);
            }
            else
            {
                sizeBreakLine = 0;
                // The named client gets a bold heading at base 235. The name wraps at width 315
                // and moves the optional address line down by its wrap count.
                graphics.DrawString($"CLIENTE", italicBold2, Brushes.Black, horizontalCenterPosition, 235 + height, centerStringFormat);
                graphics.DrawString(UtilsService.BreakLine(graphics, simpleSale.Consumidor.RazaoSocial, regular, 315, 10, ref sizeBreakLine), regular, Brushes.Black, horizontalCenterPosition, 250 + height, centerStringFormat);
                height += sizeBreakLine;
                // The address wraps to width 260. Its wrap count and 15 are added to height, but
                // nothing is drawn afterwards on this page.
                if (simpleSale.Consumidor.Endereco != null)
                    graphics.DrawString(UtilsService.BreakLine(graphics, $"{simpleSale.Consumidor.Endereco.Logradouro}, {simpleSale.Consumidor.Endereco.Numero}, {simpleSale.Consumidor.Endereco.Bairro}, {simpleSale.Consumidor.Endereco.Municipio}/{simpleSale.Consumidor.Endereco.Uf?.ToUpper()} - {simpleSale.Consumidor.Endereco.Cep}", regular6, 260, 10, ref sizeBreakLine), regular6, Brushes.Black, horizontalCenterPosition, 265 + height, centerStringFormat);
                height += sizeBreakLine;
                height += 15;
            }

            regular.Dispose();
            regular6.Dispose();
            regular6bold.Dispose();
            italicBold2.Dispose();

        }

        /// <summary>
        /// Returns the names of the printers installed on this machine, as reported by
        /// System.Drawing.Printing, for choosing PrinterName in the configuration.
        /// </summary>
        public PrinterSettings.StringCollection GetInstalledPrinters() => PrinterSettings.InstalledPrinters;

    }
}

/*
 * Prints a simplified NF-e receipt on a named printer by drawing it with System.Drawing.
 * Subclasses supply the invoice data and the print configuration through abstract methods. Print
 * reads the configuration once, turns it into a PrintPage handler and starts the job. The handler
 * passes the page Graphics to PrintNfe, which draws each section top to bottom with a running y
 * coordinate, so every section's position depends on the rows drawn above it.
 */
using ERP_PrinterCommom.Models;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text.RegularExpressions;

namespace ERP_PrinterCommom.Services
{
    /// <summary>
    /// Base for receipt printers: a derived class decides where invoice data and settings come
    /// from, while layout and printing stay here.
    /// </summary>
    public abstract class CommomPrintInvoiceService
    {
        /// <summary>
        /// Called inside PrintNfe on every page event; Emitente, Consumidor, Info, Invoice,
        /// Products and Duplicate are dereferenced without null checks, and BarCodeUrl must be
        /// valid Base64.
        /// </summary>
        public abstract NfeResponse GetNfeToPrint();
        public abstract byte[] GetBarcode();
        /// <summary>
        /// Read once per Print call; PrinterName selects the printer and PrintSize is checked
        /// against the unsupported 58 mm size.
        /// </summary>
        public abstract PrintConfiguration GetConfiguration();

        public void Print()
        {
            using var pd = new PrintDocument();

            var config = GetConfiguration();

            // Building the handler runs the paper size check, so an unsupported size throws before
            // the printer name is set or any job is sent.
            pd.PrintPage += new PrintPageEventHandler(PrintDocument(config));
            pd.PrinterSettings.PrinterName = config.PrinterName;
            // Print raises PrintPage synchronously; the handler leaves HasMorePages at false, so
            // the whole receipt goes onto a single page.
            pd.Print();
        }

        /// <summary>
        /// Only the exact string "58 mm" is rejected; any other value, null included, gets the same
        /// 80 mm layout. The message tells the user to switch to 80 mm and resend.
        /// </summary>
        private Action<object, PrintPageEventArgs> PrintDocument(PrintConfiguration config)
        {
            if(config.PrintSize == "58 mm")
            {
                throw new Exception("Só é possível imprimir DANFE Simplificada de 80 mm, altere o tamanho e envie novamente para impressão.");
            }

            var printAction = new Action<Graphics>(PrintNfe);

            // The sender argument is ignored; only the page Graphics reaches PrintNfe.
            return (sender, args) =>
            {
                //Exibir Informações do DANFE Simplificado
                printAction(args.Graphics);
            };
        }

        /// <summary>
        /// Positions are absolute: x values are fixed columns, and y comes from startLine, which
        /// each call advances inside its argument list before drawing, so adding or removing a row
        /// shifts everything below it.
        /// </summary>
        private void PrintNfe(Graphics graphics)
        {
            var data = GetNfeToPrint();

            // Finds the percentage text for one tax level in the additional information, e.g.
            // "Imposto (4,50%) Federal" yields "(4,50%) Federal". The pattern needs 1–3 digits, a
            // comma, 1–2 digits and a percent sign in parentheses, one whitespace, then the given
            // word; only the first match counts, no match gives an empty string, and a null
            // InformacoesAdicionais makes Match throw.
            string GetTaxPercentage(string local)
            {
                var regex = new Regex($"\\([0-9]{{1,3}},[0-9]{{1,2}}%\\)\\s{local}");
                var value = regex.Match(data.Info.InformacoesAdicionais)?.Value;

                return value;
            }

            using Font printFntArialRegular = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
            using Font fntArialRegularPequena = new Font(FontFamily.GenericSansSerif, 5, FontStyle.Regular);
            using Font fntArialRegularMedia = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Regular);
            using Font fntArialRegularGrande = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
            using Font printFntArialBold = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Bold);
            using Font fntArialBoldMedia = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);
            using Font fntArialBoldMaior = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);
            // width is half of paperWidth and is the x anchor for centered strings, since a Center
            // format centers text on the given point; paperWidth is the length of every separator
            // rule.
            var width = 142;
            var paperWidth = 284;
            // Passed by ref to UtilsService.BreakLine, which may change it; in the product loop
            // its value is added to each item's second-row advance.
            var linesQtd = 0;
            using var linePen = new Pen(Color.Black, 1);
            using var centerLineFormat = new StringFormat
            {
                Alignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisWord
            };

            using var endLineFormat = new StringFormat
            {
                Alignment = StringAlignment.Far,
            };

            using var beginLineFormat = new StringFormat
            {
                Alignment = StringAlignment.Near,
            };

            graphics.DrawString("DANFE Simplificada da NF-e", fntArialBoldMaior, Brushes.Black, width, 5, centerLineFormat);//Centralizado || cabeçario

            // BarCodeUrl carries Base64 image bytes. An empty string decodes to an empty array and
            // the barcode is skipped; the stream stays open until the image is disposed because
            // Image.FromStream needs it while drawing.
            byte[] bytes = Convert.FromBase64String(data.BarCodeUrl);
            if (bytes != null && bytes.Length > 0)
            { 
                using (var stream = new MemoryStream(bytes))
                using (var barcode = Image.FromStream(stream))
                    graphics.DrawImage(barcode, 5, 20, 275, 60);
            }

            // startLine is the running y and lineToAdd the row step: the access key lands at 105,
            // the protocol label at 120, the protocol number and date share the row at 135, and
            // the rule sits at 148.
            var startLine = 90;
            var lineToAdd = 15;

            graphics.DrawString("CHAVE DE ACESSO", fntArialBoldMedia, Brushes.Black, width, startLine, centerLineFormat);//Centralizado
            graphics.DrawString(data.InvoiceId, printFntArialRegular, Brushes.Black, 10, startLine += lineToAdd); //Coluna inicial do texto
            graphics.DrawString("Protocolo de Autorização", printFntArialRegular, Brushes.Black, width, startLine += lineToAdd, centerLineFormat);
            graphics.DrawString(data.Protocol, printFntArialRegular, Brushes.Black, 55, startLine += lineToAdd); //Coluna inicial do texto
            graphics.DrawString(data.DateProtocol.ToString("dd/MM/yyyy HH:mm:ss"), printFntArialRegular, Brushes.Black, 145, startLine); //Coluna inicial do texto
            graphics.DrawLine(linePen, 0, startLine + 13, paperWidth, startLine + 13);

            graphics.DrawString(data.Emitente.RazaoSocial.ToUpper(), printFntArialRegular, Brushes.Black, 5, startLine += lineToAdd); //Coluna inicial do texto
            graphics.DrawString(UtilsService.BreakLine(graphics, $"{data.Emitente.Endereco.Logradouro.ToUpper()}, {data.Emitente.Endereco.Numero.ToUpper()}, {data.Emitente.Endereco.Bairro.ToUpper()}, {data.Emitente.Endereco.Municipio.ToUpper()}/{data.Emitente.Endereco.Uf?.ToUpper()}", printFntArialRegular, 240, 10, ref linesQtd), printFntArialRegular, Brushes.Black, 5, startLine += lineToAdd); //Coluna inicial do texto
            graphics.DrawString($"CNPJ: {data.Emitente.Cnpj} IE: {data.Emitente.InscricaoEstadual}", printFntArialRegular, Brushes.Black, 5, startLine += lineToAdd + 5); //Coluna inicial do texto
            graphics.DrawLine(linePen, 0, startLine + 33, paperWidth, startLine + 33);

            graphics.DrawString(data.Contingency ? "EMITIDA EM CONTINGÊNCIA\nPendente de Autorização" : "EMISSÃO NORMAL", fntArialRegularGrande, Brushes.Black, width, startLine += lineToAdd + 20, centerLineFormat);//Centralizado

            // startLine is assigned here, not advanced, so the entry/exit box is always at y 245
            // whatever the rows above used; the digit goes at x 83 inside the 25×25 box and the
            // legend at x 110, both at 250.
            graphics.DrawRectangle(linePen, 75, startLine = lineToAdd + 230, 25, 25);
            graphics.DrawString("0 - ENTRADA / 1 - SAÍDA", fntArialRegularPequena, Brushes.Black, 110, startLine += 5); //Coluna inicial do texto
            graphics.DrawString(data.Entry ? "0" : "1", fntArialBoldMedia, Brushes.Black, 83, startLine); //Coluna inicial do texto

            graphics.DrawString($"Número: {data.InvoiceNumber} - Série: {data.InvoiceSerie}", printFntArialRegular, Brushes.Black, width, startLine += lineToAdd + 10, centerLineFormat);//Centralizado
            graphics.DrawString($"Emissão: {data.DateInvoice:dd/MM/yyyy HH:mm:ss}", printFntArialRegular, Brushes.Black, width, startLine += lineToAdd, centerLineFormat);//Centralizado
            graphics.DrawLine(linePen, 0, startLine + 13, paperWidth, startLine + 13);

            graphics.DrawString("DESTINATÁRIO", fntArialBoldMedia, Brushes.Black, width, startLine += lineToAdd, centerLineFormat);//Centralizado
            graphics.DrawString("Autorizado o uso da NF-e", fntArialBoldMedia, Brushes.Black, 40, startLine += lineToAdd);
            graphics.DrawString(UtilsService.BreakLine(graphics, data.Consumidor.RazaoSocial.ToUpper(), printFntArialRegular, 240, 10, ref linesQtd), printFntArialRegular, Brushes.Black, 5, startLine += lineToAdd); //Coluna inicial do texto
            graphics.DrawString(UtilsService.BreakLine(graphics, $"{data.Consumidor.Endereco.Logradouro.ToUpper()}, {data.Consumidor.Endereco.Numero.ToUpper()}, {data.Consumidor.Endereco.Bairro.ToUpper()}, {data.Consumidor.Endereco.Municipio.ToUpper()}/{data.Consumidor.Endereco.Uf?.ToUpper()}", printFntArialRegular, 240, 10, ref linesQtd), printFntArialRegular, Brushes.Black, 5, startLine += lineToAdd + 5); //Coluna inicial do texto
            graphics.DrawString($"CNPJ: {data.Consumidor.Cnpj} IE: {data.Consumidor.InscricaoEstadual}", printFntArialRegular, Brushes.Black, 5, startLine += lineToAdd + 5); //Coluna inicial do texto
            graphics.DrawLine(linePen, 0, startLine + 20, paperWidth, startLine + 20);

            // The two header rows mirror the two rows drawn per product: item, code and
            // description, then CFOP, CST, quantity, unit value and item value in the same x
            // columns.
            graphics.DrawString("Item", printFntArialRegular, Brushes.Black, 5, startLine += lineToAdd + 5);//Colunex
            graphics.DrawString("Código", printFntArialRegular, Brushes.Black, 40, startLine);//Colunex
            graphics.DrawString("Descrição do Produto", printFntArialBold, Brushes.Black, width - 5, startLine);//Colunex

            graphics.DrawString("Cfop", printFntArialRegular, Brushes.Black, 5, startLine += lineToAdd);//Colunex
            graphics.DrawString("Cst", printFntArialRegular, Brushes.Black, 50, startLine);//Colunex
            graphics.DrawString("Qtd", printFntArialRegular, Brushes.Black, 100, startLine);//Colunex
            graphics.DrawString("V.Unit. (R$)", printFntArialRegular, Brushes.Black, 150, startLine);//Colunex
            graphics.DrawString("V.Item (R$)", printFntArialRegular, Brushes.Black, 220, startLine);//Colunex

            graphics.DrawLine(linePen, 0, startLine + 15, paperWidth, startLine + 15);
            var itemCount = 1;
            // Each product advances 25 to its first row and 20 plus linesQtd to its second, so
            // with linesQtd 0 the first product sits at 435 and 455. linesQtd is cleared once
            // here, not per item, so what BreakLine leaves in it carries into the next product.
            lineToAdd = 25;
            linesQtd = 0;


            foreach (var item in data.Products)
            {
                graphics.DrawString((itemCount++).ToString("00"), printFntArialRegular, Brushes.Black, 5, startLine += lineToAdd);//Colunex
                graphics.DrawString(item.ProdCod, printFntArialRegular, Brushes.Black, 57, startLine, centerLineFormat);//Colunex
                graphics.DrawString(UtilsService.BreakLine(graphics, item.ProdDesc, printFntArialRegular, 180, 10, ref linesQtd), printFntArialRegular, Brushes.Black, 185, startLine, centerLineFormat);//Colunex

                graphics.DrawString(item.Cfop, printFntArialRegular, Brushes.Black, 5, startLine += 20 + linesQtd);//Colunex
                graphics.DrawString(item.Cst, printFntArialRegular, Brushes.Black, 50, startLine);//Colunex
                graphics.DrawString(item.Quantidade, printFntArialRegular, Brushes.Black, 100, startLine);//Colunex
                graphics.DrawString(item.ValorUnitario, printFntArialRegular, Brushes.Black, 155, startLine);//Colunex
                graphics.DrawString(item.ValorTotal, printFntArialRegular, Brushes.Black, 225, startLine);//Colunex
            }

            graphics.DrawLine(linePen, 0, startLine + 20, paperWidth, startLine + 20);
            // Totals use a 15 step again; TotalItens is printed as given and is not counted from
            // Products.
            lineToAdd = 15;

            graphics.DrawString("Qtde Total de Itens", fntArialRegularGrande, Brushes.Black, 5, startLine += lineToAdd + 10);
            graphics.DrawString(data.TotalItens.ToString(), fntArialRegularGrande, Brushes.Black, 225, startLine);//Colunex

            graphics.DrawString("Valor Total", fntArialRegularGrande, Brushes.Black, 5, startLine += lineToAdd);
            graphics.DrawString(data.TotalPrice.ToString("0.00"), fntArialRegularGrande, Brushes.Black, 225, startLine);//Colunex
            graphics.DrawLine(linePen, 0, startLine + 50, paperWidth, startLine + 50);

            // The invoice section uses a 10 step; the Fatura heading advances 50, the same offset
            // as the rule under the totals.
            lineToAdd = 10;

            graphics.DrawString("Fatura", printFntArialBold, Brushes.Black, 5, startLine += lineToAdd + 40);
            graphics.DrawString("Pagamento", fntArialRegularMedia, Brushes.Black, 5, startLine += lineToAdd + 5);
            graphics.DrawString("NÚMERO", fntArialRegularMedia, Brushes.Black, 60, startLine);
            graphics.DrawString("Valor", fntArialRegularMedia, Brushes.Black, 120, startLine);
            graphics.DrawString("Desconto", fntArialRegularMedia, Brushes.Black, 165, startLine);
            graphics.DrawString("Valor Líquido", fntArialRegularMedia, Brushes.Black, 210, startLine);
            graphics.DrawString(data.Invoice.Pagamento, fntArialRegularMedia, Brushes.Black, 5, startLine += lineToAdd);
            graphics.DrawString(data.Invoice.Numero, fntArialRegularMedia, Brushes.Black, 70, startLine, centerLineFormat);//Colunex
            graphics.DrawString(data.Invoice.ValorOriginal.ToString("0.00"), fntArialRegularMedia, Brushes.Black, 120, startLine);
            graphics.DrawString(data.Invoice.Desconto.ToString("0.00"), fntArialRegularMedia, Brushes.Black, 170, startLine);
            graphics.DrawString(data.Invoice.ValorLiquido.ToString("0.00"), fntArialRegularMedia, Brushes.Black, 210, startLine);
            graphics.DrawLine(linePen, 0, startLine + 10, paperWidth, startLine + 10);

            graphics.DrawString("DUPLICATAS", printFntArialBold, Brushes.Black, 5, startLine += lineToAdd);
            graphics.DrawString("Nº DUPLICATA", fntArialRegularMedia, Brushes.Black, 5, startLine += lineToAdd + 5);
            graphics.DrawString("VENC.", fntArialRegularMedia, Brushes.Black, 125, startLine);
            graphics.DrawString("VALOR", fntArialRegularMedia, Brushes.Black, 220, startLine);
            graphics.DrawLine(linePen, 0, startLine + 10, paperWidth, startLine + 10);

            // One row per duplicate, 10 apart; with an empty list the closing rule lands on the
            // same y as the header rule.
            foreach (var duplicate in data.Duplicate)
            {
                graphics.DrawString(duplicate.Numero, fntArialRegularMedia, Brushes.Black, 5, startLine += lineToAdd);
                graphics.DrawString(duplicate.Vencimento.ToString("dd/MM/yyyy"), fntArialRegularMedia, Brushes.Black, 110, startLine);
                graphics.DrawString(duplicate.Valor.ToString("0.00"), fntArialRegularMedia, Brushes.Black, 220, startLine);
            }
            graphics.DrawLine(linePen, 0, startLine + 10, paperWidth, startLine + 10);

            // The approximate tax block is drawn only when at least one of TaxesAverageValue,
            // CountryTaxesAverageValue or CityTaxesAverageValue is positive.
            if(data.TaxesAverageValue > 0 || data.CountryTaxesAverageValue > 0 || data.CityTaxesAverageValue > 0)
            {
                var taxesDescription = new List<string>();

                if (data.TaxesAverageValue > 0)
                {
                    taxesDescription.Add($"R$ {data.TaxesAverageValue:N2} {GetTaxPercentage("Federal")}");
                }

                if (data.CountryTaxesAverageValue > 0)
                {
                    // Entries after the first start with a newline, so joining them with an empty
                    // separator stacks them; N2 adds culture group separators, e.g. 1234.5 becomes
                    // 1,234.50 under en-US.
                    taxesDescription.Add($"{Environment.NewLine} R$ {data.CountryTaxesAverageValue:N2} {GetTaxPercentage("Estadual")}");
                }

                if (data.CityTaxesAverageValue > 0)
                {
                    taxesDescription.Add($"{Environment.NewLine} R$ {data.CityTaxesAverageValue:N2} {GetTaxPercentage("Municipal")}");
                }

                // The heading, the stacked entries and the source note each take their own line,
                // drawn at x 5 on the y of the closing duplicates rule.
                graphics.DrawString($"Valor aprox. dos tributos:{Environment.NewLine} {String.Join("", taxesDescription)}{Environment.NewLine} (Fonte: IBPT)"
                , fntArialRegularMedia, Brushes.Black, 5, startLine += lineToAdd);
            }
        }
    }
}

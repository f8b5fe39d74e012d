/*
 * Prints a receipt for a cash-register operation, either a reinforcement or a withdrawal, on the
 * configured receipt printer. Print checks the ids and stores them, and PrintProcess builds a
 * PrintDocument whose page handler is picked by PrintDocument from the configured paper size.
 * Either layout fetches the operation from the API while the page is being drawn, then draws
 * fixed-position text. The 80 mm layout also draws the issuer logo, whose URL is saved during that
 * fetch. The ids live in static fields, so every instance reads the values from the most recent
 * Print call.
 */
using ERP_PrinterCommom.Enums;
using ERP_PrinterCommom.Models;
using ERP_PrinterCommom.Services;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;

namespace ERP_PrintIntegrator.Services.Prints
{
    public class PrintOperationsPDV
    {
        #region Properties

        /// <summary>
        /// Static, so shared by all instances. GetOperationToPrint builds its URL from whatever
        /// values these hold at the moment the page is drawn.
        /// </summary>
        private static string UserId = string.Empty;
        private static string OperationId = string.Empty;
        /// <summary>
        /// Set by GetOperationToPrint and read by GetCompanyLogo, so the operation must be fetched
        /// before the logo.
        /// </summary>
        private string LogoUrl;

        #endregion

        #region Print

        /// <summary>
        /// Any failure inside the try is rethrown with the URL, the operation id and the user id,
        /// and the original is kept as the inner exception.
        /// </summary>
        public void Print(InvokeType type, string userId, string operationId)
        {
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(operationId))
            {
                throw new Exception("Não foi possível imprimir o Comprovante de Operação PDV."
                                    + " Verifique sua conexão.");
            }

            try
            {
                UserId = userId;
                OperationId = operationId;
                LogsService.Write($"Imprimindo Comprovante da Operação PDV: {operationId}");
                PrintProcess(type);
            }
            catch (Exception ex)
            {
                throw new Exception("Falha ao imprimir Comprovante de Operação PDV." + Environment.NewLine +
                                    $"URL: {AppSettingsService.NovaApiV2Url} - OperationPdvId: {OperationId} - UserId: {UserId}", ex);
            }
        }

        /// <summary>
        /// PrintDocument.Print raises PrintPage synchronously, so disposing the document with using
        /// at method end happens after the page is drawn.
        /// </summary>
        private void PrintProcess(InvokeType type)
        {
            using var printDocument = new PrintDocument();
            var config = GetConfiguration();
            printDocument.PrintPage += new PrintPageEventHandler(PrintDocument(config, type).Invoke);
            printDocument.PrinterSettings.PrinterName = config.PrinterName;
            printDocument.Print();
        }

        private Action<object, PrintPageEventArgs> PrintDocument(PrintConfiguration config, InvokeType type)
        {
            Action<Graphics> printAction;
            // Matches only the exact text "58 mm". Any other value, including null, falls through
            // to the 80 mm layout.
            if (config.PrintSize == "58 mm")
            {
                printAction = Print58mm;
            }
            else
            {
                printAction = Print80mm;
            }

            return (sender, args) => printAction(args.Graphics);
        }

        /// <summary>
        /// Draws at fixed y positions. Centred lines use X as their centre, and value columns use
        /// labelX as their right edge.
        /// </summary>
        private void Print58mm(Graphics graphics)
        {
            var operation = GetOperationToPrint();

            Font fontStandard2 = new Font(FontFamily.GenericSansSerif, 6f, System.Drawing.FontStyle.Regular);
            Font fontHeaderTitle = new Font(FontFamily.GenericSansSerif, 6f, System.Drawing.FontStyle.Bold);

            StringFormat stringFormatCenter = new StringFormat
            {
                Alignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisWord
            };
            StringFormat stringFormatFar = new StringFormat
            {
                Alignment = StringAlignment.Far
            };

            // For this narrower layout, X = 101 centres the text and labelX = 203 is the right
            // edge for far-aligned values.
            int X = 101;
            int labelX = 203;
            int addY = 0;
            int y = 0;

            graphics.DrawString($"{operation.Issuer.RazaoSocial.ToUpper()}", fontHeaderTitle, Brushes.Black, X, 10, stringFormatCenter);
            graphics.DrawString($"CNPJ - {operation.Issuer.Cnpj}", fontStandard2, Brushes.Black, X, 20, stringFormatCenter);
            graphics.DrawString($"Inscrição Estadual - {operation.Issuer.InscricaoEstadual}", fontStandard2, Brushes.Black, X, 30, stringFormatCenter);
            // The "\n" after the neighbourhood splits the centred address into two lines. Uf is
            // null-checked before uppercasing, while the other address parts are inserted as they
            // are.
            graphics.DrawString($"{operation.Issuer.Endereco.Logradouro}, {operation.Issuer.Endereco.Numero} - {operation.Issuer.Endereco.Bairro + "\n"}{operation.Issuer.Endereco.Municipio}, {operation.Issuer.Endereco.Uf?.ToUpper()} " +
                    $"- CEP : {operation.Issuer.Endereco.Cep}", fontStandard2, Brushes.Black, X, 40, stringFormatCenter);

            graphics.DrawString($"COMPROVANTE DE OPERAÇÃO DE CAIXA", fontHeaderTitle, Brushes.Black, X, 75, stringFormatCenter);
            // Any OperationType other than CashReinforcement is labelled as a withdrawal, here and
            // in the reason and value captions.
            graphics.DrawString(operation.OperationType == TipoOperacaoPDV.CashReinforcement ? ">>>>>>>>REFORÇO DE CAIXA<<<<<<<<" : ">>>>>>>RETIRADA DE CAIXA<<<<<<<", fontHeaderTitle, Brushes.Black, X, 100, stringFormatCenter);
            graphics.DrawString($"REALIZADO NO DIA: {operation.Date.ToString("dd/MM/yyyy - HH:mm")}", fontHeaderTitle, Brushes.Black, X, 115, stringFormatCenter);
            graphics.DrawString(operation.OperationType == TipoOperacaoPDV.CashReinforcement ? "Motivo do Reforço" : "Motivo da Retirada", fontHeaderTitle, Brushes.Black, 5, 150);
            // UtilsService.BreakLine wraps the reason text and takes y by reference, and the
            // wrapped text is drawn starting at y 170.
            graphics.DrawString(UtilsService.BreakLine(graphics, operation.CashWithdrawalReason, fontStandard2, 430, 10,ref y), fontStandard2, Brushes.Black, 5, 170);

            graphics.DrawString($"REALIZADO POR:", fontStandard2, Brushes.Black, 5, 200 + addY);
            graphics.DrawString($"{operation.OperatorName}", fontStandard2, Brushes.Black, labelX, 200 + addY, stringFormatFar);

            graphics.DrawString($"E-MAIL:", fontStandard2, Brushes.Black, 5, 215 + addY);
            graphics.DrawString($"{operation.Username}", fontStandard2, Brushes.Black, labelX, 215 + addY, stringFormatFar);

            graphics.DrawString(operation.OperationType == TipoOperacaoPDV.CashReinforcement ? "VALOR REFORÇADO:" : "VALOR RETIRADO:", fontStandard2, Brushes.Black, 5, 230 + addY);
            // "0.00" uses the current culture, so 150.5 prints as "R$ 150.50", or as "R$ 150,50"
            // under a culture that uses a comma.
            graphics.DrawString("R$ " + operation.Value.ToString("0.00"), fontStandard2, Brushes.Black, labelX, 230 + addY, stringFormatFar);

            graphics.DrawString($"valores apenas em dinheiro e cheque.", fontHeaderTitle, Brushes.Black, labelX, 240 + addY, stringFormatFar);

            fontStandard2.Dispose();
            fontHeaderTitle.Dispose();
        }

        /// <summary>
        /// Same content as the 58 mm layout but wider, with X = 142 and labelX = 284. The issuer
        /// block is left-aligned at x 70 to leave room for a 60 by 60 logo. The using declarations
        /// dispose the fonts when the method returns.
        /// </summary>
        private void Print80mm(Graphics graphics)
        {
            var operation = GetOperationToPrint();

            using Font fontStandard2 = new Font(FontFamily.GenericSansSerif, 7f, System.Drawing.FontStyle.Regular);
            using Font fontHeaderTitle = new Font(FontFamily.GenericSansSerif, 6f, System.Drawing.FontStyle.Bold);

            using Font fontHeaderTitle80mm = new Font(FontFamily.GenericSansSerif, 8f, System.Drawing.FontStyle.Bold);
            using Font fontHeaderTitle80mmBigger = new Font(FontFamily.GenericSansSerif, 9f, System.Drawing.FontStyle.Bold);

            StringFormat stringFormatCenter = new StringFormat
            {
                Alignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisWord
            };
            StringFormat stringFormatFar = new StringFormat
            {
                Alignment = StringAlignment.Far
            };

            int X = 142;
            int labelX = 284;

            int y = 0;
            int addY = 0;

            // Must come after GetOperationToPrint, which sets LogoUrl. An empty array, which is
            // what GetCompanyLogo returns without a URL, skips the logo.
            var logo = GetCompanyLogo();
            if (logo != null && logo.Length != 0)
            {
                // The stream stays open while the image is drawn, because GDI+ needs the source
                // stream for the image's lifetime.
                using (MemoryStream mem = new MemoryStream(logo))
                using (Image image = Image.FromStream(mem))
                {
                    graphics.DrawImage(image, 5, 5, 60, 60);
                }
            }

            graphics.DrawString($"{operation.Issuer.RazaoSocial.ToUpper()}", fontHeaderTitle, Brushes.Black, 70, 10);
            graphics.DrawString($"CNPJ - {operation.Issuer.Cnpj}", fontStandard2, Brushes.Black, 70, 20);
            graphics.DrawString($"Inscrição Estadual - {operation.Issuer.InscricaoEstadual}", fontStandard2, Brushes.Black, 70, 30);
            // The single-line address is wrapped by BreakLine with the same width arguments as the
            // reason text.
            graphics.DrawString(UtilsService.BreakLine(graphics, $"{operation.Issuer.Endereco.Logradouro}, {operation.Issuer.Endereco.Numero} - {operation.Issuer.Endereco.Bairro + ", "}"
                    + $"{operation.Issuer.Endereco.Municipio}, {operation.Issuer.Endereco.Uf?.ToUpper()} "
                    + $"- CEP : {operation.Issuer.Endereco.Cep}", fontStandard2, 430, 10, ref y), fontStandard2, Brushes.Black, 70, 40);

            graphics.DrawString("COMPROVANTE DE OPERAÇÃO DE CAIXA", fontHeaderTitle80mm, Brushes.Black, X, 75, stringFormatCenter);
            graphics.DrawString(operation.OperationType == TipoOperacaoPDV.CashReinforcement ? ">>>>>>REFORÇO DE CAIXA<<<<<<" : ">>>>>RETIRADA DE CAIXA<<<<<", fontHeaderTitle80mmBigger, Brushes.Black, X, 100, stringFormatCenter);
            graphics.DrawString($"REALIZADO NA DATA:" + operation.Date.ToString("dd/MM/yyyy - HH:mm"), fontHeaderTitle, Brushes.Black, X, 115, stringFormatCenter);
            graphics.DrawString(operation.OperationType == TipoOperacaoPDV.CashReinforcement ? "Motivo do Reforço" : "Motivo da Retirada", fontHeaderTitle80mm, Brushes.Black, 5, 150);
            graphics.DrawString(UtilsService.BreakLine(graphics, operation.CashWithdrawalReason, fontStandard2, 430, 10, ref y), fontStandard2, Brushes.Black, 5, 170);


            graphics.DrawString($"REALIZADO POR:", fontStandard2, Brushes.Black, 5, 200 + addY);
            graphics.DrawString($"{operation.OperatorName}", fontStandard2, Brushes.Black, labelX, 200 + addY, stringFormatFar);

            graphics.DrawString($"E-MAIL:", fontStandard2, Brushes.Black, 5, 215 + addY);
            graphics.DrawString($"{operation.Username}", fontStandard2, Brushes.Black, labelX, 215 + addY, stringFormatFar);

            graphics.DrawString(operation.OperationType == TipoOperacaoPDV.CashReinforcement ? "VALOR REFORÇADO:" : "VALOR RETIRADO:", fontStandard2, Brushes.Black, 5, 230 + addY);
            graphics.DrawString("R$ " + operation.Value.ToString("0.00"), fontStandard2, Brushes.Black, labelX, 230 + addY, stringFormatFar);

            graphics.DrawString($"valores apenas em dinheiro e cheque.", fontHeaderTitle, Brushes.Black, 5, 240 + addY);
        }

        #endregion

        #region Get

        /// <summary>
        /// Also saves the issuer's logo URL, so Issuer must be present in the response.
        /// </summary>
        public OperationResponse GetOperationToPrint()
        {
            var apiService = new ApiService();
            var requestUri = $"{AppSettingsService.NovaApiV2Url}PrintOrder/GetOperation?userId={UserId}&operationId={OperationId}";
            var operation = apiService.Get<OperationResponse>(requestUri);

            LogoUrl = operation.Issuer.LogoUrl;
            return operation;
        }

        /// <summary>
        /// Downloads the logo bytes from the saved URL. With no URL it returns an empty array, and
        /// Print80mm treats that as no logo.
        /// </summary>
        public byte[] GetCompanyLogo()
        {
            if (!string.IsNullOrEmpty(LogoUrl))
            {
                var apiService = new ApiService();
                return apiService.Get<byte[]>(LogoUrl);
            }
            return new byte[0];
        }

        /// <summary>
        /// The configuration is read again on every print, so printer and size changes apply to the
        /// next receipt.
        /// </summary>
        private static PrintConfiguration GetConfiguration()
        {
            return ConfigurationService.Get();
        }

        #endregion
    }
}

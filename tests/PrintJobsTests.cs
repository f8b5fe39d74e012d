using ERP_PrinterCommom.Enums;
using ERP_PrintIntegrator.Services.Prints;
using Xunit;
using static ERP_PrintIntegrator.Tests.PrinterFixture;

namespace ERP_PrintIntegrator.Tests
{
    /// <summary>Each job as MainWindow.Print calls it, read back from the PDF printer.</summary>
    [Collection("Impressora")]
    public class PrintJobsTests
    {
        [Fact]
        public void Nfce80mm()
        {
            UsePrinter("80 mm");

            var text = PrintAndRead(() => new PrintOrderService().Print(InvokeType.Nfce, UserId, "1001"));

            Assert.Contains("DOCUMENTO AUXILIAR DA NOTA FISCAL DE CONSUMIDOR", text);
            Assert.Contains("Código", text);
            Assert.Contains("NFC-e Número 5123 Série 1", text);
            Assert.Contains("CAFE TORRADO", text);
            Assert.Contains("50261212345678000190650010000051231000051230", text);
            Assert.Contains("MARIA DA SILVA", text);
            Assert.Contains("COMPROVANTE TEF CLIENTE", text);
        }

        [Fact]
        public void Nfce58mm()
        {
            UsePrinter("58 mm");

            var text = PrintAndRead(() => new PrintOrderService().Print(InvokeType.Nfce, UserId, "1001"));

            Assert.Contains("DE CONSUMIDOR ELETRÔNICA", text);
            Assert.Contains("Cód.", text);
            Assert.DoesNotContain("Código", text);
            Assert.Contains("NFC-e Número 5123 Série 1", text);
            Assert.Contains("R$ 59,80", text);
        }

        [Fact]
        public void Cfe()
        {
            UsePrinter("80 mm");

            var text = PrintAndRead(() => new PrintOrderService().Print(InvokeType.Cfe, UserId, "1001"));

            Assert.Contains("CUPOM FISCAL ELETRÔNICO - SAT", text);
            Assert.Contains("Extrato No. 000123", text);
            Assert.Contains("SAT No. 900001234", text);
            Assert.Contains("CPF/CNPJ do Consumidor: 123.456.789-09", text);
        }

        [Fact]
        public void SalesReceipt_WithEntriesAndTefReceipt()
        {
            UsePrinter("80 mm");

            var text = PrintAndRead(() => new PrintOrderService().Print(InvokeType.SalesReceipt, UserId, "1001"));

            Assert.Contains("COMPROVANTE DE VENDA", text);
            Assert.Contains("À VISTA", text);
            Assert.Contains("R$ 60,00", text);
            Assert.Contains("VENDA NÚMERO 1001", text);
            Assert.Contains("COMPROVANTE TEF CLIENTE", text);
            Assert.Contains("VALOR APROVADO: 59,80", text);
            Assert.Contains("COMPROVANTE TEF OPERADOR", text);
        }

        [Fact]
        public void Budget()
        {
            UsePrinter("80 mm");

            var text = PrintAndRead(() => new PrintOrderService().Print(InvokeType.SimpleBudget, UserId, "1002"));

            Assert.Contains("ORÇAMENTO NÚMERO 1002", text);
            Assert.Contains("Itens do Pedido", text);
            Assert.Contains("COMERCIAL ALVORADA LTDA", text);
            Assert.Contains("ACUCAR CRISTAL 1KG", text);
        }

        [Fact]
        public void ExchangeCoupon()
        {
            UsePrinter("80 mm");

            var text = PrintAndRead(() => new PrintExchangeCouponService().Print(InvokeType.ExchangeCoupon, UserId, "1001"));

            Assert.Contains("CUPOM DE TROCA", text);
            Assert.Contains("VENDA NÚMERO 1001", text);
            Assert.Contains("PRAZO MAXIMO PARA ACEITAR TROCA DA VENDA 04/01/2027", text);
            Assert.Contains("JOAO VENDEDOR", text);
        }

        [Theory]
        [InlineData("op-1", "REFORÇO DE CAIXA", "VALOR REFORÇADO:", "R$ 150,00")]
        [InlineData("op-2", "RETIRADA DE CAIXA", "VALOR RETIRADO:", "R$ 500,00")]
        public void PdvOperation(string operationId, string title, string valueLabel, string value)
        {
            UsePrinter("80 mm");

            var text = PrintAndRead(() => new PrintOperationsPDV().Print(InvokeType.PdvOperation, UserId, operationId));

            Assert.Contains("COMPROVANTE DE OPERAÇÃO DE CAIXA", text);
            Assert.Contains(title, text);
            Assert.Contains(valueLabel, text);
            Assert.Contains(value, text);
        }

        [Fact]
        public void SimplifiedDanfe80mm()
        {
            UsePrinter("80 mm");

            var text = PrintAndRead(() => new PrintInvoiceService().Print(UserId, "nfe-1"));

            Assert.Contains("Autorizado o uso da NF-e", text);
            Assert.Contains("Número: 845 - Série: 1", text);
            Assert.Contains("50261212345678000190550010000008451000008450", text);
            Assert.Contains("COMERCIAL ALVORADA LTDA", text);
            Assert.Contains("845-001", text);
        }

        [Fact]
        public void SimplifiedDanfe58mm_IsRefused()
        {
            UsePrinter("58 mm");

            var exception = PrintsNothing(() => new PrintInvoiceService().Print(UserId, "nfe-1"));

            Assert.Contains("Só é possível imprimir DANFE Simplificada de 80 mm", exception.InnerException.Message);
        }

        [Fact]
        public void ProductTags_Drawn()
        {
            UsePrinter("80 mm");

            var text = PrintAndRead(() => new PrintProductTagService(InvokeType.ProductTag, UserId, "tag-1").Print());

            Assert.Contains("7891234567895", text);
            Assert.Contains("Código: 790", text);
            Assert.Contains("CAFE TORRADO 500G", text);
            Assert.Contains("Valor: R$ 19,90", text);
        }

        [Fact]
        public void ExpeditionTag_Drawn()
        {
            UsePrinter("80 mm");

            var text = PrintAndRead(() => new PrintExpeditionTagService(UserId, "exp-1").Print());

            Assert.Contains("IDENTIFICADOR DE VOLUMES", text);
            Assert.Contains("TRANSPORTES RAPIDO", text);
            Assert.Contains("1-845", text);
            Assert.Contains("001 / 002", text);
            Assert.Contains("Av. Afonso Pena, 2500, Centro", text);
            Assert.Contains("Campo Grande - MS", text);
        }

        [Fact]
        public void MissingId_IsRefusedBeforePrinting()
        {
            UsePrinter("80 mm");

            var exception = PrintsNothing(() => new PrintOrderService().Print(InvokeType.Nfce, UserId, ""));

            Assert.StartsWith("Não foi possível imprimir a venda", exception.Message);
        }

        [Fact]
        public void UnknownId_FailsWithTheServersMessage()
        {
            UsePrinter("80 mm");

            var exception = PrintsNothing(() => new PrintOrderService().Print(InvokeType.Nfce, UserId, "9999"));

            Assert.StartsWith("Falha ao imprimir documento da venda.", exception.Message);
            Assert.Contains("Documento 9999 do usuário user-1 não encontrado", exception.InnerException.Message);
        }
    }
}

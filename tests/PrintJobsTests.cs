/*
 * Runs each print service against the server's store and asserts on the text read back from the
 * printer through PrinterFixture. It covers NFC-e, CF-e, receipts, budgets, exchange coupons, cash
 * operations, the simplified DANFE, product and expedition tags, and failures. WithDocument lets a
 * test change one stored document and then restores a deep copy, so later tests see the original
 * data. Each test first calls UsePrinter with the paper width its expected text depends on. Tests
 * expecting a failure use PrintsNothing and inspect the exception it returns.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ERP_PrinterCommom.Enums;
using ERP_PrintIntegrator.Services.Prints;
using Newtonsoft.Json.Linq;
using Xunit;
using static ERP_PrintIntegrator.Tests.PrinterFixture;

namespace ERP_PrintIntegrator.Tests
{
    /// <summary>Each job as MainWindow.Print calls it, read back from the PDF printer.</summary>
    [Collection("Impressora")]
    public class PrintJobsTests
    {
        private readonly PrinterFixture _fixture;

        public PrintJobsTests(PrinterFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>Runs <paramref name="test"/> with a document of the store changed, then puts it back.</summary>
        private T WithDocument<T>(string route, string id, Action<JObject> change, Func<T> test)
        {
            // route is the last segment of the route, such as GetNfce, because the store keeps
            // documents under users, then the user id, then that segment, then the document id.
            var documents = (JObject)_fixture.Server.Store["users"][UserId][route];
            // The copy is taken before the change, and restoring it in finally puts the data back
            // even when the test throws.
            var original = documents[id].DeepClone();
            // The change is made under the Store lock that the server thread holds while
            // answering, so no request reads a half-changed document.
            lock (_fixture.Server.Store) change((JObject)documents[id]);
            try
            {
                return test();
            }
            finally
            {
                lock (_fixture.Server.Store) documents[id] = original;
            }
        }

        [Fact]
        public void Nfce80mm()
        {
            UsePrinter("80 mm");

            // The same id, 1001, names separate documents under GetNfce, GetSale, GetCfe and the
            // other sale routes.
            var text = PrintAndRead(() => new PrintOrderService().Print(InvokeType.Nfce, UserId, "1001"));

            Assert.Contains("DOCUMENTO AUXILIAR DA NOTA FISCAL DE CONSUMIDOR", text);
            Assert.Contains("Código", text);
            Assert.Contains("NFC-e Número 5123 Série 1", text);
            Assert.Contains("CAFE TORRADO", text);
            // The long digit string must appear unbroken in the text.
            Assert.Contains("50261212345678000190650010000051231000051230", text);
            Assert.Contains("MARIA DA SILVA", text);
            Assert.Contains("COMPROVANTE TEF CLIENTE", text);
        }

        [Fact]
        public void Nfce58mm()
        {
            UsePrinter("58 mm");

            var text = PrintAndRead(() => new PrintOrderService().Print(InvokeType.Nfce, UserId, "1001"));

            // At 58 mm the title wraps at a different point and the column label is shortened:
            // "Cód." must appear and "Código" must not.
            Assert.Contains("DE CONSUMIDOR ELETRÔNICA", text);
            Assert.Contains("Cód.", text);
            Assert.DoesNotContain("Código", text);
            Assert.Contains("NFC-e Número 5123 Série 1", text);
            Assert.Contains("R$ 59,80", text);
        }

        [Theory]
        [InlineData("80 mm", "Trocas em ate 30 dias somente com o cupom impresso e as etiquetas", "Retire seu pedido na loja do Shopping Norte de segunda a sabado")]
        [InlineData("58 mm", "Trocas em ate 30 dias com esta nota e as etiquetas", "Retire o pedido da Rua Bahia de segunda a sabado")]
        public void Nfce_AdditionalInformation_KeepsEveryWord(string size, string lineOfExactlyTheLimit, string lineWhoseLastWordIsRepeated)
        {
            UsePrinter(size);
            // Each of the three pieces joined by '|' must survive wrapping with every word; the
            // last holds a URL too wide for one line.
            var info = $"{lineOfExactlyTheLimit}|{lineWhoseLastWordIsRepeated}|Acompanhe em https://loja.exemplo.com.br/pedidos/acompanhar/000123456789 obrigado";

            var text = WithDocument("GetNfce", "1001", nfce => nfce["Info"]["InformacoesAdicionais"] = info,
                () => PrintAndRead(() => new PrintOrderService().Print(InvokeType.Nfce, UserId, "1001")));

            // Collapsing all whitespace, line breaks included, to single spaces lets a phrase
            // match even where the print wrapped it.
            var printed = Regex.Replace(text, @"\s+", " ");
            Assert.Contains(lineOfExactlyTheLimit, printed);
            Assert.Contains(lineWhoseLastWordIsRepeated, printed);
            // Only the start of the URL is checked, so the URL may be cut into pieces after that
            // point and still pass.
            Assert.Contains("Acompanhe em https://loja.exemplo.com.br", printed);
            Assert.Contains("obrigado", printed);
        }

        [Theory]
        [InlineData(InvokeType.Nfce, "58 mm", "GetNfce", "1001", "MARIA DA SILVA")]
        [InlineData(InvokeType.SalesReceipt, "80 mm", "GetSale", "1001", "MARIA DA SILVA")]
        [InlineData(InvokeType.SimpleBudget, "80 mm", "GetSale", "1002", "COMERCIAL ALVORADA LTDA")]
        public void CustomerWithoutAddress_AndSaleWithoutPaymentList_ArePrinted(InvokeType type, string size, string route, string saleId, string customer)
        {
            UsePrinter(size);

            var text = WithDocument(route, saleId, document =>
                {
                    ((JObject)document["Consumidor"]).Remove("Endereco");
                    // Removing the keys leaves them absent rather than null, and the service must
                    // still print.
                    document.Remove("Pagamentos");
                },
                () => PrintAndRead(() => new PrintOrderService().Print(type, UserId, saleId)));

            // Only the customer's name is checked; the point is that printing succeeds.
            Assert.Contains(customer, text);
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

            // One sale receipt also carries the entries and both TEF receipts, customer and
            // operator.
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

            // Exchange coupons go through their own service, with the same Print arguments as
            // PrintOrderService.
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

            // Cash operations are found by operationId; op-1 and op-2 give the two operation kinds
            // checked by the theory.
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

            // The simplified DANFE takes only the user and the NF-e id, with no InvokeType.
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

            // The refusal reaches the test wrapped: its text is in InnerException, not in the
            // outer message.
            Assert.Contains("Só é possível imprimir DANFE Simplificada de 80 mm", exception.InnerException.Message);
        }

        [Fact]
        public void ProductTags_Drawn()
        {
            UsePrinter("80 mm");

            // Product tags get the type, user and tag id in the constructor, and Print takes no
            // arguments.
            var text = PrintAndRead(() => new PrintProductTagService(InvokeType.ProductTag, UserId, "tag-1").Print());

            Assert.Contains("7891234567895", text);
            Assert.Contains("Código: 790", text);
            Assert.Contains("CAFE TORRADO 500G", text);
            Assert.Contains("Valor: R$ 19,90", text);
        }

        [Fact]
        public void ProductTags_MoreThanAPage_GoOnTheNextPage()
        {
            UsePrinter("80 mm");

            // three tags a row and a row a page: 2 + 4 tags take two pages
            var text = WithDocument("GetProductTag", "tag-1", tag => tag["Products"][1]["Amount"] = 4,
                () => PrintAndRead(() => new PrintProductTagService(InvokeType.ProductTag, UserId, "tag-1").Print()));

            // Pages are split on form feeds and blank pieces are ignored, so a trailing form feed
            // does not count as a page.
            Assert.Equal(2, text.Split('\f').Count(page => page.Trim().Length > 0));
            // The product whose Amount was set to 4 carries code 790; the other keeps its 2 tags.
            Assert.Equal(4, Regex.Matches(text, "Código: 790").Count);
            Assert.Equal(2, Regex.Matches(text, "Código: 789").Count);
        }

        [Fact]
        public void ExpeditionTag_Drawn()
        {
            UsePrinter("80 mm");

            // Expedition tags take only the user and the expedition id.
            var text = PrintAndRead(() => new PrintExpeditionTagService(UserId, "exp-1").Print());

            Assert.Contains("IDENTIFICADOR DE VOLUMES", text);
            Assert.Contains("TRANSPORTES RAPIDO", text);
            Assert.Contains("1-845", text);
            // Volumes are printed as zero-padded current / total.
            Assert.Contains("001 / 002", text);
            Assert.Contains("Av. Afonso Pena, 2500, Centro", text);
            Assert.Contains("Campo Grande - MS", text);
        }

        [Fact]
        public void MissingId_IsRefusedBeforePrinting()
        {
            UsePrinter("80 mm");

            var exception = PrintsNothing(() => new PrintOrderService().Print(InvokeType.Nfce, UserId, ""));

            // An empty id is refused with the service's own message, checked on the outer
            // exception.
            Assert.StartsWith("Não foi possível imprimir a venda", exception.Message);
        }

        [Fact]
        public void UnknownId_FailsWithTheServersMessage()
        {
            UsePrinter("80 mm");

            // 9999 is not in the store, so the server answers 404 with its message. That message
            // ends up in InnerException, under the service's outer message.
            var exception = PrintsNothing(() => new PrintOrderService().Print(InvokeType.Nfce, UserId, "9999"));

            Assert.StartsWith("Falha ao imprimir documento da venda.", exception.Message);
            Assert.Contains("Documento 9999 do usuário user-1 não encontrado", exception.InnerException.Message);
        }
    }
}

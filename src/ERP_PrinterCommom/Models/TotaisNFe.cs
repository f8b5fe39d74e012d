/*
 * Holds the ProdutosValor, ItensDescontoValor and ValorFinalAPagar totals as strings.
 */
namespace ERP_PrinterCommom.Models;

public class TotaisNFe
{
    public string ProdutosValor { get; set; }
    public string ItensDescontoValor { get; set; }
    public string ValorFinalAPagar { get; set; }
}

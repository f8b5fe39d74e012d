/*
 * Summary mapped from an NfeResponse's Fatura key, with decimal ValorOriginal, ValorLiquido and
 * Desconto amounts.
 */
namespace ERP_PrinterCommom.Models;

public class FaturaNfe
{
    public string? Numero { get; set; }
    public decimal ValorOriginal { get; set; }
    public decimal ValorLiquido { get; set; }
    public decimal Desconto { get; set; }
    public string? Pagamento { get; set; }
}

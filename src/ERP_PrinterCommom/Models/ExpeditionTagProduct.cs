/*
 * Nullable code and barcode strings with a decimal quantity that defaults to 0.
 */
namespace ERP_PrinterCommom.Models;

public class ExpeditionTagProduct
{
    public string? Code { get; set; }
    public string? Barcode { get; set; }
    public decimal Quantity { get; set; }
}

/*
 * One product entry of a ProductTagResponse with its codes, header, sender, receiver, name,
 * barcode, brand, unit, invoice, volume, amount, price, BigBag, and an optional Lot and Serial.
 */
namespace ERP_PrinterCommom.Models;

public class TagProduct
{
    public string? Code { get; set; }
    public int SystemCode { get; set; }
    public string? Header { get; set; }
    public string? Sender { get; set; }
    public string? Receiver { get; set; }
    public string? Name { get; set; }
    public string? Barcode { get; set; }
    public string? Brand { get; set; }
    public string? Unity { get; set; }
    public string? Invoice { get; set; }
    public string? Volume { get; set; }
    public decimal Amount { get; set; }
    public decimal Price { get; set; }
    public int BigBag { get; set; }
    /// <summary>
    /// Lot and Serial stay null unless they are supplied.
    /// </summary>
    public string? Lot { get; set; } = null;
    public string? Serial { get; set; } = null;
}

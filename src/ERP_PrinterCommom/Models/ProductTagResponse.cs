/*
 * Carries a product tag job: the products, company, customer, TagPattern layout, flags for each
 * visible field and the border, a jump amount and a side-by-side option.
 */
using System.Collections.Generic;

namespace ERP_PrinterCommom.Models;

public class ProductTagResponse
{
    public string Id { get; set; }
    /// <summary>
    /// Products starts empty, so it is not null unless the input explicitly sets it null.
    /// </summary>
    public List<TagProduct> Products { get; set; } = new();
    public bool ShowBarcode { get; set; }
    public bool ShowBarcodeNumber { get; set; }
    public TagCompany Company { get; set; }
    public TagCustomer Cliente { get; set; }
    public TagPattern Pattern { get; set; }
    public bool ShowName { get; set; }
    public bool ShowCode { get; set; }
    public bool ShowPrice { get; set; }
    public bool ShowBrand { get; set; }
    public bool ShowBorder { get; set; }
    public bool ShowLot { get; set; }
    public bool ShowSerial { get; set; }
    public int JumpAmount { get; set; }
    public bool SideBySide { get; set; }
}

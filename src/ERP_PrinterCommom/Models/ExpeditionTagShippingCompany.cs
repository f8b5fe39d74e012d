/*
 * Identifies the shipping company of an ExpeditionTagResponse by code and name.
 */
namespace ERP_PrinterCommom.Models;

public class ExpeditionTagShippingCompany
{
    public string Code { get; set; }
    public string CompanyName { get; set; }
}

/*
 * Identifies an ExpeditionTagResponse's customer by code, name, Cnpj and nested address.
 */
namespace ERP_PrinterCommom.Models;

public class ExpeditionTagCustomer
{
    public string Code { get; set; }
    public string CompanyName { get; set; }
    public string Cnpj { get; set; }
    public ExpeditionTagAddress Address { get; set; }
}

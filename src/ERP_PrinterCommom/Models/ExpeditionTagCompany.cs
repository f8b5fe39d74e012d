/*
 * Identifies an ExpeditionTagResponse's company by an optional name and Cnpj.
 */
namespace ERP_PrinterCommom.Models;

public class ExpeditionTagCompany
{
    public string? CompanyName { get; set; }
    public string? Cnpj { get; set; }
}

/*
 * Identifies the company on a product tag by Id and Name.
 */
namespace ERP_PrinterCommom.Models;

public class TagCompany
{
    public string Id { get; set; }
    public string Name { get; set; }
}

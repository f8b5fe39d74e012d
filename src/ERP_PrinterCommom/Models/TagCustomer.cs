/*
 * Holds the customer name carried by a ProductTagResponse.
 */
namespace ERP_PrinterCommom.Models;

public class TagCustomer
{
    public string Name { get; set; }
}

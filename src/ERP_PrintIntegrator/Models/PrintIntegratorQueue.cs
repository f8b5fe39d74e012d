/*
 * Links a printer id and a sale id with an InvokeType value, under its own string id.
 */
using ERP_PrinterCommom.Enums;

namespace ERP_PrintIntegrator.Models
{
    public class PrintIntegratorQueue
    {
        public string Id { get; set; }
        public string PrinterId { get; set; }
        public string SaleId { get; set; }
        public InvokeType Type { get; set; }
    }
}

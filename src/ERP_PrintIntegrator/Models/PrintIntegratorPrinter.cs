/*
 * Pairs a user id with a printer id, under its own string id.
 */
namespace ERP_PrintIntegrator.Models
{
    public class PrintIntegratorPrinter
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string PrinterId { get; set; }
    }
}

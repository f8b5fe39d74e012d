/*
 * Address parts of an ExpeditionTagCustomer, all plain strings; none has a default, so any part
 * missing from the input stays null.
 */
namespace ERP_PrinterCommom.Models
{
    public class ExpeditionTagAddress
    {
        public string AddressTypePublicPlace { get; set; }
        public string AddressTypeComplement { get; set; }
        public string AddressPublicPlace { get; set; }
        public string AddressZipCode { get; set; }
        public string AddressNeighbourhood { get; set; }
        public string AddressCity { get; set; }
        public string AddressState { get; set; }
        public string AddressNumber { get; set; }
    }
}

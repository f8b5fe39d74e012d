/*
 * Lists the kinds of print job an InvokeParams request can name.
 */
namespace ERP_PrinterCommom.Enums
{
    public enum InvokeType
    {
        Unknown,
        Nfce,
        Cfe,
        SalesReceipt,
        ProductTag,
        ExpeditionTag,
        PdvOperation,
        NfeSimplified,
        SimpleBudget,
        ExchangeCoupon
    }
}

/*
 * Payment block of Cfe and Nfce responses; ValorTroco is text here, not a number.
 */
using System.Collections.Generic;

namespace ERP_PrinterCommom.Models;

public class Fatura
{
    public string ValorTroco { get; set; }
    
    public List<Pagamento>? Pagamentos { get; set; }
}

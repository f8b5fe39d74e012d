/*
 * One entry of NfeResponse's Duplicata list, with a Numero, a DateTime Vencimento and a decimal
 * Valor.
 */
using System;

namespace ERP_PrinterCommom.Models; 

public class Duplicata
{
    public string? Numero { get; set; }
    public DateTime Vencimento { get; set; }
    public decimal Valor { get; set; }
}

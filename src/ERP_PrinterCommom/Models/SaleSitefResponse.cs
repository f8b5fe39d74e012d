/*
 * Holds ViaCliente and ViaOperador as optional lists of text lines.
 */
using System.Collections.Generic;

namespace ERP_PrinterCommom.Models;

public class SaleSitefResponse
{
    public List<string>? ViaCliente { get; set; }
    public List<string>? ViaOperador { get; set; }
}

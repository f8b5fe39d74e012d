/*
 * Describes one print invocation: the InvokeType list to handle, the window and configuration
 * flags, the user, sale, tag, PDV operation and NF-e ids, and a copy count.
 */
using System;
using System.Collections.Generic;
using ERP_PrinterCommom.Enums;

namespace ERP_PrinterCommom.Models;

public class InvokeParams
{
    public List<InvokeType> Type { get; set; } = new();
    public bool ShowWindow { get; set; } = true;
    public bool MustConfig { get; set; }
    public string? UserId { get; set; }
    public string? SaleId { get; set; }
    public string? TagId { get; set; }
    public string? PdvOperationId { get; set; }
    public string? NfeId { get; set; }
    
    public int Copies { get; set; }

    public InvokeParams()
    {
        // Copies is set to 1, so it is 1 rather than 0 whenever the input omits it.
        Copies = 1;
    }
}

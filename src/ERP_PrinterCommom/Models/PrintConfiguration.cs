/*
 * Holds printer settings: record ids, ElranexUserId, the printer and tag printer names, a print
 * size and the time the last request was sent.
 */
using System;

namespace ERP_PrinterCommom.Models;

public class PrintConfiguration
{
    public long Id { get; set; }
    public string? Uid { get; set; }
    public string? ElranexUserId { get; set; }
    public string? PrinterName { get; set; }
    public string? PrintSize { get; set; }

    /// <summary>
    /// Starts at DateTime.MinValue, so it compares earlier than any real timestamp.
    /// </summary>
    public DateTime TimeLastRequestSent { get; set; } = DateTime.MinValue;
    public string? TagPrinterName { get; set; }
}

/*
 * Describes one payment entry with its form, value, due date and an AVista or APrazo condition.
 */
using System;

namespace ERP_PrinterCommom.Models;

public enum CondicaoPagamento
{
    AVista,
    APrazo
}
public class EntriesResponse
{
    public string? PaymentForm { get; set; }
    public double InputValue { get; set; }
    public DateTime DueDate { get; set; }
    public CondicaoPagamento PaymentCondition { get; set; }
}

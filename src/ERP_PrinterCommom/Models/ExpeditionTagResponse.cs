/*
 * Carries an expedition tag request: id, code, date, NF-e number and series, company, customer,
 * shipping company and product list.
 */
using System;
using System.Collections.Generic;
using ERP_PrinterCommom.Formatters;
using Newtonsoft.Json;

namespace ERP_PrinterCommom.Models;

public class ExpeditionTagResponse
{
    public string? Id { get; set; }
    public long Code { get; set; }
    /// <summary>
    /// Date is read and written in the "dd/MM/yyyy - HH:mm" layout, so serialized output keeps no
    /// seconds.
    /// </summary>
    [JsonConverter(typeof(DateFormatConverter), "dd/MM/yyyy - HH:mm")]
    public DateTime Date { get; set; }
    public string? NfeNumber { get; set; }
    public string? NfeSeries { get; set; }
    public ExpeditionTagCompany Company { get; set; }
    public ExpeditionTagCustomer Customer { get; set; }
    public ExpeditionTagShippingCompany ShippingCompany { get; set; }
    public List<ExpeditionTagProduct> Products { get; set; }
}

/*
 * Maps NF-e JSON with Portuguese keys onto English-named properties through JsonProperty, while
 * BarCodeUrl and Info keep their own names. Beyond BaseOrderResponse it adds invoice and
 * duplicates, totals, tax averages, protocol, dates, a contingency flag, environment, UfRecepcao,
 * version, item count, total value and an entry flag.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ERP_PrinterCommom.Models;

public class NfeResponse : BaseOrderResponse
{
    /// <summary>
    /// The attribute strings are the wire keys, so renaming a C# property leaves the JSON
    /// unchanged, while editing a JsonProperty string changes which key is read and written.
    /// </summary>
    [JsonProperty("NumeroNfe")]
    public int InvoiceNumber { get; set; }
    [JsonProperty("SerieNfe")]
    public string? InvoiceSerie { get; set; }
    [JsonProperty("Tributos")]
    public string? Taxes { get; set; }
    public string? BarCodeUrl { get; set; }
    [JsonProperty("Fatura")]
    public FaturaNfe? Invoice { get; set; }
    [JsonProperty("Duplicata")]
    public List<Duplicata>? Duplicate { get; set; }
    [JsonProperty("Totais")]
    public TotaisNFe? Totals { get; set; }
    public InformacoesComplementares? Info { get; set; }
    [JsonProperty("ValorMedioImpostos")]
    public double TaxesAverageValue { get; set; }
    /// <summary>
    /// CountryTaxesAverageValue is bound to ValorMedioImpostosEstaduais, and CityTaxesAverageValue
    /// to ValorMedioImpostosMunicipais.
    /// </summary>
    [JsonProperty("ValorMedioImpostosEstaduais")]
    public double CountryTaxesAverageValue { get; set; }
    [JsonProperty("ValorMedioImpostosMunicipais")]
    public double CityTaxesAverageValue { get; set; }
    [JsonProperty("Produtos")]
    public List<Produto>? Products { get; set; }
    [JsonProperty("NfeId")]
    public string? InvoiceId { get; set; }
    [JsonProperty("Protocolo")]
    public string? Protocol { get; set; }
    /// <summary>
    /// DateProtocol and DateInvoice have no DateFormatConverter, so they use Newtonsoft's default
    /// date handling rather than the "dd/MM/yyyy - HH:mm" layout of the other responses.
    /// </summary>
    [JsonProperty("ProtocoloData")]
    public DateTime DateProtocol { get; set; }
    [JsonProperty("DataNfe")]
    public DateTime DateInvoice { get; set; }
    [JsonProperty("EmContingencia")]
    public bool Contingency { get; set; }
    [JsonProperty("AmbienteDeEnvio")]
    public string? SendingEnvironment { get; set; }
    [JsonProperty("UfRecepcao")]
    public string? UfReception { get; set; }
    [JsonProperty("Versao")]
    public string? Version { get; set; }
    [JsonProperty("QuantidadeTotalItens")]
    public int TotalItens { get; set; }
    [JsonProperty("ValorTotal")]
    public double TotalPrice { get; set; }
    [JsonProperty("Entrada")]
    public bool Entry { get; set; }
}

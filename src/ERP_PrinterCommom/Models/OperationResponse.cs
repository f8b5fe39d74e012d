/*
 * Describes a PDV cash operation: its TipoOperacaoPDV, Emitente, Caixa and company, date, user,
 * withdrawal reason, a list of SaldoCaixa balances and a single value. Portuguese keys are mapped
 * through JsonProperty.
 */
using System;
using System.Collections.Generic;
using ERP_PrinterCommom.Formatters;
using Newtonsoft.Json;

namespace ERP_PrinterCommom.Models;

/// <summary>
/// Without a StringEnumConverter this enum is written as its number: Openning 0, Closing 1,
/// CashWithdrawal 2, CashReinforcement 3.
/// </summary>
public enum TipoOperacaoPDV
{
    Openning,
    Closing,
    CashWithdrawal,
    CashReinforcement
}

public class OperationResponse
{
    [JsonProperty("Emitente")]
    public Emitente Issuer { get; set; }
    
    [JsonProperty("TipoOperacao")]
    public TipoOperacaoPDV OperationType { get; set; }
    
    [JsonProperty("CaixaID")]
    public string? OperatorId { get; set; }
    
    [JsonProperty("CaixaNome")]
    public string? OperatorName { get; set; }
    
    [JsonProperty("EmpresaID")]
    public string? CompanyId { get; set; }
    
    [JsonProperty("EmpresaNome")]
    public string? CompanyName { get; set; }
    
    [JsonProperty("Data")]
    public DateTime Date { get; set; }
    
    [JsonProperty("UsuarioID")]
    public string? UserId { get; set; }

    [JsonProperty("UsuarioNome")]
    public string? Username { get; set; }

    [JsonProperty("MotivoSangria")]
    public string? CashWithdrawalReason { get; set; }
    
    /// <summary>
    /// Values is nullable and may be absent, while Value always holds a number and defaults to 0.
    /// </summary>
    [JsonProperty("Valores")]
    public List<SaldoCaixa>? Values { get; set; }

    [JsonProperty("Valor")]
    public double Value { get; set; }
}

/// <summary>
/// One described amount inside OperationResponse.Values, read from the Descricao and Valor keys.
/// </summary>
public class SaldoCaixa
{
    [JsonProperty("Descricao")]
    public string Description { get; set; }
    
    [JsonProperty("Valor")]
    public double Value { get; set; }
}

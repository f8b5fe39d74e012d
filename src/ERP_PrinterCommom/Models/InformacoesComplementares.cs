/*
 * Free-text blocks attached as Info to the Cfe, Nfce and Nfe responses.
 */
namespace ERP_PrinterCommom.Models;

public class InformacoesComplementares
{
    public string? InformacoesAdicionais { get; set; }
    public string? ObservacoesFisco { get; set; }
}

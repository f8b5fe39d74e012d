/*
 * Consumer fields of BaseOrderResponse, with an optional Endereco; only Cliente is declared
 * non-nullable.
 */
namespace ERP_PrinterCommom.Models;

public class Consumidor
{
    public string? Codigo { get; set; }
    public string? RazaoSocial { get; set; }
    public string? Cnpj { get; set; }
    public string Cliente { get; set; }
    public string? InscricaoEstadual { get; set; }
    public Endereco? Endereco { get; set; }
}

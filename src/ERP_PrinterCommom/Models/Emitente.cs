/*
 * Plain settable data with no logic: six nullable strings and a nullable Endereco, so any may be
 * absent.
 */
namespace ERP_PrinterCommom.Models;

public class Emitente
{
    public string? RazaoSocial { get; set; }
    public string? Fantasia { get; set; }
    public string? Cnpj { get; set; }
    public string? InscricaoEstadual { get; set; }
    public string? InscricaoMunicipal { get; set; }
    public string? LogoUrl { get; set; }
    public Endereco? Endereco { get; set; }
}

/*
 * Address data with no logic: six nullable strings, any of which may be absent.
 */
namespace ERP_PrinterCommom.Models;

public class Endereco
{
    public string? Logradouro { get; set; }
    public string? Numero { get; set; }
    public string? Bairro { get; set; }
    public string? Municipio { get; set; }
    public string? Uf { get; set; }
    public string? Cep { get; set; }
}

/*
 * Two nullable strings; the value is kept as text, not as a number.
 */
namespace ERP_PrinterCommom.Models;

public class Pagamento
{
    public string? TipoTextoDescricao { get; set; }
    public string? Valor { get; set; }
}

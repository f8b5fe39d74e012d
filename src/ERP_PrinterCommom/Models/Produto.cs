/*
 * One product line shared by the sale and fiscal responses. Every value, prices and quantities
 * included, is a nullable string that callers must parse before doing arithmetic.
 */
namespace ERP_PrinterCommom.Models;

public class Produto
{
    public string? ProdId { get; set; }
    public string? ProdCod { get; set; }
    public string? ProdDesc { get; set; }
    public string? ValorUnitario { get; set; }
    public string? Unidade { get; set; }
    public string? Quantidade { get; set; }
    public string? ValorTotal { get; set; }
    public string? ValorTributos { get; set; }
    public string? ValorDesconto { get; set; }
    public string? InformacoesAdicionais { get; set; }
    public string? Cfop { get; set; }
    public string? Cst { get; set; }
}

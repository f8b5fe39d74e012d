/*
 * Holds the Id, Emitente and Consumidor shared by the order response models.
 */
namespace ERP_PrinterCommom.Models;

public class BaseOrderResponse
{
    public string? Id { get; set; }
    public Emitente? Emitente { get; set; }
    public Consumidor? Consumidor { get; set; }
}

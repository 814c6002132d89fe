/*
 * Flattens one inventory event for baseline calculation and detection, while RawEventData keeps
 * the untyped original payload. Quantity and RequiredQuantity are nullable, so an event may carry
 * neither.
 */
namespace Inventory.Core.AnomalyDetection.Model;

public class InventoryEventWrapper
{
    public Guid EventID { get; set; }
    public string EventType { get; set; }
    public DateTime Created { get; set; }
    public long EventNumber { get; set; }
    public decimal? Quantity { get; set; }
    public string Unit { get; set; }
    public string UserID { get; set; }
    public bool IsFinalSubmitCount { get; set; }
    public bool IsPartialCount { get; set; }
    public decimal? RequiredQuantity { get; set; }
    public object RawEventData { get; set; }
}

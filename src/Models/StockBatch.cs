/*
 * Holds the stock of one product batch at a storage location, with its last cost and timestamps.
 * It computes the unreserved quantity and a Bulgarian expiry label from today's date on each read.
 */
namespace SoltaTia.Warehouse.Models;

public sealed class StockBatch
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public int? ProductId { get; set; }
    public string? ExternalProductId { get; set; }
    public string ProductName { get; set; } = "";
    public string? Sku { get; set; }
    public string? Barcode { get; set; }
    public string Unit { get; set; } = "";
    public string? BatchNumber { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public string? OriginCountry { get; set; }
    public string? StorageLocation { get; set; }
    public decimal Quantity { get; set; }
    public decimal ReservedQuantity { get; set; }
    public decimal LastCostPrice { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime LastUpdatedAt { get; set; } = DateTime.Now;

    /// <summary>
    /// Not clamped at zero: Quantity 5 with ReservedQuantity 8 gives −3.
    /// </summary>
    public decimal AvailableQuantity => Quantity - ReservedQuantity;

    /// <summary>
    /// Compares dates only, ignoring the time of day. A date before today reads as expired, today
    /// up to today plus 7 days as expiring soon, and today plus 8 or later as in date.
    /// </summary>
    public string ExpiryStatus =>
        ExpiryDate is null
            ? "Без срок"
            : ExpiryDate.Value.Date < DateTime.Today
                ? "Изтекла"
                : ExpiryDate.Value.Date <= DateTime.Today.AddDays(7)
                    ? "Изтича скоро"
                    : "В срок";
}

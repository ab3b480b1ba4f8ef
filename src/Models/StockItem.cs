/*
 * Holds a product's stock record with its minimum level, batch data, last known price and VAT
 * rate, and exposes the quantity left after reservations.
 */
namespace SoltaTia.Warehouse.Models;

public sealed class StockItem
{
    public int? ProductId { get; set; }
    public string? ExternalProductId { get; set; }
    public string Name { get; set; } = "";
    public string? Sku { get; set; }
    public string? Barcode { get; set; }
    public string Unit { get; set; } = "";
    public decimal Quantity { get; set; }
    public decimal ReservedQuantity { get; set; }
    public decimal MinimumQuantity { get; set; }
    public string? BatchNumber { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public string? OriginCountry { get; set; }
    public decimal LastKnownPrice { get; set; }
    public decimal VatPercent { get; set; }
    public DateTime LastUpdatedAt { get; set; } = DateTime.Now;

    /// <summary>
    /// Not clamped at zero, so reserving more than Quantity gives a negative figure, e.g. 4 − 6 =
    /// −2.
    /// </summary>
    public decimal AvailableQuantity => Quantity - ReservedQuantity;
}

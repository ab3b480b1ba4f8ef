/*
 * Holds one line of a warehouse document with its quantity, picking progress, inventory-count
 * figures, pricing and batch data. It computes the line value, the VAT on it and what is still
 * left to pick, and WarehouseDocument sums the first two.
 */
namespace SoltaTia.Warehouse.Models;

public sealed class WarehouseDocumentLine
{
    public int? ProductId { get; set; }
    public string? ExternalProductId { get; set; }
    public string ProductName { get; set; } = "";
    public string? Sku { get; set; }
    public string? Barcode { get; set; }
    public string Unit { get; set; } = "";
    public decimal Quantity { get; set; }
    public decimal? PickedQuantity { get; set; }
    public DateTime? PickedAt { get; set; }
    public string? PickingNote { get; set; }
    public decimal? SystemQuantity { get; set; }
    public decimal? CountedQuantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal VatPercent { get; set; }
    public string? BatchNumber { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public string? OriginCountry { get; set; }
    public string? StorageLocation { get; set; }
    public string? LineNote { get; set; }
    public string PriceSource { get; set; } = "soltaTia effective price";

    public decimal LineTotal => Math.Round(Quantity * UnitPrice, 2);
    /// <summary>
    /// A rate of 0 or below gives 0. Otherwise it takes the already rounded line total times the
    /// rate and rounds again, e.g. 10.00 at 20% gives 2.00.
    /// </summary>
    public decimal VatAmount => VatPercent <= 0 ? 0 : Math.Round(LineTotal * VatPercent / 100m, 2);

    public decimal PickedOrZero => PickedQuantity ?? 0;
    /// <summary>
    /// An unpicked line counts as 0 picked, so the result equals Quantity. Over-picking goes
    /// negative, e.g. 5 − 6 = −1, and the result is rounded to three decimals.
    /// </summary>
    public decimal RemainingToPick => Math.Round(Quantity - PickedOrZero, 3);
}

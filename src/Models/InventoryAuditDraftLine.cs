/*
 * One line of an inventory count draft. It pairs a product's recorded SystemQuantity with the
 * CountedQuantity and adds price, VAT and batch, expiry, origin and location details. Difference
 * and DifferenceValue are plain settable values, not computed from the other fields, so whoever
 * fills the line keeps them consistent.
 */
namespace SoltaTia.Warehouse.Models;

public sealed class InventoryAuditDraftLine
{
    public int? ProductId { get; set; }

    public string? ExternalProductId { get; set; }

    public string? Sku { get; set; }

    public string? Barcode { get; set; }

    public string ProductName { get; set; } = "";

    public string Unit { get; set; } = "";

    public decimal SystemQuantity { get; set; }

    public decimal CountedQuantity { get; set; }

    public decimal UnitPrice { get; set; }

    public decimal VatPercent { get; set; }

    public string? BatchNumber { get; set; }

    public DateTime? ExpiryDate { get; set; }

    public string? OriginCountry { get; set; }

    public string? StorageLocation { get; set; }

    public string? Reason { get; set; }

    public decimal Difference { get; set; }

    public decimal DifferenceValue { get; set; }
}

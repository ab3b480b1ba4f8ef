/*
 * Holds one product line of a replenishment request: stock figures, the quantity to order and an
 * estimated price. Its rounded line total is what ReplenishmentRequest.EstimatedTotal adds up.
 */
namespace SoltaTia.Warehouse.Models;

public sealed class ReplenishmentRequestLine
{
    public int? ProductId { get; set; }
    public string? ExternalProductId { get; set; }
    public string ProductName { get; set; } = "";
    public string? Sku { get; set; }
    public string? Barcode { get; set; }
    public string Unit { get; set; } = "";

    public decimal CurrentQuantity { get; set; }
    public decimal ReservedQuantity { get; set; }
    public decimal AvailableQuantity { get; set; }
    public decimal MinimumQuantity { get; set; }
    public decimal TargetQuantity { get; set; }
    public decimal RequestedQuantity { get; set; }

    public decimal EstimatedUnitPrice { get; set; }
    public decimal VatPercent { get; set; }

    public string? BatchNumber { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public string? OriginCountry { get; set; }
    public string? Note { get; set; }

    /// <summary>
    /// Math.Round here uses banker's rounding, so 3 × 1.115 = 3.345 becomes 3.34, not 3.35.
    /// </summary>
    public decimal EstimatedLineTotal => Math.Round(RequestedQuantity * EstimatedUnitPrice, 2);
}

/*
 * Records one stock movement tied to a warehouse document. It carries the document's id, number
 * and type next to product, batch, price and location data, plus an optional reversal link and
 * reason. A Bulgarian label for the movement kind is derived from MovementType.
 */
namespace SoltaTia.Warehouse.Models;

public sealed class StockMovement
{
    /// <summary>
    /// Each new instance gets a fresh 32-character hex GUID without dashes unless an Id is
    /// assigned.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string DocumentId { get; set; } = "";
    public string DocumentNumber { get; set; } = "";
    public WarehouseDocumentType DocumentType { get; set; }
    public StockMovementType MovementType { get; set; }

    public int? ProductId { get; set; }
    public string? ExternalProductId { get; set; }
    public string ProductName { get; set; } = "";
    public string? Sku { get; set; }
    public string? Barcode { get; set; }
    public string Unit { get; set; } = "";

    public decimal Quantity { get; set; }
    public decimal CostPrice { get; set; }
    public decimal SalePrice { get; set; }

    public string? BatchNumber { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public string? OriginCountry { get; set; }
    public string? StorageLocation { get; set; }
    public string? ReversalOfDocumentId { get; set; }
    public string? Reason { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.Now;

    /// <summary>
    /// Movement types without a listed label fall back to the enum member's name instead of
    /// throwing.
    /// </summary>
    public string MovementLabel =>
        MovementType switch
        {
            StockMovementType.Incoming => "Вход",
            StockMovementType.Outgoing => "Изход",
            StockMovementType.TransferIn => "Междускладов вход",
            StockMovementType.TransferOut => "Междускладов изход",
            StockMovementType.Correction => "Корекция",
            StockMovementType.Scrap => "Брак",
            StockMovementType.ReturnIn => "Върната стока",
            StockMovementType.Reversal => "Сторно",
            _ => MovementType.ToString()
        };
}

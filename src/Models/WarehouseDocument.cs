/*
 * Holds a warehouse document such as a receipt, expedition, invoice, correction or transfer, with
 * partner, delivery route, loading and operator data plus its lines. Bulgarian labels for type,
 * status and loading state, and the money totals, are computed from the current fields on every
 * read. Total and VatTotal add up each line's own two-decimal figures rather than recomputing from
 * document-level sums.
 */
namespace SoltaTia.Warehouse.Models;

public sealed class WarehouseDocument
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Number { get; set; } = "";
    public WarehouseDocumentType Type { get; set; }
    public WarehouseDocumentStatus Status { get; set; }
    public DateTime DocumentDate { get; set; } = DateTime.Now;
    public DateTime? FinalizedAt { get; set; }
    public string PartnerName { get; set; } = "";
    public int? SourceOrderId { get; set; }
    public string? SourceOrderNumber { get; set; }
    public string DeliveryObject { get; set; } = "";
    public string Currency { get; set; } = "BGN";

    public string? PartnerBulstat { get; set; }
    public string? PartnerEmail { get; set; }
    public string? PartnerPhone { get; set; }
    public string? DeliveryAddress { get; set; }
    public string? DeliveryCity { get; set; }
    public string? RouteName { get; set; }
    public string? DriverName { get; set; }
    public string? VehicleName { get; set; }
    public int? StopSequence { get; set; }

    public bool IsLoaded { get; set; }
    public DateTime? LoadedAt { get; set; }
    public string? LoadingNote { get; set; }

    public string? OperatorName { get; set; }
    public string? OperationReason { get; set; }
    public string? Note { get; set; }

    public List<WarehouseDocumentLine> Lines { get; set; } = new();

    public string TypeLabel =>
        Type switch
        {
            WarehouseDocumentType.StockReceipt => "Стокова разписка",
            WarehouseDocumentType.Expedition => "Експедиционен документ",
            WarehouseDocumentType.Invoice => "Фактура",
            WarehouseDocumentType.CreditNote => "Кредитно известие",
            WarehouseDocumentType.DebitNote => "Дебитно известие",
            WarehouseDocumentType.StockCorrection => "Складова корекция",
            WarehouseDocumentType.Transfer => "Междускладов трансфер",
            WarehouseDocumentType.InventoryCount => "Ревизия",
            WarehouseDocumentType.Scrap => "Брак",
            _ => Type.ToString()
        };

    public string StatusLabel =>
        Status switch
        {
            WarehouseDocumentStatus.Draft => "Чернова",
            WarehouseDocumentStatus.Finalized => "Финализиран",
            WarehouseDocumentStatus.Cancelled => "Анулиран",
            WarehouseDocumentStatus.Exported => "Експортиран",
            _ => Status.ToString()
        };

    public int LinesCount => Lines.Count;

    /// <summary>
    /// Adds already rounded line totals, e.g. 12.50 + 7.35 gives 19.85; no lines gives 0.
    /// </summary>
    public decimal Total => Lines.Sum(line => line.LineTotal);

    /// <summary>
    /// VAT is rounded per line before summing, so it can differ by a cent from VAT on Total. For
    /// example, two lines of 0.03 at 20% give 0.01 each, summing to 0.02, while 20% of 0.06 rounds
    /// to 0.01.
    /// </summary>
    public decimal VatTotal => Lines.Sum(line => line.VatAmount);

    /// <summary>
    /// Only IsLoaded decides the label; LoadedAt is not consulted.
    /// </summary>
    public string LoadingStatusLabel => IsLoaded ? "Натоварен" : "За товарене";
}

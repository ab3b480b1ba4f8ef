/*
 * Holds a replenishment request with its supplier, dates, source warehouse document and product
 * lines. It derives a Bulgarian status label, a line count and an estimated total from those lines
 * on each read, storing none of them, so edits to line quantities or prices show up in the total
 * at once.
 */
namespace SoltaTia.Warehouse.Models;

public sealed class ReplenishmentRequest
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Number { get; set; } = "";
    public ReplenishmentRequestStatus Status { get; set; }
    /// <summary>
    /// Defaults to local time from DateTime.Now, not UTC.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime? SentAt { get; set; }
    public DateTime? ReceivedAt { get; set; }

    public DateTime? RequestedDeliveryDate { get; set; }
    public string SupplierName { get; set; } = "";
    public string? SupplierEmail { get; set; }
    public string? SupplierPhone { get; set; }
    public string Currency { get; set; } = "BGN";

    public string? SourceWarehouseDocumentId { get; set; }
    public string? SourceWarehouseDocumentNumber { get; set; }
    public string? Note { get; set; }

    public List<ReplenishmentRequestLine> Lines { get; set; } = new();

    /// <summary>
    /// Status values without a listed label fall back to the enum member's name.
    /// </summary>
    public string StatusLabel =>
        Status switch
        {
            ReplenishmentRequestStatus.Draft => "Чернова",
            ReplenishmentRequestStatus.Sent => "Изпратена",
            ReplenishmentRequestStatus.Received => "Получена",
            ReplenishmentRequestStatus.Cancelled => "Анулирана",
            _ => Status.ToString()
        };

    public int LinesCount => Lines.Count;

    /// <summary>
    /// Sums line totals that are already rounded to two decimals, e.g. 10.00 + 3.33 gives 13.33; an
    /// empty Lines list gives 0.
    /// </summary>
    public decimal EstimatedTotal => Math.Round(Lines.Sum(line => line.EstimatedLineTotal), 2);
}

/*
 * Builds a draft replenishment request from stock items that have fallen below their minimum, and
 * turns such a request into a draft stock receipt document. CreateFromLowStock picks the short
 * items, sizes each line with CreateLine and numbers the request with NextRequestNumber from the
 * requests passed in. CreateStockReceiptFromRequest later copies those lines through
 * CreateWarehouseLine, using each line's requested quantity and estimated price as the received
 * quantity and unit price.
 */
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Services;

public sealed class ReplenishmentRequestService
{
    public ReplenishmentRequest CreateFromLowStock(
        IEnumerable<StockItem> stockItems,
        IEnumerable<ReplenishmentRequest> existingRequests,
        string supplierName,
        DateTime? requestedDeliveryDate = null)
    {
        // Only items with a positive minimum and availability below it qualify, and ordering by
        // name gives the request lines a stable alphabetical order.
        var lines = stockItems
            .Where(item => item.MinimumQuantity > 0 && item.AvailableQuantity < item.MinimumQuantity)
            .OrderBy(item => item.Name)
            .Select(CreateLine)
            .Where(line => line.RequestedQuantity > 0)
            .ToList();

        // An empty result, including when stockItems is empty, is an error rather than an empty
        // request.
        if (lines.Count == 0)
        {
            throw new InvalidOperationException("Няма артикули под минимална наличност.");
        }

        return new ReplenishmentRequest
        {
            Number = NextRequestNumber(existingRequests),
            Status = ReplenishmentRequestStatus.Draft,
            CreatedAt = DateTime.Now,
            RequestedDeliveryDate = requestedDeliveryDate,
            SupplierName = supplierName.Trim(),
            Note = "Автоматично създадена заявка от артикули под минимална наличност.",
            Lines = lines
        };
    }

    public WarehouseDocument CreateStockReceiptFromRequest(ReplenishmentRequest request)
    {
        // A request with no lines is rejected here rather than producing a receipt document with
        // no lines.
        if (request.Lines.Count == 0)
        {
            throw new InvalidOperationException("Заявката няма редове за входяща стокова разписка.");
        }

        return new WarehouseDocument
        {
            Number = $"IN-{DateTime.Now:yyyyMMdd-HHmmss}",
            Type = WarehouseDocumentType.StockReceipt,
            Status = WarehouseDocumentStatus.Draft,
            DocumentDate = DateTime.Now,
            PartnerName = string.IsNullOrWhiteSpace(request.SupplierName) ? "Доставчик" : request.SupplierName,
            DeliveryObject = "Основен склад",
            Currency = request.Currency,
            Note = $"Създадена от заявка за доставка {request.Number}.",
            Lines = request.Lines.Select(CreateWarehouseLine).ToList()
        };
    }

    private static ReplenishmentRequestLine CreateLine(StockItem item)
    {
        // For the items CreateFromLowStock lets through, the minimum is positive, so the target is
        // twice the minimum; for example, minimum 10 and available 3 give target 20 and request
        // 17, while available -2 gives request 22 and the negative-stock note.
        var target = Math.Max(item.MinimumQuantity * 2, item.MinimumQuantity);
        var requested = Math.Round(target - item.AvailableQuantity, 3);

        return new ReplenishmentRequestLine
        {
            ProductId = item.ProductId,
            ExternalProductId = item.ExternalProductId,
            Sku = item.Sku,
            Barcode = item.Barcode,
            ProductName = item.Name,
            Unit = item.Unit,
            CurrentQuantity = item.Quantity,
            ReservedQuantity = item.ReservedQuantity,
            AvailableQuantity = item.AvailableQuantity,
            MinimumQuantity = item.MinimumQuantity,
            TargetQuantity = target,
            RequestedQuantity = requested,
            EstimatedUnitPrice = item.LastKnownPrice,
            VatPercent = item.VatPercent,
            BatchNumber = item.BatchNumber,
            ExpiryDate = item.ExpiryDate,
            OriginCountry = item.OriginCountry,
            Note = item.AvailableQuantity < 0 ? "Наличността е отрицателна." : null
        };
    }

    private static WarehouseDocumentLine CreateWarehouseLine(ReplenishmentRequestLine line)
    {
        return new WarehouseDocumentLine
        {
            ProductId = line.ProductId,
            ExternalProductId = line.ExternalProductId,
            Sku = line.Sku,
            Barcode = line.Barcode,
            ProductName = line.ProductName,
            Unit = line.Unit,
            Quantity = line.RequestedQuantity,
            UnitPrice = line.EstimatedUnitPrice,
            VatPercent = line.VatPercent,
            BatchNumber = line.BatchNumber,
            ExpiryDate = line.ExpiryDate,
            OriginCountry = line.OriginCountry,
            LineNote =
                $"От заявка за доставка. Минимум: {line.MinimumQuantity:0.###}; налично: {line.AvailableQuantity:0.###}; цел: {line.TargetQuantity:0.###}."
        };
    }

    private static string NextRequestNumber(IEnumerable<ReplenishmentRequest> existingRequests)
    {
        // Numbers restart each day: the highest numeric suffix among today's REQ numbers (prefix
        // matched case-insensitively, unparseable suffixes counting as 0) plus one, padded to four
        // digits, so no match gives suffix 0001 and an existing suffix 0007 gives 0008.
        var todayPrefix = $"REQ-{DateTime.Now:yyyyMMdd}-";
        var nextNumber = existingRequests
            .Where(request => request.Number.StartsWith(todayPrefix, StringComparison.OrdinalIgnoreCase))
            .Select(request => int.TryParse(request.Number[todayPrefix.Length..], out var value) ? value : 0)
            .DefaultIfEmpty(0)
            .Max() + 1;

        return $"{todayPrefix}{nextNumber:D4}";
    }
}

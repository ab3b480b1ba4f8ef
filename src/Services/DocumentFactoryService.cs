/*
 * Builds draft warehouse documents (stock receipts, corrections, inventory counts, scrap and
 * expeditions) and merges a product list into stock items. Each public creator fills the header
 * with fixed partner and location texts and a number made from a type prefix plus the current
 * local time. It then hands line construction to one of the private line builders. Inventory
 * counts turn counted-versus-system quantities into signed difference lines and a summary note,
 * with the reason and operator appended. Merging matches products to stock items through two
 * mirrored identity-key functions.
 */
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Services;

public sealed class DocumentFactoryService
{
    /// <summary>
    /// Creates a one-line receipt. A blank partner falls back to a generic label, and quantity and
    /// price are passed through with no sign or range check.
    /// </summary>
    public WarehouseDocument CreateStockReceipt(
        StockItem stockItem,
        decimal quantity,
        decimal unitPrice,
        string partnerName,
        string batchNumber,
        DateTime? expiryDate,
        string originCountry)
    {
        return new WarehouseDocument
        {
            Number = $"IN-{DateTime.Now:yyyyMMdd-HHmmss}",
            Type = WarehouseDocumentType.StockReceipt,
            Status = WarehouseDocumentStatus.Draft,
            DocumentDate = DateTime.Now,
            PartnerName = string.IsNullOrWhiteSpace(partnerName) ? "Вход стока" : partnerName.Trim(),
            DeliveryObject = "Основен склад",
            Lines = [CreateLineFromStockItem(stockItem, quantity, unitPrice, batchNumber, expiryDate, originCountry)]
        };
    }

    /// <summary>
    /// The quantity delta is stored exactly as given, sign included, whereas scrap forces its
    /// quantity positive.
    /// </summary>
    public WarehouseDocument CreateStockCorrection(
        StockItem stockItem,
        decimal quantityDelta,
        decimal unitPrice,
        string reason,
        string batchNumber,
        DateTime? expiryDate,
        string originCountry)
    {
        return new WarehouseDocument
        {
            Number = $"COR-{DateTime.Now:yyyyMMdd-HHmmss}",
            Type = WarehouseDocumentType.StockCorrection,
            Status = WarehouseDocumentStatus.Draft,
            DocumentDate = DateTime.Now,
            PartnerName = "Вътрешна операция",
            DeliveryObject = "Основен склад",
            Note = string.IsNullOrWhiteSpace(reason) ? "Ръчна складова корекция" : reason.Trim(),
            Lines = [CreateLineFromStockItem(stockItem, quantityDelta, unitPrice, batchNumber, expiryDate, originCountry)]
        };
    }

    public WarehouseDocument CreateInventoryCount(
        StockItem stockItem,
        decimal countedQuantity,
        decimal expectedQuantity,
        decimal unitPrice,
        string reason,
        string batchNumber,
        DateTime? expiryDate,
        string originCountry,
        string? operatorName = null)
    {
        // Example: counted 10.5 and expected 12 give -1.5. The 0.### format prints "-1.5" with at
        // most three decimals, so the note shows the same rounded value the line carries.
        var difference = Math.Round(countedQuantity - expectedQuantity, 3);
        var note = $"Ревизия. Системна наличност: {expectedQuantity:0.###} {stockItem.Unit}; преброено: {countedQuantity:0.###} {stockItem.Unit}; разлика: {difference:0.###} {stockItem.Unit}.";

        if (!string.IsNullOrWhiteSpace(reason))
        {
            note += " Основание: " + reason.Trim();
        }

        note = AppendOperatorNote(note, operatorName);

        // The line's Quantity is the signed difference, not the counted amount, and both raw
        // quantities are kept on the line beside it. A zero difference still yields a line here,
        // unlike the bulk overload.
        var line = CreateLineFromStockItem(stockItem, difference, unitPrice, batchNumber, expiryDate, originCountry);
        line.SystemQuantity = expectedQuantity;
        line.CountedQuantity = countedQuantity;
        line.LineNote = string.IsNullOrWhiteSpace(reason) ? null : reason.Trim();

        return new WarehouseDocument
        {
            Number = $"REV-{DateTime.Now:yyyyMMdd-HHmmss}",
            Type = WarehouseDocumentType.InventoryCount,
            Status = WarehouseDocumentStatus.Draft,
            DocumentDate = DateTime.Now,
            PartnerName = "Вътрешна ревизия",
            DeliveryObject = "Основен склад",
            Note = note,
            OperatorName = CleanOrNull(operatorName),
            OperationReason = CleanOrNull(reason),
            Lines = [line]
        };
    }

    /// <summary>
    /// The bulk overload works on calculated copies, so the caller's draft lines are not modified.
    /// Its number adds milliseconds to the timestamp.
    /// </summary>
    public WarehouseDocument CreateInventoryCount(
        IEnumerable<InventoryAuditDraftLine> draftLines,
        string reason,
        string? operatorName = null)
    {
        // ToList evaluates the copies once, so the note and Lines are built from the same objects.
        // Empty input, or input with only zero differences, gives a document with no lines and a
        // note reporting zero rows.
        var changedLines = draftLines
            .Select(CloneDraftLineWithCalculations)
            .Where(line => line.Difference != 0)
            .ToList();

        return new WarehouseDocument
        {
            Number = $"REV-{DateTime.Now:yyyyMMdd-HHmmss-fff}",
            Type = WarehouseDocumentType.InventoryCount,
            Status = WarehouseDocumentStatus.Draft,
            DocumentDate = DateTime.Now,
            PartnerName = "Вътрешна ревизия",
            DeliveryObject = "Основен склад",
            Note = AppendOperatorNote(BuildInventoryCountNote(changedLines, reason), operatorName),
            OperatorName = CleanOrNull(operatorName),
            OperationReason = CleanOrNull(reason),
            Lines = changedLines.Select(CreateLineFromInventoryAuditDraftLine).ToList()
        };
    }

    public WarehouseDocument CreateScrap(
        StockItem stockItem,
        decimal quantity,
        decimal unitPrice,
        string reason,
        string batchNumber,
        DateTime? expiryDate,
        string originCountry,
        string? operatorName = null)
    {
        // The default text is used only in Note. OperationReason still becomes null when the
        // reason is blank.
        var cleanReason = string.IsNullOrWhiteSpace(reason) ? "Бракуване на стока" : reason.Trim();

        return new WarehouseDocument
        {
            Number = $"SCR-{DateTime.Now:yyyyMMdd-HHmmss}",
            Type = WarehouseDocumentType.Scrap,
            Status = WarehouseDocumentStatus.Draft,
            DocumentDate = DateTime.Now,
            PartnerName = "Вътрешен брак",
            DeliveryObject = "Основен склад",
            Note = AppendOperatorNote(cleanReason, operatorName),
            OperatorName = CleanOrNull(operatorName),
            OperationReason = CleanOrNull(reason),
            Lines = [CreateLineFromStockItem(stockItem, Math.Abs(quantity), unitPrice, batchNumber, expiryDate, originCountry)]
        };
    }

    /// <summary>
    /// Client and Delivery are dereferenced directly, so a null there throws
    /// NullReferenceException. Route may be null, which leaves the route fields null. The Id is
    /// zero-padded to six digits, so Id 42 gives a number ending in -000042.
    /// </summary>
    public WarehouseDocument CreateExpeditionFromOrder(OrderDto order)
    {
        return new WarehouseDocument
        {
            Number = $"EXP-{DateTime.Now:yyyyMMdd}-{order.Id:D6}",
            Type = WarehouseDocumentType.Expedition,
            Status = WarehouseDocumentStatus.Draft,
            DocumentDate = DateTime.Now,
            SourceOrderId = order.Id,
            SourceOrderNumber = order.OrderNumber,
            PartnerName = order.Client.CompanyName,
            PartnerBulstat = order.Client.Bulstat,
            PartnerEmail = order.Client.Email,
            PartnerPhone = order.Client.Phone,
            DeliveryObject = order.Delivery.ObjectName,
            DeliveryAddress = order.Delivery.Address,
            DeliveryCity = order.Delivery.City,
            RouteName = order.Route?.RouteName,
            DriverName = order.Route?.DriverName,
            VehicleName = order.Route?.VehicleName,
            StopSequence = order.Route?.StopSequence,
            Currency = order.Currency,
            Lines = order.Items
                .Select(CreateLineFromOrderItem)
                .ToList()
        };
    }

    /// <summary>
    /// Matched stock items are updated in place, so the caller's objects change. Unmatched products
    /// are added as new items, and the result holds both, sorted by Name and then Sku.
    /// </summary>
    public List<StockItem> MergeProductsIntoStock(IEnumerable<ProductDto> products, IEnumerable<StockItem> existingItems)
    {
        // When several existing items share a key (compared case-insensitively), only the first is
        // kept and the rest are left out of the returned list.
        var stockByKey = existingItems
            .GroupBy(StockKey, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

        foreach (var product in products)
        {
            var key = ProductKey(product);

            // A match overwrites identity, price and VAT fields from the product, including
            // Barcode and Sku. Properties not assigned here keep their values.
            if (stockByKey.TryGetValue(key, out var existing))
            {
                existing.ProductId = product.Id;
                existing.ExternalProductId = product.ExternalId;
                existing.Sku = product.Sku;
                existing.Barcode = product.Barcode;
                existing.Name = product.Name;
                existing.Unit = product.Unit;
                existing.LastKnownPrice = product.Price;
                existing.VatPercent = product.Vat;
                existing.LastUpdatedAt = DateTime.Now;
                continue;
            }

            // Storing the new item under its key means a later product with the same key in this
            // batch updates it instead of adding a duplicate.
            stockByKey[key] = new StockItem
            {
                ProductId = product.Id,
                ExternalProductId = product.ExternalId,
                Sku = product.Sku,
                Barcode = product.Barcode,
                Name = product.Name,
                Unit = product.Unit,
                LastKnownPrice = product.Price,
                VatPercent = product.Vat,
                LastUpdatedAt = DateTime.Now
            };
        }

        return stockByKey.Values
            .OrderBy(item => item.Name)
            .ThenBy(item => item.Sku)
            .ToList();
    }

    /// <summary>
    /// Order lines set no VAT, batch, expiry or origin, so those stay at their defaults.
    /// </summary>
    private static WarehouseDocumentLine CreateLineFromOrderItem(OrderItemDto item)
    {
        return new WarehouseDocumentLine
        {
            ProductId = item.ProductId,
            ExternalProductId = item.ExternalProductId,
            Sku = item.Sku,
            Barcode = item.Barcode,
            ProductName = item.ProductName,
            Unit = item.Unit,
            Quantity = item.Quantity,
            UnitPrice = item.UnitPrice
        };
    }

    /// <summary>
    /// Shared by the receipt, correction, count and scrap creators. Identity and VAT come from the
    /// stock item, while quantity, price and batch data come from the caller.
    /// </summary>
    private static WarehouseDocumentLine CreateLineFromStockItem(
        StockItem item,
        decimal quantity,
        decimal unitPrice,
        string batchNumber,
        DateTime? expiryDate,
        string originCountry)
    {
        return new WarehouseDocumentLine
        {
            ProductId = item.ProductId,
            ExternalProductId = item.ExternalProductId,
            Sku = item.Sku,
            Barcode = item.Barcode,
            ProductName = item.Name,
            Unit = item.Unit,
            Quantity = quantity,
            UnitPrice = unitPrice,
            VatPercent = item.VatPercent,
            BatchNumber = batchNumber,
            ExpiryDate = expiryDate,
            OriginCountry = originCountry
        };
    }

    private static WarehouseDocumentLine CreateLineFromInventoryAuditDraftLine(InventoryAuditDraftLine line)
    {
        return new WarehouseDocumentLine
        {
            ProductId = line.ProductId,
            ExternalProductId = line.ExternalProductId,
            Sku = line.Sku,
            Barcode = line.Barcode,
            ProductName = line.ProductName,
            Unit = line.Unit,
            Quantity = line.Difference,
            UnitPrice = line.UnitPrice,
            VatPercent = line.VatPercent,
            BatchNumber = line.BatchNumber,
            ExpiryDate = line.ExpiryDate,
            OriginCountry = line.OriginCountry,
            StorageLocation = line.StorageLocation,
            SystemQuantity = line.SystemQuantity,
            CountedQuantity = line.CountedQuantity,
            LineNote = line.Reason
        };
    }

    /// <summary>
    /// Any Difference or DifferenceValue on the input is ignored and recomputed. Example: counted
    /// 7, system 10, price 2.455 gives Difference -3 and value -7.365, which rounds to -7.36 under
    /// Math.Round's default banker's rounding.
    /// </summary>
    private static InventoryAuditDraftLine CloneDraftLineWithCalculations(InventoryAuditDraftLine line)
    {
        var clone = new InventoryAuditDraftLine
        {
            ProductId = line.ProductId,
            ExternalProductId = line.ExternalProductId,
            Sku = line.Sku,
            Barcode = line.Barcode,
            ProductName = line.ProductName,
            Unit = line.Unit,
            SystemQuantity = line.SystemQuantity,
            CountedQuantity = line.CountedQuantity,
            UnitPrice = line.UnitPrice,
            VatPercent = line.VatPercent,
            BatchNumber = line.BatchNumber,
            ExpiryDate = line.ExpiryDate,
            OriginCountry = line.OriginCountry,
            StorageLocation = line.StorageLocation,
            Reason = line.Reason
        };

        clone.Difference = Math.Round(clone.CountedQuantity - clone.SystemQuantity, 3);
        clone.DifferenceValue = Math.Round(clone.Difference * clone.UnitPrice, 2);
        return clone;
    }

    /// <summary>
    /// Zero-difference lines are already removed, so the plus and minus counts add up to the row
    /// count. The total is a sum of per-line values that were already rounded.
    /// </summary>
    private static string BuildInventoryCountNote(IReadOnlyCollection<InventoryAuditDraftLine> changedLines, string? reason)
    {
        var surplusCount = changedLines.Count(line => line.Difference > 0);
        var shortageCount = changedLines.Count(line => line.Difference < 0);
        var totalValue = changedLines.Sum(line => line.DifferenceValue);
        var note = $"Масова ревизия. Редове с разлики: {changedLines.Count}; плюс: {surplusCount}; минус: {shortageCount}; стойност на разликите: {totalValue:0.00} лв.";

        if (!string.IsNullOrWhiteSpace(reason))
        {
            note += " Основание: " + reason.Trim();
        }

        // Only the first 20 lines with a reason are listed in the note. Every line still keeps its
        // own reason as LineNote.
        var lineNotes = changedLines
            .Where(line => !string.IsNullOrWhiteSpace(line.Reason))
            .Take(20)
            .Select(line => $"{line.ProductName}: {line.Reason.Trim()}");
        var joinedLineNotes = string.Join("; ", lineNotes);
        if (!string.IsNullOrWhiteSpace(joinedLineNotes))
        {
            note += " Бележки по редове: " + joinedLineNotes;
        }

        return note;
    }

    private static string AppendOperatorNote(string note, string? operatorName)
    {
        return string.IsNullOrWhiteSpace(operatorName)
            ? note
            : note + " Оператор: " + operatorName.Trim();
    }

    private static string? CleanOrNull(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// The priority is barcode, then SKU, then external id, then numeric id. The prefix stops a
    /// barcode and a SKU with the same text from matching each other. StockKey must keep the same
    /// order and prefixes, or products will stop matching stock.
    /// </summary>
    private static string ProductKey(ProductDto product)
    {
        if (!string.IsNullOrWhiteSpace(product.Barcode))
        {
            return "barcode:" + product.Barcode.Trim();
        }

        if (!string.IsNullOrWhiteSpace(product.Sku))
        {
            return "sku:" + product.Sku.Trim();
        }

        if (!string.IsNullOrWhiteSpace(product.ExternalId))
        {
            return "external:" + product.ExternalId.Trim();
        }

        return "product:" + product.Id;
    }

    /// <summary>
    /// Example: an item with a blank barcode and Sku " A1 " gives "sku:A1", which the
    /// case-insensitive dictionary matches to a product key "sku:a1".
    /// </summary>
    private static string StockKey(StockItem item)
    {
        if (!string.IsNullOrWhiteSpace(item.Barcode))
        {
            return "barcode:" + item.Barcode.Trim();
        }

        if (!string.IsNullOrWhiteSpace(item.Sku))
        {
            return "sku:" + item.Sku.Trim();
        }

        if (!string.IsNullOrWhiteSpace(item.ExternalProductId))
        {
            return "external:" + item.ExternalProductId.Trim();
        }

        return "product:" + item.ProductId;
    }
}

/*
 * Turns warehouse documents into signed stock movements and applies them to in-memory stock item
 * and batch lists, reporting negative balances as warnings. BuildMovements gives each document
 * type a direction; outgoing lines without a batch number are split across matching batches,
 * earliest expiry first, with a per-call tally so several lines cannot draw the same batch
 * quantity twice. ApplyMovements adds each movement's already signed quantity to the matching
 * stock item, creating it if absent, and to a matching batch when the movement carries batch
 * details. BuildReversalMovements negates a document's movements so that applying them undoes its
 * effect.
 */
using System.ComponentModel;
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Services;

public sealed class StockMovementService
{
    public List<StockMovement> BuildMovements(WarehouseDocument document)
    {
        // With no batches, an outgoing line without a batch number skips the batch loop and
        // becomes one unbatched movement for its full quantity.
        return BuildMovements(document, Array.Empty<StockBatch>());
    }

    public List<StockMovement> BuildMovements(
        WarehouseDocument document,
        IEnumerable<StockBatch> batches)
    {
        var movements = new List<StockMovement>();
        var movementType = MovementTypeForDocument(document.Type);
        var sign = SignForMovement(movementType);
        // Shared across all lines of this document, so a second line for the same product draws
        // only on what an earlier line left in each batch.
        var allocatedQuantities = new Dictionary<StockBatch, decimal>();

        foreach (var line in document.Lines)
        {
            // Lines that name a batch, and every line of a non-outgoing document, become one
            // movement carrying the line's own batch details; an outgoing line with zero or
            // negative quantity on the allocation path yields no movement at all.
            if (IsOutgoing(movementType) && string.IsNullOrWhiteSpace(line.BatchNumber))
            {
                movements.AddRange(AllocateOutgoingLine(document, line, movementType, batches, allocatedQuantities));
                continue;
            }

            movements.Add(CreateMovement(document, line, movementType, Math.Round(sign * line.Quantity, 3)));
        }

        return movements;
    }

    public List<string> ApplyMovements(
        IEnumerable<StockMovement> movements,
        BindingList<StockItem> stockItems)
    {
        // Passing null skips batch updates entirely, so only stock item totals change.
        return ApplyMovements(movements, stockItems, null);
    }

    public List<string> ApplyMovements(
        IEnumerable<StockMovement> movements,
        BindingList<StockItem> stockItems,
        BindingList<StockBatch>? stockBatches)
    {
        var warnings = new List<string>();

        foreach (var movement in movements)
        {
            var stockItem = FindStockItem(stockItems, movement);
            if (stockItem is null)
            {
                stockItem = CreateStockItem(movement);
                stockItems.Add(stockItem);
            }

            // Movement quantities are already signed, so this single addition both adds receipts
            // and subtracts issues.
            stockItem.Quantity = Math.Round(stockItem.Quantity + movement.Quantity, 3);
            stockItem.LastUpdatedAt = DateTime.Now;

            // Batch, expiry and origin on the item are overwritten only by non-blank movement
            // values, so the item keeps the latest values seen.
            if (!string.IsNullOrWhiteSpace(movement.BatchNumber))
            {
                stockItem.BatchNumber = movement.BatchNumber;
            }

            if (movement.ExpiryDate is not null)
            {
                stockItem.ExpiryDate = movement.ExpiryDate;
            }

            if (!string.IsNullOrWhiteSpace(movement.OriginCountry))
            {
                stockItem.OriginCountry = movement.OriginCountry;
            }

            // A negative total is still stored; it is only reported through the returned warnings.
            if (stockItem.Quantity < 0)
            {
                warnings.Add(
                    $"{stockItem.Name}: общата наличност стана {stockItem.Quantity} {stockItem.Unit}");
            }

            if (stockBatches is not null)
            {
                ApplyBatchMovement(movement, stockBatches, warnings);
            }
        }

        return warnings;
    }

    public bool HasMovementsForDocument(IEnumerable<StockMovement> movements, WarehouseDocument document)
    {
        // Reversal movements carry the same DocumentId as the document they undo, so this is also
        // true after a reversal; HasReversalForDocument tells the two apart.
        return movements.Any(movement => movement.DocumentId == document.Id);
    }

    public bool HasReversalForDocument(IEnumerable<StockMovement> movements, WarehouseDocument document)
    {
        return movements.Any(movement => movement.ReversalOfDocumentId == document.Id);
    }

    public List<StockMovement> BuildReversalMovements(
        WarehouseDocument document,
        IEnumerable<StockMovement> movements,
        string reason)
    {
        // Only the document's non-reversal movements are copied, each negated, numbered with "/ST"
        // and marked with ReversalOfDocumentId. Existing reversals are not checked, so calling
        // this twice yields two sets; HasReversalForDocument lets a caller check first.
        return movements
            .Where(movement => movement.DocumentId == document.Id && movement.ReversalOfDocumentId is null)
            .Select(movement => new StockMovement
            {
                DocumentId = document.Id,
                DocumentNumber = $"{document.Number}/ST",
                DocumentType = document.Type,
                MovementType = StockMovementType.Reversal,
                ProductId = movement.ProductId,
                ExternalProductId = movement.ExternalProductId,
                Sku = movement.Sku,
                Barcode = movement.Barcode,
                ProductName = movement.ProductName,
                Unit = movement.Unit,
                Quantity = Math.Round(-movement.Quantity, 3),
                CostPrice = movement.CostPrice,
                SalePrice = movement.SalePrice,
                BatchNumber = movement.BatchNumber,
                ExpiryDate = movement.ExpiryDate,
                OriginCountry = movement.OriginCountry,
                StorageLocation = movement.StorageLocation,
                ReversalOfDocumentId = document.Id,
                Reason = reason,
                CreatedAt = DateTime.Now
            })
            .ToList();
    }

    private static IEnumerable<StockMovement> AllocateOutgoingLine(
        WarehouseDocument document,
        WarehouseDocumentLine line,
        StockMovementType movementType,
        IEnumerable<StockBatch> batches,
        Dictionary<StockBatch, decimal> allocatedQuantities)
    {
        // Example: a line for 10 with batch A (6 available, earlier expiry) and batch B (8
        // available) issues -6 from A and -4 from B; a later line for 5 finds A fully taken, gets
        // 4 from B and issues the last 1 unbatched.
        var remaining = line.Quantity;
        var movements = new List<StockMovement>();
        var matchingBatches = MatchingBatches(batches, line)
            .Where(batch => batch.AvailableQuantity > 0);

        foreach (var batch in matchingBatches)
        {
            if (remaining <= 0)
            {
                break;
            }

            allocatedQuantities.TryGetValue(batch, out var alreadyAllocated);
            // Subtracts what earlier lines of this document already took from the batch; a fully
            // drawn batch gives zero and is skipped.
            var allocated = Math.Min(remaining, batch.AvailableQuantity - alreadyAllocated);
            if (allocated <= 0)
            {
                continue;
            }

            movements.Add(CreateMovement(document, line, movementType, -allocated, batch));
            allocatedQuantities[batch] = alreadyAllocated + allocated;
            remaining = Math.Round(remaining - allocated, 3);
        }

        // The shortfall that the batches cannot cover is still issued, without a batch, so it
        // shows up as a reduction of the stock item total.
        if (remaining > 0)
        {
            movements.Add(CreateMovement(document, line, movementType, -remaining, null));
        }

        return movements;
    }

    public static IEnumerable<StockBatch> MatchingBatches(
        IEnumerable<StockBatch> batches,
        WarehouseDocumentLine line)
    {
        // Batches with an expiry date come first (false sorts before true), earliest expiry first,
        // then older batches first; a batch matches when any one identifier agrees.
        return batches
            .Where(batch => MatchesLine(batch, line))
            .OrderBy(batch => batch.ExpiryDate is null)
            .ThenBy(batch => batch.ExpiryDate)
            .ThenBy(batch => batch.CreatedAt);
    }

    private static StockMovement CreateMovement(
        WarehouseDocument document,
        WarehouseDocumentLine line,
        StockMovementType movementType,
        decimal signedQuantity,
        StockBatch? batch = null)
    {
        return new StockMovement
        {
            DocumentId = document.Id,
            DocumentNumber = document.Number,
            DocumentType = document.Type,
            MovementType = movementType,
            ProductId = line.ProductId,
            ExternalProductId = line.ExternalProductId,
            Sku = line.Sku,
            Barcode = line.Barcode,
            ProductName = line.ProductName,
            Unit = line.Unit,
            Quantity = Math.Round(signedQuantity, 3),
            CostPrice = batch is not null && batch.LastCostPrice > 0 ? batch.LastCostPrice : line.UnitPrice,
            SalePrice = line.UnitPrice,
            BatchNumber = batch?.BatchNumber ?? line.BatchNumber,
            ExpiryDate = batch?.ExpiryDate ?? line.ExpiryDate,
            OriginCountry = batch?.OriginCountry ?? line.OriginCountry,
            StorageLocation = batch?.StorageLocation ?? line.StorageLocation,
            CreatedAt = DateTime.Now
        };
    }

    private static void ApplyBatchMovement(
        StockMovement movement,
        BindingList<StockBatch> stockBatches,
        List<string> warnings)
    {
        // Movements with no batch number, expiry, origin or location leave batches untouched.
        if (!HasBatchSignal(movement))
        {
            return;
        }

        var batch = FindBatch(stockBatches, movement);
        if (batch is null)
        {
            batch = CreateStockBatch(movement);
            stockBatches.Add(batch);
        }

        // Identity fields are refreshed from every movement, so the batch reflects the product
        // data of the last movement applied to it.
        batch.Quantity = Math.Round(batch.Quantity + movement.Quantity, 3);
        batch.Unit = movement.Unit;
        batch.ProductName = movement.ProductName;
        batch.Sku = movement.Sku;
        batch.Barcode = movement.Barcode;
        batch.ExternalProductId = movement.ExternalProductId;
        batch.ProductId = movement.ProductId;
        batch.LastUpdatedAt = DateTime.Now;

        // A zero or negative cost leaves the previous cost in place.
        if (movement.CostPrice > 0)
        {
            batch.LastCostPrice = movement.CostPrice;
        }

        if (!string.IsNullOrWhiteSpace(movement.OriginCountry))
        {
            batch.OriginCountry = movement.OriginCountry;
        }

        if (!string.IsNullOrWhiteSpace(movement.StorageLocation))
        {
            batch.StorageLocation = movement.StorageLocation;
        }

        if (movement.ExpiryDate is not null)
        {
            batch.ExpiryDate = movement.ExpiryDate;
        }

        if (batch.Quantity < 0)
        {
            warnings.Add(
                $"{batch.ProductName} / партида {batch.BatchNumber}: партидната наличност стана {batch.Quantity} {batch.Unit}");
        }
    }

    private static StockMovementType MovementTypeForDocument(WarehouseDocumentType documentType)
    {
        // Types not listed here count as Outgoing; StockCorrection and InventoryCount both map to
        // Correction, which is not outgoing, so their line quantities are added with their own
        // sign.
        return documentType switch
        {
            WarehouseDocumentType.StockReceipt => StockMovementType.Incoming,
            WarehouseDocumentType.Expedition => StockMovementType.Outgoing,
            WarehouseDocumentType.CreditNote => StockMovementType.ReturnIn,
            WarehouseDocumentType.StockCorrection => StockMovementType.Correction,
            WarehouseDocumentType.InventoryCount => StockMovementType.Correction,
            WarehouseDocumentType.Scrap => StockMovementType.Scrap,
            WarehouseDocumentType.Transfer => StockMovementType.TransferOut,
            _ => StockMovementType.Outgoing
        };
    }

    private static decimal SignForMovement(StockMovementType movementType)
    {
        // Incoming, ReturnIn, Correction and every other non-outgoing type keep the quantity as
        // given.
        return IsOutgoing(movementType) ? -1 : 1;
    }

    private static bool IsOutgoing(StockMovementType movementType)
    {
        return movementType is StockMovementType.Outgoing or StockMovementType.TransferOut or StockMovementType.Scrap;
    }

    private static StockItem? FindStockItem(IEnumerable<StockItem> stockItems, StockMovement movement)
    {
        // The first item in list order that matches on any key wins, so an earlier item matching
        // only by SKU is chosen over a later one matching by ProductId.
        return stockItems.FirstOrDefault(item =>
            (movement.ProductId is not null && item.ProductId == movement.ProductId) ||
            Matches(item.Barcode, movement.Barcode) ||
            Matches(item.Sku, movement.Sku) ||
            Matches(item.ExternalProductId, movement.ExternalProductId));
    }

    private static StockBatch? FindBatch(IEnumerable<StockBatch> batches, StockMovement movement)
    {
        // A batch is the same product with the same batch number (or both blank), the same expiry
        // day and the same location (or both blank); origin country is not part of the match.
        return batches.FirstOrDefault(batch =>
            MatchesMovement(batch, movement) &&
            (Matches(batch.BatchNumber, movement.BatchNumber) || string.IsNullOrWhiteSpace(batch.BatchNumber) && string.IsNullOrWhiteSpace(movement.BatchNumber)) &&
            SameDate(batch.ExpiryDate, movement.ExpiryDate) &&
            SameStorageLocation(batch.StorageLocation, movement.StorageLocation));
    }

    private static bool MatchesLine(StockBatch batch, WarehouseDocumentLine line)
    {
        return (line.ProductId is not null && batch.ProductId == line.ProductId) ||
               Matches(batch.Barcode, line.Barcode) ||
               Matches(batch.Sku, line.Sku) ||
               Matches(batch.ExternalProductId, line.ExternalProductId);
    }

    private static bool MatchesMovement(StockBatch batch, StockMovement movement)
    {
        return (movement.ProductId is not null && batch.ProductId == movement.ProductId) ||
               Matches(batch.Barcode, movement.Barcode) ||
               Matches(batch.Sku, movement.Sku) ||
               Matches(batch.ExternalProductId, movement.ExternalProductId);
    }

    private static bool Matches(string? left, string? right)
    {
        // Blank values never match, and comparison ignores surrounding spaces and letter case, so
        // " abc " matches "ABC".
        return !string.IsNullOrWhiteSpace(left) &&
               !string.IsNullOrWhiteSpace(right) &&
               string.Equals(left.Trim(), right.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    private static bool SameDate(DateTime? left, DateTime? right)
    {
        // Only the calendar day is compared; two nulls are equal, while a null and a date are not.
        return left?.Date == right?.Date;
    }

    private static bool HasBatchSignal(StockMovement movement)
    {
        return !string.IsNullOrWhiteSpace(movement.BatchNumber) ||
               movement.ExpiryDate is not null ||
               !string.IsNullOrWhiteSpace(movement.OriginCountry) ||
               !string.IsNullOrWhiteSpace(movement.StorageLocation);
    }

    private static StockItem CreateStockItem(StockMovement movement)
    {
        return new StockItem
        {
            ProductId = movement.ProductId,
            ExternalProductId = movement.ExternalProductId,
            Sku = movement.Sku,
            Barcode = movement.Barcode,
            Name = movement.ProductName,
            Unit = movement.Unit,
            LastKnownPrice = movement.SalePrice,
            BatchNumber = movement.BatchNumber,
            ExpiryDate = movement.ExpiryDate,
            OriginCountry = movement.OriginCountry,
            LastUpdatedAt = DateTime.Now
        };
    }

    private static StockBatch CreateStockBatch(StockMovement movement)
    {
        return new StockBatch
        {
            ProductId = movement.ProductId,
            ExternalProductId = movement.ExternalProductId,
            Sku = movement.Sku,
            Barcode = movement.Barcode,
            ProductName = movement.ProductName,
            Unit = movement.Unit,
            BatchNumber = movement.BatchNumber,
            ExpiryDate = movement.ExpiryDate,
            OriginCountry = movement.OriginCountry,
            StorageLocation = movement.StorageLocation,
            LastCostPrice = movement.CostPrice,
            CreatedAt = DateTime.Now,
            LastUpdatedAt = DateTime.Now
        };
    }

    private static bool SameStorageLocation(string? left, string? right)
    {
        // Two blank locations count as the same location, unlike Matches, which never matches
        // blank values.
        if (string.IsNullOrWhiteSpace(left) && string.IsNullOrWhiteSpace(right))
        {
            return true;
        }

        return Matches(left, right);
    }
}

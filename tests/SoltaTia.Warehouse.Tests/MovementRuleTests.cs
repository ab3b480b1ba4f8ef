/*
 * Checks StockMovementService directly, with in-memory batches and items. The tests cover how
 * outgoing lines are split across batches, how applying movements updates or creates stock items
 * and batches, and how reversal movements are built only once per document. Each test builds its
 * inputs inline and compares the batch numbers and quantities of the produced movements.
 */
using System.ComponentModel;
using SoltaTia.Warehouse.Models;
using SoltaTia.Warehouse.Services;

namespace SoltaTia.Warehouse.Tests;

public sealed class MovementRuleTests
{
    private readonly StockMovementService _service = new();

    [Fact]
    public void Outgoing_line_without_batch_takes_earliest_expiry_first_and_leaves_the_remainder_without_batch()
    {
        // For SKU A, EARLY has 5 − 2 reserved = 3 available, LATE has 5, and NONE has 5 with no
        // expiry; OTHER belongs to SKU B and must be ignored.
        var batches = new[]
        {
            new StockBatch { Sku = "A", BatchNumber = "LATE", Quantity = 5, ExpiryDate = new DateTime(2031, 1, 1) },
            new StockBatch { Sku = "A", BatchNumber = "NONE", Quantity = 5 },
            new StockBatch { Sku = "A", BatchNumber = "EARLY", Quantity = 5, ReservedQuantity = 2, ExpiryDate = new DateTime(2030, 1, 1), LastCostPrice = 1.5m },
            new StockBatch { Sku = "B", BatchNumber = "OTHER", Quantity = 50, ExpiryDate = new DateTime(2029, 1, 1) }
        };
        var document = new WarehouseDocument { Type = WarehouseDocumentType.Expedition, Lines = [new WarehouseDocumentLine { Sku = "A", Quantity = 15, UnitPrice = 3 }] };

        // 15 is split as 3 from EARLY, 5 from LATE, 5 from the undated NONE, and the remaining 2
        // as a movement without a batch.
        var movements = _service.BuildMovements(document, batches);

        Assert.Equal([("EARLY", -3m), ("LATE", -5m), ("NONE", -5m), (null, -2m)], movements.Select(movement => (movement.BatchNumber, movement.Quantity)));
        // A batch movement takes the batch's cost of 1.5, while the unbatched remainder falls back
        // to the line's UnitPrice of 3.
        Assert.Equal((1.5m, 3m), (movements[0].CostPrice, movements[3].CostPrice));

        var withBatch = new WarehouseDocument { Type = WarehouseDocumentType.Scrap, Lines = [new WarehouseDocumentLine { Sku = "A", Quantity = 4, BatchNumber = "LATE" }] };
        // A line that names its batch is taken from that batch as given, with no allocation.
        Assert.Equal(("LATE", -4m), _service.BuildMovements(withBatch, batches).Select(movement => (movement.BatchNumber, movement.Quantity)).Single());

        var twoLines = new WarehouseDocument { Type = WarehouseDocumentType.Expedition, Lines = [new WarehouseDocumentLine { Sku = "A", Quantity = 2 }, new WarehouseDocumentLine { Sku = "A", Quantity = 2 }] };
        // Allocation is tracked across lines: the first line uses 2 of EARLY's 3, so the second
        // line takes the last 1 and then 1 from LATE.
        Assert.Equal([("EARLY", -2m), ("EARLY", -1m), ("LATE", -1m)], _service.BuildMovements(twoLines, batches).Select(movement => (movement.BatchNumber, movement.Quantity)));
    }

    [Fact]
    public void Applying_movements_warns_about_negative_stock_and_batches_creates_missing_items_and_meets_a_batch_without_number_by_expiry()
    {
        var items = new BindingList<StockItem> { new() { Sku = "A", Name = "Брашно", Quantity = 1 } };
        var batches = new BindingList<StockBatch>();
        var movements = new List<StockMovement>
        {
            new() { Sku = "A", ProductName = "Брашно", Quantity = -3, BatchNumber = "L1" },
            new() { Sku = "NEW", ProductName = "Ново", Quantity = 2, SalePrice = 4 }
        };

        // A goes from 1 to 1 − 3 = −2 and gets a warning; batch L1 does not exist, so it is
        // created at −3 with a second warning. NEW is created with LastKnownPrice taken from
        // SalePrice 4.
        var warnings = _service.ApplyMovements(movements, items, batches);

        Assert.Equal(2, warnings.Count);
        Assert.Contains("общата наличност стана -2", warnings[0]);
        Assert.Contains("партида L1", warnings[1]);
        Assert.Equal((2m, 4m), (items[1].Quantity, items[1].LastKnownPrice));
        Assert.Equal(-3m, Assert.Single(batches).Quantity);

        var unnumbered = new BindingList<StockBatch> { new() { Sku = "A", Quantity = 5, ExpiryDate = new DateTime(2030, 1, 1) } };
        // A movement without a batch number is matched to a batch by SKU and expiry, so 5 − 2
        // leaves 3.
        _service.ApplyMovements([new StockMovement { Sku = "A", Quantity = -2, ExpiryDate = new DateTime(2030, 1, 1) }], items, unnumbered);
        Assert.Equal(3m, Assert.Single(unnumbered).Quantity);
    }

    [Fact]
    public void Reversal_negates_the_document_movements_once()
    {
        var document = new WarehouseDocument { Id = "D1", Number = "IN-1", Type = WarehouseDocumentType.StockReceipt };
        var original = new StockMovement { DocumentId = "D1", Sku = "A", Quantity = 5, BatchNumber = "L1" };
        var other = new StockMovement { DocumentId = "D2", Sku = "A", Quantity = 7 };

        // Only movements of D1 are negated; the reversal's document number gets the "/ST" suffix.
        var reversals = _service.BuildReversalMovements(document, [original, other], "грешка");

        var reversal = Assert.Single(reversals);
        Assert.Equal((-5m, "IN-1/ST", StockMovementType.Reversal, "D1", "L1"), (reversal.Quantity, reversal.DocumentNumber, reversal.MovementType, reversal.ReversalOfDocumentId, reversal.BatchNumber));
        Assert.False(_service.HasReversalForDocument([original], document));
        Assert.True(_service.HasReversalForDocument([original, reversal], document));
        // Once a reversal exists in the list, building again yields no movements.
        Assert.Empty(_service.BuildReversalMovements(document, [reversal], "отново"));
    }
}

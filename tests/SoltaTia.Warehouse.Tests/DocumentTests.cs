/*
 * Drives the main window through AppHarness to check the warehouse document workflow: making an
 * expedition from an order, choosing a batch, recording picking, and finalizing, cancelling and
 * reversing. Each test seeds LocalStore through the harness callback. It then selects grid rows by
 * field name, invokes the window's handlers by name, and answers the modal dialogs they raise with
 * the Dialogs helpers. Finally it reads the persisted state back from the store. Order() and
 * Expedition() build the shared fixtures, both for product 1 at unit price 2.
 */
using SoltaTia.Warehouse.Models;
using static SoltaTia.Warehouse.Tests.Dialogs;

namespace SoltaTia.Warehouse.Tests;

public sealed class DocumentTests
{
    /// <summary>
    /// Order fixture with one item, 6 × 2 = 12, which the first test expects as the document Total;
    /// client, delivery object and route stop 3 must be copied onto the document.
    /// </summary>
    private static OrderDto Order() => new()
    {
        Id = 42,
        OrderNumber = "SO-42",
        Currency = "BGN",
        Client = new OrderClientDto { CompanyName = "Бистро ЕООД", Bulstat = "204" },
        Delivery = new OrderDeliveryDto { ObjectName = "Бистро", City = "София" },
        Route = new OrderRouteDto { RouteName = "Юг", StopSequence = 3 },
        Items = [new OrderItemDto { ProductId = 1, Sku = "A", ProductName = "Мляко", Unit = "бр", Quantity = 6, UnitPrice = 2 }]
    };

    /// <summary>
    /// Expedition line of product 1, quantity 6 by default; the finalize test depends on 6
    /// exceeding the seeded stock of 4.
    /// </summary>
    private static WarehouseDocument Expedition(decimal quantity = 6) => new()
    {
        Number = "EXP-1",
        Type = WarehouseDocumentType.Expedition,
        PartnerName = "Бистро ЕООД",
        Lines = [new WarehouseDocumentLine { ProductId = 1, Sku = "A", ProductName = "Мляко", Unit = "бр", Quantity = quantity, UnitPrice = 2, VatPercent = 20 }]
    };

    [Fact]
    public void Expedition_document_is_made_once_from_the_selected_order()
    {
        using var app = new AppHarness(store => store.SaveOrders([Order()]));
        app.Select("_ordersGrid", 0);

        // The second call checks the duplicate guard: it must leave a single document and only
        // report that one already exists in the status text.
        app.Call("CreateDocumentFromSelectedOrder");
        app.Call("CreateDocumentFromSelectedOrder");

        var document = Assert.Single(app.Store.LoadDocuments());
        Assert.Equal((WarehouseDocumentType.Expedition, 42, "Бистро ЕООД", "Бистро", "Юг", 3, 12m), (document.Type, document.SourceOrderId!.Value, document.PartnerName, document.DeliveryObject, document.RouteName, document.StopSequence!.Value, document.Total));
        Assert.Contains("вече има документ", app.Status);
    }

    [Fact]
    public void Batch_chosen_for_a_draft_line_is_offered_earliest_expiry_first()
    {
        using var app = new AppHarness(store =>
        {
            store.SaveDocuments([Expedition()]);
            // EMPTY has the earliest expiry but zero quantity, so it must not be offered; EARLY
            // carries origin and location that must be copied onto the line.
            store.SaveBatches(
            [
                new StockBatch { ProductId = 1, BatchNumber = "LATE", Quantity = 9, ExpiryDate = new DateTime(2031, 1, 1) },
                new StockBatch { ProductId = 1, BatchNumber = "EARLY", Quantity = 9, ExpiryDate = new DateTime(2030, 1, 1), OriginCountry = "BG", StorageLocation = "R1" },
                new StockBatch { ProductId = 1, BatchNumber = "EMPTY", Quantity = 0, ExpiryDate = new DateTime(2029, 1, 1) }
            ]);
        });
        app.Select("_documentsGrid", 0);
        var offered = new List<string>();

        // Answer runs the handler, and the Do callback works on the modal batch picker it opens.
        Answer(() => app.Call("SelectBatchForSelectedDocument"), Do(form =>
        {
            var grid = Find<DataGridView>(form);
            offered.AddRange(grid.Rows.Cast<DataGridViewRow>().Select(row => (string)Cell(row, "BatchNumber").Value));
            // Row 0 is EARLY because the dialog lists batches by expiry, earliest first.
            grid.CurrentCell = grid.Rows[0].Cells[0];
            All(form, "Избери партида").PerformClick();
            // Setting DialogResult closes the modal form with OK, as WinForms does for any modal
            // dialog.
            form.DialogResult = DialogResult.OK;
        }));

        Assert.Equal(["EARLY", "LATE"], offered);
        var line = Assert.Single(app.Store.LoadDocuments()).Lines[0];
        Assert.Equal(("EARLY", new DateTime(2030, 1, 1), "BG", "R1"), (line.BatchNumber, line.ExpiryDate!.Value, line.OriginCountry, line.StorageLocation));
    }

    [Fact]
    public void Picking_records_the_picked_quantity_and_note_per_line()
    {
        using var app = new AppHarness(store => store.SaveDocuments([Expedition()]));
        app.Select("_documentsGrid", 0);

        Answer(() => app.Call("PickSelectedDocument"), Do(form =>
        {
            var row = Find<DataGridView>(form).Rows[0];
            // Picking 5 of the 6 ordered leaves RemainingToPick at 1, as asserted below.
            Cell(row, "Picked").Value = 5m;
            Cell(row, "Note").Value = "липсва 1";
            PressOk(form);
        }));

        var document = Assert.Single(app.Store.LoadDocuments());
        Assert.Equal((5m, "липсва 1", 1m), (document.Lines[0].PickedQuantity!.Value, document.Lines[0].PickingNote, document.Lines[0].RemainingToPick));
        Assert.NotNull(document.Lines[0].PickedAt);
        Assert.Contains("Комплектоването е обновено", document.Note);
    }

    [Fact]
    public void Finalized_document_moves_stock_warns_when_negative_is_reversed_once_and_a_draft_is_cancelled_with_a_reason()
    {
        // The draft is never finalized; it is used only to check cancellation with a required
        // reason.
        var draft = new WarehouseDocument { Number = "IN-2", Lines = [new WarehouseDocumentLine { Sku = "A", Quantity = 1 }] };
        using var app = new AppHarness(store =>
        {
            // Only 4 units in stock and in batch L1 against an expedition of 6, so finalizing must
            // go negative and warn.
            store.SaveStockItems([new StockItem { ProductId = 1, Sku = "A", Name = "Мляко", Quantity = 4 }]);
            store.SaveBatches([new StockBatch { ProductId = 1, BatchNumber = "L1", Quantity = 4, ExpiryDate = new DateTime(2030, 1, 1) }]);
            store.SaveDocuments([Expedition(), draft]);
        });
        var documents = app.List<WarehouseDocument>("_documents");

        // Finalizing raises a warning dialog answered with Ok, and stock becomes 4 − 6 = −2.
        Assert.Equal(["Предупреждения при финализиране"], Answer(() => app.Call("FinalizeDocument", documents[0]), Ok));
        Assert.Equal(-2m, app.Store.LoadStockItems()[0].Quantity);
        // Allocation takes all 4 from batch L1 and leaves −2 without a batch; ordering by quantity
        // puts −4 first.
        Assert.Equal([("L1", -4m), (null, -2m)], app.Store.LoadMovements().OrderBy(movement => movement.Quantity).Select(movement => (movement.BatchNumber, movement.Quantity)));
        Assert.Contains("2 движения. Внимание: 1 артикула", app.Status);

        // Cancelling a finalized document is confirmed with Yes and a reason, and the reversal
        // brings both item and batch back to 4.
        Answer(() => app.Call("CancelDocument", documents[0]), Yes, Type("върната поръчка"));
        Assert.Equal(4m, app.Store.LoadStockItems()[0].Quantity);
        Assert.Equal(4m, app.Store.LoadBatches()[0].Quantity);
        Assert.Equal(WarehouseDocumentStatus.Cancelled, documents[0].Status);
        // A second reversal only shows a message, so the movement count stays at 4: two originals
        // and two reversals.
        Assert.Equal(["soltaTia Warehouse"], Answer(() => app.Call("ReverseFinalizedDocument", documents[0]), Ok));
        Assert.Equal(4, app.Store.LoadMovements().Count);

        // An empty reason is refused with a message answered by Ok, then the second reason is
        // accepted and appended to Note.
        Answer(() => app.Call("CancelDocument", documents[1]), Type(""), Ok, Type("дубликат"));
        Assert.Equal(WarehouseDocumentStatus.Cancelled, documents[1].Status);
        Assert.Contains("Причина: дубликат", documents[1].Note);
    }
}

/*
 * Covers stock actions driven from the stock grid and the batch list: a receipt finalized at once,
 * rebuilding stock items from products, a signed correction, and the seven-day expiry warning.
 * Each test seeds the store, triggers a form method by name, and scripts the dialogs it opens in
 * order. The persisted results are then read back from the store.
 */
using SoltaTia.Warehouse.Models;
using static SoltaTia.Warehouse.Tests.Dialogs;

namespace SoltaTia.Warehouse.Tests;

public sealed class StockTests
{
    [Fact]
    public void Stock_receipt_for_the_selected_item_finalized_at_once_adds_quantity_batch_and_movement()
    {
        using var app = new AppHarness(store => store.SaveStockItems([new StockItem { ProductId = 1, Sku = "MLK", Name = "Мляко", Unit = "бр", LastKnownPrice = 2.5m }]));
        app.Select("_stockGrid", 0);

        // Dialogs are scripted in order: an empty quantity is refused and its message is closed
        // with Ok, then the full form is filled using a decimal comma and a dd.MM.yyyy date, and
        // Yes accepts finalizing right away.
        var captions = Answer(
            () => app.Call("CreateStockReceiptForSelectedItem"),
            Fill(("Количество", "")),
            Ok,
            Fill(("Количество", "12,5"), ("Доставчик / основание", "Доставчик ООД"), ("Партида", "L1"), ("Срок на годност (дд.мм.гггг)", "31.12.2030")),
            Yes);

        Assert.Equal("Вход стока", captions[0]);
        var item = Assert.Single(app.Get<System.ComponentModel.BindingList<StockItem>>("_stockItems"));
        Assert.Equal(12.5m, item.Quantity);
        var batch = Assert.Single(app.Store.LoadBatches());
        Assert.Equal(("L1", 12.5m, new DateTime(2030, 12, 31)), (batch.BatchNumber, batch.Quantity, batch.ExpiryDate!.Value));
        var movement = Assert.Single(app.Store.LoadMovements());
        Assert.Equal(StockMovementType.Incoming, movement.MovementType);
        Assert.Equal(WarehouseDocumentStatus.Finalized, Assert.Single(app.Store.LoadDocuments()).Status);
    }

    [Fact]
    public void Stock_items_come_from_products_and_low_stock_is_listed()
    {
        using var app = new AppHarness(store =>
        {
            store.SaveProducts([new ProductDto { Id = 1, Sku = "A", Name = "Брашно", Unit = "кг", Price = 2 }, new ProductDto { Id = 2, Barcode = "380", Name = "Олио", Unit = "л" }]);
            // The item with ProductId 1 keeps its quantity 3 but takes the product's name and its
            // price of 2. The lowercase sku entry does not remain as a separate row, and product 2
            // adds Олио, so exactly two items are left.
            store.SaveStockItems([new StockItem { ProductId = 1, Sku = "A", Name = "Старо име", Quantity = 3, MinimumQuantity = 5 }, new StockItem { Sku = "a", Name = "Старо име" }]);
        });

        app.Call("SyncStockFromProducts", true);

        var items = app.Store.LoadStockItems();
        Assert.Equal(["Брашно", "Олио"], items.Select(item => item.Name));
        Assert.Equal((3m, 2m), (items[0].Quantity, items[0].LastKnownPrice));
        Assert.Equal(["Артикули под минимум"], Answer(() => app.Call("ShowLowStockItems"), Ok));
        // Quantity 3 under a minimum of 5 makes this the single low-stock item.
        Assert.Equal("1", app.Get<Label>("_dashboardLowStockValue").Text);
    }

    [Fact]
    public void Stock_correction_takes_a_negative_quantity_and_refuses_zero()
    {
        using var app = new AppHarness(store => store.SaveStockItems([new StockItem { Sku = "A", Name = "Брашно", Unit = "кг", Quantity = 10 }]));
        app.Select("_stockGrid", 0);

        Answer(() => app.Call("CreateStockCorrectionForSelectedItem"), Fill(("Количество (+/-)", "0")), Ok);
        // Zero is rejected with a message closed by Ok. Then -2,5 is applied to 10, leaving 7.5,
        // and the reason is stored as the document note.
        Answer(() => app.Call("CreateStockCorrectionForSelectedItem"), Fill(("Количество (+/-)", "-2,5"), ("Причина", "Счупени")), Yes);

        Assert.Equal(7.5m, app.Store.LoadStockItems()[0].Quantity);
        var document = Assert.Single(app.Store.LoadDocuments());
        Assert.Equal((WarehouseDocumentType.StockCorrection, "Счупени"), (document.Type, document.Note));
        Assert.Equal(StockMovementType.Correction, Assert.Single(app.Store.LoadMovements()).MovementType);
    }

    [Fact]
    public void Batches_expiring_within_seven_days_are_listed_and_saved()
    {
        using var app = new AppHarness(store => store.SaveBatches(
        [
            new StockBatch { ProductName = "Мляко", BatchNumber = "L1", Quantity = 4, ExpiryDate = DateTime.Today.AddDays(3) },
            new StockBatch { ProductName = "Мляко", BatchNumber = "L2", Quantity = 4, ExpiryDate = DateTime.Today.AddDays(30) }
        ]));

        Assert.Equal(["Изтичащи партиди"], Answer(() => app.Call("ShowExpiringBatches"), Ok));
        // L1 is the only batch due within seven days, and reserving all 4 of its units makes the
        // next check show a plain message with the application caption instead of the expiring
        // list.
        app.List<StockBatch>("_stockBatches")[0].ReservedQuantity = 4;
        app.Call("SaveBatches");
        Assert.Equal(4m, app.Store.LoadBatches()[0].ReservedQuantity);
        Assert.Equal(["soltaTia Warehouse"], Answer(() => app.Call("ShowExpiringBatches"), Ok));
    }
}

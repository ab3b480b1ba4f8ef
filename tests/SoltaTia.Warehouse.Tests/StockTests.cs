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
}

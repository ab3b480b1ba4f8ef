/*
 * Tests warehouse flows that span several records: incoming control for a receipt document, the
 * replenishment request lifecycle and its CSV export, the quantity rule of
 * ReplenishmentRequestService, movement CSV export, and merging counterparties from four sources.
 * Form methods are invoked by name on a harness, and their dialogs are scripted in the order they
 * appear. Results are checked through the store or through the bound data source.
 */
using SoltaTia.Warehouse.Models;
using SoltaTia.Warehouse.Services;
using static SoltaTia.Warehouse.Tests.Dialogs;

namespace SoltaTia.Warehouse.Tests;

public sealed class WarehouseFlowTests
{
    [Fact]
    public void Incoming_control_is_recorded_for_a_stock_receipt_and_refuses_a_non_numeric_temperature()
    {
        using var app = new AppHarness(store => store.SaveDocuments([new WarehouseDocument { Number = "IN-7", Type = WarehouseDocumentType.StockReceipt, PartnerName = "Ферма ООД" }]));
        app.Select("_documentsGrid", 0);

        // The first attempt types a non-numeric product temperature, and its error is closed with
        // Ok. The second attempt fills the form directly and leaves the vehicle temperature empty,
        // so it is stored as null.
        Answer(
            () => app.Call("EditIncomingControlForSelectedDocument"),
            Fill(("Температура продукт °C", "студено")),
            Ok,
            Do(form =>
            {
                Field(form, "Приел").Text = "Петя";
                Field(form, "Температура продукт °C").Text = "3,5";
                Field(form, "Температура превоз °C").Text = "";
                ((ComboBox)Field(form, "Статус")).SelectedIndex = (int)IncomingControlStatus.AcceptedWithRemarks;
                PressOk(form);
            }));

        var control = Assert.Single(app.Store.LoadIncomingControls());
        Assert.Equal(("IN-7", "Ферма ООД", "Петя", 3.5m, null, IncomingControlStatus.AcceptedWithRemarks), (control.DocumentNumber, control.PartnerName, control.ReceiverName, control.ProductTemperatureCelsius, control.VehicleTemperatureCelsius, control.Status));
    }

    [Fact]
    public void Replenishment_request_from_low_stock_is_sent_received_turned_into_a_receipt_and_exported()
    {
        using var app = new AppHarness(store => store.SaveStockItems(
        [
            new StockItem { Sku = "A", Name = "Брашно", Unit = "кг", Quantity = 2, MinimumQuantity = 10, LastKnownPrice = 1.5m },
            new StockItem { Sku = "B", Name = "Олио", Quantity = 50, MinimumQuantity = 10 }
        ]));

        // Only Брашно is low (2 under a minimum of 10). Its target is twice the minimum, 20, so 18
        // is requested, while Олио at 50 stays out.
        Answer(() => app.Call("CreateReplenishmentFromLowStock"), Type("Мелница АД"));
        app.Select("_replenishmentGrid", 0);
        // Order matters: the request is marked sent, then turned into a receipt whose number is
        // recorded on the request, then marked received before the export.
        app.Call("MarkSelectedReplenishmentSent");
        app.Call("CreateStockReceiptFromSelectedReplenishment");
        app.Call("MarkSelectedReplenishmentReceived");
        var csv = app.TempFile("request.csv");
        Answer(() => app.Call("ExportSelectedReplenishmentCsv"), ChooseFile(csv));

        var request = Assert.Single(app.Store.LoadReplenishmentRequests());
        Assert.Equal(("Мелница АД", ReplenishmentRequestStatus.Received, 18m), (request.SupplierName, request.Status, Assert.Single(request.Lines).RequestedQuantity));
        Assert.NotNull(request.SentAt);
        var receipt = Assert.Single(app.Store.LoadDocuments());
        Assert.Equal((WarehouseDocumentType.StockReceipt, receipt.Number, 18m), (receipt.Type, request.SourceWarehouseDocumentNumber, receipt.Lines[0].Quantity));
        // This is the expected row for Брашно: 18 requested at a price of 1,50 gives 27,00,
        // written with decimal commas and with every field quoted.
        Assert.Contains("\"Брашно\";\"A\";\"\";\"2\";\"0\";\"2\";\"10\";\"20\";\"18\";\"кг\";\"1,50\";\"27,00\"", File.ReadAllText(csv));
    }

    [Fact]
    public void Replenishment_asks_twice_the_minimum_less_what_is_available_and_refuses_without_low_stock()
    {
        var service = new ReplenishmentRequestService();
        var items = new[]
        {
            new StockItem { Name = "Б", Quantity = 5, ReservedQuantity = 4, MinimumQuantity = 3 },
            new StockItem { Name = "А", Quantity = -2, MinimumQuantity = 4 },
            new StockItem { Name = "В", Quantity = 1, MinimumQuantity = 0 }
        };
        // An existing request numbered 0007 for today makes the next number 0008.
        var existing = new[] { new ReplenishmentRequest { Number = $"REQ-{DateTime.Now:yyyyMMdd}-0007" } };

        var request = service.CreateFromLowStock(items, existing, "  Доставчик  ");

        Assert.Equal($"REQ-{DateTime.Now:yyyyMMdd}-0008", request.Number);
        Assert.Equal("Доставчик", request.SupplierName);
        // Lines are sorted by name. Б has 5 minus 4 reserved, so 1 is available against a target
        // of 6, and it asks for 5. А at -2 against a target of 8 asks for 10 and gets a note. В
        // with a minimum of 0 is never low, so a list holding only В throws.
        Assert.Equal([("А", 8m, 10m), ("Б", 6m, 5m)], request.Lines.Select(line => (line.ProductName, line.TargetQuantity, line.RequestedQuantity)));
        Assert.Equal("Наличността е отрицателна.", request.Lines[0].Note);
        Assert.Throws<InvalidOperationException>(() => service.CreateFromLowStock([items[2]], [], "Х"));
    }

    [Fact]
    public void Stock_movements_are_exported_to_csv()
    {
        using var app = new AppHarness(store => store.SaveMovements([new StockMovement { DocumentNumber = "IN-1", ProductName = "Ориз \"Премиум\"", Quantity = -1.25m, CostPrice = 2 }]));
        var csv = app.TempFile("movements.csv");

        Answer(() => app.Call("ExportStockMovementsCsv"), ChooseFile(csv));

        var lines = File.ReadAllLines(csv);
        Assert.StartsWith("Дата;Документ;", lines[0]);
        // Embedded quotes are doubled inside a quoted field. With no type set on the movement, the
        // row still shows StockReceipt and Вход.
        Assert.Contains("\"IN-1\";\"StockReceipt\";\"Вход\";\"Ориз \"\"Премиум\"\"\"", lines[1]);
        Assert.Contains("\"-1,25\"", lines[1]);
    }

    [Fact]
    public void Counterparties_are_merged_by_name_and_bulstat_from_orders_documents_invoices_and_requests()
    {
        using var app = new AppHarness(store =>
        {
            store.SaveOrders([new OrderDto { OrderNumber = "1", Total = 10, Client = new OrderClientDto { CompanyName = "Бистро", Bulstat = "204", Phone = "0888" } }]);
            store.SaveDocuments([new WarehouseDocument { PartnerName = " бистро ", PartnerBulstat = "204", PartnerEmail = "a@b.bg", Lines = [new WarehouseDocumentLine { Quantity = 2, UnitPrice = 5 }] }]);
            store.SaveBillingDocuments([new BillingDocument { Type = BillingDocumentType.CreditNote, RecipientName = "Бистро", RecipientBulstat = "204", Lines = [new BillingDocumentLine { Quantity = 1, UnitPriceWithoutVat = 5 }] }]);
            // The request supplier has no bulstat, so it stays a second row. The order client, the
            // padded lowercase partner and the credit-note recipient, all with bulstat 204, merge
            // into one row.
            store.SaveReplenishmentRequests([new ReplenishmentRequest { SupplierName = "Бистро" }]);
        });

        app.Call("RefreshCounterparties");

        var rows = ((System.Collections.IEnumerable)app.Get<BindingSource>("_counterpartiesSource").DataSource).Cast<object>().ToList();
        Assert.Equal(2, rows.Count);
        var merged = rows.Single(row => (string)Prop(row, "Bulstat") == "204");
        // The merged row counts one order, one warehouse document and one billing document, and it
        // expects a turnover of 15. Its email and phone come from the sources that carry them.
        Assert.Equal((1, 1, 1, 15m, "a@b.bg", "0888"), ((int)Prop(merged, "Orders"), (int)Prop(merged, "WarehouseDocuments"), (int)Prop(merged, "BillingDocuments"), (decimal)Prop(merged, "Turnover"), (string)Prop(merged, "Email"), (string)Prop(merged, "Phone")));
        Assert.Equal("Клиент, Складов партньор, Фактуриране", (string)Prop(merged, "Source"));
    }

    /// <summary>
    /// Rows are read through reflection because the data source holds them as plain objects, and a
    /// missing property fails through the null-forgiving access.
    /// </summary>
    private static object Prop(object row, string name) => row.GetType().GetProperty(name)!.GetValue(row)!;
}

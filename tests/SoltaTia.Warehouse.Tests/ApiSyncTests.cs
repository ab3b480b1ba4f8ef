/*
 * UI-level tests that drive MainForm through AppHarness against a FakeApi, which holds canned
 * replies per "METHOD route" and records every request it gets. Each test points the form at the
 * fake with PointAt and invokes private handlers by name with Call. Windows the handler opens are
 * answered through Dialogs.Answer so the blocking call can finish. The test then checks the local
 * store, the form's binding lists and the recorded requests. Replies use snake_case keys, while
 * the body assertions look for camelCase keys such as externalId, so both directions of the JSON
 * mapping are covered.
 */
using SoltaTia.Warehouse.Models;
using static SoltaTia.Warehouse.Tests.Dialogs;

namespace SoltaTia.Warehouse.Tests;

public sealed class ApiSyncTests
{
    /// <summary>
    /// The route prefix shared by every reply registered on the fake.
    /// </summary>
    private const string Api = "/api/warehouse/v1";

    private const string ProductsJson = """
        {"data":[{"id":11,"external_id":"W-11","sku":"MLK","barcode":"380001","name":"Мляко","unit":"бр","price":2.40,"vat":20,"minimum_quantity":6,"quantity_step":1,"is_active":true}]}
        """;

    private const string OrdersJson = """
        {"data":[{"id":501,"order_number":"SO-501","status":"confirmed","total":48,"currency":"BGN","warehouse_sync_status":"pending",
          "client":{"company_name":"Бистро ЕООД","bulstat":"204000111","email":"a@b.bg","phone":"0888"},
          "delivery":{"object_name":"Бистро","address":"ул. 1","city":"София"},
          "route":{"route_name":"Юг","driver_name":"Иван","vehicle_name":"CA1","stop_sequence":2},
          "items":[{"product_id":11,"sku":"MLK","product_name":"Мляко","unit":"бр","quantity":20,"unit_price":2.40}]}]}
        """;

    [Fact]
    public void Connection_test_succeeds_with_the_token_and_reports_a_wrong_or_missing_one()
    {
        using var api = new FakeApi().On($"GET {Api}/products", ProductsJson);
        using var app = new AppHarness();

        app.PointAt(api);
        app.Call("TestConnectionAsync");
        Assert.EndsWith("Връзката с soltaTia API е успешна.", app.Status);

        // Answer returns the captions of the windows it saw, so comparing the list proves exactly
        // one window opened for the wrong token.
        app.PointAt(api, "wrong");
        Assert.Equal(["Неуспешна връзка"], Answer(() => app.Call("TestConnectionAsync"), Ok));
        Assert.Contains("401", app.Status);

        // With an empty token no request is recorded. The count stays at 2, one from the good call
        // and one from the wrong token.
        app.PointAt(api, "");
        Answer(() => app.Call("TestConnectionAsync"), Ok);
        Assert.Contains("Missing Warehouse API token", app.Status);
        Assert.Equal(2, api.Requests.Count);
    }

    [Fact]
    public void Pulled_products_replace_the_local_list_and_fill_the_stock()
    {
        using var api = new FakeApi().On($"GET {Api}/products", ProductsJson);
        // A seeded product named "Старо" lets Assert.Single prove that the pull replaces the local
        // list instead of merging into it.
        using var app = new AppHarness(store => store.SaveProducts([new ProductDto { Name = "Старо" }]));
        app.PointAt(api);

        app.Call("PullProductsAsync");

        var product = Assert.Single(app.Store.LoadProducts());
        Assert.Equal((11, "Мляко", 2.40m, 6m), (product.Id, product.Name, product.Price, product.MinimumQuantity));
        // The _stockItems list is filled from the pulled products, here the single MLK item.
        Assert.Equal("MLK", Assert.Single(app.List<StockItem>("_stockItems")).Sku);
        Assert.NotNull(app.Settings.LastProductSyncAt);
    }

    [Fact]
    public void Pushed_products_are_replaced_by_the_server_answer()
    {
        // The seeded product has no id. Its Id of 12 afterwards shows that the local entry was
        // replaced by the server answer for DESKTOP-1.
        using var api = new FakeApi().On($"POST {Api}/products/upsert", """{"data":[{"id":12,"external_id":"DESKTOP-1","sku":"NEW","name":"Нов","unit":"бр","price":3,"is_active":true}],"meta":{"created":1,"updated":0}}""");
        using var app = new AppHarness(store => store.SaveProducts([new ProductDto { ExternalId = "DESKTOP-1", Sku = "NEW", Name = "Нов", Unit = "бр", Price = 3, IsActive = true }]));
        app.PointAt(api);

        // Yes answers the confirmation window the push opens.
        Answer(() => app.Call("PushProductsAsync"), Yes);

        Assert.Equal(12, Assert.Single(app.Store.LoadProducts()).Id);
        Assert.Contains("Нови: 1, обновени: 0", app.Status);
        var body = Assert.Single(api.Requests).Body;
        Assert.Contains("\"externalId\":\"DESKTOP-1\"", body);
        // The seed sets no MinimumQuantity, so this checks the value that goes out for an unset
        // minimum.
        Assert.Contains("\"minimumQuantity\":1", body);
    }

    [Fact]
    public void F2_pulls_orders_and_an_order_is_acknowledged_as_imported()
    {
        using var api = new FakeApi().On($"GET {Api}/orders", OrdersJson).On($"POST {Api}/orders/501/acknowledge", "{}");
        using var app = new AppHarness();
        app.PointAt(api);

        // F2 goes through ProcessCmdKey and the pull finishes asynchronously, so WaitFor polls the
        // _orders list instead of asserting at once.
        app.Press(Keys.F2);
        app.WaitFor(() => app.List<OrderDto>("_orders").Count == 1);
        var order = Assert.Single(app.Store.LoadOrders());
        // The nested client, delivery and route objects of the reply end up flattened into
        // ClientName, DeliveryObject and Route.
        Assert.Equal(("Бистро ЕООД", "Бистро", "Юг"), (order.ClientName, order.DeliveryObject, order.Route!.RouteName));

        app.Select("_ordersGrid", 0);
        app.Call("AcknowledgeSelectedOrderAsync");

        Assert.Equal("imported", Assert.Single(app.Store.LoadOrders()).WarehouseSyncStatus);
        Assert.Contains("\"syncStatus\":\"imported\"", api.Requests.Last().Body);
        // The external id sent back is "LOCAL-" followed by the order id, 501 here.
        Assert.Contains("\"warehouseExternalId\":\"LOCAL-501\"", api.Requests.Last().Body);
    }

    [Fact]
    public void Loading_manifests_are_exported_and_route_loading_marks_the_documents_and_sends_the_status_per_order()
    {
        using var api = new FakeApi().On($"POST {Api}/orders/501/loading-status", "{}").On($"POST {Api}/orders/502/loading-status", "{}");
        // Three expeditions: EXP-1 and EXP-2 share route "Юг" for orders 501 and 502, and EXP-3 is
        // alone on "Север" for order 503.
        using var app = new AppHarness(store => store.SaveDocuments(
        [
            Expedition("EXP-1", 501, "Юг", 1),
            Expedition("EXP-2", 502, "Юг", 2),
            Expedition("EXP-3", 503, "Север", 1)
        ]));
        app.PointAt(api);
        // Only EXP-2 is selected, yet the assertions below show that EXP-1 is also handled,
        // because it shares the route of the selected document.
        app.Select("_documentsGrid", app.List<WarehouseDocument>("_documents").IndexOf(app.List<WarehouseDocument>("_documents").First(document => document.Number == "EXP-2")));

        var routeCsv = app.TempFile("route.csv");
        var allCsv = app.TempFile("all.csv");
        Answer(() => app.Call("ExportSelectedRouteLoadingManifestCsv"), ChooseFile(routeCsv));
        Answer(() => app.Call("ExportLoadingManifestCsv"), ChooseFile(allCsv));
        // CSV values are double-quoted and separated by semicolons, so a row is matched by its
        // quoted number and route.
        Assert.Equal(2, File.ReadAllLines(routeCsv).Count(line => line.StartsWith("\"EXP-") && line.Contains("\"Юг\"")));
        Assert.DoesNotContain("EXP-3", File.ReadAllText(routeCsv));
        Assert.Contains("\"EXP-3\";\"Север\"", File.ReadAllText(allCsv));

        // Fields of the loading dialog are found by their AccessibleName.
        Answer(() => app.Call("OpenSelectedRouteLoadingDialogAsync"), Do(form =>
        {
            ((CheckBox)Field(form, "Натоварено")).Checked = true;
            Field(form, "Бележка").Text = "Рампа 2";
            PressOk(form);
        }));

        var documents = app.Store.LoadDocuments().ToDictionary(document => document.Number);
        Assert.True(documents["EXP-1"].IsLoaded && documents["EXP-2"].IsLoaded);
        Assert.False(documents["EXP-3"].IsLoaded);
        Assert.Equal("Рампа 2", documents["EXP-1"].LoadingNote);
        // Routes are sorted before comparing, so the test does not depend on the order in which
        // the two status requests go out. Order 503 gets none.
        Assert.Equal([$"POST {Api}/orders/501/loading-status", $"POST {Api}/orders/502/loading-status"], api.Requests.Select(request => request.Route).OrderBy(route => route));
        Assert.Contains("\"isLoaded\":true", api.Requests[0].Body);
    }

    [Fact]
    public void Documents_and_payments_are_pushed_payments_pulled_and_the_sync_page_shows_the_times()
    {
        // Every upsert reply reports one created and none updated, which the status shows as
        // "Нови: 1, обновени: 0".
        var meta = """{"meta":{"created":1,"updated":0}}""";
        using var api = new FakeApi()
            .On($"POST {Api}/replenishment-requests/upsert", meta)
            .On($"POST {Api}/billing-documents/upsert", meta)
            .On($"POST {Api}/warehouse-documents/upsert", meta)
            .On($"POST {Api}/payment-records/upsert", meta)
            .On($"GET {Api}/payment-records", """{"data":[{"external_id":"p-9","number":"PAY-9","type":"outgoing","method":"bank_transfer","amount":12.5,"currency":"BGN","billing_document_type":"credit_note"}]}""");
        using var app = new AppHarness(store =>
        {
            store.SaveReplenishmentRequests([new ReplenishmentRequest { Number = "REQ-1", SupplierName = "Доставчик" }]);
            store.SaveBillingDocuments([new BillingDocument { Number = "0000000001", RecipientName = "Клиент" }]);
            store.SaveDocuments([new WarehouseDocument { Number = "IN-1" }]);
            store.SavePayments([new PaymentRecord { Number = "PAY-1", Amount = 5 }]);
        });
        app.PointAt(api);

        foreach (var push in new[] { "PushReplenishmentRequestsAsync", "PushBillingDocumentsAsync", "PushWarehouseDocumentsAsync", "PushPaymentRecordsAsync" })
        {
            // The extra true argument makes Call pick the one-parameter overload, since Call
            // matches on name and argument count.
            Answer(() => app.Call(push, true), Yes);
            Assert.Contains("Нови: 1, обновени: 0", app.Status);
        }

        // The pulled record's snake_case values, external_id "p-9", "outgoing", "bank_transfer"
        // and "credit_note", are expected to map to Id and the three enums.
        Answer(() => app.Call("PullPaymentRecordsAsync", true), Yes);

        var payment = Assert.Single(app.Store.LoadPayments());
        Assert.Equal(("p-9", PaymentRecordType.Outgoing, PaymentMethod.BankTransfer, BillingDocumentType.CreditNote), (payment.Id, payment.Type, payment.Method, payment.BillingDocumentType!.Value));
        // Requests[0] is the replenishment push and Requests[3] the payment push, following the
        // loop order above.
        Assert.Contains("\"externalDocumentId\"", api.Requests[0].Body);
        Assert.Contains("\"externalPaymentId\"", api.Requests[3].Body);
        Assert.Equal(DateTime.Now.ToString("dd.MM.yyyy"), app.Get<Label>("_lastBillingSyncLabel").Text.Substring(0, 10));
        // No product sync runs in this test, so the product label shows "няма".
        Assert.Equal("няма", app.Get<Label>("_lastProductsSyncLabel").Text);
    }

    private static WarehouseDocument Expedition(string number, int orderId, string route, int stop) => new()
    {
        Number = number,
        Type = WarehouseDocumentType.Expedition,
        SourceOrderId = orderId,
        RouteName = route,
        StopSequence = stop,
        Lines = [new WarehouseDocumentLine { Sku = "MLK", Quantity = 1 }]
    };
}

/*
 * Checks inventory operations: per-item counts and scrap, bulk and batch counts, scanner counts,
 * and the document factory's difference math. The UI tests seed two stock items and one batch with
 * Seed, drive the handlers through AppHarness and the dialog helpers, and read the documents back
 * from the store. The last test calls DocumentFactoryService directly to check which lines are
 * kept and how the note totals are built.
 */
using SoltaTia.Warehouse.Models;
using SoltaTia.Warehouse.Services;
using static SoltaTia.Warehouse.Tests.Dialogs;

namespace SoltaTia.Warehouse.Tests;

public sealed class InventoryTests
{
    /// <summary>
    /// Item A has 10 kg at price 2 and item B has 3 l at price 4; batch L1 holds all 10 of A at
    /// cost 1.5 in location R1.
    /// </summary>
    private static void Seed(LocalStore store)
    {
        store.SaveStockItems(
        [
            new StockItem { ProductId = 1, Sku = "A", Barcode = "380A", Name = "Брашно", Unit = "кг", Quantity = 10, LastKnownPrice = 2 },
            new StockItem { ProductId = 2, Sku = "B", Barcode = "380B", Name = "Олио", Unit = "л", Quantity = 3, LastKnownPrice = 4 }
        ]);
        store.SaveBatches([new StockBatch { ProductId = 1, Sku = "A", Barcode = "380A", ProductName = "Брашно", BatchNumber = "L1", Quantity = 10, LastCostPrice = 1.5m, StorageLocation = "R1" }]);
    }

    [Fact]
    public void Item_count_and_scrap_make_finalized_documents_listed_on_the_inventory_page_and_exported()
    {
        using var app = new AppHarness(Seed);
        app.Select("_inventoryStockGrid", 0);

        // A count of 8 against a system quantity of 10 is confirmed with Yes.
        Answer(() => app.Call("CreateInventoryCountForSelectedItem"), Fill(("Количество", "8"), ("Основание / бележка", "Липса")), Yes);
        // A scrap quantity of 0 is refused with a message answered by Ok, and no document is made.
        Answer(() => app.Call("CreateScrapForSelectedItem"), Fill(("Количество", "0")), Ok);
        // Scrapping 1 after the count leaves 8 − 1 = 7, as asserted below.
        Answer(() => app.Call("CreateScrapForSelectedItem"), Fill(("Количество", "1"), ("Причина за брак", "Скъсан чувал")), Yes);
        // A document added straight to the list must not appear on the inventory page, which only
        // shows InventoryCount and Scrap types.
        app.List<WarehouseDocument>("_documents").Add(new WarehouseDocument { Number = "IN-9" });
        app.Call("RefreshInventoryDocuments");

        Assert.Equal(7m, app.Store.LoadStockItems().Single(item => item.Sku == "A").Quantity);
        var listed = app.Get<DataGridView>("_inventoryDocumentsGrid").Rows.Cast<DataGridViewRow>().Select(row => ((WarehouseDocument)row.DataBoundItem).Type).ToList();
        // The grid's row order is not part of the contract, so the types are sorted before
        // comparing.
        Assert.Equal([WarehouseDocumentType.InventoryCount, WarehouseDocumentType.Scrap], listed.OrderBy(type => type));

        app.Select("_inventoryDocumentsGrid", listed.IndexOf(WarehouseDocumentType.InventoryCount));
        var csv = app.TempFile("revision.csv");
        Answer(() => app.Call("ExportSelectedInventoryDocumentCsv"), ChooseFile(csv));
        // The CSV is semicolon separated with every field quoted and comma decimals; the row holds
        // system 10, counted 8, difference −2, price 2,00 and value −2 × 2 = −4,00.
        Assert.Contains("\"Брашно\";\"A\";\"380A\";\"\";\"\";\"\";\"10\";\"8\";\"-2\";\"кг\";\"2,00\";\"-4,00\";\"Липса\"", File.ReadAllText(csv));
    }

    [Fact]
    public void Bulk_and_batch_counts_keep_only_changed_rows()
    {
        using var app = new AppHarness(Seed);

        // Only row 1 (B, system 3) is changed to 5, so the document keeps that one line with
        // difference 2. The general reason becomes OperationReason.
        Answer(() => app.Call("CreateBulkInventoryCount"), Do(form =>
        {
            var rows = Find<DataGridView>(form).Rows;
            Cell(rows[1], "CountedQuantity").Value = 5m;
            Cell(rows[1], "Reason").Value = "Намерени";
            Field(form, "Общо основание").Text = "Месечна ревизия";
            PressOk(form);
        }), No);
        Answer(() => app.Call("CreateBatchInventoryCount"), Do(form =>
        {
            // A negative counted quantity is refused: Ok answers the message, and the dialog
            // reopens for a count of 9, giving 9 − 10 = −1.
            Cell(Find<DataGridView>(form).Rows[0], "CountedQuantity").Value = -1m;
            PressOk(form);
        }), Ok, Do(form =>
        {
            Cell(Find<DataGridView>(form).Rows[0], "CountedQuantity").Value = 9m;
            PressOk(form);
        }), No);

        var documents = app.Store.LoadDocuments();
        var bulk = documents.Single(document => document.OperationReason == "Месечна ревизия").Lines.Single();
        Assert.Equal(("Олио", 3m, 5m, 2m, "Намерени"), (bulk.ProductName, bulk.SystemQuantity!.Value, bulk.CountedQuantity!.Value, bulk.Quantity, bulk.LineNote));
        // The batch count was given no general reason, so its OperationReason stays null; the line
        // takes the batch's location and its last cost as UnitPrice.
        var batch = documents.Single(document => document.OperationReason is null).Lines.Single();
        Assert.Equal(("L1", "R1", 1.5m, -1m), (batch.BatchNumber, batch.StorageLocation, batch.UnitPrice, batch.Quantity));
    }

    [Fact]
    public void Quick_scanner_counts_only_scanned_rows_from_zero_and_reports_an_unknown_code()
    {
        using var app = new AppHarness(Seed);

        Answer(
            () => app.Call("CreateQuickScanInventoryCount"),
            Do(form =>
            {
                // Scanned codes are matched to rows, and only scanned rows are counted, starting
                // from zero.
                var dialog = (Forms.InventoryScanCountDialog)form;
                var scanBox = Field(form, "Баркод / SKU (Enter)");
                scanBox.Text = "380B";
                // OnKeyDown is protected, so it is invoked through reflection to simulate Enter;
                // the box must be cleared after the scan.
                typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.Invoke(scanBox, [new KeyEventArgs(Keys.Enter)]);
                Assert.Equal("", scanBox.Text);
                // " b " still matches SKU B, so B is counted twice: 2 against 3 gives −1. The
                // unknown code raises a message that the following Ok answers.
                dialog.Scan(" b ");
                dialog.Scan("НЕПОЗНАТ");
            }),
            Ok,
            Do(PressOk),
            No);
        // A single scan of 380A counts batch L1 as 1 against 10, giving −9.
        Answer(() => app.Call("CreateQuickScanBatchInventoryCount"), Do(form =>
        {
            ((Forms.InventoryScanCountDialog)form).Scan("380A");
            PressOk(form);
        }), No);

        var documents = app.Store.LoadDocuments().OrderBy(document => document.Note).ToList();
        Assert.Equal(2, documents.Count);
        var items = documents.Single(document => document.Note.Contains("Бърза ревизия")).Lines.Single();
        Assert.Equal(("Олио", 2m, -1m), (items.ProductName, items.CountedQuantity!.Value, items.Quantity));
        var batches = documents.Single(document => document.Note.Contains("партидна")).Lines.Single();
        Assert.Equal(("L1", 1m, -9m), (batches.BatchNumber, batches.CountedQuantity!.Value, batches.Quantity));
    }

    [Fact]
    public void Inventory_document_keeps_differences_with_their_value_and_drops_unchanged_lines()
    {
        // A: 7.5 − 10 = −2.5 and Б: 4 − 1 = +3; В is unchanged and is dropped. The value is −2.5 ×
        // 2 + 3 × 0.5 = −3.50.
        var document = new DocumentFactoryService().CreateInventoryCount(
        [
            new InventoryAuditDraftLine { ProductName = "А", SystemQuantity = 10, CountedQuantity = 7.5m, UnitPrice = 2, Reason = "липса" },
            new InventoryAuditDraftLine { ProductName = "Б", SystemQuantity = 1, CountedQuantity = 4, UnitPrice = 0.5m },
            new InventoryAuditDraftLine { ProductName = "В", SystemQuantity = 5, CountedQuantity = 5, UnitPrice = 9 }
        ], "годишна", "Иван");

        Assert.Equal([-2.5m, 3m], document.Lines.Select(line => line.Quantity));
        // Commas are replaced with dots because the decimal separator in the note depends on the
        // culture used for formatting.
        Assert.Contains("Редове с разлики: 2; плюс: 1; минус: 1; стойност на разликите: -3.50 лв.", document.Note.Replace(',', '.'));
        Assert.Contains("Основание: годишна Бележки по редове: А: липса Оператор: Иван", document.Note);
        Assert.Equal(("Иван", "годишна"), (document.OperatorName, document.OperationReason));
    }
}

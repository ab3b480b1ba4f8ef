/*
 * Checks product management through the main window and the CSV import service. The UI tests add
 * and deactivate a local product, import a catalog that also fills the stock list, and import
 * price updates. The service test covers delimiter detection, quoted fields, Bulgarian decimal
 * commas and header recognition, and how each row is counted as updated, created, invalid or not
 * found.
 */
using SoltaTia.Warehouse.Models;
using SoltaTia.Warehouse.Services;
using static SoltaTia.Warehouse.Tests.Dialogs;

namespace SoltaTia.Warehouse.Tests;

public sealed class ProductTests
{
    [Fact]
    public void Local_product_is_added_edited_in_the_grid_deactivated_and_saved()
    {
        using var app = new AppHarness();
        app.Call("AddLocalProduct");
        var grid = app.Get<DataGridView>("_productsGrid");
        // The product is edited through the grid cell, so saving must pick up values from the
        // bound row.
        grid.Rows[0].Cells["Name"].Value = "Захар 1 кг";

        Answer(() => app.Call("DeactivateSelectedProduct"), Yes);
        app.Call("SaveProducts");

        var product = Assert.Single(app.Store.LoadProducts());
        Assert.Equal(("Захар 1 кг", false, "unavailable"), (product.Name, product.IsActive, product.AvailabilityStatus));
        // Locally added products get an ExternalId with the "DESKTOP-" prefix.
        Assert.StartsWith("DESKTOP-", product.ExternalId);
        app.Call("AddLocalProduct");
        // A second add must produce a different ExternalId and Sku pair from the first.
        Assert.Equal(2, app.List<ProductDto>("_products").Select(added => (added.ExternalId, added.Sku)).Distinct().Count());
    }

    [Fact]
    public void Catalog_csv_adds_new_products_skips_known_ones_and_fills_the_stock()
    {
        using var app = new AppHarness(store => store.SaveProducts([new ProductDto { Sku = "OLD", Name = "Старо" }]));
        // OLD is skipped as already known, NEW-1 is added with the decimal comma in 3,20, and the
        // all-empty row counts as invalid.
        var csv = app.TempFile("catalog.csv", "sku;name;unit;price;vat\nOLD;Старо;бр;1;20\nNEW-1;Ориз;кг;3,20;9\n;;;;\n");

        var captions = Answer(() => app.Call("ImportProductCatalogCsv"), ChooseFile(csv), Ok);

        Assert.Equal("Импорт на продукти", captions[1]);
        var added = app.Store.LoadProducts().Single(product => product.Sku == "NEW-1");
        Assert.Equal(("Ориз", 3.20m, 9m, true), (added.Name, added.Price, added.Vat, added.IsActive));
        Assert.Contains("добавени 1, прескочени 1, невалидни 1", app.Status);
        // Importing a new catalog product also creates its stock item.
        Assert.Contains(app.List<StockItem>("_stockItems"), item => item.Sku == "NEW-1");
    }

    [Fact]
    public void Price_csv_updates_known_products()
    {
        using var app = new AppHarness(store => store.SaveProducts([new ProductDto { Sku = "A-1", Barcode = "380", Name = "Олио", Price = 4m, IsActive = true }]));
        // Comma-delimited file with a quoted price that has a decimal comma and a currency suffix;
        // "не" sets the product inactive, and barcode 999 is not found.
        var csv = app.TempFile("prices.csv", "barcode,price,is_active\n380,\"5,49 лв.\",не\n999,1.00,да\n");

        Answer(() => app.Call("ImportProductPricesCsv"), ChooseFile(csv), Ok);

        var product = Assert.Single(app.Store.LoadProducts());
        Assert.Equal((5.49m, false), (product.Price, product.IsActive));
        Assert.Contains("обновени 1, ненамерени 1, невалидни 0", app.Status);
    }

    [Fact]
    public void Csv_import_detects_the_delimiter_reads_quotes_and_bulgarian_decimals_and_refuses_bad_rows()
    {
        var service = new ProductPriceImportService();
        var products = new List<ProductDto> { new() { ExternalId = "E-1", Sku = "S-1", Name = "Едно" }, new() { ExternalId = "E-2", Sku = "S-2", Name = "Две" } };
        var path = Path.GetTempFileName();
        try
        {
            // The semicolon delimiter and the Bulgarian headers are recognized. E-1 is updated,
            // E-2's price is invalid and reported as row 3 (the header is row 1), and X is not
            // found.
            File.WriteAllText(path, "\"Външен код\";\"Цена\";ДДС\nE-1;\"1234,50\";9\nE-2;abc;20\nX;1;20\n");
            var prices = service.ImportCsv(path, products);
            Assert.Equal((3, 1, 1, 1), (prices.TotalRows, prices.UpdatedRows, prices.InvalidRows, prices.NotFoundRows));
            Assert.Equal((1234.50m, 9m), (products[0].Price, products[0].Vat));
            Assert.Contains("Ред 3: невалидна цена.", prices.Issues);

            // A quoted name containing a comma stays whole; S-4 has no name, so it is invalid. The
            // created product is appended as products[2].
            File.WriteAllText(path, "sku,name,price\n\"S-3\",\"Три, с кашкавал\",\"2.5\"\nS-4,,1\n");
            var catalog = service.ImportCatalogCsv(path, products);
            Assert.Equal((1, 1), (catalog.CreatedRows, catalog.InvalidRows));
            Assert.Equal(("Три, с кашкавал", 2.5m), (products[2].Name, products[2].Price));

            // A file without a code column is an error for both imports.
            File.WriteAllText(path, "name;price\nX;1\n");
            Assert.True(service.ImportCatalogCsv(path, products).HasErrors);
            Assert.True(service.ImportCsv(path, products).HasErrors);
        }
        finally
        {
            File.Delete(path);
        }
    }
}

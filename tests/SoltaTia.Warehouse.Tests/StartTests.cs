/*
 * Exercises start-up of the main form through the harness: its sixteen pages and their navigation,
 * dashboard figures, products kept across a restart, the one-time import of a legacy JSON file,
 * and function-key shortcuts. Setup delegates write into the store before the form loads, and
 * AllTexts walks the control tree to find the database label.
 */
using System.Runtime.CompilerServices;
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Tests;

public sealed class StartTests
{
    /// <summary>
    /// These are the expected tab names in display order, with dashboard first and selected at
    /// start.
    /// </summary>
    private static readonly string[] Keys16 = ["dashboard", "orders", "stock", "documents", "replenishment", "inventory", "products", "counterparties", "batches", "incoming-controls", "movements", "billing", "payments", "sync", "settings", "devices"];

    [Fact]
    public void Start_shows_sixteen_pages_loads_the_data_and_keeps_it_after_a_restart()
    {
        string folder;
        using (var app = new AppHarness(store => store.SaveProducts([new ProductDto { Id = 7, Sku = "A-1", Name = "Брашно", Unit = "кг", IsActive = true }])))
        {
            folder = app.DataDirectory;
            app.KeepData = true;
            var tabs = app.Get<TabControl>("_workspaceTabs");
            Assert.Equal(Keys16, tabs.TabPages.Cast<TabPage>().Select(page => page.Name));
            Assert.Equal("dashboard", tabs.SelectedTab!.Name);
            // Going in reverse starts from the last page, so the very first click already has to
            // move off the initially selected dashboard.
            foreach (var key in Enumerable.Reverse(Keys16))
            {
                app.Get<Dictionary<string, Button>>("_navigationButtons")[key].PerformClick();
                Assert.Equal(key, tabs.SelectedTab!.Name);
            }

            // RuntimeHelpers.GetHashCode compares Font objects by reference, so exactly two Font
            // instances must be shared across all navigation buttons.
            Assert.Equal(2, app.Get<Dictionary<string, Button>>("_navigationButtons").Values.Select(button => RuntimeHelpers.GetHashCode(button.Font)).Distinct().Count());
            Assert.Contains(AllTexts(app.Form), text => text == $"База: {app.Store.DatabasePath}");
            Assert.Equal("1", app.Get<Label>("_dashboardProductsValue").Text);
            Assert.Contains("Няма критични", app.Get<Label>("_dashboardFocusLabel").Text);
            app.Call("AddLocalProduct");
        }

        using var restarted = new AppHarness(dataDirectory: folder);
        Assert.Equal(["Брашно", "Нов продукт"], restarted.List<ProductDto>("_products").Select(product => product.Name).OrderBy(name => name));
    }

    [Fact]
    public void A_legacy_json_file_is_imported_once_so_an_emptied_list_stays_empty()
    {
        // The legacy file is written before the form loads, and its single product must appear;
        // saving an empty list afterwards must not bring that product back on the next load.
        using var app = new AppHarness(store => File.WriteAllText(Path.Combine(store.RootPath, "products.json"), """[{"sku":"OLD","name":"Старо"}]"""));
        Assert.Single(app.List<ProductDto>("_products"));

        app.Store.SaveProducts([]);

        Assert.Empty(app.Store.LoadProducts());
    }

    [Theory]
    [InlineData(Keys.F6, "replenishment")]
    [InlineData(Keys.F7, "inventory")]
    [InlineData(Keys.F8, "billing")]
    [InlineData(Keys.F9, "sync")]
    public void Function_keys_open_the_page_of_their_dashboard_card(Keys key, string page)
    {
        using var app = new AppHarness();
        app.Press(key);
        Assert.Equal(page, app.Get<TabControl>("_workspaceTabs").SelectedTab!.Name);
    }

    private static IEnumerable<string> AllTexts(Control control)
    {
        // The walk is depth-first: each child's text comes before the texts of its descendants,
        // and the starting control's own text is left out.
        return control.Controls.Cast<Control>().SelectMany(child => new[] { child.Text }.Concat(AllTexts(child)));
    }
}

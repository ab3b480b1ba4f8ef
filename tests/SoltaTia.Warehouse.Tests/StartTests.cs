namespace SoltaTia.Warehouse.Tests;

public sealed class StartTests
{
    [Fact]
    public void Start_shows_sixteen_named_pages_and_opens_each_from_the_sidebar()
    {
        using var app = new AppHarness();
        var tabs = app.Get<TabControl>("_workspaceTabs");
        var keys = new[] { "dashboard", "orders", "stock", "documents", "replenishment", "inventory", "products", "counterparties", "batches", "incoming-controls", "movements", "billing", "payments", "sync", "settings", "devices" };

        Assert.Equal(keys, tabs.TabPages.Cast<TabPage>().Select(page => page.Name));
        Assert.Equal("dashboard", tabs.SelectedTab!.Name);
        foreach (var key in Enumerable.Reverse(keys))
        {
            app.Get<Dictionary<string, Button>>("_navigationButtons")[key].PerformClick();
            Assert.Equal(key, tabs.SelectedTab!.Name);
        }

        Assert.Contains(AllLabels(app.Form), text => text == $"База: {app.Store.DatabasePath}");
    }

    private static IEnumerable<string> AllLabels(Control control)
    {
        return control.Controls.Cast<Control>().SelectMany(child => new[] { child.Text }.Concat(AllLabels(child)));
    }
}

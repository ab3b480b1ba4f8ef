/*
 * Starts the desktop application: it loads settings from the local store, builds the API client
 * from them, and opens the main form with all three.
 */
using SoltaTia.Warehouse.Forms;
using SoltaTia.Warehouse.Services;

namespace SoltaTia.Warehouse;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        ApplicationConfiguration.Initialize();
        var store = new LocalStore();
        var settings = store.LoadSettings();
        var api = new WarehouseApiClient(settings);
        Application.Run(new MainForm(store, api, settings));
    }
}

using System.Reflection;
using SoltaTia.Warehouse.Forms;
using SoltaTia.Warehouse.Models;
using SoltaTia.Warehouse.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoltaTia.Warehouse.Tests;

/// <summary>
/// The app as Program starts it, on a temporary data folder, shown under the test display.
/// </summary>
internal sealed class AppHarness : IDisposable
{
    public AppHarness(Action<LocalStore>? seed = null)
    {
        DataDirectory = Path.Combine(Path.GetTempPath(), "soltatia-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("SOLTATIA_WAREHOUSE_DATA_DIR", DataDirectory);
        Store = new LocalStore();
        seed?.Invoke(Store);
        Settings = Store.LoadSettings();
        Form = new MainForm(Store, new WarehouseApiClient(Settings), Settings);
        Form.Show();
        Application.DoEvents();
    }

    public string DataDirectory { get; }

    public LocalStore Store { get; }

    public AppSettings Settings { get; }

    public MainForm Form { get; }

    public object? Call(string method, params object?[] arguments)
    {
        var result = typeof(MainForm).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
            .Single(candidate => candidate.Name == method && candidate.GetParameters().Length == arguments.Length)
            .Invoke(Form, arguments);
        if (result is Task task)
        {
            while (!task.IsCompleted)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }

            task.GetAwaiter().GetResult();
        }

        Application.DoEvents();
        return result;
    }

    public T Get<T>(string field)
    {
        return (T)typeof(MainForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(Form)!;
    }

    public void Select(string grid, int row)
    {
        var view = Get<DataGridView>(grid);
        Application.DoEvents();
        view.CurrentCell = view.Rows[row].Cells.Cast<DataGridViewCell>().First(cell => cell.Visible);
    }

    public string Status => Get<Label>("_statusLabel").Text;

    public void Dispose()
    {
        Form.Dispose();
        Environment.SetEnvironmentVariable("SOLTATIA_WAREHOUSE_DATA_DIR", null);
        Directory.Delete(DataDirectory, true);
    }
}

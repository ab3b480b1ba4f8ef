/*
 * Builds the real MainForm over a LocalStore in a fresh temporary folder, whose path goes through
 * the SOLTATIA_WAREHOUSE_DATA_DIR environment variable. Tests reach private members by reflection
 * through Call, Press, Get and List. Everything runs on the test thread, so waits pump the
 * WinForms message loop with Application.DoEvents. A timer watches for modal windows left open
 * more than five seconds, cancels them and records their captions. Dispose then fails the test if
 * any captions were recorded. Because the variable is process-wide, the assembly turns off
 * parallel test runs.
 */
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
    public AppHarness(Action<LocalStore>? seed = null, string? dataDirectory = null)
    {
        DataDirectory = dataDirectory ?? Path.Combine(Path.GetTempPath(), "soltatia-tests-" + Guid.NewGuid().ToString("N"));
        // The variable is set before LocalStore is created, and each harness gets its own folder
        // unless one is passed in.
        Environment.SetEnvironmentVariable("SOLTATIA_WAREHOUSE_DATA_DIR", DataDirectory);
        Store = new LocalStore();
        // The seed runs before the settings are loaded and before the form is built, so the form
        // starts with the seeded data.
        seed?.Invoke(Store);
        Settings = Store.LoadSettings();
        Form = new MainForm(Store, new WarehouseApiClient(Settings), Settings);
        Form.Show();
        Application.DoEvents();
        _guard.Tick += (_, _) => CloseForgottenWindow();
        _guard.Start();
    }

    private readonly System.Windows.Forms.Timer _guard = new() { Interval = 500 };
    private readonly List<string> _forgottenWindows = [];
    private Form? _openWindow;
    private DateTime _openSince;

    public string DataDirectory { get; }

    public LocalStore Store { get; }

    public AppSettings Settings { get; }

    public MainForm Form { get; }

    /// <summary>
    /// Picks the non-public instance method whose name and parameter count match. Two overloads
    /// with the same count would make Single throw.
    /// </summary>
    public object? Call(string method, params object?[] arguments)
    {
        var result = typeof(MainForm).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
            .Single(candidate => candidate.Name == method && candidate.GetParameters().Length == arguments.Length)
            .Invoke(Form, arguments);
        // Awaits inside the form resume through the UI thread's message loop, so blocking on the
        // task would hang. Instead the loop pumps messages every 5 ms, and GetResult then rethrows
        // the task's exception unwrapped.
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

    public void Press(Keys key)
    {
        // Calls ProcessCmdKey directly with a default Message and the key, as if the shortcut had
        // been typed.
        typeof(MainForm).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(Form, [new Message(), key]);
        Application.DoEvents();
    }

    public void WaitFor(Func<bool> condition)
    {
        // Gives up after 15 seconds. The condition is checked once more so that a timeout fails
        // with "Timed out.".
        var until = DateTime.Now.AddSeconds(15);
        while (!condition() && DateTime.Now < until)
        {
            Application.DoEvents();
            Thread.Sleep(5);
        }

        Assert.True(condition(), "Timed out.");
    }

    public T Get<T>(string field)
    {
        return (T)typeof(MainForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(Form)!;
    }

    public System.ComponentModel.BindingList<T> List<T>(string field)
    {
        return Get<System.ComponentModel.BindingList<T>>(field);
    }

    public void PointAt(FakeApi api, string token = "secret")
    {
        Get<TextBox>("_apiUrlTextBox").Text = api.Url;
        Get<TextBox>("_tokenTextBox").Text = token;
    }

    public string TempFile(string name, string? content = null)
    {
        var path = Path.Combine(DataDirectory, name);
        if (content is not null)
        {
            File.WriteAllText(path, content);
        }

        return path;
    }

    public void Select(string grid, int row)
    {
        var view = Get<DataGridView>(grid);
        // DoEvents first lets data binding create the rows. The first visible cell is used because
        // DataGridView throws when CurrentCell is set to a hidden cell.
        Application.DoEvents();
        view.CurrentCell = view.Rows[row].Cells.Cast<DataGridViewCell>().First(cell => cell.Visible);
    }

    public string Status => Get<Label>("_statusLabel").Text;

    public bool KeepData { get; set; }

    public void Dispose()
    {
        _guard.Dispose();
        Form.Dispose();
        // With KeepData set, the variable, the folder and the forgotten-window check are all left
        // in place.
        if (KeepData)
        {
            return;
        }

        Environment.SetEnvironmentVariable("SOLTATIA_WAREHOUSE_DATA_DIR", null);
        Directory.Delete(DataDirectory, true);
        Assert.True(_forgottenWindows.Count == 0, "Windows left unanswered: " + string.Join(" | ", _forgottenWindows));
    }

    private void CloseForgottenWindow()
    {
        // Tracks the topmost visible modal window. The clock restarts whenever that window
        // changes, and one that stays longer than five seconds is recorded and cancelled.
        var window = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Modal && form.Visible);
        if (window != _openWindow)
        {
            _openWindow = window;
            _openSince = DateTime.Now;
        }
        else if (window is not null && DateTime.Now - _openSince > TimeSpan.FromSeconds(5))
        {
            _forgottenWindows.Add(window.Text);
            window.DialogResult = DialogResult.Cancel;
        }
    }
}

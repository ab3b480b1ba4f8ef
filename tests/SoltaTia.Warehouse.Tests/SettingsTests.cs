/*
 * Checks that settings typed into the form survive a restart in normalized form, and that the
 * operator role then blocks finalizing and cancelling a document. The first harness writes the
 * settings into a data folder, and the second harness reopens that folder.
 */
using SoltaTia.Warehouse.Models;
using static SoltaTia.Warehouse.Tests.Dialogs;

namespace SoltaTia.Warehouse.Tests;

public sealed class SettingsTests
{
    [Fact]
    public void Settings_are_saved_and_an_operator_may_not_finalize_or_cancel_documents()
    {
        string folder;
        using (var app = new AppHarness())
        {
            folder = app.DataDirectory;
            app.KeepData = true;
            // The surrounding spaces are expected to be trimmed, and the displayed role caption is
            // expected to be stored as the key operator.
            app.Get<TextBox>("_apiUrlTextBox").Text = " http://127.0.0.1:5080 ";
            app.Get<TextBox>("_tokenTextBox").Text = "token-1";
            app.Get<ComboBox>("_operatorRoleComboBox").SelectedItem = "Оператор";
            app.Call("SaveSettingsFromControls");
        }

        using var restarted = new AppHarness(dataDirectory: folder);
        Assert.Equal(("http://127.0.0.1:5080", "token-1", "operator", ""), (restarted.Settings.ApiBaseUrl, restarted.Settings.WarehouseApiToken, restarted.Settings.OperatorRole, restarted.Settings.DefaultPrinterName));
        Assert.Equal("Оператор", restarted.Get<ComboBox>("_operatorRoleComboBox").SelectedItem);

        var document = new WarehouseDocument { Number = "IN-1", Lines = [new WarehouseDocumentLine { Sku = "A", Quantity = 1 }] };
        restarted.List<WarehouseDocument>("_documents").Add(document);
        // Each refused action is answered with Ok, and neither action may change the status or
        // write a stock movement.
        Answer(() => restarted.Call("FinalizeDocument", document), Ok);
        Answer(() => restarted.Call("CancelDocument", document), Ok);
        Assert.Equal(WarehouseDocumentStatus.Draft, document.Status);
        Assert.Empty(restarted.List<StockMovement>("_stockMovements"));
    }
}

/*
 * Checks fiscal device settings through the form and two adapters directly. The first test saves
 * TCP settings through the settings dialog and checks them against freshly loaded settings and the
 * labels. It then runs the adapter test with test mode on and off. The second test shows that the
 * no-op adapter reports a skip, not acceptance, and names the null argument.
 */
using SoltaTia.Warehouse.Fiscal;
using SoltaTia.Warehouse.Models;
using SoltaTia.Warehouse.Services;
using static SoltaTia.Warehouse.Tests.Dialogs;

namespace SoltaTia.Warehouse.Tests;

public sealed class DeviceTests
{
    [Fact]
    public void Fiscal_device_settings_are_saved_shown_and_the_adapter_test_passes_only_in_test_mode()
    {
        using var app = new AppHarness();

        // Port 70000 is out of the TCP range. The window after the first OK is answered Ok, and
        // the dialog is filled again with port 4999.
        Answer(() => app.Call("EditFiscalDeviceSettings"), Fill(("TCP порт", "70000")), Ok, Do(form =>
        {
            ((CheckBox)Field(form, "Включено")).Checked = true;
            ((ComboBox)Field(form, "Връзка")).SelectedItem = "TCP";
            Field(form, "Модел").Text = "Datecs FP-700";
            Field(form, "IP адрес").Text = "127.0.0.1";
            Field(form, "TCP порт").Text = "4999";
            PressOk(form);
        }));

        Assert.Equal((true, "TCP", 4999), (app.Store.LoadSettings().FiscalDeviceEnabled, app.Store.LoadSettings().FiscalDeviceConnectionType, app.Store.LoadSettings().FiscalDeviceTcpPort));
        Assert.Equal(("Datecs FP-700 (127.0.0.1:4999)", "127.0.0.1:4999", "Тестов режим"), (app.Get<Label>("_fiscalDeviceLabel").Text, app.Get<Label>("_fiscalConnectionLabel").Text, app.Get<Label>("_fiscalModeLabel").Text));
        Answer(() => app.Call("TestFiscalDeviceAdapterAsync"), Ok);
        Assert.Contains("тестът е успешен", app.Status);

        // Test mode is switched off on the shared settings object without a dialog. The adapter
        // test then reports that it is not active, and printing a receipt throws
        // NotSupportedException.
        app.Settings.FiscalDeviceTestMode = false;
        Answer(() => app.Call("TestFiscalDeviceAdapterAsync"), Ok);
        Assert.Contains("не е активен", app.Status);
        var adapter = new ConfiguredFiscalDeviceAdapter(app.Settings);
        Assert.Throws<NotSupportedException>(() => adapter.PrintFiscalReceiptAsync("1", 1).GetAwaiter().GetResult());
    }

    [Fact]
    public async Task NoOp_fiscal_adapter_skips_without_claiming_acceptance_and_refuses_a_null_request()
    {
        var adapter = new NoOpFiscalDeviceAdapter();

        var result = await adapter.PrintReceiptAsync(new FiscalReceiptRequest());

        Assert.False(result.Accepted);
        Assert.Contains("No command was sent", result.Message);
        Assert.Equal(FiscalDeviceCapabilities.None, adapter.Capabilities);
        var error = await Assert.ThrowsAsync<ArgumentNullException>(() => adapter.PrintReceiptAsync(null!));
        Assert.Equal("request", error.ParamName);
    }
}

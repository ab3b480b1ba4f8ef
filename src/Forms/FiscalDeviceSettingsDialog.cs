/*
 * Edits the fiscal device settings in AppSettings: the enabled and test flags, the model, COM or
 * TCP connection, serial port and baud rate, and IP address and TCP port. The COM and TCP numbers
 * are both validated and stored whichever connection is selected. Nothing is written unless both
 * numeric checks pass.
 */
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Forms;

public sealed class FiscalDeviceSettingsDialog : InputDialog
{
    private readonly AppSettings _settings;
    private readonly CheckBox _enabled;
    private readonly CheckBox _testMode;
    private readonly TextBox _model;
    private readonly ComboBox _connectionType;
    private readonly TextBox _portName;
    private readonly TextBox _baudRate;
    private readonly TextBox _ipAddress;
    private readonly TextBox _tcpPort;

    public FiscalDeviceSettingsDialog(AppSettings settings)
        : base("Фискално устройство", 540, 440)
    {
        _settings = settings;
        _enabled = AddField("Включено", new CheckBox { Checked = settings.FiscalDeviceEnabled });
        _testMode = AddField("Тестов режим", new CheckBox { Checked = settings.FiscalDeviceTestMode });
        _model = AddText("Модел", settings.FiscalDeviceModel);
        _connectionType = AddField("Връзка", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
        _connectionType.Items.AddRange(["COM", "TCP"]);
        // Any saved value other than "TCP" in any letter case, including an empty one, shows as
        // COM.
        _connectionType.SelectedItem = settings.FiscalDeviceConnectionType.Equals("TCP", StringComparison.OrdinalIgnoreCase) ? "TCP" : "COM";
        _portName = AddText("COM порт", settings.FiscalDevicePortName);
        _baudRate = AddText("Скорост (baud)", settings.FiscalDeviceBaudRate.ToString());
        _ipAddress = AddText("IP адрес", settings.FiscalDeviceIpAddress);
        _tcpPort = AddText("TCP порт", settings.FiscalDeviceTcpPort.ToString());
    }

    protected override bool TryAccept()
    {
        // The baud rate must be a positive integer, such as "9600".
        if (!int.TryParse(_baudRate.Text.Trim(), out var baudRate) || baudRate <= 0)
        {
            return Refuse("Въведете валидна скорост на COM порта.");
        }

        // Valid ports are 1 to 65535, so "0" and "70000" are refused.
        if (!int.TryParse(_tcpPort.Text.Trim(), out var tcpPort) || tcpPort <= 0 || tcpPort > 65535)
        {
            return Refuse("Въведете валиден TCP порт.");
        }

        _settings.FiscalDeviceEnabled = _enabled.Checked;
        _settings.FiscalDeviceTestMode = _testMode.Checked;
        _settings.FiscalDeviceModel = _model.Text.Trim();
        // If nothing is selected, COM is stored.
        _settings.FiscalDeviceConnectionType = _connectionType.SelectedItem?.ToString() ?? "COM";
        _settings.FiscalDevicePortName = _portName.Text.Trim();
        _settings.FiscalDeviceBaudRate = baudRate;
        _settings.FiscalDeviceIpAddress = _ipAddress.Text.Trim();
        _settings.FiscalDeviceTcpPort = tcpPort;
        return true;
    }
}

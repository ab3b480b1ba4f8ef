/*
 * Records the inspection of incoming goods for a warehouse document on a WarehouseIncomingControl.
 * The fields cover the receiver, the supplier and origin document numbers, product and vehicle
 * temperatures, package condition, status, note and check time. The partner name is only shown. On
 * OK both temperatures are parsed as optional decimals. Only if both parse are all fields written
 * back and LastUpdatedAt stamped; otherwise the control is unchanged.
 */
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Forms;

public sealed class IncomingControlDialog : InputDialog
{
    private readonly WarehouseIncomingControl _control;
    private readonly TextBox _receiverName;
    private readonly TextBox _supplierDocumentNumber;
    private readonly TextBox _originDocumentNumber;
    private readonly TextBox _productTemperature;
    private readonly TextBox _vehicleTemperature;
    private readonly TextBox _packageCondition;
    private readonly ComboBox _status;
    private readonly TextBox _note;
    private readonly DateTimePicker _checkedAt;

    public IncomingControlDialog(WarehouseDocument document, WarehouseIncomingControl control)
        : base($"Входящ контрол {document.Number}", 580, 500)
    {
        _control = control;
        AddField("Доставчик", new Label { Text = document.PartnerName, AutoSize = true });
        _receiverName = AddText("Приел", control.ReceiverName);
        _supplierDocumentNumber = AddText("Документ на доставчика", control.SupplierDocumentNumber);
        _originDocumentNumber = AddText("Документ за произход", control.OriginDocumentNumber);
        // "0.##" shows at most two decimals, so 4.5 shows as "4.5" and null as an empty box. A
        // comma shown by the current culture still parses back, because TryParseDecimal turns
        // commas into dots.
        _productTemperature = AddText("Температура продукт °C", control.ProductTemperatureCelsius?.ToString("0.##"));
        _vehicleTemperature = AddText("Температура превоз °C", control.VehicleTemperatureCelsius?.ToString("0.##"));
        _packageCondition = AddText("Състояние на опаковката", control.PackageCondition);
        _status = AddField("Статус", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
        // Items follow the order of Enum.GetValues. The combo index is used as the enum's numeric
        // value both when selecting and when saving.
        foreach (IncomingControlStatus status in Enum.GetValues(typeof(IncomingControlStatus)))
        {
            _status.Items.Add(new WarehouseIncomingControl { Status = status }.StatusLabel);
        }

        _status.SelectedIndex = (int)control.Status;
        _note = AddText("Бележка", control.Note);
        // The custom format shows hours and minutes so the check time can be edited to the minute.
        _checkedAt = AddField("Проверен на", new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dd.MM.yyyy HH:mm", Value = control.CheckedAt });
    }

    protected override bool TryAccept()
    {
        // An empty box gives null and "abc" is refused. Both temperatures are checked before
        // anything is written.
        if (!TryParseOptionalDecimal(_productTemperature.Text, out var productTemperature)
            || !TryParseOptionalDecimal(_vehicleTemperature.Text, out var vehicleTemperature))
        {
            return Refuse("Температурата трябва да е число или да остане празна.");
        }

        _control.ReceiverName = _receiverName.Text.Trim();
        _control.SupplierDocumentNumber = _supplierDocumentNumber.Text.Trim();
        _control.OriginDocumentNumber = _originDocumentNumber.Text.Trim();
        _control.ProductTemperatureCelsius = productTemperature;
        _control.VehicleTemperatureCelsius = vehicleTemperature;
        _control.PackageCondition = _packageCondition.Text.Trim();
        _control.Status = (IncomingControlStatus)_status.SelectedIndex;
        _control.Note = _note.Text.Trim();
        _control.CheckedAt = _checkedAt.Value;
        // This is stamped with local time on every accepted save.
        _control.LastUpdatedAt = DateTime.Now;
        return true;
    }
}

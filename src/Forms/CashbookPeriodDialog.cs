/*
 * Asks for a date range, by default from the first of the current month to today, and refuses a
 * start after the end. Both properties drop the time part.
 */
namespace SoltaTia.Warehouse.Forms;

public sealed class CashbookPeriodDialog : InputDialog
{
    private readonly DateTimePicker _fromDate;
    private readonly DateTimePicker _toDate;

    public CashbookPeriodDialog(string title, string description)
        : base(title, 520, 260)
    {
        AddField("", new Label { Text = description, AutoSize = true, MaximumSize = new Size(270, 0) });
        _fromDate = AddField("От дата", new DateTimePicker { Format = DateTimePickerFormat.Short, Value = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1) });
        _toDate = AddField("До дата", new DateTimePicker { Format = DateTimePickerFormat.Short, Value = DateTime.Today });
    }

    public DateTime FromDate => _fromDate.Value.Date;

    public DateTime ToDate => _toDate.Value.Date;

    protected override bool TryAccept()
    {
        // Equal dates pass and give a single-day period.
        return FromDate <= ToDate || Refuse("Началната дата трябва да е преди крайната.");
    }
}

/*
 * Collects the details of one stock movement in a modal form. Its labelled text boxes are built
 * through the base InputDialog's AddField and AddText. When TryAccept runs, it checks the
 * quantity, the unit price and an optional expiry date before it stores them. Partner or reason,
 * batch and origin are read live from their boxes, trimmed. Quantity, UnitPrice and ExpiryDate
 * change only when TryAccept returns true, so callers should read them after the dialog is
 * accepted.
 */
using System.Globalization;

namespace SoltaTia.Warehouse.Forms;

public sealed class StockOperationDialog : InputDialog
{
    private readonly bool _allowNegativeQuantity;
    private readonly TextBox _quantity;
    private readonly TextBox _unitPrice;
    private readonly TextBox _partnerOrReason;
    private readonly TextBox _batchNumber;
    private readonly TextBox _expiryDate;
    private readonly TextBox _originCountry;

    public StockOperationDialog(string title, string description, string partnerOrReasonLabel, decimal defaultUnitPrice, bool allowNegativeQuantity)
        : base(title, 560, 400)
    {
        _allowNegativeQuantity = allowNegativeQuantity;
        AddField("Артикул", new Label { Text = description, AutoSize = true });
        _quantity = AddText(allowNegativeQuantity ? "Количество (+/-)" : "Количество", "");
        // The default price is formatted with the invariant culture, so 3 shows as "3.00" with a
        // dot whatever the machine culture is.
        _unitPrice = AddText("Единична цена", defaultUnitPrice.ToString("0.00", CultureInfo.InvariantCulture));
        _partnerOrReason = AddText(partnerOrReasonLabel, "");
        _batchNumber = AddText("Партида", "");
        _expiryDate = AddText("Срок на годност (дд.мм.гггг)", "");
        _originCountry = AddText("Произход", "");
    }

    public decimal Quantity { get; private set; }

    public decimal UnitPrice { get; private set; }

    public string PartnerOrReason => _partnerOrReason.Text.Trim();

    public string BatchNumber => _batchNumber.Text.Trim();

    public DateTime? ExpiryDate { get; private set; }

    public string OriginCountry => _originCountry.Text.Trim();

    protected override bool TryAccept()
    {
        // Zero passes in both modes, and a negative value passes only when allowNegativeQuantity
        // was set. For example, "-2" is refused when it is false.
        if (!TryParseDecimal(_quantity.Text, out var quantity) || (quantity < 0 && !_allowNegativeQuantity))
        {
            return Refuse("Въведете валидно количество.");
        }

        // A zero price is accepted and a negative one is refused.
        if (!TryParseDecimal(_unitPrice.Text, out var unitPrice) || unitPrice < 0)
        {
            return Refuse("Въведете валидна единична цена.");
        }

        DateTime? expiryDate = null;
        // A blank expiry leaves null. Any other text must match dd.MM.yyyy exactly, so
        // "01.03.2026" passes and "1.3.2026" is refused.
        if (!string.IsNullOrWhiteSpace(_expiryDate.Text))
        {
            if (!DateTime.TryParseExact(_expiryDate.Text.Trim(), "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
            {
                return Refuse("Въведете срок на годност във формат дд.мм.гггг.");
            }

            expiryDate = parsed;
        }

        // The properties are set only after every check passes, so a refused attempt leaves the
        // earlier values unchanged.
        Quantity = quantity;
        UnitPrice = unitPrice;
        ExpiryDate = expiryDate;
        return true;
    }
}

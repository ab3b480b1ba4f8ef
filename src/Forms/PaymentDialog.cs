/*
 * Records a payment against a billing document. It shows the recipient, the total, the amount paid
 * so far and the remainder from PaymentService, and fills the amount with the remainder. On OK the
 * amount must parse and be positive and is kept in Amount. Method and Reason are read live from
 * the controls. No payment record is created here.
 */
using System.Globalization;
using SoltaTia.Warehouse.Models;
using SoltaTia.Warehouse.Services;

namespace SoltaTia.Warehouse.Forms;

public sealed class PaymentDialog : InputDialog
{
    /// <summary>
    /// Combo items are added in this array's order, so the selected index maps straight back to a
    /// method.
    /// </summary>
    private static readonly PaymentMethod[] Methods = (PaymentMethod[])Enum.GetValues(typeof(PaymentMethod));
    private readonly TextBox _amount;
    private readonly ComboBox _method;
    private readonly TextBox _reason;

    public PaymentDialog(BillingDocument document, PaymentService paymentService, List<PaymentRecord> payments)
        : base($"Плащане по {document.TypeLabel.ToLowerInvariant()} {document.Number}", 520, 330)
    {
        AddField("Получател", new Label { Text = document.RecipientName, AutoSize = true });
        AddField("Общо", new Label { Text = $"{document.GrandTotal:0.00} {document.Currency}", AutoSize = true });
        AddField("Платено", new Label { Text = $"{paymentService.PaidAmountFor(document, payments):0.00} {document.Currency}", AutoSize = true });
        var remaining = paymentService.RemainingAmountFor(document, payments);
        AddField("Остатък", new Label { Text = $"{remaining:0.00} {document.Currency}", AutoSize = true });
        // Invariant "0.00" keeps the amount parseable, so 123.4 shows as "123.40".
        _amount = AddText("Сума", remaining.ToString("0.00", CultureInfo.InvariantCulture));
        var labels = Methods.Select(method => new PaymentRecord { Method = method }.MethodLabel).ToList();
        _method = AddField("Начин на плащане", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
        _method.Items.AddRange(labels.ToArray<object>());
        // The document's method is matched by label. No match gives -1, which becomes 0, the first
        // method.
        _method.SelectedIndex = Math.Max(0, labels.IndexOf(document.PaymentMethod));
        _reason = AddText("Основание", "");
    }

    public decimal Amount { get; private set; }

    public PaymentMethod Method => Methods[_method.SelectedIndex];

    public string Reason => _reason.Text.Trim();

    protected override bool TryAccept()
    {
        // Zero and negative amounts are refused. Only the sign is checked, so the amount may
        // differ from the remainder.
        if (!TryParseDecimal(_amount.Text, out var amount) || amount <= 0)
        {
            return Refuse("Въведете положителна сума.");
        }

        Amount = amount;
        return true;
    }
}

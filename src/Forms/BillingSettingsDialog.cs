/*
 * Edits the issuer's company details and the next invoice number held in AppSettings. The
 * constructor fills the fields from the settings. TryAccept first validates the number, then
 * writes every trimmed value back into the same settings object, so nothing changes on Cancel or
 * on a refused number. The dialog itself does not persist the settings.
 */
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Forms;

public sealed class BillingSettingsDialog : InputDialog
{
    private readonly AppSettings _settings;
    private readonly TextBox _companyName;
    private readonly TextBox _companyBulstat;
    private readonly TextBox _companyVatNumber;
    private readonly TextBox _companyAddress;
    private readonly TextBox _companyMol;
    private readonly TextBox _companyEmail;
    private readonly TextBox _companyPhone;
    private readonly ComboBox _defaultPaymentMethod;
    private readonly TextBox _billingNextNumber;

    public BillingSettingsDialog(AppSettings settings)
        : base("Настройки на издателя", 560, 470)
    {
        _settings = settings;
        _companyName = AddText("Фирма", settings.CompanyName);
        _companyBulstat = AddText("ЕИК / Булстат", settings.CompanyBulstat);
        _companyVatNumber = AddText("ДДС номер", settings.CompanyVatNumber);
        _companyAddress = AddText("Адрес", settings.CompanyAddress);
        _companyMol = AddText("МОЛ", settings.CompanyMol);
        _companyEmail = AddText("Имейл", settings.CompanyEmail);
        _companyPhone = AddText("Телефон", settings.CompanyPhone);
        // The combo keeps the default editable style and starts with the saved text, so a value
        // that is not in the list stays as typed.
        _defaultPaymentMethod = AddField("Плащане по подразбиране", new ComboBox { Text = settings.DefaultPaymentMethod });
        // Items are the MethodLabel of each PaymentMethod, so the default is stored as a label
        // string and not as an enum name.
        foreach (PaymentMethod method in Enum.GetValues(typeof(PaymentMethod)))
        {
            _defaultPaymentMethod.Items.Add(new PaymentRecord { Method = method }.MethodLabel);
        }

        _billingNextNumber = AddText("Следващ номер фактура", settings.BillingNextNumber.ToString());
    }

    protected override bool TryAccept()
    {
        // For example, "0", "-3" or "abc" are refused and " 12 " is accepted as 12. The check runs
        // before any setting is written.
        if (!int.TryParse(_billingNextNumber.Text.Trim(), out var nextNumber) || nextNumber < 1)
        {
            return Refuse("Следващият номер трябва да е цяло число, по-голямо от 0.");
        }

        _settings.CompanyName = _companyName.Text.Trim();
        _settings.CompanyBulstat = _companyBulstat.Text.Trim();
        _settings.CompanyVatNumber = _companyVatNumber.Text.Trim();
        _settings.CompanyAddress = _companyAddress.Text.Trim();
        _settings.CompanyMol = _companyMol.Text.Trim();
        _settings.CompanyEmail = _companyEmail.Text.Trim();
        _settings.CompanyPhone = _companyPhone.Text.Trim();
        _settings.DefaultPaymentMethod = _defaultPaymentMethod.Text.Trim();
        _settings.BillingNextNumber = nextNumber;
        return true;
    }
}

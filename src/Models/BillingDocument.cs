/*
 * Models an invoice, debit note or credit note. It carries issuer and recipient details, optional
 * links to a source warehouse document, order or related billing document, and a list of lines.
 * Labels and totals are recomputed on every read from Type, Status and Lines, so they follow any
 * change to the list. AccountingAmount negates credit notes, so a sum over documents nets them
 * against invoices and debit notes.
 */
namespace SoltaTia.Warehouse.Models;

public sealed class BillingDocument
{
    /// <summary>
    /// Each new instance gets a fresh GUID in "N" format, 32 hex digits without hyphens, so it has
    /// a unique id before any Number is assigned.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string Number { get; set; } = "";

    public BillingDocumentType Type { get; set; }

    /// <summary>
    /// IssueDate keeps the current time of day, while TaxEventDate defaults to today's date at
    /// midnight.
    /// </summary>
    public DateTime IssueDate { get; set; } = DateTime.Now;

    public DateTime TaxEventDate { get; set; } = DateTime.Today;

    public DateTime? DueDate { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.Now;

    public DateTime? IssuedAt { get; set; }

    public BillingDocumentStatus Status { get; set; } = BillingDocumentStatus.Draft;

    public string IssuerName { get; set; } = "";

    public string RecipientName { get; set; } = "";

    public string PaymentMethod { get; set; } = "Отложено плащане";

    public string PaymentStatus { get; set; } = "Неплатена";

    public string Currency { get; set; } = "BGN";

    public List<BillingDocumentLine> Lines { get; set; } = [];

    public string? SourceWarehouseDocumentId { get; set; }

    public string? SourceWarehouseDocumentNumber { get; set; }

    public string? SourceOrderNumber { get; set; }

    public string? RelatedBillingDocumentId { get; set; }

    public string? RelatedBillingDocumentNumber { get; set; }

    public DateTime? RelatedBillingDocumentDate { get; set; }

    public string? IssuerBulstat { get; set; }

    public string? IssuerVatNumber { get; set; }

    public string? IssuerAddress { get; set; }

    public string? IssuerMol { get; set; }

    public string? IssuerEmail { get; set; }

    public string? IssuerPhone { get; set; }

    public string? RecipientBulstat { get; set; }

    public string? RecipientVatNumber { get; set; }

    public string? RecipientAddress { get; set; }

    public string? RecipientMol { get; set; }

    public string? RecipientEmail { get; set; }

    public string? RecipientPhone { get; set; }

    public string? Reason { get; set; }

    public string? Note { get; set; }

    /// <summary>
    /// Enum values not listed fall back to the enum member name.
    /// </summary>
    public string TypeLabel =>
        Type switch
        {
            BillingDocumentType.Invoice => "Фактура",
            BillingDocumentType.DebitNote => "Дебитно известие",
            BillingDocumentType.CreditNote => "Кредитно известие",
            _ => Type.ToString()
        };

    public string StatusLabel =>
        Status switch
        {
            BillingDocumentStatus.Draft => "Чернова",
            BillingDocumentStatus.Issued => "Издадена",
            BillingDocumentStatus.Cancelled => "Анулирана",
            _ => Status.ToString()
        };

    public int LinesCount => Lines.Count;

    /// <summary>
    /// Sums the lines' already rounded NetTotal values, then rounds the sum to 2 decimals again.
    /// </summary>
    public decimal TaxBaseTotal => Math.Round(Lines.Sum(line => line.NetTotal), 2);

    public decimal DiscountTotal => Math.Round(Lines.Sum(line => line.DiscountAmount), 2);

    public decimal VatTotal => Math.Round(Lines.Sum(line => line.VatAmount), 2);

    /// <summary>
    /// Equals the sum of the lines' LineTotal values, because each LineTotal is NetTotal plus
    /// VatAmount, both already at 2 decimals. Example: lines of 10.00 + 2.00 and 5.50 + 1.10 give
    /// 15.50 + 3.10 = 18.60.
    /// </summary>
    public decimal GrandTotal => Math.Round(TaxBaseTotal + VatTotal, 2);

    /// <summary>
    /// Example: a credit note with GrandTotal 18.60 yields -18.60; invoices and debit notes keep
    /// +18.60.
    /// </summary>
    public decimal AccountingAmount => Type == BillingDocumentType.CreditNote ? -GrandTotal : GrandTotal;
}

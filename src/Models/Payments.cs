/*
 * Two forms of a payment. PaymentRecordSyncDto mirrors the snake_case JSON and keeps type, method
 * and billing document type as strings. PaymentRecord is the in-app model, using enums and adding
 * display labels and a signed amount. Both carry fiscal fields recording whether a receipt is
 * required, whether one was issued, its number and when it was issued. CashbookReport aggregates
 * PaymentRecord instances.
 */
namespace SoltaTia.Warehouse.Models;

public sealed class PaymentRecordSyncDto
{
    [System.Text.Json.Serialization.JsonPropertyName("external_id")]
    public string? ExternalId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("number")]
    public string Number { get; set; } = "";

    /// <summary>
    /// Type and Method are free strings defaulting to "incoming" and "cash"; unknown values are not
    /// rejected by this class.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("type")]
    public string Type { get; set; } = "incoming";

    [System.Text.Json.Serialization.JsonPropertyName("method")]
    public string Method { get; set; } = "cash";

    /// <summary>
    /// Nullable here, whereas PaymentRecord's PaymentDate and CreatedAt are non-null and default to
    /// the current time.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("payment_date")]
    public DateTime? PaymentDate { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("created_at")]
    public DateTime? CreatedAt { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("partner_name")]
    public string? PartnerName { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("partner_bulstat")]
    public string? PartnerBulstat { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("billing_document_external_id")]
    public string? BillingDocumentExternalId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("billing_document_number")]
    public string? BillingDocumentNumber { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("billing_document_type")]
    public string? BillingDocumentType { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("source_warehouse_document_number")]
    public string? SourceWarehouseDocumentNumber { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("amount")]
    public decimal Amount { get; set; }

    /// <summary>
    /// Defaults to empty here, unlike PaymentRecord.Currency, which defaults to "BGN".
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("currency")]
    public string Currency { get; set; } = "";

    [System.Text.Json.Serialization.JsonPropertyName("reason")]
    public string? Reason { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("note")]
    public string? Note { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("operator_name")]
    public string? OperatorName { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("fiscal_receipt_required")]
    public bool FiscalReceiptRequired { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("fiscalized")]
    public bool Fiscalized { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("fiscal_receipt_number")]
    public string? FiscalReceiptNumber { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("fiscalized_at")]
    public DateTime? FiscalizedAt { get; set; }
}

public sealed class PaymentRecord
{
    /// <summary>
    /// Each new instance gets a fresh 32-hex-digit GUID id.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string Number { get; set; } = "";

    public PaymentRecordType Type { get; set; }

    public PaymentMethod Method { get; set; }

    public DateTime PaymentDate { get; set; } = DateTime.Now;

    public string PartnerName { get; set; } = "";

    public string? PartnerBulstat { get; set; }

    public string? BillingDocumentId { get; set; }

    public string? BillingDocumentNumber { get; set; }

    /// <summary>
    /// Null when the payment is not tied to a billing document of known type.
    /// </summary>
    public BillingDocumentType? BillingDocumentType { get; set; }

    public string? SourceWarehouseDocumentNumber { get; set; }

    public decimal Amount { get; set; }

    public string Currency { get; set; } = "BGN";

    public string? Reason { get; set; }

    public string? Note { get; set; }

    public string? OperatorName { get; set; }

    public bool FiscalReceiptRequired { get; set; }

    public bool Fiscalized { get; set; }

    public string? FiscalReceiptNumber { get; set; }

    public DateTime? FiscalizedAt { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.Now;

    public string TypeLabel =>
        Type switch
        {
            PaymentRecordType.Incoming => "Приход",
            PaymentRecordType.Outgoing => "Разход",
            PaymentRecordType.Offset => "Прихващане",
            _ => Type.ToString()
        };

    public string MethodLabel =>
        Method switch
        {
            PaymentMethod.Cash => "В брой",
            PaymentMethod.BankTransfer => "Банков превод",
            PaymentMethod.Card => "Карта",
            PaymentMethod.Deferred => "Отложено плащане",
            PaymentMethod.Offset => "Прихващане",
            PaymentMethod.Other => "Друго",
            _ => Method.ToString()
        };

    /// <summary>
    /// Has three states: not required, fiscalized, or still waiting for a receipt. In the
    /// fiscalized case the receipt number is appended, and a null number appends nothing.
    /// </summary>
    public string FiscalStatusLabel =>
        !FiscalReceiptRequired
            ? "Не е отбелязан фискален бон"
            : Fiscalized
                ? "Фискализирано: " + FiscalReceiptNumber
                : "Очаква фискален бон";

    /// <summary>
    /// Only Outgoing is negated, so Incoming and Offset both count positively. Example: an outgoing
    /// 50.00 gives -50.00.
    /// </summary>
    public decimal AccountingAmount => Type == PaymentRecordType.Outgoing ? -Amount : Amount;
}

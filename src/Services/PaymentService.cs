/*
 * Creates payment records for billing documents and derives paid amounts and payment statuses from
 * a payments collection the caller passes in; nothing is kept between calls. Payments are tied to
 * documents by matching BillingDocumentId to the document's Id, case-insensitively. CreatePayment
 * takes its number from NextPaymentNumber over the existing payments.
 */
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Services;

public sealed class PaymentService
{
    public PaymentRecord CreatePayment(
        BillingDocument billingDocument,
        decimal amount,
        PaymentMethod method,
        string reason,
        string operatorName,
        IEnumerable<PaymentRecord> existingPayments)
    {
        // Credit notes become outgoing and every other type incoming. Amount below is stored as an
        // absolute value, so the direction is carried only by Type: -50 on a credit note is stored
        // as 50 with Type Outgoing.
        var type = billingDocument.Type == BillingDocumentType.CreditNote ? PaymentRecordType.Outgoing : PaymentRecordType.Incoming;
        // A blank reason is replaced by the lowercased type label plus the document number. Only
        // cash and card set FiscalReceiptRequired.
        return new PaymentRecord
        {
            Number = NextPaymentNumber(existingPayments),
            Type = type,
            Method = method,
            PaymentDate = DateTime.Now,
            PartnerName = billingDocument.RecipientName,
            PartnerBulstat = billingDocument.RecipientBulstat,
            BillingDocumentId = billingDocument.Id,
            BillingDocumentNumber = billingDocument.Number,
            BillingDocumentType = billingDocument.Type,
            SourceWarehouseDocumentNumber = billingDocument.SourceWarehouseDocumentNumber,
            Amount = Math.Abs(amount),
            Currency = billingDocument.Currency,
            Reason = string.IsNullOrWhiteSpace(reason)
                ? $"Плащане по {billingDocument.TypeLabel.ToLowerInvariant()} {billingDocument.Number}"
                : reason.Trim(),
            OperatorName = operatorName,
            FiscalReceiptRequired = method is PaymentMethod.Cash or PaymentMethod.Card
        };
    }

    public void RefreshBillingPaymentStatuses(IEnumerable<BillingDocument> documents, IEnumerable<PaymentRecord> payments)
    {
        // Only records with a positive Amount count here. A null document id is grouped under the
        // empty key, and totals are summed from AccountingAmount.
        var incomePayments = payments
            .Where(payment => payment.Amount > 0)
            .GroupBy(payment => payment.BillingDocumentId ?? "")
            .ToDictionary(group => group.Key, group => group.Sum(payment => payment.AccountingAmount), StringComparer.OrdinalIgnoreCase);

        foreach (var document in documents)
        {
            // This check runs first, so a cancelled credit note gets the cancelled label rather
            // than the correction one.
            if (document.Status == BillingDocumentStatus.Cancelled)
            {
                document.PaymentStatus = "Анулирана";
                continue;
            }

            if (document.Type == BillingDocumentType.CreditNote)
            {
                document.PaymentStatus = "Корекция";
                continue;
            }

            // A document with no matching payments leaves paid at 0. For a positive total, that
            // gives the unpaid label.
            incomePayments.TryGetValue(document.Id, out var paid);
            document.PaymentStatus = PaymentStatusLabel(document.GrandTotal, paid);
        }
    }

    public decimal PaidAmountFor(BillingDocument document, IEnumerable<PaymentRecord> payments)
    {
        // Unlike RefreshBillingPaymentStatuses, this sums every matching record without filtering
        // on Amount.
        return payments
            .Where(payment => string.Equals(payment.BillingDocumentId, document.Id, StringComparison.OrdinalIgnoreCase))
            .Sum(payment => payment.AccountingAmount);
    }

    public decimal RemainingAmountFor(BillingDocument document, IEnumerable<PaymentRecord> payments)
    {
        if (document.Type == BillingDocumentType.CreditNote)
        {
            return 0;
        }

        // GrandTotal 100 with 33.333 paid gives 66.667, rounded to 66.67. With 120 paid it gives
        // -20, which is floored to 0.
        return Math.Max(0m, Math.Round(document.GrandTotal - PaidAmountFor(document, payments), 2));
    }

    private static string PaymentStatusLabel(decimal total, decimal paid)
    {
        if (total <= 0)
        {
            return "Без сума";
        }

        if (paid <= 0)
        {
            return "Неплатена";
        }

        // Overpayment still counts as fully paid: a total of 100 with 120 paid is paid, and with
        // 40 paid it is partial. A non-positive total wins over any payments.
        return paid < total ? "Частично платена" : "Платена";
    }

    private static string NextPaymentNumber(IEnumerable<PaymentRecord> payments)
    {
        var datePart = DateTime.Today.ToString("yyyyMMdd");
        var prefix = $"PAY-{datePart}-";
        // Numbering restarts each local calendar day. Only numbers with today's prefix contribute,
        // and any other suffix reads as 0. If PAY-<today>-0007 is the highest, the next number is
        // PAY-<today>-0008; if there are none, it ends in 0001. Uniqueness requires
        // existingPayments to hold every record already numbered today.
        var max = payments
            .Select(payment => payment.Number.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                ? payment.Number[prefix.Length..]
                : "")
            .Select(value => int.TryParse(value, out var number) ? number : 0)
            .DefaultIfEmpty(0)
            .Max();

        return $"{prefix}{max + 1:D4}";
    }
}

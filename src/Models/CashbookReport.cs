/*
 * Summarises a list of PaymentRecord entries for a labelled date range. The per-type totals add
 * raw Amount values, while Balance and the per-method totals add AccountingAmount, so outgoing
 * payments subtract there. No filtering by FromDate or ToDate happens here; Payments holds
 * whatever the caller puts in.
 */
namespace SoltaTia.Warehouse.Models;

public sealed class CashbookReport
{
    public DateTime FromDate { get; set; }

    public DateTime ToDate { get; set; }

    public DateTime GeneratedAt { get; set; } = DateTime.Now;

    public List<PaymentRecord> Payments { get; set; } = [];

    public int RecordsCount => Payments.Count;

    /// <summary>
    /// Uses raw Amount, so OutgoingTotal comes out positive even though outgoing records reduce
    /// Balance.
    /// </summary>
    public decimal IncomingTotal =>
        Math.Round(
            Payments.Where(payment => payment.Type == PaymentRecordType.Incoming).Sum(payment => payment.Amount),
            2);

    public decimal OutgoingTotal =>
        Math.Round(
            Payments.Where(payment => payment.Type == PaymentRecordType.Outgoing).Sum(payment => payment.Amount),
            2);

    public decimal OffsetTotal =>
        Math.Round(
            Payments.Where(payment => payment.Type == PaymentRecordType.Offset).Sum(payment => payment.Amount),
            2);

    /// <summary>
    /// Only Outgoing is negated. Example: incoming 100, outgoing 30 and offset 20 give 100 - 30 +
    /// 20 = 90.
    /// </summary>
    public decimal Balance => Math.Round(Payments.Sum(payment => payment.AccountingAmount), 2);

    public decimal CashTotal =>
        Math.Round(Payments.Where(payment => payment.Method == PaymentMethod.Cash).Sum(payment => payment.AccountingAmount), 2);

    public decimal CardTotal =>
        Math.Round(Payments.Where(payment => payment.Method == PaymentMethod.Card).Sum(payment => payment.AccountingAmount), 2);

    public decimal BankTransferTotal =>
        Math.Round(Payments.Where(payment => payment.Method == PaymentMethod.BankTransfer).Sum(payment => payment.AccountingAmount), 2);

    public decimal DeferredTotal =>
        Math.Round(Payments.Where(payment => payment.Method == PaymentMethod.Deferred).Sum(payment => payment.AccountingAmount), 2);

    public decimal OffsetMethodTotal =>
        Math.Round(Payments.Where(payment => payment.Method == PaymentMethod.Offset).Sum(payment => payment.AccountingAmount), 2);

    /// <summary>
    /// Counts records that need a receipt but have none yet. FiscalizedCount counts every
    /// fiscalized record, whether or not a receipt was required.
    /// </summary>
    public int FiscalPendingCount =>
        Payments.Count(payment => payment.FiscalReceiptRequired && !payment.Fiscalized);

    public int FiscalizedCount =>
        Payments.Count(payment => payment.Fiscalized);

    /// <summary>
    /// Example: 1 to 31 March 2024 renders as "01.03.2024 - 31.03.2024".
    /// </summary>
    public string PeriodLabel => $"{FromDate:dd.MM.yyyy} - {ToDate:dd.MM.yyyy}";
}

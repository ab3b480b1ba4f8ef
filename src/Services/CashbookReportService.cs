/*
 * Builds a cashbook report of the payments whose dates fall within an inclusive day range, sorted
 * by payment date and then by number.
 */
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Services;

public sealed class CashbookReportService
{
    public CashbookReport Create(IEnumerable<PaymentRecord> payments, DateTime fromDate, DateTime toDate)
    {
        var start = fromDate.Date;
        var end = toDate.Date;
        // A from-date later than the to-date is swapped instead of rejected, so reversed bounds
        // give the same rows.
        if (end < start)
        {
            (start, end) = (end, start);
        }

        var rows = payments
            .Where(payment => payment.PaymentDate.Date >= start && payment.PaymentDate.Date <= end)
            .OrderBy(payment => payment.PaymentDate)
            .ThenBy(payment => payment.Number)
            .ToList();

        return new CashbookReport
        {
            FromDate = start,
            ToDate = end,
            GeneratedAt = DateTime.Now,
            Payments = rows
        };
    }
}

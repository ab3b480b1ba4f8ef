/*
 * Checks invoice payments end to end, plus PaymentService and CashbookReportService directly. The
 * UI test pays part of an invoice, marks the payment fiscalized and exports both the payments and
 * the cashbook CSV. The service tests cover payment statuses, remaining amounts, sequential
 * payment numbers, refunds on credit notes, and cashbook period filtering and totals. Invoice()
 * builds one line of 100 net at 20% VAT, so 120 gross.
 */
using SoltaTia.Warehouse.Models;
using SoltaTia.Warehouse.Services;
using static SoltaTia.Warehouse.Tests.Dialogs;

namespace SoltaTia.Warehouse.Tests;

public sealed class PaymentTests
{
    private static BillingDocument Invoice(string id = "INV") => new()
    {
        Id = id,
        Number = "0000000001",
        RecipientName = "Бистро",
        PaymentMethod = "Банков превод",
        Lines = [new BillingDocumentLine { Quantity = 1, UnitPriceWithoutVat = 100, VatPercent = 20 }]
    };

    [Fact]
    public void Payment_offers_the_remaining_amount_updates_the_invoice_status_is_fiscalized_and_exported()
    {
        using var app = new AppHarness(store =>
        {
            store.SaveBillingDocuments([Invoice()]);
            // The earlier payment of 20 is dated 40 days back, so it counts toward the invoice but
            // falls outside the cashbook period chosen later.
            store.SavePayments([new PaymentRecord { Number = "PAY-0", BillingDocumentId = "INV", Amount = 20, PaymentDate = DateTime.Today.AddDays(-40) }]);
        });
        app.Select("_billingGrid", 0);
        string? offered = null;
        string? method = null;

        Answer(() => app.Call("CreatePaymentForSelectedBillingDocument"), Do(form =>
        {
            offered = Field(form, "Сума").Text;
            method = Field(form, "Начин на плащане").Text;
            ((ComboBox)Field(form, "Начин на плащане")).SelectedIndex = (int)PaymentMethod.Cash;
            Field(form, "Сума").Text = "30";
            PressOk(form);
        }));

        // The form offers the remaining 120 − 20 = 100 and defaults the method to the invoice's
        // method.
        Assert.Equal(("100.00", "Банков превод"), (offered, method));
        // 20 + 30 = 50 of 120 paid gives the partially paid status.
        Assert.Equal("Частично платена", app.Store.LoadBillingDocuments()[0].PaymentStatus);
        var payment = app.Store.LoadPayments().Single(record => record.Number != "PAY-0");
        // A cash payment is flagged as needing a fiscal receipt; bank transfer is not, as the
        // second test shows.
        Assert.Equal((30m, PaymentMethod.Cash, true, PaymentRecordType.Incoming), (payment.Amount, payment.Method, payment.FiscalReceiptRequired, payment.Type));

        app.Select("_paymentsGrid", app.List<PaymentRecord>("_payments").IndexOf(app.List<PaymentRecord>("_payments").Single(record => record.Number == payment.Number)));
        Answer(() => app.Call("MarkSelectedPaymentFiscalized"), Type("ФБ-77"));
        Assert.Equal((true, "ФБ-77"), (app.Store.LoadPayments().Single(record => record.Number == payment.Number).Fiscalized, app.Store.LoadPayments().Single(record => record.Number == payment.Number).FiscalReceiptNumber));

        var paymentsCsv = app.TempFile("payments.csv");
        Answer(() => app.Call("ExportPaymentsCsv"), ChooseFile(paymentsCsv));
        // The export writes the amount twice with comma decimals, then the currency, two yes flags
        // and the receipt number.
        Assert.Contains("\"30,00\";\"30,00\";\"BGN\";\"Да\";\"Да\";\"ФБ-77\"", File.ReadAllText(paymentsCsv));
        var cashbookCsv = app.TempFile("cashbook.csv");
        Answer(() => app.Call("ExportCashbookReportCsv"), Do(form =>
        {
            ((DateTimePicker)Field(form, "От дата")).Value = DateTime.Today.AddDays(-1);
            PressOk(form);
        }), ChooseFile(cashbookCsv));
        var cashbook = File.ReadAllText(cashbookCsv);
        Assert.Contains("\"Записи\";\"1\"", cashbook);
        Assert.Contains("\"В брой\";\"30,00\"", cashbook);
        // The cashbook export also writes a companion payments file next to the chosen path.
        Assert.True(File.Exists(cashbookCsv + ".payments.csv"));
    }

    [Fact]
    public void Payment_statuses_numbers_and_fiscal_flag_follow_the_documents()
    {
        var service = new PaymentService();
        var unpaid = Invoice("U");
        var partial = Invoice("P");
        var paid = Invoice("F");
        var cancelled = Invoice("C");
        cancelled.Status = BillingDocumentStatus.Cancelled;
        var credit = Invoice("K");
        credit.Type = BillingDocumentType.CreditNote;
        // P has 50 of 120 paid (remaining 70); F has 100 plus the bank payment of 20, so it is
        // fully paid. Today's highest sequence is 0009, and the 0099 from another day does not
        // count.
        var payments = new List<PaymentRecord>
        {
            new() { Number = $"PAY-{DateTime.Today:yyyyMMdd}-0009", BillingDocumentId = "P", Amount = 50 },
            new() { Number = "PAY-20000101-0099", BillingDocumentId = "F", Amount = 100 },
            service.CreatePayment(paid, 20, PaymentMethod.BankTransfer, "", "Иван", [])
        };

        // Cancelled invoices and credit notes get their own status whatever their payments.
        service.RefreshBillingPaymentStatuses([unpaid, partial, paid, cancelled, credit], payments);

        Assert.Equal(["Неплатена", "Частично платена", "Платена", "Анулирана", "Корекция"], new[] { unpaid, partial, paid, cancelled, credit }.Select(document => document.PaymentStatus));
        Assert.Equal((70m, 0m, 0m), (service.RemainingAmountFor(partial, payments), service.RemainingAmountFor(paid, payments), service.RemainingAmountFor(credit, payments)));
        // A negative amount on a credit note becomes an outgoing refund: Amount 15,
        // AccountingAmount −15, number 0010. A blank reason is replaced with a default that names
        // the document number.
        var refund = service.CreatePayment(credit, -15, PaymentMethod.Card, " ", "Иван", payments);
        Assert.Equal(($"PAY-{DateTime.Today:yyyyMMdd}-0010", PaymentRecordType.Outgoing, 15m, -15m, true), (refund.Number, refund.Type, refund.Amount, refund.AccountingAmount, refund.FiscalReceiptRequired));
        Assert.Equal("Плащане по кредитно известие 0000000001", refund.Reason);
        Assert.False(payments[2].FiscalReceiptRequired);
    }

    [Fact]
    public void Cashbook_takes_the_period_inclusive_in_either_order_and_sums_by_type_and_method()
    {
        var day = new DateTime(2026, 5, 10);
        var payments = new[]
        {
            new PaymentRecord { Number = "2", PaymentDate = day.AddHours(18), Amount = 30, Method = PaymentMethod.Cash, FiscalReceiptRequired = true },
            new PaymentRecord { Number = "1", PaymentDate = day.AddDays(-1), Amount = 10, Type = PaymentRecordType.Outgoing, Method = PaymentMethod.Card },
            new PaymentRecord { Number = "3", PaymentDate = day.AddDays(1), Amount = 99 }
        };

        // The bounds are passed in reverse order and still form a period running from the earlier
        // to the later day. An entry at 18:00 on the end day is included, while the next day is
        // not.
        var report = new CashbookReportService().Create(payments, day, day.AddDays(-1));

        Assert.Equal(("09.05.2026 - 10.05.2026", 2), (report.PeriodLabel, report.RecordsCount));
        Assert.Equal(["1", "2"], report.Payments.Select(payment => payment.Number));
        // Balance is 30 − 10 = 20; CardTotal is −10 because outgoing amounts count negative; only
        // the cash payment is pending fiscalization.
        Assert.Equal((30m, 10m, 20m, 30m, -10m, 1), (report.IncomingTotal, report.OutgoingTotal, report.Balance, report.CashTotal, report.CardTotal, report.FiscalPendingCount));
    }
}

/*
 * Tests billing through the form and directly on BillingDocumentFactoryService. The first test
 * walks one chain of UI actions: settings, an invoice from a finalized expedition, a credit note,
 * issuing, cancelling and two CSV exports. Each Answer lists the windows in the order they are
 * expected to open. The second test checks numbering, sign and VAT of an adjustment without any
 * UI.
 */
using SoltaTia.Warehouse.Models;
using SoltaTia.Warehouse.Services;
using static SoltaTia.Warehouse.Tests.Dialogs;

namespace SoltaTia.Warehouse.Tests;

public sealed class BillingTests
{
    /// <summary>
    /// One line of 10 × 2 at 20% VAT gives a base of 20, VAT of 4 and a total of 24, which the
    /// invoice assertion expects.
    /// </summary>
    private static WarehouseDocument FinalizedExpedition() => new()
    {
        Number = "EXP-1",
        Type = WarehouseDocumentType.Expedition,
        Status = WarehouseDocumentStatus.Finalized,
        PartnerName = "Бистро ЕООД",
        PartnerBulstat = "204",
        DeliveryAddress = "ул. 1",
        DeliveryCity = "София",
        Lines = [new WarehouseDocumentLine { Sku = "A", ProductName = "Мляко", Unit = "бр", Quantity = 10, UnitPrice = 2, VatPercent = 20 }]
    };

    [Fact]
    public void Invoice_from_an_expedition_document_with_notes_issue_cancel_and_csv_exports()
    {
        using var app = new AppHarness(store => store.SaveDocuments([FinalizedExpedition()]));

        // The first attempt sets the next invoice number to 0. The window after it is answered
        // with Ok, and the settings dialog is then filled again with 41, so numbering starts at
        // 0000000041.
        Answer(() => app.Call("EditBillingSettings"), Fill(("Следващ номер фактура", "0")), Ok, Fill(("Фирма", "Склад ООД"), ("ЕИК / Булстат", "123"), ("Следващ номер фактура", "41")));
        app.Select("_documentsGrid", 0);
        app.Call("CreateInvoiceFromSelectedDocument");
        // A second call on the same document opens one window, answered Ok, and adds nothing,
        // since only two documents exist at the end.
        Answer(() => app.Call("CreateInvoiceFromSelectedDocument"), Ok);
        app.Select("_billingGrid", 0);
        // A credit note for 5 on an invoice at 20% VAT gives an accounting amount of -6, that is 5
        // plus 1 VAT with the sign of a credit.
        Answer(() => app.Call("CreateAdjustmentFromSelectedBillingDocument", BillingDocumentType.CreditNote), Type("-"), Ok, Type("5"), Type("Върната стока"));
        app.Call("IssueSelectedBillingDocument");
        // The assertions show the invoice ends Issued, while row 1, the credit note, ends
        // Cancelled.
        app.Select("_billingGrid", 1);
        Answer(() => app.Call("CancelSelectedBillingDocument"), Type("грешен клиент"));

        var documents = app.Store.LoadBillingDocuments().OrderBy(document => document.Number).ToList();
        Assert.Equal(["0000000041", "0000000042"], documents.Select(document => document.Number));
        var invoice = documents[0];
        Assert.Equal(("Склад ООД", "123", "Бистро ЕООД", "ул. 1, София", 24m, BillingDocumentStatus.Issued), (invoice.IssuerName, invoice.IssuerBulstat, invoice.RecipientName, invoice.RecipientAddress, invoice.GrandTotal, invoice.Status));
        var note = documents[1];
        Assert.Equal((BillingDocumentType.CreditNote, -6m, "0000000041", BillingDocumentStatus.Cancelled), (note.Type, note.AccountingAmount, note.RelatedBillingDocumentNumber, note.Status));
        // Numbers 41 and 42 were used, so the stored next number is 43.
        Assert.Equal(43, app.Store.LoadSettings().BillingNextNumber);

        var billingCsv = app.TempFile("billing.csv");
        Answer(() => app.Call("ExportBillingDocumentsCsv"), ChooseFile(billingCsv));
        Assert.Contains("\"Фактура\";\"0000000041\"", File.ReadAllText(billingCsv));
        var ledgerCsv = app.TempFile("ledger.csv");
        Answer(() => app.Call("ExportSalesLedgerCsv"), Ok, ChooseFile(ledgerCsv));
        var ledger = File.ReadAllText(ledgerCsv);
        Assert.Contains("\"Документи\";\"2\"", ledger);
        // Two documents are counted but the total is 24,00, the invoice alone, so the cancelled
        // note's -6 is not added.
        Assert.Contains("\"Общо\";\"24,00\"", ledger);
    }

    [Fact]
    public void Billing_numbers_follow_the_highest_number_and_adjustments_take_the_invoice_vat()
    {
        var factory = new BillingDocumentFactoryService();
        var settings = new AppSettings { BillingNextNumber = 3 };
        // The highest numeric number, 10, outranks BillingNextNumber 3, and the non-numeric
        // "ПРОФОРМА" is skipped.
        var existing = new[] { new BillingDocument { Number = "0000000010" }, new BillingDocument { Number = "ПРОФОРМА" } };
        var source = new BillingDocument { Number = "0000000010", IssueDate = new DateTime(2026, 3, 1), Lines = [new BillingDocumentLine { VatPercent = 0 }, new BillingDocumentLine { VatPercent = 9 }] };

        var debit = factory.CreateAdjustmentDocument(source, BillingDocumentType.DebitNote, -100, factory.DefaultVatPercent(source), " надценка ", settings, existing);

        // The debit note takes 11, and the settings move on to 12.
        Assert.Equal(("0000000011", 12), (debit.Number, settings.BillingNextNumber));
        // Passing -100 for a debit note still gives a positive base of 100. DefaultVatPercent
        // gives 9 for lines at 0% and 9%, so VAT is 9 and the total is 109.
        Assert.Equal((100m, 9m, 109m, 109m), (debit.TaxBaseTotal, debit.VatTotal, debit.GrandTotal, debit.AccountingAmount));
        Assert.Equal(("надценка", "Увеличение по фактура 0000000010 от 01.03.2026."), (debit.Reason, debit.Note));
        // A document without lines falls back to 20% VAT.
        Assert.Equal(20m, factory.DefaultVatPercent(new BillingDocument()));
        Assert.Throws<InvalidOperationException>(() => factory.CreateAdjustmentDocument(source, BillingDocumentType.Invoice, 1, 20, "x", settings, existing));
    }
}

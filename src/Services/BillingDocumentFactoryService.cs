/*
 * Builds draft billing documents, either an invoice copied from a warehouse document or a one-line
 * credit or debit note tied to an existing invoice. Both methods take their number from
 * NextBillingNumber, which also advances the counter in the settings object passed in. Safe puts
 * fallback text in place of blank values, while Clean turns blank values into null so that a note
 * can fall back to the invoice's own issuer data.
 */
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Services;

public sealed class BillingDocumentFactoryService
{
    /// <summary>
    /// Partner, delivery and order references come from the warehouse document. The tax event date
    /// is that document's date, and the due date is 14 days from today. Blank names and a blank
    /// payment method get fixed fallback text, and a blank currency becomes BGN.
    /// </summary>
    public BillingDocument CreateInvoiceFromWarehouseDocument(
        WarehouseDocument source,
        AppSettings settings,
        IEnumerable<BillingDocument> existingBillingDocuments)
    {
        return new BillingDocument
        {
            Type = BillingDocumentType.Invoice,
            Status = BillingDocumentStatus.Draft,
            Number = NextBillingNumber(existingBillingDocuments, settings),
            IssueDate = DateTime.Now,
            TaxEventDate = source.DocumentDate.Date,
            DueDate = DateTime.Today.AddDays(14),
            CreatedAt = DateTime.Now,
            SourceWarehouseDocumentId = source.Id,
            SourceWarehouseDocumentNumber = source.Number,
            SourceOrderNumber = source.SourceOrderNumber,
            IssuerName = Safe(settings.CompanyName, "Вашата фирма"),
            IssuerBulstat = Clean(settings.CompanyBulstat),
            IssuerVatNumber = Clean(settings.CompanyVatNumber),
            IssuerAddress = Clean(settings.CompanyAddress),
            IssuerMol = Clean(settings.CompanyMol),
            IssuerEmail = Clean(settings.CompanyEmail),
            IssuerPhone = Clean(settings.CompanyPhone),
            RecipientName = Safe(source.PartnerName, "Клиент"),
            RecipientBulstat = Clean(source.PartnerBulstat),
            RecipientAddress = Clean(JoinAddress(source.DeliveryAddress, source.DeliveryCity)),
            RecipientEmail = Clean(source.PartnerEmail),
            RecipientPhone = Clean(source.PartnerPhone),
            PaymentMethod = Safe(settings.DefaultPaymentMethod, "Отложено плащане"),
            PaymentStatus = "Неплатена",
            Currency = Safe(source.Currency, "BGN"),
            Note = $"Създадена от складов документ {source.Number}.",
            Lines = source.Lines.Select(CreateLineFromWarehouseLine).ToList()
        };
    }

    /// <summary>
    /// Recipient fields are copied unchanged from the invoice. Issuer fields use the current
    /// settings and fall back to the invoice's values only where a setting is blank.
    /// </summary>
    public BillingDocument CreateAdjustmentDocument(
        BillingDocument sourceInvoice,
        BillingDocumentType adjustmentType,
        decimal amountWithoutVat,
        decimal vatPercent,
        string reason,
        AppSettings settings,
        IEnumerable<BillingDocument> existingBillingDocuments)
    {
        // Any other type, such as Invoice, is rejected before a number is drawn, so the settings
        // counter is left unchanged.
        if (adjustmentType is not (BillingDocumentType.CreditNote or BillingDocumentType.DebitNote))
        {
            throw new InvalidOperationException("Коригиращият документ трябва да е дебитно или кредитно известие.");
        }

        // The sign of the amount is dropped, so -50 and 50 both give a line priced at 50. Only the
        // document type carries the direction of the correction.
        var amount = Math.Abs(amountWithoutVat);
        return new BillingDocument
        {
            Type = adjustmentType,
            Status = BillingDocumentStatus.Draft,
            Number = NextBillingNumber(existingBillingDocuments, settings),
            IssueDate = DateTime.Now,
            TaxEventDate = DateTime.Today,
            DueDate = DateTime.Today.AddDays(14),
            CreatedAt = DateTime.Now,
            RelatedBillingDocumentId = sourceInvoice.Id,
            RelatedBillingDocumentNumber = sourceInvoice.Number,
            RelatedBillingDocumentDate = sourceInvoice.IssueDate,
            SourceWarehouseDocumentId = sourceInvoice.SourceWarehouseDocumentId,
            SourceWarehouseDocumentNumber = sourceInvoice.SourceWarehouseDocumentNumber,
            SourceOrderNumber = sourceInvoice.SourceOrderNumber,
            IssuerName = Safe(settings.CompanyName, sourceInvoice.IssuerName),
            IssuerBulstat = Clean(settings.CompanyBulstat) ?? sourceInvoice.IssuerBulstat,
            IssuerVatNumber = Clean(settings.CompanyVatNumber) ?? sourceInvoice.IssuerVatNumber,
            IssuerAddress = Clean(settings.CompanyAddress) ?? sourceInvoice.IssuerAddress,
            IssuerMol = Clean(settings.CompanyMol) ?? sourceInvoice.IssuerMol,
            IssuerEmail = Clean(settings.CompanyEmail) ?? sourceInvoice.IssuerEmail,
            IssuerPhone = Clean(settings.CompanyPhone) ?? sourceInvoice.IssuerPhone,
            RecipientName = sourceInvoice.RecipientName,
            RecipientBulstat = sourceInvoice.RecipientBulstat,
            RecipientVatNumber = sourceInvoice.RecipientVatNumber,
            RecipientAddress = sourceInvoice.RecipientAddress,
            RecipientMol = sourceInvoice.RecipientMol,
            RecipientEmail = sourceInvoice.RecipientEmail,
            RecipientPhone = sourceInvoice.RecipientPhone,
            PaymentMethod = Safe(settings.DefaultPaymentMethod, sourceInvoice.PaymentMethod),
            PaymentStatus = "Неплатена",
            Currency = Safe(sourceInvoice.Currency, "BGN"),
            Reason = reason.Trim(),
            Note = $"{(adjustmentType == BillingDocumentType.CreditNote ? "Намаление" : "Увеличение")} по фактура {sourceInvoice.Number} от {sourceInvoice.IssueDate:dd.MM.yyyy}.",
            Lines =
            [
                new BillingDocumentLine
                {
                    Description = $"{(adjustmentType == BillingDocumentType.CreditNote ? "Кредитна" : "Дебитна")} корекция по фактура {sourceInvoice.Number}",
                    Unit = "бр",
                    Quantity = 1,
                    UnitPriceWithoutVat = amount,
                    VatPercent = vatPercent,
                    Note = reason.Trim()
                }
            ]
        };
    }

    /// <summary>
    /// Returns the first positive VAT rate in line order. Lines at 0, 9 and 20 percent give 9, and
    /// no lines or all-zero lines give 20.
    /// </summary>
    public decimal DefaultVatPercent(BillingDocument source)
        => source.Lines.Select(line => line.VatPercent).FirstOrDefault(vat => vat > 0m) is var vat && vat > 0m ? vat : 20m;

    /// <summary>
    /// Maps one warehouse line to one invoice line, using the warehouse unit price as the price
    /// without VAT and applying no discount.
    /// </summary>
    private static BillingDocumentLine CreateLineFromWarehouseLine(WarehouseDocumentLine line)
        => new()
        {
            ProductId = line.ProductId,
            ExternalProductId = line.ExternalProductId,
            Sku = line.Sku,
            Barcode = line.Barcode,
            Description = line.ProductName,
            Unit = line.Unit,
            Quantity = line.Quantity,
            UnitPriceWithoutVat = line.UnitPrice,
            DiscountPercent = 0m,
            VatPercent = line.VatPercent,
            BatchNumber = line.BatchNumber,
            Note = line.LineNote
        };

    /// <summary>
    /// The result is the larger of the settings counter (at least 1) and one more than the highest
    /// numeric existing number. The value after it is then stored back into settings.
    /// </summary>
    private static string NextBillingNumber(IEnumerable<BillingDocument> documents, AppSettings settings)
    {
        // A number that does not parse as an int counts as 0. DefaultIfEmpty stops Max from
        // throwing when there are no documents.
        var highest = documents
            .Select(document => int.TryParse(document.Number, out var value) ? value : 0)
            .DefaultIfEmpty(0)
            .Max();
        // For example, existing numbers 0000000041 and a non-numeric one give highest = 41. With a
        // counter of 30, next = max(30, 42) = 42, and the counter becomes 43.
        var next = Math.Max(Math.Max(settings.BillingNextNumber, 1), highest + 1);
        settings.BillingNextNumber = next + 1;
        // Pads the number with zeros to ten digits, so 42 becomes 0000000042.
        return next.ToString("D10");
    }

    private static string Safe(string? value, string fallback) => string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();

    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Joins the non-blank parts, trimmed, with a comma and space. One non-blank part is returned
    /// alone, and two blank parts give null.
    /// </summary>
    private static string? JoinAddress(string? address, string? city)
    {
        var parts = new[] { address, city }.Where(part => !string.IsNullOrWhiteSpace(part)).Select(part => part!.Trim()).ToList();
        return parts.Count == 0 ? null : string.Join(", ", parts);
    }
}

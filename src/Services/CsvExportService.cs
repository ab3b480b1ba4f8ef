/*
 * Writes warehouse, billing and payment data as semicolon-separated CSV files with Bulgarian
 * headers. Each public export opens its own file through CreateWriter, writes a header row, then
 * one row per record. Every value passes through Cell, which quotes it, after being formatted by
 * NumberText, DateText, DateTimeText, Quantity, Money or YesNo with the bg-BG culture. Several
 * exports write more than one section (a header block or summary, then detail rows), separated by
 * a blank line. The sales ledger also works out signed accounting amounts and keeps running
 * totals.
 */
using SoltaTia.Warehouse.Models;
using System.Text;

namespace SoltaTia.Warehouse.Services;

public sealed class CsvExportService
{
    /// <summary>
    /// A single shared culture instance, so numbers and dates are formatted the same way whatever
    /// the current thread culture is, including the bg-BG decimal separator.
    /// </summary>
    private static readonly System.Globalization.CultureInfo BulgarianCulture = System.Globalization.CultureInfo.GetCultureInfo("bg-BG");

    /// <summary>
    /// Writes one row per document line, repeating the document's number, date, status and operator
    /// on every row. The difference column is taken from line.Quantity and is not computed here
    /// from the system and counted quantities.
    /// </summary>
    public void ExportInventoryCount(WarehouseDocument document, string filePath)
    {
        // The using declaration disposes the writer when the method returns, which flushes and
        // closes the file; nothing is written to disk in a usable state before that.
        using var writer = CreateWriter(filePath);
        writer.WriteLine("Документ;Дата;Статус;Оператор;Артикул;SKU;Баркод;Партида;Срок;Локация;Системно;Преброено;Разлика;Мярка;Ед. цена;Стойност;Бележка");

        foreach (var line in document.Lines)
        {
            writer.WriteLine(
                Cell(document.Number) + ";" +
                Cell(DateTimeText(document.DocumentDate)) + ";" +
                Cell(document.StatusLabel) + ";" +
                Cell(document.OperatorName) + ";" +
                Cell(line.ProductName) + ";" +
                Cell(line.Sku) + ";" +
                Cell(line.Barcode) + ";" +
                Cell(line.BatchNumber) + ";" +
                Cell(DateText(line.ExpiryDate)) + ";" +
                Cell(line.StorageLocation) + ";" +
                Cell(Quantity(line.SystemQuantity)) + ";" +
                Cell(Quantity(line.CountedQuantity)) + ";" +
                Cell(Quantity(line.Quantity)) + ";" +
                Cell(line.Unit) + ";" +
                Cell(Money(line.UnitPrice)) + ";" +
                Cell(Money(line.LineTotal)) + ";" +
                Cell(line.LineNote));
        }
    }

    /// <summary>
    /// Writes rows in the order the sequence yields them; the sequence is enumerated once and is
    /// not sorted or filtered.
    /// </summary>
    public void ExportStockMovements(IEnumerable<StockMovement> movements, string filePath)
    {
        using var writer = CreateWriter(filePath);
        writer.WriteLine("Дата;Документ;Тип документ;Движение;Артикул;SKU;Баркод;Партида;Срок;Произход;Локация;Количество;Мярка;Доставна цена;Продажна цена;Причина");

        foreach (var movement in movements)
        {
            // DocumentType is written with ToString, so this column holds the enum member name
            // rather than a localized label like the other status columns.
            writer.WriteLine(
                Cell(DateTimeText(movement.CreatedAt)) + ";" +
                Cell(movement.DocumentNumber) + ";" +
                Cell(movement.DocumentType.ToString()) + ";" +
                Cell(movement.MovementLabel) + ";" +
                Cell(movement.ProductName) + ";" +
                Cell(movement.Sku) + ";" +
                Cell(movement.Barcode) + ";" +
                Cell(movement.BatchNumber) + ";" +
                Cell(DateText(movement.ExpiryDate)) + ";" +
                Cell(movement.OriginCountry) + ";" +
                Cell(movement.StorageLocation) + ";" +
                Cell(Quantity(movement.Quantity)) + ";" +
                Cell(movement.Unit) + ";" +
                Cell(Money(movement.CostPrice)) + ";" +
                Cell(Money(movement.SalePrice)) + ";" +
                Cell(movement.Reason));
        }
    }

    /// <summary>
    /// Writes two sections to one file: one row per shipment, then a blank line and one row per
    /// line of those shipments. Both loops enumerate documents, so the sequence must yield the same
    /// items on a second pass or the sections will not match.
    /// </summary>
    public void ExportLoadingManifest(IEnumerable<WarehouseDocument> documents, string filePath)
    {
        using var writer = CreateWriter(filePath);
        writer.WriteLine("ТОВАРИТЕЛНИЦА / МАНИФЕСТ ЗА ТОВАРЕНЕ");
        writer.WriteLine("Документ;Маршрут;Шофьор;Автомобил;Стоп;Клиент;Обект;Адрес;Град;Натоварен;Статус");

        foreach (var document in documents)
        {
            // Only expedition documents that are not cancelled appear. Drafts and other statuses
            // are still included. The same test is repeated in the second loop so the item section
            // covers exactly the documents listed above.
            if (document.Type != WarehouseDocumentType.Expedition || document.Status == WarehouseDocumentStatus.Cancelled)
            {
                continue;
            }

            writer.WriteLine(
                Cell(document.Number) + ";" +
                Cell(document.RouteName) + ";" +
                Cell(document.DriverName) + ";" +
                Cell(document.VehicleName) + ";" +
                Cell(NumberText(document.StopSequence)) + ";" +
                Cell(document.PartnerName) + ";" +
                Cell(document.DeliveryObject) + ";" +
                Cell(document.DeliveryAddress) + ";" +
                Cell(document.DeliveryCity) + ";" +
                Cell(document.LoadingStatusLabel) + ";" +
                Cell(document.StatusLabel));
        }

        // The blank line separates the two sections; readers that expect one table per file will
        // see the second header as a data row.
        writer.WriteLine();
        writer.WriteLine("АРТИКУЛИ ЗА ТОВАРЕНЕ");
        writer.WriteLine("Документ;Стоп;Обект;Артикул;SKU;Баркод;Партида;Локация;Количество;Комплектовано;Мярка;Бележка");

        foreach (var document in documents)
        {
            if (document.Type != WarehouseDocumentType.Expedition || document.Status == WarehouseDocumentStatus.Cancelled)
            {
                continue;
            }

            // The planned quantity and the picked quantity are written side by side, so shortfalls
            // can be read per line.
            foreach (var line in document.Lines)
            {
                writer.WriteLine(
                    Cell(document.Number) + ";" +
                    Cell(NumberText(document.StopSequence)) + ";" +
                    Cell(document.DeliveryObject) + ";" +
                    Cell(line.ProductName) + ";" +
                    Cell(line.Sku) + ";" +
                    Cell(line.Barcode) + ";" +
                    Cell(line.BatchNumber) + ";" +
                    Cell(line.StorageLocation) + ";" +
                    Cell(Quantity(line.Quantity)) + ";" +
                    Cell(Quantity(line.PickedQuantity)) + ";" +
                    Cell(line.Unit) + ";" +
                    Cell(line.PickingNote));
            }
        }
    }


    /// <summary>
    /// Writes a header table of billing documents, then a blank line and a table of all their lines
    /// keyed by document number. No status filter is applied here, so drafts and cancelled
    /// documents are included. Like the manifest export, documents is enumerated twice.
    /// </summary>
    public void ExportBillingDocuments(IEnumerable<BillingDocument> documents, string filePath)
    {
        using var writer = CreateWriter(filePath);
        writer.WriteLine("Тип;Номер;Дата;Данъчно събитие;Статус;Получател;ЕИК;Свързана фактура;Данъчна основа;ДДС;Общо;Счетоводен знак;Валута;Плащане;Статус плащане;Основание");

        foreach (var document in documents)
        {
            writer.WriteLine(
                Cell(document.TypeLabel) + ";" +
                Cell(document.Number) + ";" +
                Cell(DateTimeText(document.IssueDate, false)) + ";" +
                Cell(DateTimeText(document.TaxEventDate, false)) + ";" +
                Cell(document.StatusLabel) + ";" +
                Cell(document.RecipientName) + ";" +
                Cell(document.RecipientBulstat) + ";" +
                Cell(document.RelatedBillingDocumentNumber) + ";" +
                Cell(Money(document.TaxBaseTotal)) + ";" +
                Cell(Money(document.VatTotal)) + ";" +
                Cell(Money(document.GrandTotal)) + ";" +
                Cell(Money(document.AccountingAmount)) + ";" +
                Cell(document.Currency) + ";" +
                Cell(document.PaymentMethod) + ";" +
                Cell(document.PaymentStatus) + ";" +
                Cell(document.Reason));
        }

        writer.WriteLine();
        writer.WriteLine("РЕДОВЕ");
        writer.WriteLine("Документ;Артикул;SKU;Баркод;Партида;Количество;Мярка;Ед. цена без ДДС;Отстъпка %;ДДС %;Основа;ДДС;Общо");

        foreach (var document in documents)
        {
            foreach (var line in document.Lines)
            {
                writer.WriteLine(
                    Cell(document.Number) + ";" +
                    Cell(line.Description) + ";" +
                    Cell(line.Sku) + ";" +
                    Cell(line.Barcode) + ";" +
                    Cell(line.BatchNumber) + ";" +
                    Cell(Quantity(line.Quantity)) + ";" +
                    Cell(line.Unit) + ";" +
                    Cell(Money(line.UnitPriceWithoutVat)) + ";" +
                    Cell(Quantity(line.DiscountPercent)) + ";" +
                    Cell(Quantity(line.VatPercent)) + ";" +
                    Cell(Money(line.NetTotal)) + ";" +
                    Cell(Money(line.VatAmount)) + ";" +
                    Cell(Money(line.LineTotal)));
            }
        }
    }

    /// <summary>
    /// The period is inclusive at both ends and compared on the date part only, so a document
    /// issued at 23:59 on toDate is included. Drafts are skipped. Cancelled documents still get a
    /// row, with zero accounting amounts, so they stay visible without affecting the totals.
    /// </summary>
    public void ExportSalesLedger(IEnumerable<BillingDocument> documents, DateTime fromDate, DateTime toDate, string filePath)
    {
        // Truncating to Date means any time of day passed in fromDate or toDate is ignored. If
        // fromDate is later than toDate, no document passes the filter and the totals are all
        // zero.
        var start = fromDate.Date;
        var end = toDate.Date;
        int count = 0;
        decimal taxBase = 0m;
        decimal vat = 0m;
        decimal total = 0m;

        using var writer = CreateWriter(filePath);
        writer.WriteLine("ДНЕВНИК ПРОДАЖБИ - РАБОТЕН CSV");
        writer.WriteLine(Cell("Период") + ";" + Cell($"{start:dd.MM.yyyy} - {end:dd.MM.yyyy}"));
        // The generation time is taken from the local clock at export time, so two exports of the
        // same data differ in this line.
        writer.WriteLine(Cell("Генериран") + ";" + Cell(DateTimeText(DateTime.Now)));
        writer.WriteLine();
        writer.WriteLine("Дата;Номер;Тип;Статус;Получател;ЕИК;ДДС номер;Свързана фактура;Данъчна основа;ДДС;Общо;Счетоводна основа;Счетоводно ДДС;Счетоводна сума;Валута;Плащане;Статус плащане;Данъчно събитие;Основание;Източник");

        foreach (var document in documents)
        {
            var documentDate = document.IssueDate.Date;
            // Only IssueDate decides membership in the period; TaxEventDate is written out but not
            // used for filtering.
            if (document.Status == BillingDocumentStatus.Draft || documentDate < start || documentDate > end)
            {
                continue;
            }

            // These three values, not the raw document totals, feed the running sums. A credit
            // note with tax base 100.00 and VAT 20.00 adds -100.00 and -20.00. A cancelled invoice
            // adds 0.00 to each sum.
            var accountingBase = AccountingTaxBaseAmount(document);
            var accountingVat = AccountingVatAmount(document);
            var accountingTotal = AccountingGrandAmount(document);

            count++;
            taxBase += accountingBase;
            vat += accountingVat;
            total += accountingTotal;

            writer.WriteLine(
                Cell(DateTimeText(document.IssueDate, false)) + ";" +
                Cell(document.Number) + ";" +
                Cell(document.TypeLabel) + ";" +
                Cell(document.StatusLabel) + ";" +
                Cell(document.RecipientName) + ";" +
                Cell(document.RecipientBulstat) + ";" +
                Cell(document.RecipientVatNumber) + ";" +
                Cell(document.RelatedBillingDocumentNumber) + ";" +
                Cell(Money(document.TaxBaseTotal)) + ";" +
                Cell(Money(document.VatTotal)) + ";" +
                Cell(Money(document.GrandTotal)) + ";" +
                Cell(Money(accountingBase)) + ";" +
                Cell(Money(accountingVat)) + ";" +
                Cell(Money(accountingTotal)) + ";" +
                Cell(document.Currency) + ";" +
                Cell(document.PaymentMethod) + ";" +
                Cell(document.PaymentStatus) + ";" +
                Cell(DateTimeText(document.TaxEventDate, false)) + ";" +
                Cell(document.Reason) + ";" +
                Cell(document.SourceWarehouseDocumentNumber));
        }

        writer.WriteLine();
        // The count covers only rows actually written, so skipped drafts and documents outside the
        // period are not included.
        writer.WriteLine(Cell("Документи") + ";" + Cell(count.ToString(BulgarianCulture)));
        writer.WriteLine(Cell("Данъчна основа") + ";" + Cell(Money(taxBase)));
        writer.WriteLine(Cell("ДДС") + ";" + Cell(Money(vat)));
        writer.WriteLine(Cell("Общо") + ";" + Cell(Money(total)));
    }

    /// <summary>
    /// Writes one row per payment with no filtering. The amount and the accounting amount are both
    /// written as stored and are not recomputed here.
    /// </summary>
    public void ExportPayments(IEnumerable<PaymentRecord> payments, string filePath)
    {
        using var writer = CreateWriter(filePath);
        writer.WriteLine("Дата;Номер;Тип;Метод;Партньор;ЕИК;Фактурен документ;Складов документ;Сума;Счетоводен знак;Валута;Фискален бон нужен;Фискализирано;Номер фискален бон;Оператор;Основание;Бележка");

        foreach (var payment in payments)
        {
            writer.WriteLine(
                Cell(DateTimeText(payment.PaymentDate)) + ";" +
                Cell(payment.Number) + ";" +
                Cell(payment.TypeLabel) + ";" +
                Cell(payment.MethodLabel) + ";" +
                Cell(payment.PartnerName) + ";" +
                Cell(payment.PartnerBulstat) + ";" +
                Cell(payment.BillingDocumentNumber) + ";" +
                Cell(payment.SourceWarehouseDocumentNumber) + ";" +
                Cell(Money(payment.Amount)) + ";" +
                Cell(Money(payment.AccountingAmount)) + ";" +
                Cell(payment.Currency) + ";" +
                Cell(YesNo(payment.FiscalReceiptRequired)) + ";" +
                Cell(YesNo(payment.Fiscalized)) + ";" +
                Cell(payment.FiscalReceiptNumber) + ";" +
                Cell(payment.OperatorName) + ";" +
                Cell(payment.Reason) + ";" +
                Cell(payment.Note));
        }
    }

    /// <summary>
    /// Writes the summary figures to filePath and the individual payments to a second file whose
    /// name is filePath with ".payments.csv" appended, for example cash.csv becomes
    /// cash.csv.payments.csv. The report's counts and totals are written as supplied and are not
    /// checked against the payment list.
    /// </summary>
    public void ExportCashbookReport(CashbookReport report, string filePath)
    {
        using var writer = CreateWriter(filePath);
        writer.WriteLine("КАСОВА КНИГА");
        writer.WriteLine(Cell("Период") + ";" + Cell(report.PeriodLabel));
        writer.WriteLine(Cell("Генерирана") + ";" + Cell(DateTimeText(report.GeneratedAt)));
        writer.WriteLine(Cell("Записи") + ";" + Cell(report.RecordsCount.ToString(BulgarianCulture)));
        writer.WriteLine(Cell("Приход") + ";" + Cell(Money(report.IncomingTotal)));
        writer.WriteLine(Cell("Разход") + ";" + Cell(Money(report.OutgoingTotal)));
        writer.WriteLine(Cell("Прихващане") + ";" + Cell(Money(report.OffsetTotal)));
        writer.WriteLine(Cell("Баланс") + ";" + Cell(Money(report.Balance)));
        writer.WriteLine(Cell("В брой") + ";" + Cell(Money(report.CashTotal)));
        writer.WriteLine(Cell("Банка") + ";" + Cell(Money(report.BankTransferTotal)));
        writer.WriteLine(Cell("Карта") + ";" + Cell(Money(report.CardTotal)));
        writer.WriteLine(Cell("Отложено") + ";" + Cell(Money(report.DeferredTotal)));
        writer.WriteLine(Cell("Чакащи фискални бонове") + ";" + Cell(report.FiscalPendingCount.ToString(BulgarianCulture)));
        // The trailing blank line leaves the summary file ending with an empty line; no payment
        // rows follow in this file.
        writer.WriteLine();

        // The summary writer stays open until this method returns, while ExportPayments creates
        // and closes the second file. An existing file at that derived path is overwritten.
        ExportPayments(report.Payments, filePath + ".payments.csv");
    }

    /// <summary>
    /// Writes a key-value header block for the request, then one row per line. The note block is
    /// added only when there is a note. The estimated total is printed as supplied and is not
    /// summed from the lines.
    /// </summary>
    public void ExportReplenishmentRequest(ReplenishmentRequest request, string filePath)
    {
        using var writer = CreateWriter(filePath);
        writer.WriteLine("ЗАЯВКА ЗА ДОСТАВКА");
        writer.WriteLine(Cell("Номер") + ";" + Cell(request.Number));
        writer.WriteLine(Cell("Статус") + ";" + Cell(request.StatusLabel));
        writer.WriteLine(Cell("Създадена") + ";" + Cell(DateTimeText(request.CreatedAt)));
        writer.WriteLine(Cell("Доставка до") + ";" + Cell(DateText(request.RequestedDeliveryDate)));
        writer.WriteLine(Cell("Доставчик") + ";" + Cell(request.SupplierName));
        writer.WriteLine(Cell("Сума прогнозно") + ";" + Cell(Money(request.EstimatedTotal)));
        writer.WriteLine();
        writer.WriteLine("Артикул;SKU;Баркод;Налично;Резервирано;Достъпно;Минимум;Цел;Заявено;Мярка;Прогнозна ед. цена;Прогнозна стойност;Бележка");

        foreach (var line in request.Lines)
        {
            writer.WriteLine(
                Cell(line.ProductName) + ";" +
                Cell(line.Sku) + ";" +
                Cell(line.Barcode) + ";" +
                Cell(Quantity(line.CurrentQuantity)) + ";" +
                Cell(Quantity(line.ReservedQuantity)) + ";" +
                Cell(Quantity(line.AvailableQuantity)) + ";" +
                Cell(Quantity(line.MinimumQuantity)) + ";" +
                Cell(Quantity(line.TargetQuantity)) + ";" +
                Cell(Quantity(line.RequestedQuantity)) + ";" +
                Cell(line.Unit) + ";" +
                Cell(Money(line.EstimatedUnitPrice)) + ";" +
                Cell(Money(line.EstimatedLineTotal)) + ";" +
                Cell(line.Note));
        }

        // Null, empty and whitespace-only notes are all treated as absent, so no empty note row is
        // written.
        if (!string.IsNullOrWhiteSpace(request.Note))
        {
            writer.WriteLine();
            writer.WriteLine(Cell("Бележка") + ";" + Cell(request.Note));
        }
    }

    /// <summary>
    /// The second argument false means any existing file is overwritten rather than appended to.
    /// UTF8Encoding(true) writes a byte order mark, which helps spreadsheet programs detect UTF-8
    /// and show the Cyrillic headers correctly.
    /// </summary>
    private static StreamWriter CreateWriter(string filePath)
    {
        return new StreamWriter(filePath, false, new UTF8Encoding(true));
    }

    /// <summary>
    /// Every value is wrapped in double quotes and embedded quotes are doubled, so a value
    /// containing a semicolon, quote or line break stays in one cell. For example, 5" pipe becomes
    /// "5"" pipe". Null becomes "" so the column count per row never changes.
    /// </summary>
    private static string Cell(string? value)
    {
        value ??= "";
        return "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
    }

    /// <summary>
    /// NumberText, DateText and the nullable helpers below return an empty string for null, which
    /// Cell then writes as an empty quoted cell.
    /// </summary>
    private static string NumberText(int? value) => value?.ToString(BulgarianCulture) ?? "";
    private static string DateText(DateTime? value) => value?.ToString("dd.MM.yyyy", BulgarianCulture) ?? "";
    /// <summary>
    /// The includeTime flag defaults to true, so callers that omit it get minutes but not seconds;
    /// a value of 14:05:59 is written as 14:05.
    /// </summary>
    private static string DateTimeText(DateTime? value, bool includeTime = true)
    {
        if (value is null)
        {
            return "";
        }

        return value.Value.ToString(includeTime ? "dd.MM.yyyy HH:mm" : "dd.MM.yyyy", BulgarianCulture);
    }

    /// <summary>
    /// The format keeps at most three decimals, rounds anything beyond that and drops trailing
    /// zeros. For example, 2.5000 is written as 2 and 5 with the culture's separator, 1.23456
    /// becomes 1.235, and 3 stays 3.
    /// </summary>
    private static string Quantity(decimal? value) => value?.ToString("0.###", BulgarianCulture) ?? "";
    /// <summary>
    /// Money always shows two decimals and rounds the rest, so 12.345 becomes 12.35. Negative
    /// values keep their minus sign, which the sales ledger relies on for credit notes.
    /// </summary>
    private static string Money(decimal value) => value.ToString("0.00", BulgarianCulture);
    private static string YesNo(bool value) => value ? "Да" : "Не";

    /// <summary>
    /// Cancellation is checked first and overrides the type, so a cancelled credit note yields zero
    /// rather than a negated amount.
    /// </summary>
    private static decimal AccountingTaxBaseAmount(BillingDocument document)
    {
        if (document.Status == BillingDocumentStatus.Cancelled)
        {
            return 0m;
        }

        // Only the CreditNote type is negated; every other non-cancelled type is passed through
        // with its stored sign.
        return document.Type == BillingDocumentType.CreditNote
            ? -document.TaxBaseTotal
            : document.TaxBaseTotal;
    }

    private static decimal AccountingVatAmount(BillingDocument document)
    {
        if (document.Status == BillingDocumentStatus.Cancelled)
        {
            return 0m;
        }

        return document.Type == BillingDocumentType.CreditNote
            ? -document.VatTotal
            : document.VatTotal;
    }

    /// <summary>
    /// Unlike the two methods above, this one does not negate credit notes itself. It uses the
    /// document's stored AccountingAmount, so the sign of the total column comes from that field.
    /// </summary>
    private static decimal AccountingGrandAmount(BillingDocument document)
    {
        return document.Status == BillingDocumentStatus.Cancelled ? 0m : document.AccountingAmount;
    }
}

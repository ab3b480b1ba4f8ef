/*
 * Gives each printable warehouse, billing, payment, cashbook and label object a print method and a
 * preview method. Each one builds a short title from its argument and passes it to
 * ShowPrintFallback. All of them therefore end in the same modal information message, which points
 * the user to the CSV/export files.
 */
using System.Windows.Forms;
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Services;

public sealed class PrintService
{
    /// <summary>
    /// Returns an empty list on every call, so a printer picker filled from it has no entries.
    /// </summary>
    public IReadOnlyList<string> InstalledPrinters() => [];

    /// <summary>
    /// The title is built from the order number.
    /// </summary>
    public void PrintLoadingSheet(OrderDto order, string printerName)
    {
        ShowPrintFallback($"Товарителница {order.OrderNumber}");
    }

    /// <summary>
    /// Print and preview build an identical title from TypeLabel and Number, so both show the same
    /// message. The same holds for each print/preview pair below.
    /// </summary>
    public void PrintWarehouseDocument(WarehouseDocument warehouseDocument, string printerName)
    {
        ShowPrintFallback($"{warehouseDocument.TypeLabel} {warehouseDocument.Number}");
    }

    public void PreviewWarehouseDocument(WarehouseDocument warehouseDocument)
    {
        ShowPrintFallback($"{warehouseDocument.TypeLabel} {warehouseDocument.Number}");
    }

    public void PrintReplenishmentRequest(ReplenishmentRequest request, string printerName)
    {
        ShowPrintFallback($"Заявка доставка {request.Number}");
    }

    public void PreviewReplenishmentRequest(ReplenishmentRequest request)
    {
        ShowPrintFallback($"Заявка доставка {request.Number}");
    }

    public void PrintBillingDocument(BillingDocument billingDocument, string printerName)
    {
        ShowPrintFallback($"{billingDocument.TypeLabel} {billingDocument.Number}");
    }

    public void PreviewBillingDocument(BillingDocument billingDocument)
    {
        ShowPrintFallback($"{billingDocument.TypeLabel} {billingDocument.Number}");
    }

    public void PrintPaymentRecord(PaymentRecord paymentRecord, string printerName)
    {
        ShowPrintFallback($"Платежен ордер {paymentRecord.Number}");
    }

    public void PreviewPaymentRecord(PaymentRecord paymentRecord)
    {
        ShowPrintFallback($"Платежен ордер {paymentRecord.Number}");
    }

    public void PrintCashbookReport(CashbookReport report, string printerName)
    {
        ShowPrintFallback($"Касова книга {report.PeriodLabel}");
    }

    public void PreviewCashbookReport(CashbookReport report)
    {
        ShowPrintFallback($"Касова книга {report.PeriodLabel}");
    }

    /// <summary>
    /// The title uses the control's DocumentNumber.
    /// </summary>
    public void PrintIncomingControl(WarehouseIncomingControl control, WarehouseDocument warehouseDocument, string printerName)
    {
        ShowPrintFallback($"Входящ контрол {control.DocumentNumber}");
    }

    public void PreviewIncomingControl(WarehouseIncomingControl control, WarehouseDocument warehouseDocument)
    {
        ShowPrintFallback($"Входящ контрол {control.DocumentNumber}");
    }

    /// <summary>
    /// The caller-supplied title is shown exactly as given.
    /// </summary>
    public void PrintBatchSheet(IEnumerable<StockBatch> batches, string title, string printerName)
    {
        ShowPrintFallback(title);
    }

    public void PreviewBatchSheet(IEnumerable<StockBatch> batches, string title)
    {
        ShowPrintFallback(title);
    }

    /// <summary>
    /// The title is fixed text, whatever documents are passed.
    /// </summary>
    public void PrintLoadingManifest(IEnumerable<WarehouseDocument> warehouseDocuments, string printerName)
    {
        ShowPrintFallback("Товарен лист");
    }

    public void PreviewLoadingManifest(IEnumerable<WarehouseDocument> warehouseDocuments)
    {
        ShowPrintFallback("Товарен лист");
    }

    public void PrintStockLabel(StockItem stockItem, string printerName)
    {
        ShowPrintFallback($"Етикет {stockItem.Name}");
    }

    public void PreviewStockLabel(StockItem stockItem)
    {
        ShowPrintFallback($"Етикет {stockItem.Name}");
    }

    /// <summary>
    /// Batch labels are titled by ProductName, while stock labels use Name.
    /// </summary>
    public void PrintBatchLabel(StockBatch batch, string printerName)
    {
        ShowPrintFallback($"Партиден етикет {batch.ProductName}");
    }

    public void PreviewBatchLabel(StockBatch batch)
    {
        ShowPrintFallback($"Партиден етикет {batch.ProductName}");
    }

    /// <summary>
    /// MessageBox.Show is modal, so each call blocks until OK is pressed and must run on a thread
    /// that can show Windows Forms UI. Every public method ends here, so changing this text or
    /// caption changes it for all document types.
    /// </summary>
    private static void ShowPrintFallback(string title)
    {
        MessageBox.Show($"Печатът за \"{title}\" е запазен като бутон и ще бъде върнат като отделен стабилен печатен модул.\n\nЗа момента използвайте CSV/export файловете за складова работа.",
            "soltaTia печат", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
}

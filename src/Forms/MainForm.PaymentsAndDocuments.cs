/*
 * Runs the form's commands for payments, billing and cashbook exports, printing and previewing of
 * labels and warehouse documents, and creating or editing warehouse documents. Most commands share
 * one shape: read the current grid selection through a Selected* helper, stop with an information
 * box when nothing usable is selected, open a modal dialog and stop silently unless it returns OK,
 * then call a service inside try/catch so that failures go to ShowError and success goes to
 * SetStatus. Commands share the form's in-memory lists (_payments, _billingDocuments,
 * _stockBatches, _incomingControls, _stockMovements). Those that change the lists persist them
 * through the matching Save* method and then refresh the grid that shows them. Print variants
 * differ from preview variants only by passing _settings.DefaultPrinterName.
 */
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Forms;

public sealed partial class MainForm : Form
{
    /// <summary>
    /// Exports a sales ledger for a period the user picks. The whole _billingDocuments list goes to
    /// ExportSalesLedger together with the two dates, so choosing which documents fall inside the
    /// period happens in the service, not here.
    /// </summary>
    private void ExportSalesLedgerCsv()
    {
        // The guard tests the total document count before any dialog opens, so the user is not
        // asked for a period when nothing at all exists. A period that matches no documents is not
        // caught here.
        if (_billingDocuments.Count == 0)
        {
            MessageBox.Show("Няма фактурни документи за дневник продажби.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var periodDialog = new CashbookPeriodDialog(
            "Период за дневник продажби",
            "Експортът включва издадени и анулирани фактурни документи по дата на издаване. Черновите не участват.");

        if (periodDialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // The suggested file name embeds both period ends formatted as yyyyMMdd, so exports for
        // different periods get different default names. The user can still pick an existing file.
        using var dialog = new SaveFileDialog
        {
            Title = "CSV дневник продажби",
            Filter = "CSV файл (*.csv)|*.csv",
            FileName = $"sales-ledger-{periodDialog.FromDate:yyyyMMdd}-{periodDialog.ToDate:yyyyMMdd}.csv",
            AddExtension = true,
            DefaultExt = "csv"
        };

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // Any exception from the export goes to ShowError instead of escaping the UI handler. The
        // status bar text changes only when the export returns normally.
        try
        {
            _csvExportService.ExportSalesLedger(_billingDocuments, periodDialog.FromDate, periodDialog.ToDate, dialog.FileName);
            SetStatus("Експортиран дневник продажби: " + dialog.FileName);
        }
        catch (Exception ex)
        {
            ShowError("Грешка при CSV експорт на дневник продажби", ex);
        }
    }
    /// <summary>
    /// Records a payment against the billing document selected on the billing tab. The new payment
    /// is appended to _payments, then document payment statuses are recalculated, both lists are
    /// saved and both grids are redrawn.
    /// </summary>
    private void CreatePaymentForSelectedBillingDocument()
    {
        var document = SelectedBillingDocument();

        if (document is null)
        {
            MessageBox.Show("Изберете фактура/известие от таб Фактуриране.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Only cancelled documents are blocked. Any other status, drafts included, can receive a
        // payment through this command.
        if (document.Status == BillingDocumentStatus.Cancelled)
        {
            MessageBox.Show("Не може да се записва плащане към анулиран документ.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // The dialog receives a copy made by ToList, so nothing it does to that list reaches
        // _payments. The shared list changes only when the confirmed payment is added below.
        using var dialog = new PaymentDialog(document, _paymentService, _payments.ToList());

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // CreatePayment receives the live _payments list before the new payment is appended, so
        // the record being created is not yet in the list it is given.
        var payment = _paymentService.CreatePayment(document, dialog.Amount, dialog.Method, dialog.Reason, CurrentOperatorLabel(), _payments);
        _payments.Add(payment);

        // Statuses are recalculated only after the append, so the new payment counts toward the
        // document. Both lists are then saved because the recalculation may change billing
        // documents. RefreshBillingPaymentStatuses writes its own status text, which the SetStatus
        // at the end replaces.
        RefreshBillingPaymentStatuses();
        SavePayments();
        SaveBillingDocuments();
        _paymentsGrid.Refresh();
        _billingGrid.Refresh();

        SetStatus($"Записано плащане {payment.Number} по документ {document.Number}.");
    }
    /// <summary>
    /// Marks the selected payment as covered by a fiscal receipt. This is allowed only for payments
    /// flagged FiscalReceiptRequired, and the user must enter a non-empty receipt number.
    /// </summary>
    private void MarkSelectedPaymentFiscalized()
    {
        var payment = SelectedPayment();

        if (payment is null)
        {
            MessageBox.Show("Изберете платежен запис.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (!payment.FiscalReceiptRequired)
        {
            MessageBox.Show("Този запис не е маркиран като изискващ фискален бон.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // A null result means the prompt was dismissed. The method then returns with the payment
        // unchanged.
        var receiptNumber = PromptForRequiredText("Фискален бон", "Номер на фискален бон / бележка:");

        if (receiptNumber is null)
        {
            return;
        }

        // The payment object held in _payments is changed in place, stamped with local time and
        // then saved. Running the command again on a payment that is already fiscalized overwrites
        // the receipt number and the timestamp.
        payment.Fiscalized = true;
        payment.FiscalizedAt = DateTime.Now;
        payment.FiscalReceiptNumber = receiptNumber;

        SavePayments();
        _paymentsGrid.Refresh();
        SetStatus($"Плащане {payment.Number} е маркирано като фискализирано.");
    }
    /// <summary>
    /// Opens an on-screen preview of the selected payment record. It needs no printer setting,
    /// unlike PrintSelectedPayment below.
    /// </summary>
    private void PreviewSelectedPayment()
    {
        var payment = SelectedPayment();

        if (payment is null)
        {
            MessageBox.Show("Изберете платежен запис за преглед.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PreviewPaymentRecord(payment);
            SetStatus($"Отворен преглед на платежен ордер {payment.Number}.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен преглед на платежен ордер", ex);
        }
    }

    /// <summary>
    /// Sends the selected payment record to the printer named in settings. Any failure from the
    /// print service is shown through ShowError.
    /// </summary>
    private void PrintSelectedPayment()
    {
        var payment = SelectedPayment();

        if (payment is null)
        {
            MessageBox.Show("Изберете платежен запис за печат.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PrintPaymentRecord(payment, _settings.DefaultPrinterName);
            SetStatus($"Изпратен към принтер платежен ордер {payment.Number}.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен печат на платежен ордер", ex);
        }
    }
    /// <summary>
    /// Exports every payment in _payments with no period filter, unlike the cashbook commands,
    /// which ask for a date range first.
    /// </summary>
    private void ExportPaymentsCsv()
    {
        if (_payments.Count == 0)
        {
            MessageBox.Show("Няма плащания за експорт.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // The default name carries the current time down to the minute, so two exports made within
        // the same minute propose the same file name.
        using var dialog = new SaveFileDialog
        {
            Title = "Експорт на плащания",
            Filter = "CSV файл (*.csv)|*.csv",
            FileName = $"payments-{DateTime.Now:yyyyMMdd-HHmm}.csv",
            AddExtension = true,
            DefaultExt = "csv"
        };

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            _csvExportService.ExportPayments(_payments, dialog.FileName);
            SetStatus("Експортирани плащания: " + dialog.FileName);
        }
        catch (Exception ex)
        {
            ShowError("Грешка при CSV експорт на плащания", ex);
        }
    }

    /// <summary>
    /// Shared by the cashbook preview, print and export commands, so each of them asks for its own
    /// period. Null means abort. Only the empty-payments case shows a message, while a cancelled
    /// period dialog returns null silently.
    /// </summary>
    private CashbookReport? CreateCashbookReportFromDialog()
    {
        if (_payments.Count == 0)
        {
            MessageBox.Show("Няма плащания за касова книга.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return null;
        }

        using var dialog = new CashbookPeriodDialog(
            "Период за касова книга",
            "Отчетът включва плащания с дата в избрания период включително.");

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return null;
        }

        // The full payment list and the chosen dates go to the report service. The dialog hint
        // promises an inclusive period, and applying it is left to Create.
        return _cashbookReportService.Create(_payments, dialog.FromDate, dialog.ToDate);
    }

    /// <summary>
    /// Builds a cashbook report for a chosen period and previews it on screen. The period label in
    /// the status text comes from the report itself.
    /// </summary>
    private void PreviewCashbookReport()
    {
        var report = CreateCashbookReportFromDialog();

        if (report is null)
        {
            return;
        }

        try
        {
            _printService.PreviewCashbookReport(report);
            SetStatus($"Отворен преглед на касова книга за {report.PeriodLabel}.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен преглед на касова книга", ex);
        }
    }

    /// <summary>
    /// Same as the preview above, but the report goes to the default printer from settings.
    /// </summary>
    private void PrintCashbookReport()
    {
        var report = CreateCashbookReportFromDialog();

        if (report is null)
        {
            return;
        }

        try
        {
            _printService.PrintCashbookReport(report, _settings.DefaultPrinterName);
            SetStatus($"Касова книга за {report.PeriodLabel} е изпратена към принтер.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен печат на касова книга", ex);
        }
    }

    /// <summary>
    /// The report is built before the save dialog opens, so cancelling the save throws away a
    /// report that was already computed. The suggested file name uses the report's own FromDate and
    /// ToDate.
    /// </summary>
    private void ExportCashbookReportCsv()
    {
        var report = CreateCashbookReportFromDialog();

        if (report is null)
        {
            return;
        }

        using var dialog = new SaveFileDialog
        {
            Title = "Експорт на касова книга",
            Filter = "CSV файл (*.csv)|*.csv",
            FileName = $"cashbook-{report.FromDate:yyyyMMdd}-{report.ToDate:yyyyMMdd}.csv",
            AddExtension = true,
            DefaultExt = "csv"
        };

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            _csvExportService.ExportCashbookReport(report, dialog.FileName);
            SetStatus("Експортирана касова книга: " + dialog.FileName);
        }
        catch (Exception ex)
        {
            ShowError("Грешка при CSV експорт на касова книга", ex);
        }
    }
    /// <summary>
    /// Recalculates the payment status of every billing document from all payments and redraws the
    /// billing grid. It does not save anything, so callers that need the new statuses kept must
    /// call SaveBillingDocuments afterwards, as the payment command does.
    /// </summary>
    private void RefreshBillingPaymentStatuses()
    {
        _paymentService.RefreshBillingPaymentStatuses(_billingDocuments, _payments);
        _billingGrid.Refresh();
        SetStatus("Статусите на фактурите по плащания са обновени.");
    }


    /// <summary>
    /// SelectedIncomingControlWithDocument returns a nullable pair of control and receipt document.
    /// When it is null this method returns without showing a message of its own.
    /// </summary>
    private void PrintSelectedIncomingControl()
    {
        var selection = SelectedIncomingControlWithDocument();
        if (selection is null)
        {
            return;
        }

        try
        {
            _printService.PrintIncomingControl(selection.Value.Control, selection.Value.Document, _settings.DefaultPrinterName);
            SetStatus("Изпратен входящ контрол към принтер: " + selection.Value.Control.DocumentNumber);
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен печат на входящ контрол", ex);
        }
    }

    private void PreviewSelectedIncomingControl()
    {
        var selection = SelectedIncomingControlWithDocument();
        if (selection is null)
        {
            return;
        }

        try
        {
            _printService.PreviewIncomingControl(selection.Value.Control, selection.Value.Document);
            SetStatus("Отворен преглед на входящ контрол: " + selection.Value.Control.DocumentNumber);
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен преглед на входящ контрол", ex);
        }
    }


    /// <summary>
    /// Prints the whole _stockBatches list under a fixed title. No selection is needed and no
    /// empty-list check is made before calling the service.
    /// </summary>
    private void PrintBatchSheet()
    {
        try
        {
            _printService.PrintBatchSheet(_stockBatches, "Партиден лист", _settings.DefaultPrinterName);
            SetStatus("Партидният лист е изпратен към принтер.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен печат на партиден лист", ex);
        }
    }

    /// <summary>
    /// Preview counterpart of PrintBatchSheet, using the same list and the same title.
    /// </summary>
    private void PreviewBatchSheet()
    {
        try
        {
            _printService.PreviewBatchSheet(_stockBatches, "Партиден лист");
            SetStatus("Отворен преглед на партиден лист.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен преглед на партиден лист", ex);
        }
    }


    /// <summary>
    /// Previews a label for the item selected in the stock grid. The item's Name is used in the
    /// status text.
    /// </summary>
    private void PreviewSelectedStockLabel()
    {
        var item = SelectedStockItem();

        if (item is null)
        {
            MessageBox.Show("Изберете складов артикул.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PreviewStockLabel(item);
            SetStatus($"Отворен преглед на етикет за {item.Name}.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен преглед на етикет", ex);
        }
    }

    /// <summary>
    /// Prints a label for the selected stock item on the default printer from settings.
    /// </summary>
    private void PrintSelectedStockLabel()
    {
        var item = SelectedStockItem();

        if (item is null)
        {
            MessageBox.Show("Изберете складов артикул.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PrintStockLabel(item, _settings.DefaultPrinterName);
            SetStatus($"Етикетът за {item.Name} е изпратен към принтер.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен печат на етикет", ex);
        }
    }

    /// <summary>
    /// Previews a label for the selected batch. The batch's ProductName is shown in the status
    /// text.
    /// </summary>
    private void PreviewSelectedBatchLabel()
    {
        var batch = SelectedBatch();

        if (batch is null)
        {
            MessageBox.Show("Изберете партида.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PreviewBatchLabel(batch);
            SetStatus($"Отворен преглед на партиден етикет за {batch.ProductName}.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен преглед на партиден етикет", ex);
        }
    }

    /// <summary>
    /// Prints a label for the selected batch on the default printer.
    /// </summary>
    private void PrintSelectedBatchLabel()
    {
        var batch = SelectedBatch();

        if (batch is null)
        {
            MessageBox.Show("Изберете партида.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PrintBatchLabel(batch, _settings.DefaultPrinterName);
            SetStatus($"Партидният етикет за {batch.ProductName} е изпратен към принтер.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен печат на партиден етикет", ex);
        }
    }

    /// <summary>
    /// Hands the selected inventory or scrap document to the shared FinalizeDocument routine, then
    /// reloads the inventory document list so the grid shows any status change.
    /// </summary>
    private void FinalizeSelectedInventoryDocument()
    {
        var document = SelectedInventoryDocument();

        if (document is null)
        {
            MessageBox.Show("Изберете ревизионен документ или документ за брак.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        FinalizeDocument(document);
        RefreshInventoryDocuments();
    }

    /// <summary>
    /// Same flow as finalizing, but through CancelDocument, with the inventory list refreshed
    /// afterwards.
    /// </summary>
    private void CancelSelectedInventoryDocument()
    {
        var document = SelectedInventoryDocument();

        if (document is null)
        {
            MessageBox.Show("Изберете ревизионен документ или документ за брак.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        CancelDocument(document);
        RefreshInventoryDocuments();
    }

    /// <summary>
    /// Prints the selected inventory or scrap document through the generic warehouse document
    /// printer.
    /// </summary>
    private void PrintSelectedInventoryDocument()
    {
        var document = SelectedInventoryDocument();

        if (document is null)
        {
            MessageBox.Show("Изберете ревизионен документ или документ за брак за печат.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PrintWarehouseDocument(document, _settings.DefaultPrinterName);
            SetStatus($"Изпратен документ към принтер: {document.Number}");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен печат на ревизия/брак", ex);
        }
    }

    private void PreviewSelectedInventoryDocument()
    {
        var document = SelectedInventoryDocument();

        if (document is null)
        {
            MessageBox.Show("Изберете ревизионен документ или документ за брак за преглед.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PreviewWarehouseDocument(document);
            SetStatus($"Отворен преглед на документ: {document.Number}");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен преглед на ревизия/брак", ex);
        }
    }
    /// <summary>
    /// CSV export is allowed only for inventory count documents. Other types on the same tab are
    /// turned away after selection. SafeFileName turns the document number into the base of the
    /// suggested file name.
    /// </summary>
    private void ExportSelectedInventoryDocumentCsv()
    {
        var document = SelectedInventoryDocument();

        if (document is null)
        {
            MessageBox.Show("Изберете ревизионен документ за CSV експорт.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (document.Type != WarehouseDocumentType.InventoryCount)
        {
            MessageBox.Show("CSV експортът е наличен за ревизионни протоколи.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new SaveFileDialog
        {
            Title = "Експорт на ревизионен протокол",
            Filter = "CSV файл (*.csv)|*.csv",
            FileName = SafeFileName(document.Number) + "-revision.csv",
            AddExtension = true,
            DefaultExt = "csv"
        };

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            _csvExportService.ExportInventoryCount(document, dialog.FileName);
            SetStatus("Експортиран ревизионен протокол: " + dialog.FileName);
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен CSV експорт на ревизионен протокол", ex);
        }
    }

    /// <summary>
    /// Exports every stock movement in memory, with a timestamped default file name and no
    /// filtering.
    /// </summary>
    private void ExportStockMovementsCsv()
    {
        if (_stockMovements.Count == 0)
        {
            MessageBox.Show("Няма складови движения за експорт.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new SaveFileDialog
        {
            Title = "Експорт на складови движения",
            Filter = "CSV файл (*.csv)|*.csv",
            FileName = $"warehouse-movements-{DateTime.Now:yyyyMMdd-HHmm}.csv",
            AddExtension = true,
            DefaultExt = "csv"
        };

        if (dialog.ShowDialog() != DialogResult.OK)
        {
            return;
        }

        try
        {
            _csvExportService.ExportStockMovements(_stockMovements, dialog.FileName);
            SetStatus("Експортирани складови движения: " + dialog.FileName);
        }
        catch (Exception ex)
        {
            ShowError("Грешка при CSV експорт на движения", ex);
        }
    }

    /// <summary>
    /// Manual batch choice is allowed only for expedition documents still in Draft. The dialog
    /// works directly on the document and the batch list and reports edits through Changed, so its
    /// DialogResult is ignored.
    /// </summary>
    private void SelectBatchForSelectedDocument()
    {
        var document = SelectedDocument();

        if (document is null)
        {
            MessageBox.Show("Изберете експедиционен документ.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (document.Type != WarehouseDocumentType.Expedition)
        {
            MessageBox.Show("Ръчен избор на партида се прави за експедиционни документи.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (document.Status != WarehouseDocumentStatus.Draft)
        {
            MessageBox.Show("Партида може да се избира само преди финализиране на документа.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new BatchSelectionDialog(document, _stockBatches);
        dialog.ShowDialog(this);
        if (!dialog.Changed)
        {
            return;
        }

        // Saving happens only when the dialog reports a change, so closing it untouched writes
        // nothing.
        SaveDocuments();
        _documentsGrid.Refresh();
        SetStatus($"Изборът на партиди е запазен за документ {document.Number}.");
    }

    /// <summary>
    /// Picking is allowed for any expedition document that is not cancelled, including finalized
    /// ones, and it needs at least one line.
    /// </summary>
    private void PickSelectedDocument()
    {
        var document = SelectedDocument();

        if (document is null)
        {
            MessageBox.Show("Изберете експедиционен документ за комплектоване.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (document.Type != WarehouseDocumentType.Expedition)
        {
            MessageBox.Show("Комплектоване се прави само по експедиционни документи.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (document.Status == WarehouseDocumentStatus.Cancelled)
        {
            MessageBox.Show("Анулиран документ не може да се комплектова.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (document.Lines.Count == 0)
        {
            MessageBox.Show("Документът няма редове за комплектоване.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new PickingDialog(document);

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // Each confirmed picking appends a timestamped note to the document, so repeated pickings
        // leave a trail in Note before the documents are saved.
        document.Note = AppendDocumentNote(document.Note, $"Комплектоването е обновено на {DateTime.Now:yyyy-MM-dd HH:mm}.");
        SaveDocuments();
        _documentsGrid.Refresh();
        SetStatus($"Комплектоването е запазено за документ {document.Number}.");
    }

    /// <summary>
    /// Opens or creates the incoming control record for the selected stock receipt document and
    /// saves it when the dialog is confirmed.
    /// </summary>
    private void EditIncomingControlForSelectedDocument()
    {
        var document = SelectedDocument();

        if (document is null)
        {
            MessageBox.Show("Изберете входяща стокова разписка от таб Документи.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (document.Type != WarehouseDocumentType.StockReceipt)
        {
            MessageBox.Show("Входящ контрол се прави към входяща стокова разписка.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Controls are matched by DocumentId. If several exist for one document, only the first
        // found is edited.
        var existing = _incomingControls.FirstOrDefault(item => item.DocumentId == document.Id);
        var isNew = existing is null;
        // A new control is seeded with the document's id, number and partner and the current time,
        // but is not yet placed in any list.
        var control = existing is null
            ? new WarehouseIncomingControl
            {
                DocumentId = document.Id,
                DocumentNumber = document.Number,
                PartnerName = document.PartnerName,
                CheckedAt = DateTime.Now
            }
            : existing;

        using var dialog = new IncomingControlDialog(document, control);

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // The new control is added only after OK, so cancelling the dialog for a new control
        // leaves no record behind.
        if (isNew)
        {
            _incomingControls.Add(control);
        }

        SaveIncomingControls();
        _incomingControlsGrid.Refresh();
        SetStatus($"Входящият контрол е запазен за документ {document.Number}.");
    }

    /// <summary>
    /// Creates a stock receipt document for the selected item from the quantity, price, partner and
    /// batch data entered in the dialog.
    /// </summary>
    private void CreateStockReceiptForSelectedItem()
    {
        var item = SelectedStockItem();

        if (item is null)
        {
            MessageBox.Show("Изберете артикул от склада.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // The price field is pre-filled with the item's LastKnownPrice. The receipt passes false
        // as the last argument, and the correction command below passes true.
        using var dialog = new StockOperationDialog(
            "Вход стока",
            item.Name,
            "Доставчик / основание",
            item.LastKnownPrice,
            false);

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // The built document goes to AddDocumentAndOptionallyFinalize together with the status
        // text to show.
        var document = _documentFactory.CreateStockReceipt(item, dialog.Quantity, dialog.UnitPrice, dialog.PartnerOrReason, dialog.BatchNumber, dialog.ExpiryDate, dialog.OriginCountry);
        AddDocumentAndOptionallyFinalize(document, "Входящата стокова разписка е създадена.");
    }

    private void CreateStockCorrectionForSelectedItem()
    {
        var item = SelectedStockItem();

        if (item is null)
        {
            MessageBox.Show("Изберете артикул от склада.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new StockOperationDialog(
            "Складова корекция",
            item.Name,
            "Причина",
            item.LastKnownPrice,
            true);

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // A zero correction is rejected only after the dialog has closed, so the user must open it
        // again to retry.
        if (dialog.Quantity == 0m)
        {
            MessageBox.Show("Корекцията не може да бъде 0.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var document = _documentFactory.CreateStockCorrection(item, dialog.Quantity, dialog.UnitPrice, dialog.PartnerOrReason, dialog.BatchNumber, dialog.ExpiryDate, dialog.OriginCountry);
        AddDocumentAndOptionallyFinalize(document, "Складовата корекция е създадена.");
    }

    /// <summary>
    /// Creates one inventory count document covering all counted items whose quantity differs from
    /// the stock record.
    /// </summary>
    private void CreateBulkInventoryCount()
    {
        if (_stockItems.Count == 0)
        {
            MessageBox.Show("Няма артикули в склада за ревизия.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new InventoryCountDialog(_stockItems);

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // Only rows that the dialog reports as changed enter the document. With no differences, no
        // document is created.
        var changedRows = dialog.ChangedRows;
        if (changedRows.Count == 0)
        {
            MessageBox.Show("Няма редове с разлика. Ревизионен протокол не е нужен.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var document = _documentFactory.CreateInventoryCount(changedRows, dialog.GeneralReason, CurrentOperatorLabel());
        AddDocumentAndOptionallyFinalize(document, $"Масовата ревизия е създадена с {changedRows.Count} реда.");
        // The inventory document list is reloaded so the new count document appears on its tab.
        RefreshInventoryDocuments();
    }
}

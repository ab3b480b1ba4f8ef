/*
 * Runs the main window's commands for stock counts, scrapping, replenishment requests and syncing
 * with soltaTia. The count and scrap commands gather figures from a dialog and build a document
 * through _documentFactory only when something differs. They then hand that document to
 * AddDocumentAndOptionallyFinalize, which appends it, saves it and offers to finalize it. The
 * replenishment commands act on the request selected in the grid: they change its status, link it
 * to a stock receipt, preview, print or export it, and persist changes with
 * SaveReplenishmentRequests. The sync methods save local state first, then push or pull through
 * _apiClient, and record a last-sync time in _settings only after the call returns.
 */
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Forms;

public sealed partial class MainForm : Form
{
    /// <summary>
    /// Counts every batch that still has stock or a reservation. A batch with Quantity 0 and
    /// ReservedQuantity 2 is kept, and only a batch that is zero on both is left out of the dialog.
    /// </summary>
    private void CreateBatchInventoryCount()
    {
        var sourceItems = _stockBatches
            .Where(batch => batch.Quantity != 0 || batch.ReservedQuantity != 0)
            .ToList();
        if (sourceItems.Count == 0)
        {
            MessageBox.Show("Няма партиди за ревизия.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new InventoryCountDialog(sourceItems);
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // ChangedRows holds only the rows whose counted figure differs from the system figure.
        // When it is empty no protocol is created, so an unchanged count never produces an empty
        // document.
        var changedRows = dialog.ChangedRows;
        if (changedRows.Count == 0)
        {
            MessageBox.Show("Няма партиди с разлика. Ревизионен протокол не е нужен.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // The general reason is passed as entered, even when blank. The quick-scan variants swap a
        // blank reason for a default text.
        var document = _documentFactory.CreateInventoryCount(changedRows, dialog.GeneralReason, CurrentOperatorLabel());
        AddDocumentAndOptionallyFinalize(document, $"Ревизията по партиди е създадена с {changedRows.Count} реда.");
        // Runs after the finalize prompt, so the inventory view reflects the document whether or
        // not it was finalized.
        RefreshInventoryDocuments();
    }

    /// <summary>
    /// Unlike the batch variants, this scans over the full item list without filtering out zero
    /// stock. It only refuses to open when there are no items at all.
    /// </summary>
    private void CreateQuickScanInventoryCount()
    {
        if (_stockItems.Count == 0)
        {
            MessageBox.Show("Няма артикули в склада за ревизия.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new InventoryScanCountDialog(_stockItems);
        if (dialog.ShowDialog() != DialogResult.OK)
        {
            return;
        }

        var changedRows = dialog.ChangedRows;
        if (changedRows.Count == 0)
        {
            MessageBox.Show("Няма редове с разлика.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // A blank or whitespace-only reason from the dialog is replaced by a fixed quick-scan
        // label, so the document always carries some reason text.
        var document = _documentFactory.CreateInventoryCount(
            changedRows,
            string.IsNullOrWhiteSpace(dialog.GeneralReason) ? "Бърза ревизия със скенер" : dialog.GeneralReason,
            CurrentOperatorLabel());
        AddDocumentAndOptionallyFinalize(document, $"Бързата ревизия със скенер е създадена с {changedRows.Count} реда.");
        RefreshInventoryDocuments();
    }

    /// <summary>
    /// Uses the same nonzero quantity-or-reservation filter as CreateBatchInventoryCount, but
    /// collects counts through the scanner dialog instead of the editable count dialog.
    /// </summary>
    private void CreateQuickScanBatchInventoryCount()
    {
        var sourceItems = _stockBatches
            .Where(batch => batch.Quantity != 0 || batch.ReservedQuantity != 0)
            .ToList();
        if (sourceItems.Count == 0)
        {
            MessageBox.Show("Няма партиди за ревизия.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new InventoryScanCountDialog(sourceItems);
        if (dialog.ShowDialog() != DialogResult.OK)
        {
            return;
        }

        var changedRows = dialog.ChangedRows;
        if (changedRows.Count == 0)
        {
            MessageBox.Show("Няма редове с разлика.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var document = _documentFactory.CreateInventoryCount(
            changedRows,
            string.IsNullOrWhiteSpace(dialog.GeneralReason) ? "Бърза партидна ревизия със скенер" : dialog.GeneralReason,
            CurrentOperatorLabel());
        AddDocumentAndOptionallyFinalize(document, $"Бързата партидна ревизия е създадена с {changedRows.Count} реда.");
        RefreshInventoryDocuments();
    }

    /// <summary>
    /// Counts a single item picked in the inventory grid. The dialog header shows the system
    /// quantity to three decimals, matching the comparison below.
    /// </summary>
    private void CreateInventoryCountForSelectedItem()
    {
        var item = SelectedInventoryStockItem();
        if (item is null)
        {
            MessageBox.Show("Изберете артикул за ревизия.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new StockOperationDialog("Ревизия на артикул", $"{item.Name} - системна наличност {item.Quantity:0.###} {item.Unit}", "Основание / бележка", item.LastKnownPrice, false);
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // The difference is rounded to three decimals before it is compared with zero. For
        // example, a count of 10.0004 against a system quantity of 10 gives 0.0004, which rounds
        // to 0 and counts as a match, so no document is made.
        if (Math.Round(dialog.Quantity - item.Quantity, 3) == 0)
        {
            MessageBox.Show("Преброеното количество съвпада със системната наличност. Не е нужен ревизионен документ.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Both the counted and the system quantity go to the factory, along with the price,
        // reason, batch, expiry and origin from the dialog. The factory therefore gets both sides
        // of the difference rather than a precomputed delta.
        var document = _documentFactory.CreateInventoryCount(
            item,
            dialog.Quantity,
            item.Quantity,
            dialog.UnitPrice,
            dialog.PartnerOrReason,
            dialog.BatchNumber,
            dialog.ExpiryDate,
            dialog.OriginCountry,
            CurrentOperatorLabel());
        AddDocumentAndOptionallyFinalize(document, "Ревизионният документ е създаден.");
        RefreshInventoryDocuments();
    }

    private void CreateScrapForSelectedItem()
    {
        var item = SelectedInventoryStockItem();
        if (item is null)
        {
            MessageBox.Show("Изберете артикул за бракуване.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new StockOperationDialog("Брак на артикул", $"{item.Name} - налично {item.Quantity:0.###} {item.Unit}", "Причина за брак", item.LastKnownPrice, false);
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // A zero or negative scrap quantity is rejected here, before any document is built.
        if (dialog.Quantity <= 0)
        {
            MessageBox.Show("Количеството за брак трябва да е по-голямо от 0.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var document = _documentFactory.CreateScrap(
            item,
            dialog.Quantity,
            dialog.UnitPrice,
            dialog.PartnerOrReason,
            dialog.BatchNumber,
            dialog.ExpiryDate,
            dialog.OriginCountry,
            CurrentOperatorLabel());
        AddDocumentAndOptionallyFinalize(document, "Документът за брак е създаден.");
        RefreshInventoryDocuments();
    }

    /// <summary>
    /// Only items with a positive MinimumQuantity take part, so a minimum of 0 means the item is
    /// not tracked. The test uses AvailableQuantity, so with a minimum of 5, an available quantity
    /// of 4 is listed and 5 is not.
    /// </summary>
    private void ShowLowStockItems()
    {
        var lowItems = _stockItems
            .Where(item => item.MinimumQuantity > 0 && item.AvailableQuantity < item.MinimumQuantity)
            .OrderBy(item => item.Name)
            .ToList();
        if (lowItems.Count == 0)
        {
            MessageBox.Show("Няма артикули под минималното количество.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // At most 30 items, sorted by name, are shown in the message box. With 45 low items the
        // box lists 30 lines plus a trailer saying 15 more remain.
        var body = string.Join(
            Environment.NewLine,
            lowItems.Take(30).Select(item => $"{item.Name}: налично {item.AvailableQuantity} {item.Unit}, минимум {item.MinimumQuantity} {item.Unit}"));
        if (lowItems.Count > 30)
        {
            body += $"{Environment.NewLine}... и още {lowItems.Count - 30} артикула.";
        }

        MessageBox.Show(body, "Артикули под минимум", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    /// <summary>
    /// A null result from PromptForRequiredText means the user cancelled, and nothing is created.
    /// The service receives the current stock, the existing requests and the supplier, with a
    /// needed date of tomorrow.
    /// </summary>
    private void CreateReplenishmentFromLowStock()
    {
        var supplier = PromptForRequiredText("Заявка за доставка", "Доставчик:");
        if (supplier is null)
        {
            return;
        }

        try
        {
            var request = _replenishmentRequestService.CreateFromLowStock(
                _stockItems,
                _replenishmentRequests,
                supplier,
                DateTime.Today.AddDays(1));
            // The request is appended and saved only if the service returned without throwing. On
            // an exception the list stays unchanged and the error is shown.
            _replenishmentRequests.Add(request);
            SaveReplenishmentRequests();
            SetStatus($"Създадена заявка {request.Number} с {request.Lines.Count} реда.");
        }
        catch (Exception ex)
        {
            ShowError("Грешка при създаване на заявка", ex);
        }
    }

    private void MarkSelectedReplenishmentSent()
    {
        var request = SelectedReplenishment();
        if (request is null)
        {
            MessageBox.Show("Изберете заявка.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // A request that is already Received cannot move back to Sent. Every other status,
        // including Sent, may be set to Sent again.
        if (request.Status == ReplenishmentRequestStatus.Received)
        {
            MessageBox.Show("Получена заявка не може да се маркира като изпратена.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        request.Status = ReplenishmentRequestStatus.Sent;
        // ??= keeps the time of the first send, so marking a request sent a second time does not
        // move SentAt.
        request.SentAt ??= DateTime.Now;
        SaveReplenishmentRequests();
        _replenishmentGrid.Refresh();
        SetStatus($"Заявка {request.Number} е маркирана като изпратена.");
    }

    private void MarkSelectedReplenishmentReceived()
    {
        var request = SelectedReplenishment();
        if (request is null)
        {
            MessageBox.Show("Изберете заявка.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // No status guard applies here, so any request can be marked Received. ReceivedAt, like
        // SentAt, keeps its first value.
        request.Status = ReplenishmentRequestStatus.Received;
        request.ReceivedAt ??= DateTime.Now;
        SaveReplenishmentRequests();
        _replenishmentGrid.Refresh();
        SetStatus($"Заявка {request.Number} е маркирана като получена.");
    }

    private void CreateStockReceiptFromSelectedReplenishment()
    {
        var request = SelectedReplenishment();
        if (request is null)
        {
            MessageBox.Show("Изберете заявка.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // A non-blank SourceWarehouseDocumentId means a receipt was already made from this
        // request. This guard keeps a second receipt from being created for it.
        if (!string.IsNullOrWhiteSpace(request.SourceWarehouseDocumentId))
        {
            MessageBox.Show("За тази заявка вече има входяща стокова разписка.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            var document = _replenishmentRequestService.CreateStockReceiptFromRequest(request);
            _documents.Add(document);
            // The link is written onto the request before both stores are saved, so the saved
            // documents and requests agree. If the service throws, no document is added and the
            // request keeps no link.
            request.SourceWarehouseDocumentId = document.Id;
            request.SourceWarehouseDocumentNumber = document.Number;
            SaveDocuments();
            SaveReplenishmentRequests();
            _documentsGrid.Refresh();
            _replenishmentGrid.Refresh();
            SetStatus($"Създадена входяща стокова разписка {document.Number} от заявка {request.Number}.");
        }
        catch (Exception ex)
        {
            ShowError("Грешка при вход стока от заявка", ex);
        }
    }

    private void PreviewSelectedReplenishment()
    {
        var request = SelectedReplenishment();
        if (request is null)
        {
            MessageBox.Show("Изберете заявка.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PreviewReplenishmentRequest(request);
            SetStatus($"Отворен преглед на заявка {request.Number}.");
        }
        catch (Exception ex)
        {
            ShowError("Грешка при преглед на заявка", ex);
        }
    }

    private void PrintSelectedReplenishment()
    {
        var request = SelectedReplenishment();
        if (request is null)
        {
            MessageBox.Show("Изберете заявка.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            // Sends the request to the printer named in _settings.DefaultPrinterName.
            _printService.PrintReplenishmentRequest(request, _settings.DefaultPrinterName);
            SetStatus($"Заявка {request.Number} е изпратена към принтер.");
        }
        catch (Exception ex)
        {
            ShowError("Грешка при печат на заявка", ex);
        }
    }

    private void ExportSelectedReplenishmentCsv()
    {
        var request = SelectedReplenishment();
        if (request is null)
        {
            MessageBox.Show("Изберете заявка.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // The suggested file name is built from the request number, for example R-12 becomes
        // R-12-replenishment.csv. Cancelling the dialog returns before anything is written.
        using var dialog = new SaveFileDialog
        {
            Title = "Запазване на CSV заявка за доставка",
            Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
            FileName = request.Number + "-replenishment.csv"
        };
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            _csvExportService.ExportReplenishmentRequest(request, dialog.FileName);
            SetStatus($"CSV заявката {request.Number} е записана.");
        }
        catch (Exception ex)
        {
            ShowError("Грешка при CSV експорт на заявка", ex);
        }
    }

    /// <summary>
    /// Passing confirm = false skips the yes/no prompt. The empty-list message still appears either
    /// way.
    /// </summary>
    private async Task PushReplenishmentRequestsAsync(bool confirm = true)
    {
        if (_replenishmentRequests.Count == 0)
        {
            MessageBox.Show("Няма локални заявки за доставка за качване към soltaTia.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (confirm && MessageBox.Show(
                "Ще кача локалните заявки за доставка към soltaTia. Съществуващи заявки ще бъдат обновени по локален external ID. Да продължа ли?",
                "Качване на заявки за доставка",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }

        try
        {
            // The settings from the controls and the local requests are saved before the upload.
            // The sync time is set and stored only after the awaited push returns, so a failed
            // push leaves the previous timestamp in place.
            SaveSettingsFromControls();
            SaveReplenishmentRequests();
            var response = await _apiClient.PushReplenishmentRequestsAsync(_replenishmentRequests);
            _settings.LastReplenishmentRequestSyncAt = DateTime.Now;
            _store.SaveSettings(_settings);
            // The created and updated counts come from the API response meta.
            SetStatus($"Качени заявки за доставка към soltaTia. Нови: {response.Meta.Created}, обновени: {response.Meta.Updated}. Последна синхронизация: {_settings.LastReplenishmentRequestSyncAt:dd.MM.yyyy HH:mm}.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешно качване на заявки за доставка към soltaTia", ex);
        }
    }

    private async Task PushBillingDocumentsAsync(bool confirm = true)
    {
        if (_billingDocuments.Count == 0)
        {
            MessageBox.Show("Няма локални фактурни документи за качване към soltaTia.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (confirm && MessageBox.Show(
                "Ще кача локалните фактури, дебитни и кредитни известия към soltaTia. Съществуващи документи ще бъдат обновени по локален external ID. Да продължа ли?",
                "Качване на фактурни документи",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }

        try
        {
            SaveSettingsFromControls();
            // Payment statuses are recalculated before the billing documents are saved and pushed,
            // so both the file and the upload carry the refreshed statuses.
            RefreshBillingPaymentStatuses();
            SaveBillingDocuments();
            var response = await _apiClient.PushBillingDocumentsAsync(_billingDocuments);
            _settings.LastBillingDocumentSyncAt = DateTime.Now;
            _store.SaveSettings(_settings);
            SetStatus($"Качени фактурни документи към soltaTia. Нови: {response.Meta.Created}, обновени: {response.Meta.Updated}. Последна синхронизация: {_settings.LastBillingDocumentSyncAt:dd.MM.yyyy HH:mm}.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешно качване на фактурни документи към soltaTia", ex);
        }
    }

    private async Task PushWarehouseDocumentsAsync(bool confirm = true)
    {
        if (_documents.Count == 0)
        {
            MessageBox.Show("Няма локални складови документи за качване към soltaTia.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (confirm && MessageBox.Show(
                "Ще кача локалните складови документи към soltaTia. Съществуващи документи ще бъдат обновени по локален external ID. Да продължа ли?",
                "Качване на складови документи",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }

        try
        {
            SaveSettingsFromControls();
            SaveDocuments();
            // Uploads the whole local document list, not only new or changed documents.
            var response = await _apiClient.PushWarehouseDocumentsAsync(_documents);
            _settings.LastWarehouseDocumentSyncAt = DateTime.Now;
            _store.SaveSettings(_settings);
            SetStatus($"Качени складови документи към soltaTia. Нови: {response.Meta.Created}, обновени: {response.Meta.Updated}. Последна синхронизация: {_settings.LastWarehouseDocumentSyncAt:dd.MM.yyyy HH:mm}.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешно качване на складови документи към soltaTia", ex);
        }
    }

    private async Task PullPaymentRecordsAsync(bool confirm = true)
    {
        // The replace prompt appears only when confirm is true and there are local payments to
        // lose. With an empty local list the pull runs without asking.
        if (confirm && _payments.Count > 0 && MessageBox.Show(
                "Ще заменя локалния списък с плащания с данните от soltaTia. Да продължа ли?",
                "Изтегляне на плащания",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }

        try
        {
            SaveSettingsFromControls();
            var records = await _apiClient.PullPaymentRecordsAsync();
            // The local list is cleared only after the fetch has succeeded. A failed request
            // throws before this point and leaves the existing payments untouched.
            _payments.Clear();
            foreach (var record in records)
            {
                _payments.Add(record);
            }

            _store.SavePayments(_payments);
            // Payments have changed, so billing statuses are recalculated from the new list right
            // after saving it.
            RefreshBillingPaymentStatuses();
            _settings.LastPaymentRecordSyncAt = DateTime.Now;
            _store.SaveSettings(_settings);
            RefreshShellMetrics();
            SetStatus($"Изтеглени плащания от soltaTia: {_payments.Count}. Последна синхронизация: {_settings.LastPaymentRecordSyncAt:dd.MM.yyyy HH:mm}.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешно изтегляне на плащания от soltaTia", ex);
        }
    }

    private async Task PushPaymentRecordsAsync(bool confirm = true)
    {
        if (_payments.Count == 0)
        {
            MessageBox.Show("Няма локални плащания за качване към soltaTia.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (confirm && MessageBox.Show(
                "Ще кача локалните плащания към soltaTia. Съществуващи плащания ще бъдат обновени по локален external ID. Това не изпълнява реална фискална интеграция. Да продължа ли?",
                "Качване на плащания",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }

        try
        {
            SaveSettingsFromControls();
            SavePayments();
            var response = await _apiClient.PushPaymentRecordsAsync(_payments);
            // Push and pull share LastPaymentRecordSyncAt, so the shown time reflects whichever
            // payment sync ran last.
            _settings.LastPaymentRecordSyncAt = DateTime.Now;
            _store.SaveSettings(_settings);
            RefreshShellMetrics();
            SetStatus($"Качени плащания към soltaTia. Нови: {response.Meta.Created}, обновени: {response.Meta.Updated}. Последна синхронизация: {_settings.LastPaymentRecordSyncAt:dd.MM.yyyy HH:mm}.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешно качване на плащания към soltaTia", ex);
        }
    }

    private void ShowExpiringBatches()
    {
        // Lists batches with stock available that expire on or before today plus 7 days. This
        // includes batches whose expiry is already past, and batches without an expiry date are
        // excluded. The list is sorted by earliest expiry, then by product name.
        var rows = _stockBatches
            .Where(batch => batch.AvailableQuantity > 0 && batch.ExpiryDate is not null && batch.ExpiryDate.Value.Date <= DateTime.Today.AddDays(7))
            .OrderBy(batch => batch.ExpiryDate)
            .ThenBy(batch => batch.ProductName)
            .ToList();
        if (rows.Count == 0)
        {
            MessageBox.Show("Няма активни партиди, които изтичат в следващите 7 дни.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // The same 30-line cap as the low-stock report applies. Any batches beyond it are
        // summarised as a count.
        var body = string.Join(
            Environment.NewLine,
            rows.Take(30).Select(batch => $"{batch.ProductName} / {batch.BatchNumber}: {batch.AvailableQuantity} {batch.Unit}, срок {batch.ExpiryDate:dd.MM.yyyy}"));
        if (rows.Count > 30)
        {
            body += $"{Environment.NewLine}... и още {rows.Count - 30} партиди.";
        }

        MessageBox.Show(body, "Изтичащи партиди", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    /// <summary>
    /// The document is added, saved and shown in the grid before the question is asked. Answering
    /// No therefore still leaves it stored, unfinalized.
    /// </summary>
    private void AddDocumentAndOptionallyFinalize(WarehouseDocument document, string statusMessage)
    {
        _documents.Add(document);
        SaveDocuments();
        _documentsGrid.Refresh();
        if (MessageBox.Show("Да финализирам ли документа веднага и да приложа складовото движение?", "soltaTia Warehouse", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
        {
            // On Yes, FinalizeDocument runs, and the creation status message passed in is not
            // shown. It appears only on the No branch.
            FinalizeDocument(document);
        }
        else
        {
            SetStatus($"{statusMessage} Документ: {document.Number}");
        }
    }

    /// <summary>
    /// Thin wrapper that resolves the grid selection and hands it to FinalizeDocument, the same
    /// routine used after creating a document.
    /// </summary>
    private void FinalizeSelectedDocument()
    {
        var document = SelectedDocument();
        if (document is null)
        {
            MessageBox.Show("Изберете документ.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        FinalizeDocument(document);
    }

    /// <summary>
    /// Resolves the selected document and passes it to CancelDocument. A missing selection only
    /// shows a prompt.
    /// </summary>
    private void CancelSelectedDocument()
    {
        var document = SelectedDocument();
        if (document is null)
        {
            MessageBox.Show("Изберете документ.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        CancelDocument(document);
    }
}

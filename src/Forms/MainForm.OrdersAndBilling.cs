/*
 * Main-form command handlers for the product catalog, soltaTia orders, warehouse and loading
 * documents, and billing documents. Most handlers follow the same path. They read the grid
 * selection through SelectedOrder, SelectedDocument or SelectedBillingDocument, stop with a
 * message box if a guard fails, hand the work to a service or factory field, then save the changed
 * collection, refresh its grid and report through SetStatus. Handlers that change the shared lists
 * (_products, _orders, _documents, _billingDocuments) or _settings do so in place. Before each API
 * call that needs them, they run SaveSettingsFromControls and, for uploads, SaveProducts. Most
 * service calls sit in a try block so failures reach ShowError instead of escaping the UI event.
 */
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Forms;

public sealed partial class MainForm : Form
{
    /// <summary>
    /// Passes the chosen path and the live _products list to the import service, then reads the
    /// result counts to decide whether anything needs persisting. Errors from the import, the save
    /// or the stock sync all end up in the single catch below.
    /// </summary>
    private void ImportProductCatalogCsv()
    {
        using var dialog = new OpenFileDialog
        {
            Title = "Изберете CSV файл с продуктова номенклатура",
            Filter = "CSV files (*.csv)|*.csv|Text files (*.txt)|*.txt|All files (*.*)|*.*",
            Multiselect = false
        };

        // Cancelling the file dialog ends the command with no import, no save and no status
        // change.
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            var result = _productPriceImportService.ImportCatalogCsv(dialog.FileName, _products);
            // Persisting, resyncing stock and repainting happen only when at least one row was
            // added. A file with only skipped or invalid rows leaves the saved products and stock
            // untouched.
            if (result.CreatedRows > 0)
            {
                SaveProducts();
                SyncStockFromProducts(false);
                _productsGrid.Refresh();
            }

            var message = $"Общо редове: {result.TotalRows}{Environment.NewLine}" +
                          $"Добавени продукти: {result.CreatedRows}{Environment.NewLine}" +
                          $"Прескочени съществуващи: {result.SkippedExistingRows}{Environment.NewLine}" +
                          $"Невалидни редове: {result.InvalidRows}";

            // Only the first 12 issues are appended, which keeps the box a readable size. With 40
            // problem lines, 12 are shown, while the counts above still report the full totals.
            if (result.HasErrors)
            {
                message += Environment.NewLine + Environment.NewLine + "Първи забележки:" + Environment.NewLine +
                           string.Join(Environment.NewLine, result.Issues.Take(12));
            }

            // The icon is Warning when HasErrors is true and Information otherwise, so the same
            // summary text can signal a partly failed import.
            MessageBox.Show(message, "Импорт на продукти", MessageBoxButtons.OK, result.HasErrors ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
            SetStatus($"Импорт продукти CSV: добавени {result.CreatedRows}, прескочени {result.SkippedExistingRows}, невалидни {result.InvalidRows}.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен импорт на продукти", ex);
        }
    }

    /// <summary>
    /// Uploads the whole local product list after a Yes/No confirmation. An empty list is rejected
    /// before the prompt is shown.
    /// </summary>
    private async Task PushProductsAsync()
    {
        if (_products.Count == 0)
        {
            MessageBox.Show("Няма локални продукти за качване към soltaTia.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var confirm = MessageBox.Show("Ще кача текущите локални продукти, цени, SKU и баркодове към soltaTia. Съществуващи продукти ще бъдат обновени по external ID, SKU или баркод. Да продължа ли?", "Качване на продукти към soltaTia", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (confirm != DialogResult.Yes)
        {
            return;
        }

        try
        {
            // Settings from the controls and the current products are saved before the network
            // call, so local edits are stored even if the upload fails.
            SaveSettingsFromControls();
            SaveProducts();
            var response = await _apiClient.PushProductsAsync(_products);
            // The list the server returns replaces the local products. It is then saved again and
            // stock resynced, so local data follows the server's version after a push.
            Replace(_products, response.Data);
            // The sync time is set only once the call has succeeded, because any exception jumps
            // to the catch first. It uses local time.
            _settings.LastProductSyncAt = DateTime.Now;
            SaveProducts();
            SyncStockFromProducts(false);
            SetStatus($"Качени продукти към soltaTia. Нови: {response.Meta.Created}, обновени: {response.Meta.Updated}.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешно качване на продукти към soltaTia", ex);
        }
    }

    /// <summary>
    /// Pulls orders without asking for confirmation, and the returned list replaces the local
    /// orders. The sync time and SaveOrders are reached only if the pull succeeds.
    /// </summary>
    private async Task PullOrdersAsync()
    {
        try
        {
            SaveSettingsFromControls();
            var orders = await _apiClient.PullOrdersAsync();
            Replace(_orders, orders);
            _settings.LastOrderSyncAt = DateTime.Now;
            SaveOrders();
            SetStatus($"Синхронизирани поръчки: {orders.Count}");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешна синхронизация на поръчки", ex);
        }
    }

    /// <summary>
    /// Acknowledges the selected order on soltaTia, then mirrors the same status locally.
    /// </summary>
    private async Task AcknowledgeSelectedOrderAsync()
    {
        var order = SelectedOrder();
        if (order is null)
        {
            MessageBox.Show("Изберете поръчка.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            // The remote call comes first. If it throws, the local WarehouseSyncStatus stays
            // unchanged and nothing is saved, so the two sides do not diverge.
            await _apiClient.AcknowledgeOrderAsync(order, "imported");
            order.WarehouseSyncStatus = "imported";
            SaveOrders();
            _ordersGrid.Refresh();
            SetStatus($"Поръчка {order.OrderNumber} е маркирана като импортирана.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешно маркиране на поръчка", ex);
        }
    }

    /// <summary>
    /// Creates at most one expedition document per order. There is no try block here, so errors
    /// from the factory or SaveDocuments propagate to the caller.
    /// </summary>
    private void CreateDocumentFromSelectedOrder()
    {
        var order = SelectedOrder();
        if (order is null)
        {
            MessageBox.Show("Изберете поръчка.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // A duplicate is matched on SourceOrderId plus the Expedition type. Documents of other
        // types from the same order do not block a new expedition.
        var existingDocument = _documents.FirstOrDefault(document =>
            document.SourceOrderId == order.Id && document.Type == WarehouseDocumentType.Expedition);

        if (existingDocument is not null)
        {
            SetStatus($"За поръчка {order.OrderNumber} вече има документ {existingDocument.Number}.");
            return;
        }

        // The new document is added to _documents and saved at once. Status text is the only
        // feedback here, since the grid is not refreshed explicitly.
        var document = _documentFactory.CreateExpeditionFromOrder(order);
        _documents.Add(document);
        SaveDocuments();
        SetStatus($"Създаден документ {document.Number} от поръчка {order.OrderNumber}.");
    }


    /// <summary>
    /// Prints the order's loading sheet to the printer named in settings, whatever that setting
    /// holds at the moment.
    /// </summary>
    private void PrintSelectedOrder()
    {
        var order = SelectedOrder();
        if (order is null)
        {
            MessageBox.Show("Изберете поръчка за печат.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PrintLoadingSheet(order, _settings.DefaultPrinterName);
            SetStatus($"Изпратено към принтер: {order.OrderNumber}");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен печат", ex);
        }
    }


    /// <summary>
    /// Sends the selected warehouse document to the configured default printer. Printer errors are
    /// shown rather than thrown.
    /// </summary>
    private void PrintSelectedDocument()
    {
        var document = SelectedDocument();
        if (document is null)
        {
            MessageBox.Show("Изберете документ за печат.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PrintWarehouseDocument(document, _settings.DefaultPrinterName);
            SetStatus($"Изпратен документ към принтер: {document.Number}");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен печат на документ", ex);
        }
    }


    /// <summary>
    /// Opens an on-screen preview of the selected document. This path does not use the printer
    /// setting.
    /// </summary>
    private void PreviewSelectedDocument()
    {
        var document = SelectedDocument();
        if (document is null)
        {
            MessageBox.Show("Изберете документ за преглед.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PreviewWarehouseDocument(document);
            SetStatus($"Отворен преглед на документ: {document.Number}");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен преглед на документ", ex);
        }
    }

    /// <summary>
    /// Previews a manifest built from the set that LoadingManifestDocuments returns. An empty set
    /// stops before the print service is called.
    /// </summary>
    private void PreviewLoadingManifest()
    {
        var documents = LoadingManifestDocuments();
        if (documents.Count == 0)
        {
            MessageBox.Show("Няма активни експедиционни документи за товарен лист.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PreviewLoadingManifest(documents);
            SetStatus($"Отворен преглед на товарен лист за {documents.Count} документа.");
        }
        catch (Exception ex)
        {
            ShowError("Грешка при преглед на товарен лист", ex);
        }
    }

    /// <summary>
    /// Checks for documents before opening the save dialog, so the user is never asked for a file
    /// that would receive nothing.
    /// </summary>
    private void ExportLoadingManifestCsv()
    {
        var documents = LoadingManifestDocuments();
        if (documents.Count == 0)
        {
            MessageBox.Show("Няма активни експедиционни документи за CSV товарен лист.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // The suggested name carries a stamp down to the minute. Two exports in the same minute
        // therefore propose the same file name.
        using var dialog = new SaveFileDialog
        {
            Title = "Експорт на товарен лист",
            Filter = "CSV файл (*.csv)|*.csv",
            FileName = $"loading-manifest-{DateTime.Now:yyyyMMdd-HHmm}.csv"
        };

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            _csvExportService.ExportLoadingManifest(documents, dialog.FileName);
            SetStatus($"Експортиран товарен лист: {dialog.FileName}");
        }
        catch (Exception ex)
        {
            ShowError("Грешка при CSV експорт на товарен лист", ex);
        }
    }

    /// <summary>
    /// The selected document only identifies the route. LoadingManifestDocumentsForRoute supplies
    /// the documents that go into the manifest.
    /// </summary>
    private void PreviewSelectedRouteLoadingManifest()
    {
        var selectedDocument = SelectedDocument();
        if (selectedDocument is null)
        {
            MessageBox.Show("Изберете експедиционен документ, за да се определи маршрутът.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var documents = LoadingManifestDocumentsForRoute(selectedDocument);
        if (documents.Count == 0)
        {
            MessageBox.Show("Няма активни експедиционни документи за избрания маршрут.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PreviewLoadingManifest(documents);
            // The route label is computed from the selected document again for the status text,
            // not from the manifest list.
            SetStatus($"Отворен товарен лист за {LoadingManifestRouteLabel(selectedDocument)} с {documents.Count} документа.");
        }
        catch (Exception ex)
        {
            ShowError("Грешка при преглед на товарен лист по маршрут", ex);
        }
    }

    /// <summary>
    /// Works like the route preview but writes CSV instead. Both the empty-route check and the
    /// selection check run before the save dialog opens.
    /// </summary>
    private void ExportSelectedRouteLoadingManifestCsv()
    {
        var selectedDocument = SelectedDocument();
        if (selectedDocument is null)
        {
            MessageBox.Show("Изберете експедиционен документ, за да се определи маршрутът.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var documents = LoadingManifestDocumentsForRoute(selectedDocument);
        if (documents.Count == 0)
        {
            MessageBox.Show("Няма активни експедиционни документи за CSV товарен лист по избрания маршрут.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new SaveFileDialog
        {
            Title = "Експорт на товарен лист по маршрут",
            Filter = "CSV файл (*.csv)|*.csv",
            FileName = $"loading-manifest-route-{SafeFileName(LoadingManifestRouteLabel(selectedDocument))}-{DateTime.Now:yyyyMMdd-HHmm}.csv"
        };

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            _csvExportService.ExportLoadingManifest(documents, dialog.FileName);
            SetStatus($"Експортиран товарен лист по маршрут: {dialog.FileName}");
        }
        catch (Exception ex)
        {
            ShowError("Грешка при CSV експорт на товарен лист по маршрут", ex);
        }
    }

    /// <summary>
    /// Opens the loading screen for every document on the selected route's manifest. Results are
    /// persisted only when the dialog returns OK.
    /// </summary>
    private async Task OpenSelectedRouteLoadingDialogAsync()
    {
        var selectedDocument = SelectedDocument();
        if (selectedDocument is null)
        {
            MessageBox.Show("Изберете експедиционен документ, за да се отвори екранът за товарене.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var documents = LoadingManifestDocumentsForRoute(selectedDocument);
        if (documents.Count == 0)
        {
            MessageBox.Show("Няма активни експедиционни документи за товарене по избрания маршрут.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new RouteLoadingDialog(documents);
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // Saving locally before any sync keeps the loading data even if the soltaTia call fails.
        // The error text in the catch below relies on that order.
        SaveDocuments();
        _documentsGrid.Refresh();

        // Syncing is optional and driven by the dialog. A sync failure is reported but does not
        // undo the local save.
        if (dialog.ShouldSyncLoadingStatus)
        {
            try
            {
                await SyncRouteLoadingStatusAsync(documents, dialog.IsLoadedForSync, dialog.LoadingNote);
            }
            catch (Exception ex)
            {
                ShowError("Товаренето е запазено локално, но не беше синхронизирано към soltaTia", ex);
            }
        }

        // Runs whether the sync succeeded, failed or was skipped. It overwrites the status that
        // SyncRouteLoadingStatusAsync set.
        SetStatus($"Обновено товарене за {LoadingManifestRouteLabel(selectedDocument)}.");
    }

    /// <summary>
    /// Sends one loading-status update per distinct linked order. Exceptions propagate to the
    /// caller, which reports them.
    /// </summary>
    private async Task SyncRouteLoadingStatusAsync(IReadOnlyList<WarehouseDocument> documents, bool isLoaded, string? note)
    {
        SaveSettingsFromControls();

        // Documents without a SourceOrderId are dropped, and repeated ids collapse. For example,
        // documents linked to 7, 7 and none produce a single call for order 7.
        var orderIds = documents
            .Select(document => document.SourceOrderId)
            .Where(orderId => orderId.HasValue)
            .Select(orderId => orderId!.Value)
            .Distinct()
            .ToList();

        if (orderIds.Count == 0)
        {
            SetStatus("Товаренето е запазено локално. Няма свързани soltaTia поръчки за синхронизация.");
            return;
        }

        // One timestamp is shared by all orders in this batch. Marking orders as not loaded sends
        // null.
        DateTime? loadedAt = isLoaded ? DateTime.Now : null;

        // Calls run one after another. If one fails, orders already sent stay updated and the rest
        // are skipped.
        foreach (var orderId in orderIds)
        {
            await _apiClient.UpdateOrderLoadingStatusAsync(orderId, isLoaded, loadedAt, note);
        }

        SetStatus($"Синхронизиран статус товарене към soltaTia за {orderIds.Count} поръчки.");
    }


    /// <summary>
    /// Settings are written to the store only when the dialog returns OK.
    /// </summary>
    private void EditBillingSettings()
    {
        using var dialog = new BillingSettingsDialog(_settings);
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        _store.SaveSettings(_settings);
        SetStatus("Настройките за фактуриране са запазени.");
    }

    /// <summary>
    /// Builds a draft invoice from the selected document. The document must be an Expedition with
    /// no invoice yet, and a non-finalized one needs confirmation.
    /// </summary>
    private void CreateInvoiceFromSelectedDocument()
    {
        var document = SelectedDocument();
        if (document is null)
        {
            MessageBox.Show("Първо изберете експедиционен документ от таб Документи.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (document.Type != WarehouseDocumentType.Expedition)
        {
            MessageBox.Show("Фактурата в този първи слой се създава от експедиционен документ към клиент.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Cancelled invoices are ignored in this check, so a document whose invoice was cancelled
        // can be invoiced again.
        var existing = _billingDocuments.FirstOrDefault(item =>
            item.Type == BillingDocumentType.Invoice &&
            item.Status != BillingDocumentStatus.Cancelled &&
            item.SourceWarehouseDocumentId == document.Id);

        if (existing is not null)
        {
            MessageBox.Show($"За този документ вече има фактура {existing.Number}.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (document.Status != WarehouseDocumentStatus.Finalized)
        {
            var confirm = MessageBox.Show("Експедиционният документ не е финализиран. Обикновено фактура се издава след финализиране/експедиция. Да създам ли чернова все пак?", "Фактура от нефинализиран документ", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (confirm != DialogResult.Yes)
            {
                return;
            }
        }

        var billing = _billingFactory.CreateInvoiceFromWarehouseDocument(document, _settings, _billingDocuments);
        _billingDocuments.Add(billing);
        SaveBillingDocuments();
        // Settings are saved next to the billing documents because the factory was given _settings
        // along with the existing documents.
        _store.SaveSettings(_settings);
        _billingGrid.Refresh();
        SetStatus($"Създадена е чернова на фактура {billing.Number} от документ {document.Number}.");
    }

    private void CreateDebitNoteFromSelectedBillingDocument()
    {
        CreateAdjustmentFromSelectedBillingDocument(BillingDocumentType.DebitNote);
    }

    private void CreateCreditNoteFromSelectedBillingDocument()
    {
        CreateAdjustmentFromSelectedBillingDocument(BillingDocumentType.CreditNote);
    }

    /// <summary>
    /// Shared by the debit-note and credit-note commands. The source must be a selected invoice
    /// that is not cancelled.
    /// </summary>
    private void CreateAdjustmentFromSelectedBillingDocument(BillingDocumentType type)
    {
        var source = SelectedBillingDocument();
        if (source is null)
        {
            MessageBox.Show("Изберете фактура от таб Фактуриране.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (source.Type != BillingDocumentType.Invoice)
        {
            MessageBox.Show("Дебитно/кредитно известие в този слой се създава към фактура.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (source.Status == BillingDocumentStatus.Cancelled)
        {
            MessageBox.Show("Не може да се създава известие към анулирана фактура.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // Any type other than CreditNote gets the debit-note labels. Cancelling this prompt or the
        // reason prompt creates nothing.
        var amount = PromptForRequiredDecimal(type == BillingDocumentType.CreditNote ? "Кредитно известие" : "Дебитно известие", "Сума без ДДС за корекция:");
        if (!amount.HasValue)
        {
            return;
        }

        var reason = PromptForRequiredText(type == BillingDocumentType.CreditNote ? "Основание за кредитно известие" : "Основание за дебитно известие", "Основание / причина:");
        if (reason is null)
        {
            return;
        }

        // The VAT percent comes from the factory's default for the source invoice. The amount
        // entered is the net amount without VAT.
        var adjustment = _billingFactory.CreateAdjustmentDocument(source, type, amount.Value, _billingFactory.DefaultVatPercent(source), reason, _settings, _billingDocuments);
        _billingDocuments.Add(adjustment);
        SaveBillingDocuments();
        _store.SaveSettings(_settings);
        _billingGrid.Refresh();
        SetStatus($"Създадена е чернова на {adjustment.TypeLabel.ToLowerInvariant()} {adjustment.Number} към фактура {source.Number}.");
    }

    /// <summary>
    /// Marks any selected non-cancelled document as Issued, including one that is already issued.
    /// </summary>
    private void IssueSelectedBillingDocument()
    {
        var document = SelectedBillingDocument();
        if (document is null)
        {
            MessageBox.Show("Изберете фактурен документ.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (document.Status == BillingDocumentStatus.Cancelled)
        {
            MessageBox.Show("Анулиран документ не може да бъде маркиран като издаден.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        document.Status = BillingDocumentStatus.Issued;
        // The null-coalescing assignment keeps the first issue time, so issuing again does not
        // move the date.
        document.IssuedAt ??= DateTime.Now;
        SaveBillingDocuments();
        _billingGrid.Refresh();
        SetStatus($"{document.TypeLabel} {document.Number} е маркирана като издадена.");
    }

    /// <summary>
    /// Cancels a document locally after asking for a required reason. Already cancelled documents
    /// are rejected before the prompt.
    /// </summary>
    private void CancelSelectedBillingDocument()
    {
        var document = SelectedBillingDocument();
        if (document is null)
        {
            MessageBox.Show("Изберете фактурен документ.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (document.Status == BillingDocumentStatus.Cancelled)
        {
            MessageBox.Show("Документът вече е анулиран.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var reason = PromptForRequiredText("Анулиране на фактурен документ", "Причина за анулиране:");
        if (reason is null)
        {
            return;
        }

        document.Status = BillingDocumentStatus.Cancelled;
        // A line with the time in yyyy-MM-dd HH:mm and the reason is appended to the existing note
        // through AppendDocumentNote.
        document.Note = AppendDocumentNote(document.Note, $"Анулиран на {DateTime.Now:yyyy-MM-dd HH:mm}. Причина: {reason}");
        SaveBillingDocuments();
        _billingGrid.Refresh();
        SetStatus($"{document.TypeLabel} {document.Number} е анулирана локално.");
    }

    /// <summary>
    /// Previews the selected billing document. Errors are caught and shown rather than thrown.
    /// </summary>
    private void PreviewSelectedBillingDocument()
    {
        var document = SelectedBillingDocument();
        if (document is null)
        {
            MessageBox.Show("Изберете фактурен документ за преглед.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PreviewBillingDocument(document);
            SetStatus($"Отворен преглед на {document.TypeLabel.ToLowerInvariant()} {document.Number}.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен преглед на фактурен документ", ex);
        }
    }

    /// <summary>
    /// Prints to the same default printer as warehouse documents. Errors are shown through
    /// ShowError.
    /// </summary>
    private void PrintSelectedBillingDocument()
    {
        var document = SelectedBillingDocument();
        if (document is null)
        {
            MessageBox.Show("Изберете фактурен документ за печат.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            _printService.PrintBillingDocument(document, _settings.DefaultPrinterName);
            SetStatus($"Изпратен към принтер: {document.TypeLabel} {document.Number}.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен печат на фактурен документ", ex);
        }
    }

    /// <summary>
    /// Exports the whole billing list regardless of status. Only an empty list is refused.
    /// </summary>
    private void ExportBillingDocumentsCsv()
    {
        if (_billingDocuments.Count == 0)
        {
            MessageBox.Show("Няма фактурни документи за експорт.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new SaveFileDialog
        {
            Title = "Експорт на фактурни документи",
            Filter = "CSV файл (*.csv)|*.csv",
            FileName = $"billing-documents-{DateTime.Now:yyyyMMdd-HHmm}.csv",
            AddExtension = true,
            DefaultExt = "csv"
        };

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            _csvExportService.ExportBillingDocuments(_billingDocuments, dialog.FileName);
            SetStatus($"Експортирани фактурни документи: {dialog.FileName}");
        }
        catch (Exception ex)
        {
            ShowError("Грешка при CSV експорт на фактурни документи", ex);
        }
    }
}

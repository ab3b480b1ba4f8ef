using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Forms;

public sealed partial class MainForm
{
    /// <summary>
    /// Cancels a draft with a stated reason. Once the document has stock movements, it takes the
    /// reversal path instead.
    /// </summary>
    private void CancelDocument(WarehouseDocument document)
    {
        if (!CanFinalizeDocuments())
        {
            MessageBox.Show("Само складов отговорник или администратор може да анулира складови документи.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        if (document.Status == WarehouseDocumentStatus.Cancelled)
        {
            MessageBox.Show("Документът вече е анулиран.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Existing movements mean stock has already changed, so flipping the status alone is not
        // enough.
        if (_stockMovementService.HasMovementsForDocument(_stockMovements, document))
        {
            ReverseFinalizedDocument(document);
            return;
        }

        // null means the user backed out, and the document stays as it is.
        var reason = PromptForRequiredText("Анулиране на документ", "Причина за анулиране:");
        if (reason is null)
        {
            return;
        }

        // Only status and note change; stock, batches and movements are untouched.
        document.Status = WarehouseDocumentStatus.Cancelled;
        document.Note = AppendDocumentNote(document.Note, $"Анулиран на {DateTime.Now:yyyy-MM-dd HH:mm}. Причина: {reason}");
        SaveDocuments();
        _documentsGrid.Refresh();
        _inventoryDocumentsGrid.Refresh();
        SetStatus($"Документ {document.Number} е анулиран.");
    }

    /// <summary>
    /// Cancels a finalized document by posting opposite movements. This is allowed only once per
    /// document.
    /// </summary>
    private void ReverseFinalizedDocument(WarehouseDocument document)
    {
        if (_stockMovementService.HasReversalForDocument(_stockMovements, document))
        {
            MessageBox.Show("Документът вече има сторниращи движения.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var confirm = MessageBox.Show("Документът вече е финализиран. Да създам сторно движения, които връщат склада обратно?", "Сторниране на документ", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        if (confirm != DialogResult.Yes)
        {
            return;
        }

        var reason = PromptForRequiredText("Сторниране на документ", "Причина за сторниране:");
        if (reason is null)
        {
            return;
        }

        // An empty result leaves the document and the stock unchanged.
        var reversals = _stockMovementService.BuildReversalMovements(document, _stockMovements, reason);

        if (reversals.Count == 0)
        {
            MessageBox.Show("Няма движения за сторниране.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Stock is changed before the reversals join the movement log. All four stores are saved
        // after the status change.
        var warnings = _stockMovementService.ApplyMovements(reversals, _stockItems, _stockBatches);
        foreach (var movement in reversals)
        {
            _stockMovements.Add(movement);
        }

        document.Status = WarehouseDocumentStatus.Cancelled;
        document.Note = AppendDocumentNote(document.Note, $"Сторниран на {DateTime.Now:yyyy-MM-dd HH:mm}. Причина: {reason}");
        SaveStockItems();
        SaveBatches();
        SaveMovements();
        SaveDocuments();
        _documentsGrid.Refresh();
        _inventoryDocumentsGrid.Refresh();
        _stockGrid.Refresh();
        _batchesGrid.Refresh();
        _movementsGrid.Refresh();
        SetStatus($"Документ {document.Number} е сторниран с {reversals.Count} обратни движения.");

        if (warnings.Count > 0)
        {
            // At most 20 warnings are listed.
            MessageBox.Show(string.Join(Environment.NewLine, warnings.Take(20)), "Предупреждения при сторниране", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Applies the document's movements to stock and marks the document finalized.
    /// </summary>
    private void FinalizeDocument(WarehouseDocument document)
    {
        if (!CanFinalizeDocuments())
        {
            MessageBox.Show("Само складов отговорник или администратор може да финализира складови документи.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        var movements = _stockMovementService.BuildMovements(document, _stockBatches);
        // If movements already exist, nothing is applied again, but the document list is still
        // saved and refreshed.
        if (_stockMovementService.HasMovementsForDocument(_stockMovements, document))
        {
            MessageBox.Show("За този документ вече има създадени складови движения.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            SaveDocuments();
            _documentsGrid.Refresh();
            return;
        }

        var warnings = _stockMovementService.ApplyMovements(movements, _stockItems, _stockBatches);
        document.Status = WarehouseDocumentStatus.Finalized;
        // Keeps the first finalization time if one is already set.
        document.FinalizedAt ??= DateTime.Now;
        foreach (var movement in movements)
        {
            _stockMovements.Add(movement);
        }
        SaveStockItems();
        SaveBatches();
        SaveMovements();
        SaveDocuments();
        _documentsGrid.Refresh();
        _stockGrid.Refresh();
        _batchesGrid.Refresh();
        _movementsGrid.Refresh();
        // Warnings do not stop finalization; they are reported after the save.
        var warningSuffix = warnings.Count > 0 ? $" Внимание: {warnings.Count} артикула са с отрицателна наличност." : string.Empty;
        SetStatus($"Документ {document.Number} е финализиран и създаде {movements.Count} движения.{warningSuffix}");
        if (warnings.Count > 0)
        {
            MessageBox.Show(string.Join(Environment.NewLine, warnings.Take(20)), "Предупреждения при финализиране", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Merges the product list into the stock items and saves them. Passing false for showMessage
    /// suppresses only the status line.
    /// </summary>
    private void SyncStockFromProducts(bool showMessage = true)
    {
        var merged = _documentFactory.MergeProductsIntoStock(_products, _stockItems);
        Replace(_stockItems, merged);
        SaveStockItems();
        if (showMessage)
        {
            SetStatus($"Складовите артикули са обновени: {_stockItems.Count}");
        }
    }

    private ProductDto? SelectedProduct()
    {
        return _productsGrid.CurrentRow?.DataBoundItem as ProductDto;
    }

    private void SelectProduct(ProductDto product)
    {
        // Assumes grid row i shows _products[i], so the grid must not be sorted or filtered apart
        // from the list. Out-of-range indexes are ignored.
        var index = _products.IndexOf(product);
        if (index < 0 || _productsGrid.Rows.Count <= index)
        {
            return;
        }

        _productsGrid.ClearSelection();
        _productsGrid.Rows[index].Selected = true;
        if (_productsGrid.Columns.Count > 0)
        {
            _productsGrid.CurrentCell = _productsGrid.Rows[index].Cells[0];
        }
    }

    private OrderDto? SelectedOrder()
    {
        return _ordersGrid.CurrentRow?.DataBoundItem as OrderDto;
    }

    private WarehouseDocument? SelectedDocument()
    {
        return _documentsGrid.CurrentRow?.DataBoundItem as WarehouseDocument;
    }

    private BillingDocument? SelectedBillingDocument()
    {
        return _billingGrid.CurrentRow?.DataBoundItem as BillingDocument;
    }

    private PaymentRecord? SelectedPayment()
    {
        return _paymentsGrid.CurrentRow?.DataBoundItem as PaymentRecord;
    }

    private ReplenishmentRequest? SelectedReplenishment()
    {
        return _replenishmentGrid.CurrentRow?.DataBoundItem as ReplenishmentRequest;
    }

    /// <summary>
    /// Takes draft expeditions with at least one line, ordered by vehicle, driver, route, stop,
    /// city, object and number. A missing stop number sorts last.
    /// </summary>
    private IReadOnlyList<WarehouseDocument> LoadingManifestDocuments()
    {
        return _documents
            .Where(document => document.Type == WarehouseDocumentType.Expedition && document.Status == WarehouseDocumentStatus.Draft && document.Lines.Count > 0)
            .OrderBy(document => document.VehicleName)
            .ThenBy(document => document.DriverName)
            .ThenBy(document => document.RouteName)
            .ThenBy(document => document.StopSequence ?? int.MaxValue)
            .ThenBy(document => document.DeliveryCity)
            .ThenBy(document => document.DeliveryObject)
            .ThenBy(document => document.Number)
            .ToList();
    }

    private IReadOnlyList<WarehouseDocument> LoadingManifestDocumentsForRoute(WarehouseDocument selectedDocument)
    {
        // Only draft expeditions with lines are candidates, so the selected document is left out
        // if it is not one.
        var documents = LoadingManifestDocuments();
        // Route, driver or vehicle on the selected document defines the group. With none of them
        // set, the manifest holds only that document.
        var hasRouteGrouping = !string.IsNullOrWhiteSpace(selectedDocument.RouteName)
            || !string.IsNullOrWhiteSpace(selectedDocument.DriverName)
            || !string.IsNullOrWhiteSpace(selectedDocument.VehicleName);
        if (!hasRouteGrouping)
        {
            return documents.Where(document => document.Id == selectedDocument.Id).ToList();
        }

        // A blank field on the selected document matches any value. Example: route "R1", blank
        // driver and vehicle "V1" take every candidate on R1 with V1, whatever the driver.
        return documents
            .Where(document => MatchesRouteField(selectedDocument.RouteName, document.RouteName)
                               && MatchesRouteField(selectedDocument.DriverName, document.DriverName)
                               && MatchesRouteField(selectedDocument.VehicleName, document.VehicleName))
            .ToList();
    }

    private static bool MatchesRouteField(string selectedValue, string documentValue)
    {
        // A blank selection is a wildcard. Otherwise values must be equal after trimming, ignoring
        // case, with null read as empty.
        if (string.IsNullOrWhiteSpace(selectedValue))
        {
            return true;
        }

        return string.Equals(selectedValue.Trim(), documentValue?.Trim() ?? string.Empty, StringComparison.OrdinalIgnoreCase);
    }

    private static string LoadingManifestRouteLabel(WarehouseDocument document)
    {
        var parts = new[] { document.RouteName, document.DriverName, document.VehicleName }
            .Where(part => !string.IsNullOrWhiteSpace(part))
            .Select(part => part.Trim())
            .ToList();
        // Example: route "R1", blank driver and vehicle "V1" give "R1 - V1". With all three blank,
        // the label is the document number.
        return parts.Count > 0 ? string.Join(" - ", parts) : document.Number;
    }

    private WarehouseDocument? SelectedInventoryDocument()
    {
        return _inventoryDocumentsGrid.CurrentRow?.DataBoundItem as WarehouseDocument;
    }

    private WarehouseIncomingControl? SelectedIncomingControl()
    {
        return _incomingControlsGrid.CurrentRow?.DataBoundItem as WarehouseIncomingControl;
    }

    /// <summary>
    /// Shows its own message and returns null when nothing is selected or the linked receipt is
    /// missing, so callers only need to stop.
    /// </summary>
    private (WarehouseIncomingControl Control, WarehouseDocument Document)? SelectedIncomingControlWithDocument()
    {
        var control = SelectedIncomingControl();
        if (control is null)
        {
            MessageBox.Show("Изберете входящ контрол.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return null;
        }

        var document = _documents.FirstOrDefault(item => item.Id == control.DocumentId);
        if (document is null)
        {
            MessageBox.Show("Не е намерена свързаната входяща стокова разписка за този контрол.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return null;
        }

        return (control, document);
    }

    private StockItem? SelectedStockItem()
    {
        return _stockGrid.CurrentRow?.DataBoundItem as StockItem;
    }

    private StockBatch? SelectedBatch()
    {
        return _batchesGrid.CurrentRow?.DataBoundItem as StockBatch;
    }

    private StockItem? SelectedInventoryStockItem()
    {
        return _inventoryStockGrid.CurrentRow?.DataBoundItem as StockItem;
    }

    private void RefreshShellMetrics()
    {
        // A minimum of 0 means no threshold and never counts as low.
        var lowStock = _stockItems.Count(item => item.MinimumQuantity > 0 && item.AvailableQuantity < item.MinimumQuantity);
        var activeDocuments = _documents.Count(document => document.Status != WarehouseDocumentStatus.Cancelled);
        var cashTotal = _payments.Sum(payment => payment.Amount);
        // Counts finalized documents, issued billing documents, and draft or sent replenishment
        // requests.
        var syncReady = _documents.Count(document => document.Status == WarehouseDocumentStatus.Finalized)
                        + _billingDocuments.Count(document => document.Status == BillingDocumentStatus.Issued)
                        + _replenishmentRequests.Count(request => request.Status == ReplenishmentRequestStatus.Draft || request.Status == ReplenishmentRequestStatus.Sent);

        SetLabelText(_dashboardProductsValue, _products.Count.ToString());
        SetLabelText(_dashboardOrdersValue, _orders.Count.ToString());
        SetLabelText(_dashboardLowStockValue, lowStock.ToString());
        SetLabelText(_dashboardDocumentsValue, activeDocuments.ToString());
        SetLabelText(_dashboardCashValue, $"{cashTotal:0.00}");
        SetLabelText(_dashboardSyncValue, syncReady.ToString());
        SetLabelText(_lastProductsSyncLabel, FormatSyncDate(_settings.LastProductSyncAt));
        SetLabelText(_lastOrdersSyncLabel, FormatSyncDate(_settings.LastOrderSyncAt));
        SetLabelText(_lastReplenishmentSyncLabel, FormatSyncDate(_settings.LastReplenishmentRequestSyncAt));
        SetLabelText(_lastBillingSyncLabel, FormatSyncDate(_settings.LastBillingDocumentSyncAt));
        SetLabelText(_lastWarehouseDocumentsSyncLabel, FormatSyncDate(_settings.LastWarehouseDocumentSyncAt));
        SetLabelText(_lastPaymentRecordsSyncLabel, FormatSyncDate(_settings.LastPaymentRecordSyncAt));
        // Counts batches with stock that expire within 7 days from today, including ones already
        // past expiry.
        var expiring = _stockBatches.Count(batch => batch.Quantity > 0 && batch.ExpiryDate is not null && batch.ExpiryDate.Value.Date <= DateTime.Today.AddDays(7));
        var draftDocuments = _documents.Count(document => document.Status == WarehouseDocumentStatus.Draft);
        var importedOrders = _orders.Count(order => string.Equals(order.WarehouseSyncStatus, "imported", StringComparison.OrdinalIgnoreCase));
        // Never negative.
        var pendingOrders = Math.Max(0, _orders.Count - importedOrders);
        var focusLines = new List<string>();
        if (lowStock > 0)
        {
            focusLines.Add($"Има {lowStock} артикула под минимално количество. Отворете Склад -> Заявки доставка.");
        }

        if (expiring > 0)
        {
            focusLines.Add($"Има {expiring} активни партиди, които изтичат до 7 дни. Проверете FEFO реда.");
        }

        if (pendingOrders > 0)
        {
            focusLines.Add($"Има {pendingOrders} поръчки, които още не са маркирани като импортирани.");
        }

        if (draftDocuments > 0)
        {
            focusLines.Add($"Има {draftDocuments} складови документа в чернова за преглед/финализиране.");
        }

        // The focus panel always shows at least one line.
        if (focusLines.Count == 0)
        {
            focusLines.Add("Няма критични складови предупреждения. Продължете с редовната синхронизация и дневния контрол.");
        }

        SetLabelText(_dashboardFocusLabel, string.Join(Environment.NewLine + Environment.NewLine, focusLines));
        // Every metrics refresh, and so every save, also rebuilds the counterparty list.
        RefreshCounterparties();
    }

    private void RefreshCounterparties()
    {
        _counterpartiesSource.DataSource = BuildCounterpartyRows();
    }

    private List<CounterpartyRow> BuildCounterpartyRows()
    {
        // One row per name and Bulstat pair, ignoring case. The same name with two Bulstats gives
        // two rows.
        var rows = new Dictionary<string, CounterpartyRow>(StringComparer.OrdinalIgnoreCase);

        // Orders add to the count and turnover but set no activity date.
        foreach (var order in _orders)
        {
            var row = UpsertCounterparty(rows, order.ClientName, order.Client.Bulstat, order.Client.Email, order.Client.Phone, "Клиент");
            row.Orders++;
            row.Turnover += order.Total;
        }

        foreach (var document in _documents)
        {
            var row = UpsertCounterparty(rows, document.PartnerName, document.PartnerBulstat, document.PartnerEmail, document.PartnerPhone, "Складов партньор");
            row.WarehouseDocuments++;
            row.Turnover += document.Total;
            row.LastActivityAt = MaxDate(row.LastActivityAt, document.DocumentDate);
        }

        foreach (var document in _billingDocuments)
        {
            var row = UpsertCounterparty(rows, document.RecipientName, document.RecipientBulstat, document.RecipientEmail, document.RecipientPhone, "Фактуриране");
            row.BillingDocuments++;
            row.Turnover += document.AccountingAmount;
            row.LastActivityAt = MaxDate(row.LastActivityAt, document.IssueDate);
        }

        foreach (var request in _replenishmentRequests)
        {
            // Requests carry no Bulstat, so they join the row with the same name and an empty
            // Bulstat.
            var row = UpsertCounterparty(rows, request.SupplierName, null, request.SupplierEmail, request.SupplierPhone, "Доставчик");
            row.ReplenishmentRequests++;
            row.Turnover += request.EstimatedTotal;
            row.LastActivityAt = MaxDate(row.LastActivityAt, request.CreatedAt);
        }

        // Turnover adds up each source's own amount as it stands.
        return rows.Values
            .Where(row => !string.IsNullOrWhiteSpace(row.Name))
            .OrderBy(row => row.Name)
            .ToList();
    }

    private static CounterpartyRow UpsertCounterparty(
        Dictionary<string, CounterpartyRow> rows,
        string? name,
        string? bulstat,
        string? email,
        string? phone,
        string source)
    {
        // A blank name becomes the fixed placeholder. Example key: name " X " with no Bulstat
        // becomes "X|".
        var normalizedName = string.IsNullOrWhiteSpace(name) ? "Неразпознат контрагент" : name.Trim();
        var normalizedBulstat = bulstat?.Trim() ?? string.Empty;
        var key = normalizedName + "|" + normalizedBulstat;
        if (!rows.TryGetValue(key, out var row))
        {
            row = new CounterpartyRow
            {
                Name = normalizedName,
                Bulstat = normalizedBulstat,
                Email = email?.Trim() ?? string.Empty,
                Phone = phone?.Trim() ?? string.Empty,
                Source = source,
            };
            rows[key] = row;
        }

        // The first contact data wins; later sources only fill empty fields.
        if (string.IsNullOrWhiteSpace(row.Email) && !string.IsNullOrWhiteSpace(email))
        {
            row.Email = email.Trim();
        }

        if (string.IsNullOrWhiteSpace(row.Phone) && !string.IsNullOrWhiteSpace(phone))
        {
            row.Phone = phone.Trim();
        }

        // Lists each source label once, in order of first appearance, e.g. "Клиент, Фактуриране".
        if (!row.Source.Contains(source, StringComparison.OrdinalIgnoreCase))
        {
            row.Source = row.Source + ", " + source;
        }

        return row;
    }

    private static DateTime? MaxDate(DateTime? current, DateTime candidate)
    {
        // A null current value is replaced by the candidate.
        return current is null || current.Value < candidate ? candidate : current;
    }

    private static void SetLabelText(Label label, string text)
    {
        // Disposed labels are left alone.
        if (!label.IsDisposed)
        {
            label.Text = text;
        }
    }

    private static string FormatSyncDate(DateTime? value)
    {
        return value.HasValue
            ? value.Value.ToString("dd.MM.yyyy HH:mm")
            : "няма";
    }

    private void SaveProducts()
    {
        // Commits a cell still in edit mode so the saved list includes it.
        _productsGrid.EndEdit();
        _store.SaveProducts(_products);
        _store.SaveSettings(_settings);
        RefreshShellMetrics();
    }

    private void SaveOrders()
    {
        _store.SaveOrders(_orders);
        _store.SaveSettings(_settings);
        RefreshShellMetrics();
    }

    private void SaveStockItems()
    {
        // Each save refreshes metrics and overwrites the status line, so callers that save several
        // stores set their own status afterwards.
        _store.SaveStockItems(_stockItems);
        RefreshShellMetrics();
        SetStatus("Наличностите са запазени локално.");
    }

    private void SaveBatches()
    {
        _store.SaveBatches(_stockBatches);
        RefreshShellMetrics();
        SetStatus("Партидите са запазени локално.");
    }

    private void SaveDocuments()
    {
        _store.SaveDocuments(_documents);
        RefreshShellMetrics();
        SetStatus("Документите са запазени локално.");
    }

    private void SaveReplenishmentRequests()
    {
        _replenishmentGrid.EndEdit();
        _store.SaveReplenishmentRequests(_replenishmentRequests);
        RefreshShellMetrics();
        SetStatus("Заявките за доставка са запазени локално.");
    }
}

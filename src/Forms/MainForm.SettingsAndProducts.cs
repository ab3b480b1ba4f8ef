/*
 * Builds the main form's tabs for inventory audits, warehouse documents, billing, payments and
 * devices, and holds the handlers for settings, the fiscal device adapter and products. Each tab
 * pairs a toolbar of buttons that only dispatch to handlers with a grid bound to one of the form's
 * collections. Settings move between the input controls, the shared _settings object and _store.
 * The fiscal adapter is rebuilt from _settings whenever they change. Product operations (pulling
 * from the API, adding locally, deactivating, importing prices from CSV) change _products, then
 * save them and usually resync stock.
 */
using SoltaTia.Warehouse.Models;
using SoltaTia.Warehouse.Services;

namespace SoltaTia.Warehouse.Forms;

public sealed partial class MainForm : Form
{
    /// <summary>
    /// Lays out a two-row table with a fixed 92-pixel toolbar row on top and a split below it that
    /// takes the rest of the height. The split holds the stock grid above the inventory-documents
    /// grid.
    /// </summary>
    private TabPage BuildInventoryAuditTab()
    {
        var page = new TabPage("Ревизия / Брак");
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1 };
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 92));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        // Each button only forwards to a handler, so choosing the selected row and validating it
        // happen inside those handlers.
        var toolbar = Toolbar();
        toolbar.Controls.Add(ActionButton("Ревизия на артикул", (_, _) => CreateInventoryCountForSelectedItem()));
        toolbar.Controls.Add(ActionButton("Брак на артикул", (_, _) => CreateScrapForSelectedItem()));
        toolbar.Controls.Add(ActionButton("Бърза ревизия скенер", (_, _) => CreateQuickScanInventoryCount()));
        toolbar.Controls.Add(ActionButton("Бърза партидна ревизия", (_, _) => CreateQuickScanBatchInventoryCount()));
        toolbar.Controls.Add(ActionButton("Финализирай документ", (_, _) => FinalizeSelectedInventoryDocument()));
        toolbar.Controls.Add(ActionButton("Анулирай документ", (_, _) => CancelSelectedInventoryDocument()));
        toolbar.Controls.Add(ActionButton("Преглед", (_, _) => PreviewSelectedInventoryDocument()));
        toolbar.Controls.Add(ActionButton("Печат", (_, _) => PrintSelectedInventoryDocument()));
        toolbar.Controls.Add(ActionButton("Обнови", (_, _) => RefreshInventoryDocuments()));
        toolbar.Controls.Add(ActionButton("Експорт CSV", (_, _) => ExportSelectedInventoryDocumentCsv()));

        // Horizontal orientation stacks the two panels vertically, and 280 pixels is the starting
        // height of the upper stock panel.
        var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 280 };

        // These two buttons are appended after the others, so they come last in the toolbar.
        // Adding them here is fine because the toolbar is placed into the layout only further
        // down.
        toolbar.Controls.Add(ActionButton("Масова ревизия", (_, _) => CreateBulkInventoryCount()));
        toolbar.Controls.Add(ActionButton("Ревизия по партиди", (_, _) => CreateBatchInventoryCount()));
        // The stock grid shows the form's _stockItems, so the audit list is the same stock set the
        // form holds.
        _inventoryStockGrid = Grid();
        _inventoryStockGrid.DataSource = _stockItems;
        _inventoryDocumentsGrid = Grid(true);
        _inventoryDocumentsGrid.DataSource = _inventoryDocumentsSource;
        // The documents are loaded once here, after the data source is assigned, so the grid
        // already has rows when the tab first appears.
        RefreshInventoryDocuments();
        split.Panel1.Controls.Add(WrapGrid("Артикули за проверка", _inventoryStockGrid));
        split.Panel2.Controls.Add(WrapGrid("Ревизионни и бракувани документи", _inventoryDocumentsGrid));
        layout.Controls.Add(toolbar, 0, 0);
        layout.Controls.Add(split, 0, 1);
        page.Controls.Add(layout);
        return page;
    }

    /// <summary>
    /// Stacks a toolbar above a grid bound to _documents. The async handlers are awaited inside
    /// async event lambdas, so the UI thread is not blocked while they run.
    /// </summary>
    private TabPage BuildDocumentsTab()
    {
        var page = new TabPage("Документи");
        var layout = VerticalLayout();
        var toolbar = Toolbar();
        toolbar.Controls.Add(ActionButton("Създай от избрана поръчка", (_, _) => CreateDocumentFromSelectedOrder()));
        toolbar.Controls.Add(ActionButton("Избери партида", (_, _) => SelectBatchForSelectedDocument()));
        toolbar.Controls.Add(ActionButton("Комплектоване", (_, _) => PickSelectedDocument()));
        toolbar.Controls.Add(ActionButton("Входящ контрол", (_, _) => EditIncomingControlForSelectedDocument()));
        toolbar.Controls.Add(ActionButton("Преглед документ", (_, _) => PreviewSelectedDocument()));
        toolbar.Controls.Add(ActionButton("Печат документ", (_, _) => PrintSelectedDocument()));
        toolbar.Controls.Add(ActionButton("Преглед товарен лист", (_, _) => PreviewLoadingManifest()));
        toolbar.Controls.Add(ActionButton("CSV товарен лист", (_, _) => ExportLoadingManifestCsv()));
        toolbar.Controls.Add(ActionButton("Товарен лист по маршрут", (_, _) => PreviewSelectedRouteLoadingManifest()));
        toolbar.Controls.Add(ActionButton("CSV по маршрут", (_, _) => ExportSelectedRouteLoadingManifestCsv()));
        toolbar.Controls.Add(ActionButton("Екран товарене", async (_, _) => await OpenSelectedRouteLoadingDialogAsync()));
        toolbar.Controls.Add(ActionButton("Маркирай финализиран", (_, _) => FinalizeSelectedDocument()));
        toolbar.Controls.Add(ActionButton("Анулирай документ", (_, _) => CancelSelectedDocument()));
        toolbar.Controls.Add(ActionButton("Качи към soltaTia", async (_, _) => await PushWarehouseDocumentsAsync(true)));
        toolbar.Controls.Add(ActionButton("Запази документи", (_, _) => SaveDocuments()));
        _documentsGrid = Grid(true);
        _documentsGrid.DataSource = _documents;
        layout.Controls.Add(toolbar);
        layout.Controls.Add(_documentsGrid);
        page.Controls.Add(layout);
        return page;
    }

    /// <summary>
    /// Follows the same toolbar-over-grid pattern, bound to _billingDocuments. The payment button
    /// here calls the same handler as the payments tab.
    /// </summary>
    private TabPage BuildBillingTab()
    {
        var page = new TabPage("Фактуриране");
        var layout = VerticalLayout();
        var toolbar = Toolbar();
        toolbar.Controls.Add(ActionButton("Настройки издател", (_, _) => EditBillingSettings()));
        toolbar.Controls.Add(ActionButton("Фактура от документ", (_, _) => CreateInvoiceFromSelectedDocument()));
        toolbar.Controls.Add(ActionButton("Дебитно известие", (_, _) => CreateDebitNoteFromSelectedBillingDocument()));
        toolbar.Controls.Add(ActionButton("Кредитно известие", (_, _) => CreateCreditNoteFromSelectedBillingDocument()));
        toolbar.Controls.Add(ActionButton("Плащане", (_, _) => CreatePaymentForSelectedBillingDocument()));
        toolbar.Controls.Add(ActionButton("Маркирай издадена", (_, _) => IssueSelectedBillingDocument()));
        toolbar.Controls.Add(ActionButton("Анулирай", (_, _) => CancelSelectedBillingDocument()));
        toolbar.Controls.Add(ActionButton("Преглед", (_, _) => PreviewSelectedBillingDocument()));
        toolbar.Controls.Add(ActionButton("Печат", (_, _) => PrintSelectedBillingDocument()));
        toolbar.Controls.Add(ActionButton("CSV експорт", (_, _) => ExportBillingDocumentsCsv()));
        toolbar.Controls.Add(ActionButton("CSV дневник продажби", (_, _) => ExportSalesLedgerCsv()));
        toolbar.Controls.Add(ActionButton("Качи към soltaTia", async (_, _) => await PushBillingDocumentsAsync(true)));
        toolbar.Controls.Add(ActionButton("Запази", (_, _) => SaveBillingDocuments()));
        _billingGrid = Grid();
        _billingGrid.DataSource = _billingDocuments;
        layout.Controls.Add(toolbar);
        layout.Controls.Add(_billingGrid);
        page.Controls.Add(layout);
        return page;
    }

    /// <summary>
    /// The first button reuses CreatePaymentForSelectedBillingDocument. A payment can therefore be
    /// started from this tab or the billing tab, but in both cases it depends on the selection made
    /// in the billing grid.
    /// </summary>
    private TabPage BuildPaymentsTab()
    {
        var page = new TabPage("Плащания / Каса");
        var layout = VerticalLayout();
        var toolbar = Toolbar();
        toolbar.Controls.Add(ActionButton("Плащане по фактура", (_, _) => CreatePaymentForSelectedBillingDocument()));
        toolbar.Controls.Add(ActionButton("Маркирай фискализирано", (_, _) => MarkSelectedPaymentFiscalized()));
        toolbar.Controls.Add(ActionButton("Преглед ордер", (_, _) => PreviewSelectedPayment()));
        toolbar.Controls.Add(ActionButton("Печат ордер", (_, _) => PrintSelectedPayment()));
        toolbar.Controls.Add(ActionButton("CSV експорт", (_, _) => ExportPaymentsCsv()));
        toolbar.Controls.Add(ActionButton("Преглед касова книга", (_, _) => PreviewCashbookReport()));
        toolbar.Controls.Add(ActionButton("Печат касова книга", (_, _) => PrintCashbookReport()));
        toolbar.Controls.Add(ActionButton("CSV касова книга", (_, _) => ExportCashbookReportCsv()));
        toolbar.Controls.Add(ActionButton("Обнови статуси", (_, _) => RefreshBillingPaymentStatuses()));
        toolbar.Controls.Add(ActionButton("Изтегли от soltaTia", async (_, _) => await PullPaymentRecordsAsync(true)));
        toolbar.Controls.Add(ActionButton("Качи към soltaTia", async (_, _) => await PushPaymentRecordsAsync(true)));
        toolbar.Controls.Add(ActionButton("Запази", (_, _) => SavePayments()));
        _paymentsGrid = Grid();
        _paymentsGrid.DataSource = _payments;
        layout.Controls.Add(toolbar);
        layout.Controls.Add(_paymentsGrid);
        page.Controls.Add(layout);
        return page;
    }

    /// <summary>
    /// Builds a two-column table with a fixed 220-pixel caption column. Rows 0–3 show device
    /// details, row 4 holds the action buttons and row 5 holds a note.
    /// </summary>
    private TabPage BuildDevicesTab()
    {
        var page = new TabPage("Устройства");
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(24), ColumnCount = 2, RowCount = 8 };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 220));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

        // The three labels must be created before RefreshDeviceLabels runs, because it writes
        // their text. Its guard skips only labels that are disposed, not ones that were never
        // created.
        _fiscalDeviceLabel = new Label { AutoSize = true };
        _fiscalConnectionLabel = new Label { AutoSize = true };
        _fiscalModeLabel = new Label { AutoSize = true };
        RefreshDeviceLabels();
        AddRow(layout, 0, "Фискално устройство", _fiscalDeviceLabel);
        AddRow(layout, 1, "Връзка", _fiscalConnectionLabel);
        AddRow(layout, 2, "Режим", _fiscalModeLabel);
        // The printer list is read once, when the tab is built, and this label is not refreshed
        // afterwards.
        AddRow(layout, 3, "Принтери", new Label { Text = string.Join(", ", _printService.InstalledPrinters()), AutoSize = true });

        var actions = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true };
        actions.Controls.Add(ActionButton("Настройки фискално", (_, _) => EditFiscalDeviceSettings()));
        actions.Controls.Add(ActionButton("Тест fiscal adapter", async (_, _) => await TestFiscalDeviceAdapterAsync()));
        // An empty label fills the caption column, so the action buttons line up with the value
        // column.
        layout.Controls.Add(new Label(), 0, 4);
        layout.Controls.Add(actions, 1, 4);
        layout.Controls.Add(new Label
        {
            Dock = DockStyle.Fill,
            Text = "Тук ще се добавят adapters за конкретни фискални устройства, етикетни принтери и баркод скенери. Не копираме чужди драйвери; правим собствен adapter слой по модел, порт и протокол.",
            ForeColor = Color.FromArgb(54, 68, 78)
        }, 1, 5);
        page.Controls.Add(layout);
        return page;
    }

    /// <summary>
    /// The printer list is rebuilt with an empty first entry meaning "no default printer". If the
    /// saved printer is no longer installed, the selection falls back to that empty entry. A later
    /// SaveSettingsFromControls then stores "" as DefaultPrinterName.
    /// </summary>
    private void LoadSettingsToControls()
    {
        _apiUrlTextBox.Text = _settings.ApiBaseUrl;
        _tokenTextBox.Text = _settings.WarehouseApiToken;
        _printerComboBox.Items.Clear();
        _printerComboBox.Items.Add("");
        foreach (var printer in _printService.InstalledPrinters())
        {
            _printerComboBox.Items.Add(printer);
        }
        _printerComboBox.SelectedItem = _printerComboBox.Items.Contains(_settings.DefaultPrinterName) ? _settings.DefaultPrinterName : "";
        // The role list is cleared and refilled with three fixed labels. The stored role is mapped
        // to one of those labels through RoleLabel, and RoleValue maps it back when saving.
        _operatorRoleComboBox.Items.Clear();
        _operatorRoleComboBox.Items.Add("Оператор");
        _operatorRoleComboBox.Items.Add("Складов отговорник");
        _operatorRoleComboBox.Items.Add("Администратор");
        _operatorRoleComboBox.SelectedItem = RoleLabel(_settings.OperatorRole);
        RefreshDeviceLabels();
        SetStatus($"Локална база: {_store.DatabasePath}");
    }

    /// <summary>
    /// Trims the URL and token, turns a missing printer selection into "", persists the settings
    /// through _store and refreshes the device labels. TestConnectionAsync and PullProductsAsync
    /// call this first, so unsaved edits in the text boxes take effect before any API call.
    /// </summary>
    private void SaveSettingsFromControls()
    {
        _settings.ApiBaseUrl = _apiUrlTextBox.Text.Trim();
        _settings.WarehouseApiToken = _tokenTextBox.Text.Trim();
        _settings.DefaultPrinterName = _printerComboBox.SelectedItem?.ToString() ?? "";
        _settings.OperatorRole = RoleValue(_operatorRoleComboBox.SelectedItem?.ToString());
        _store.SaveSettings(_settings);
        RefreshDeviceLabels();
        SetStatus("Настройките са запазени.");
    }
    /// <summary>
    /// The dialog receives the shared _settings instance. After OK, the settings are saved and the
    /// fiscal adapter is rebuilt, because the adapter is created from _settings. On cancel, nothing
    /// is saved here and the adapter is kept.
    /// </summary>
    private void EditFiscalDeviceSettings()
    {
        using var form = new FiscalDeviceSettingsDialog(_settings);
        if (form.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        _store.SaveSettings(_settings);
        _fiscalDevice = new ConfiguredFiscalDeviceAdapter(_settings);
        RefreshDeviceLabels();
        SetStatus("Настройките на фискалното устройство са запазени.");
    }

    /// <summary>
    /// Rebuilds the adapter from the current _settings before testing, so the test always uses the
    /// latest configuration. A false result is shown with a warning icon. Exceptions from
    /// construction or the test are reported through ShowError instead of escaping the async
    /// handler.
    /// </summary>
    private async Task TestFiscalDeviceAdapterAsync()
    {
        try
        {
            _fiscalDevice = new ConfiguredFiscalDeviceAdapter(_settings);
            var ok = await _fiscalDevice.TestConnectionAsync();
            var message = ok
                ? "Fiscal adapter тестът е успешен. В тестов режим не е изпратена реална команда."
                : "Fiscal adapter не е активен или не е в тестов режим.";
            SetStatus(message);
            MessageBox.Show(message, "soltaTia Warehouse", MessageBoxButtons.OK, ok ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        }
        catch (Exception ex)
        {
            ShowError("Грешка при тест на fiscal adapter", ex);
        }
    }

    /// <summary>
    /// Returns early if any label is disposed, for example when this is called while the form is
    /// closing.
    /// </summary>
    private void RefreshDeviceLabels()
    {
        if (_fiscalDeviceLabel.IsDisposed || _fiscalConnectionLabel.IsDisposed || _fiscalModeLabel.IsDisposed)
        {
            return;
        }

        _fiscalDeviceLabel.Text = _fiscalDevice.Name;
        // The connection type is compared case-insensitively, so "tcp" and "TCP" both show
        // ip:port. Any other value shows the serial port name and baud rate.
        _fiscalConnectionLabel.Text = _settings.FiscalDeviceConnectionType.Equals("TCP", StringComparison.OrdinalIgnoreCase)
            ? $"{_settings.FiscalDeviceIpAddress}:{_settings.FiscalDeviceTcpPort}"
            : $"{_settings.FiscalDevicePortName} / {_settings.FiscalDeviceBaudRate}";
        // Produces three states: disabled when FiscalDeviceEnabled is false, test mode when it is
        // enabled with TestMode on, and real mode otherwise.
        _fiscalModeLabel.Text = _settings.FiscalDeviceEnabled
            ? _settings.FiscalDeviceTestMode ? "Тестов режим" : "Реален режим - чака adapter за модел"
            : "Изключено";
    }

    private async Task TestConnectionAsync()
    {
        try
        {
            SaveSettingsFromControls();
            await _apiClient.TestConnectionAsync();
            SetStatus("Връзката с soltaTia API е успешна.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешна връзка", ex);
        }
    }

    /// <summary>
    /// Saves the settings first so the API client uses the entered URL and token. It then replaces
    /// the local product list with the downloaded one, records the sync time, saves the products
    /// and resyncs stock without the true flag used elsewhere. If anything fails, the error is
    /// shown and a status line is not written.
    /// </summary>
    private async Task PullProductsAsync()
    {
        try
        {
            SaveSettingsFromControls();
            var dtos = await _apiClient.PullProductsAsync();
            Replace(_products, dtos);
            _settings.LastProductSyncAt = DateTime.Now;
            SaveProducts();
            SyncStockFromProducts(false);
            SetStatus($"Синхронизирани продукти: {dtos.Count}");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешна синхронизация на продукти", ex);
        }
    }

    private void AddLocalProduct()
    {
        // The suffix is a 17-digit local timestamp down to the millisecond. ExternalId and Sku
        // therefore stay distinct only as long as two products are not added within the same
        // millisecond.
        var suffix = DateTime.Now.ToString("yyyyMMddHHmmssfff");
        // The new product starts active and available, with price 0, VAT 20, minimum quantity 1
        // and step 1, so it is valid to sell in single units until the user edits it.
        var product = new ProductDto
        {
            ExternalId = "DESKTOP-" + suffix,
            Sku = "DESK-" + suffix,
            Name = "Нов продукт",
            Unit = "бр",
            Price = 0,
            Vat = 20,
            MinimumQuantity = 1,
            QuantityStep = 1,
            AvailabilityStatus = "available",
            IsActive = true,
            UpdatedAt = DateTime.Now
        };
        _products.Add(product);
        SaveProducts();
        SelectProduct(product);
        SetStatus("Добавен е нов локален продукт. Попълнете име, SKU/баркод, цена и натиснете „Качи към soltaTia“.");
    }

    /// <summary>
    /// Without a selected product, the method shows an information message and changes nothing.
    /// After the user confirms, the product is only flagged as inactive: it stays in _products and
    /// is saved with a new UpdatedAt.
    /// </summary>
    private void DeactivateSelectedProduct()
    {
        var product = SelectedProduct();
        if (product is null)
        {
            MessageBox.Show("Изберете продукт.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var confirm = MessageBox.Show(
            $"Продуктът „{product.Name}“ ще бъде маркиран като неактивен локално. При следващо качване към soltaTia той ще се деактивира и в каталога. Да продължа ли?",
            "Деактивиране на продукт",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Warning);
        if (confirm != DialogResult.Yes)
        {
            return;
        }

        product.IsActive = false;
        product.AvailabilityStatus = "unavailable";
        product.UpdatedAt = DateTime.Now;
        SaveProducts();
        // Refresh repaints the grid so the changed flag and status appear, because the product
        // object was modified in place.
        _productsGrid.Refresh();
        SetStatus($"Продуктът „{product.Name}“ е маркиран като неактивен.");
    }

    private void ImportProductPricesCsv()
    {
        // The import only updates products that already exist, so an empty list would match no
        // rows. In that case the method stops before opening the file dialog.
        if (_products.Count == 0)
        {
            MessageBox.Show("Първо изтеглете или създайте продукти. Импортът на цени обновява само вече познати артикули.", "soltaTia Warehouse", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new OpenFileDialog
        {
            Title = "Изберете CSV файл с цени",
            Filter = "CSV files (*.csv)|*.csv|Text files (*.txt)|*.txt|All files (*.*)|*.*",
            Multiselect = false
        };
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            // The import service updates matching entries in _products directly. Products are
            // saved and stock is resynced only when at least one row was updated; an import with
            // zero updates leaves storage untouched.
            var result = _productPriceImportService.ImportCsv(dialog.FileName, _products);
            if (result.UpdatedRows > 0)
            {
                SaveProducts();
                SyncStockFromProducts(false);
                _productsGrid.Refresh();
            }

            var message = $"Общо редове: {result.TotalRows}{Environment.NewLine}Обновени цени: {result.UpdatedRows}{Environment.NewLine}Ненамерени продукти: {result.NotFoundRows}{Environment.NewLine}Невалидни редове: {result.InvalidRows}";
            if (result.HasErrors)
            {
                // At most the first 12 issues are appended, which keeps the message box a
                // manageable size even for a large file with many bad rows.
                message += Environment.NewLine + Environment.NewLine + "Първи забележки:" + Environment.NewLine + string.Join(Environment.NewLine, result.Issues.Take(12));
            }

            MessageBox.Show(message, "Импорт на цени", MessageBoxButtons.OK, result.HasErrors ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
            SetStatus($"Импорт цени CSV: обновени {result.UpdatedRows}, ненамерени {result.NotFoundRows}, невалидни {result.InvalidRows}.");
        }
        catch (Exception ex)
        {
            ShowError("Неуспешен импорт на цени", ex);
        }
    }
}

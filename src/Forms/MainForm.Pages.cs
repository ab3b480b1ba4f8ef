/*
 * Builds the main window's tab pages, each one a layout of labelled panels or a toolbar above a
 * data grid, with every button wired by a lambda to a method elsewhere in the form. BuildSyncTab
 * and BuildSettingsTab also store the created last-sync labels, settings text boxes and combo
 * boxes in form fields so other methods can read and update them. The grid tabs bind a grid to an
 * existing form collection through DataSource. Several tabs reach the same operations, such as
 * pulling products or pushing replenishment requests, so each action runs through one shared
 * method.
 */
namespace SoltaTia.Warehouse.Forms;

public sealed partial class MainForm : Form
{
    /// <summary>
    /// Lays out the manual exchange page as a two-by-two grid: buttons and last-sync values in the
    /// top row, two explanatory notes below.
    /// </summary>
    private TabPage BuildSyncTab()
    {
        var page = new TabPage("Синхронизация");
        // Two equal columns; the top row is fixed at 232 pixels and the bottom row takes all
        // remaining height, so resizing the window only stretches the notes row.
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(2), ColumnCount = 2, RowCount = 2, BackColor = ShellCanvas };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 232));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        // Wrapping plus AutoScroll keeps every button reachable when the top row is too narrow or
        // too short for all ten.
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.LeftToRight, WrapContents = true, AutoScroll = true, Padding = new Padding(4) };
        // Saving settings runs synchronously, while the network actions below use async lambdas so
        // the handler returns at the first await and the UI thread keeps pumping messages during
        // the call.
        buttons.Controls.Add(ActionButton("Запази настройки", (_, _) => SaveSettingsFromControls()));
        buttons.Controls.Add(ActionButton("Тест връзка", async (_, _) => await TestConnectionAsync()));
        buttons.Controls.Add(ActionButton("Изтегли продукти", async (_, _) => await PullProductsAsync()));
        buttons.Controls.Add(ActionButton("Качи продукти", async (_, _) => await PushProductsAsync()));
        buttons.Controls.Add(ActionButton("Изтегли поръчки", async (_, _) => await PullOrdersAsync()));
        // These four pushes and both payment actions pass confirm: true. Product and order pulls
        // and the product push take no such argument.
        buttons.Controls.Add(ActionButton("Качи заявки доставка", async (_, _) => await PushReplenishmentRequestsAsync(confirm: true)));
        buttons.Controls.Add(ActionButton("Качи фактури", async (_, _) => await PushBillingDocumentsAsync(confirm: true)));
        buttons.Controls.Add(ActionButton("Качи складови документи", async (_, _) => await PushWarehouseDocumentsAsync(confirm: true)));
        buttons.Controls.Add(ActionButton("Изтегли плащания", async (_, _) => await PullPaymentRecordsAsync(confirm: true)));
        buttons.Controls.Add(ActionButton("Качи плащания", async (_, _) => await PushPaymentRecordsAsync(confirm: true)));

        // Six rows, indexed 0 to 5 by the AddCompactRow calls below, one per synchronised data
        // kind; the first column is fixed at 190 pixels for the captions.
        var lastSync = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 6 };
        lastSync.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 190));
        lastSync.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        // Each call creates a fresh label and overwrites the field, so building this tab again
        // leaves the fields pointing at the new page's labels only.
        _lastProductsSyncLabel = SyncValueLabel();
        _lastOrdersSyncLabel = SyncValueLabel();
        _lastReplenishmentSyncLabel = SyncValueLabel();
        _lastBillingSyncLabel = SyncValueLabel();
        _lastWarehouseDocumentsSyncLabel = SyncValueLabel();
        _lastPaymentRecordsSyncLabel = SyncValueLabel();
        AddCompactRow(lastSync, 0, "Продукти", _lastProductsSyncLabel);
        AddCompactRow(lastSync, 1, "Поръчки", _lastOrdersSyncLabel);
        AddCompactRow(lastSync, 2, "Заявки доставка", _lastReplenishmentSyncLabel);
        AddCompactRow(lastSync, 3, "Фактури", _lastBillingSyncLabel);
        AddCompactRow(lastSync, 4, "Складови документи", _lastWarehouseDocumentsSyncLabel);
        AddCompactRow(lastSync, 5, "Плащания", _lastPaymentRecordsSyncLabel);

        // Both notes are plain docked labels with fixed text and the same muted colour; they hold
        // no state.
        var note = new Label { Dock = DockStyle.Fill, Text = "Този екран използва същите sync методи като досегашния MVP. Настройките за URL, token, принтер и оператор се редактират от секция Настройки, а тук операторът изпълнява ръчните обменни операции.", ForeColor = Color.FromArgb(54, 68, 78), Padding = new Padding(6) };
        var notes = new Label { Dock = DockStyle.Fill, Text = "Запазена логика: продуктите и поръчките се дърпат от Warehouse API; продуктови, фактурни, складови документи и заявки се качват чрез съществуващия WarehouseApiClient. Локалната SQLite база остава първичният работен слой за склада.", ForeColor = Color.FromArgb(54, 68, 78), Padding = new Padding(6) };

        // The row and column arguments place each section panel in a specific cell: buttons
        // top-left, last-sync values top-right.
        layout.Controls.Add(SectionPanel("Ръчни sync операции", buttons), 0, 0);
        layout.Controls.Add(SectionPanel("Последна синхронизация", lastSync), 1, 0);
        layout.Controls.Add(SectionPanel("API режим", note), 0, 1);
        layout.Controls.Add(SectionPanel("Оперативна безопасност", notes), 1, 1);
        page.Controls.Add(layout);
        // Called after all six last-sync label fields have been assigned, so it sees the labels
        // that belong to this page.
        RefreshShellMetrics();
        return page;
    }

    /// <summary>
    /// Builds the settings form: a two-column card with captions on a 220-pixel left column and
    /// inputs on the right.
    /// </summary>
    private TabPage BuildSettingsTab()
    {
        var page = new TabPage("Настройки");
        var card = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(24), ColumnCount = 2, RowCount = 9, BackColor = ShellSurface };
        card.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 220));
        card.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

        // The four editors are stored in fields so that other methods, such as
        // SaveSettingsFromControls, can reach them by field.
        _apiUrlTextBox = new TextBox { Width = 560 };
        // UseSystemPasswordChar masks the token as it is typed.
        _tokenTextBox = new TextBox { Width = 560, UseSystemPasswordChar = true };
        // DropDownList style allows picking only from the list's items, never typing free text,
        // for both the printer and the role.
        _printerComboBox = new ComboBox { Width = 560, DropDownStyle = ComboBoxStyle.DropDownList };
        _operatorRoleComboBox = new ComboBox { Width = 560, DropDownStyle = ComboBoxStyle.DropDownList };

        AddRow(card, 0, "soltaTia URL", _apiUrlTextBox);
        AddRow(card, 1, "Warehouse API token", _tokenTextBox);
        AddRow(card, 2, "Принтер по подразбиране", _printerComboBox);
        AddRow(card, 3, "Роля на оператора", _operatorRoleComboBox);

        var actions = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, WrapContents = true, FlowDirection = FlowDirection.LeftToRight };
        // Same save and connection-test handlers as on the sync tab, so either page triggers
        // identical behaviour.
        actions.Controls.Add(ActionButton("Запази настройки", (_, _) => SaveSettingsFromControls()));
        actions.Controls.Add(ActionButton("Тест връзка", async (_, _) => await TestConnectionAsync()));
        actions.Controls.Add(ActionButton("Настройки издател", (_, _) => EditBillingSettings()));
        actions.Controls.Add(ActionButton("Фискално устройство", (_, _) => EditFiscalDeviceSettings()));
        // Switches the view using the key "devices" instead of opening a dialog.
        actions.Controls.Add(ActionButton("Към устройства", (_, _) => NavigateTo("devices")));
        // An empty label fills the caption column in row 4 so the action buttons line up under the
        // input column.
        card.Controls.Add(new Label(), 0, 4);
        card.Controls.Add(actions, 1, 4);
        // Row 5 pairs a bold caption with a note; its top padding of 12 pixels drops the note's
        // text below the caption's line.
        card.Controls.Add(new Label { Text = "Бележка", AutoSize = true, Font = new Font("Segoe UI Semibold", 10, FontStyle.Bold), Anchor = AnchorStyles.Left }, 0, 5);
        card.Controls.Add(new Label { Dock = DockStyle.Fill, AutoSize = false, Text = "Настройките се пазят локално и се използват от съществуващата sync логика. Смяната на API URL/token не променя локалната SQLite база; тя остава работният архив на склада.", ForeColor = Color.FromArgb(54, 68, 78), Padding = new Padding(0, 12, 0, 0) }, 1, 5);

        page.Controls.Add(SectionPanel("Основни настройки", card));
        return page;
    }

    /// <summary>
    /// Read-only movements list with CSV export and save; the grid shows the _stockMovements
    /// collection directly.
    /// </summary>
    private TabPage BuildMovementsTab()
    {
        var page = new TabPage("Движения");
        var layout = VerticalLayout();
        var toolbar = Toolbar();
        toolbar.Controls.Add(ActionButton("Експорт CSV", (_, _) => ExportStockMovementsCsv()));
        toolbar.Controls.Add(ActionButton("Запази движения", (_, _) => SaveMovements()));
        _movementsGrid = Grid(readOnly: true);
        _movementsGrid.DataSource = _stockMovements;
        // Controls are added toolbar first, then grid, and that order sets their order inside the
        // vertical layout.
        layout.Controls.Add(toolbar);
        layout.Controls.Add(_movementsGrid);
        page.Controls.Add(layout);
        return page;
    }

    /// <summary>
    /// Incoming-control page; new records and edits are started from the selected document, so the
    /// grid itself stays read-only.
    /// </summary>
    private TabPage BuildIncomingControlsTab()
    {
        var page = new TabPage("Входящ контрол");
        var layout = VerticalLayout();
        var toolbar = Toolbar();
        toolbar.Controls.Add(ActionButton("Нов/редакция от документ", (_, _) => EditIncomingControlForSelectedDocument()));
        toolbar.Controls.Add(ActionButton("Преглед", (_, _) => PreviewSelectedIncomingControl()));
        toolbar.Controls.Add(ActionButton("Печат", (_, _) => PrintSelectedIncomingControl()));
        toolbar.Controls.Add(ActionButton("Запази входящ контрол", (_, _) => SaveIncomingControls()));
        _incomingControlsGrid = Grid(readOnly: true);
        _incomingControlsGrid.DataSource = _incomingControls;
        layout.Controls.Add(toolbar);
        layout.Controls.Add(_incomingControlsGrid);
        page.Controls.Add(layout);
        return page;
    }

    /// <summary>
    /// Product catalogue page; the grid is editable, so cell edits write into _products, and
    /// SaveProducts stores them locally.
    /// </summary>
    private TabPage BuildProductsTab()
    {
        var page = new TabPage("Продукти");
        var layout = VerticalLayout();
        var toolbar = Toolbar();
        toolbar.Controls.Add(ActionButton("Нов продукт", (_, _) => AddLocalProduct()));
        toolbar.Controls.Add(ActionButton("Деактивирай продукт", (_, _) => DeactivateSelectedProduct()));
        toolbar.Controls.Add(ActionButton("Импорт продукти CSV", (_, _) => ImportProductCatalogCsv()));
        toolbar.Controls.Add(ActionButton("Импорт цени CSV", (_, _) => ImportProductPricesCsv()));
        // Pull and push here call the same methods as the sync tab's product buttons.
        toolbar.Controls.Add(ActionButton("Изтегли от soltaTia", async (_, _) => await PullProductsAsync()));
        toolbar.Controls.Add(ActionButton("Качи към soltaTia", async (_, _) => await PushProductsAsync()));
        // Calls SyncStockFromProducts with showMessage: true, like the stock tab's refresh button.
        toolbar.Controls.Add(ActionButton("Обнови складови артикули", (_, _) => SyncStockFromProducts(showMessage: true)));
        toolbar.Controls.Add(ActionButton("Запази локално", (_, _) => SaveProducts()));
        _productsGrid = Grid(readOnly: false);
        _productsGrid.DataSource = _products;
        layout.Controls.Add(toolbar);
        layout.Controls.Add(_productsGrid);
        page.Controls.Add(layout);
        return page;
    }

    /// <summary>
    /// Orders page: pull orders, build a dispatch document from the selected one, acknowledge it or
    /// print its waybill.
    /// </summary>
    private TabPage BuildOrdersTab()
    {
        var page = new TabPage("Поръчки");
        var layout = VerticalLayout();
        var toolbar = Toolbar();
        toolbar.Controls.Add(ActionButton("Изтегли поръчки", async (_, _) => await PullOrdersAsync()));
        toolbar.Controls.Add(ActionButton("Създай експедиционен документ", (_, _) => CreateDocumentFromSelectedOrder()));
        // Acknowledgement is awaited like the pulls, since it runs through an async method; the
        // other order actions are synchronous.
        toolbar.Controls.Add(ActionButton("Маркирай като импортирана", async (_, _) => await AcknowledgeSelectedOrderAsync()));
        toolbar.Controls.Add(ActionButton("Печат товарителница", (_, _) => PrintSelectedOrder()));
        _ordersGrid = Grid(readOnly: true);
        _ordersGrid.DataSource = _orders;
        layout.Controls.Add(toolbar);
        layout.Controls.Add(_ordersGrid);
        page.Controls.Add(layout);
        return page;
    }

    /// <summary>
    /// Stock page; the editable grid over _stockItems lets quantities be changed in place before
    /// SaveStockItems is used.
    /// </summary>
    private TabPage BuildStockTab()
    {
        var page = new TabPage("Склад");
        var layout = VerticalLayout();
        var toolbar = Toolbar();
        toolbar.Controls.Add(ActionButton("Обнови от продукти", (_, _) => SyncStockFromProducts(showMessage: true)));
        toolbar.Controls.Add(ActionButton("Вход стока", (_, _) => CreateStockReceiptForSelectedItem()));
        toolbar.Controls.Add(ActionButton("Корекция", (_, _) => CreateStockCorrectionForSelectedItem()));
        toolbar.Controls.Add(ActionButton("Под минимум", (_, _) => ShowLowStockItems()));
        toolbar.Controls.Add(ActionButton("Преглед етикет", (_, _) => PreviewSelectedStockLabel()));
        toolbar.Controls.Add(ActionButton("Печат етикет", (_, _) => PrintSelectedStockLabel()));
        toolbar.Controls.Add(ActionButton("Запази наличности", (_, _) => SaveStockItems()));
        _stockGrid = Grid(readOnly: false);
        _stockGrid.DataSource = _stockItems;
        layout.Controls.Add(toolbar);
        layout.Controls.Add(_stockGrid);
        page.Controls.Add(layout);
        return page;
    }

    /// <summary>
    /// Replenishment page covers the request lifecycle: create from low stock, mark sent, turn into
    /// a stock receipt, mark received, and print, export or push.
    /// </summary>
    private TabPage BuildReplenishmentTab()
    {
        var page = new TabPage("Заявки доставка");
        var layout = VerticalLayout();
        var toolbar = Toolbar();
        toolbar.Controls.Add(ActionButton("От под минимум", (_, _) => CreateReplenishmentFromLowStock()));
        toolbar.Controls.Add(ActionButton("Маркирай изпратена", (_, _) => MarkSelectedReplenishmentSent()));
        toolbar.Controls.Add(ActionButton("Създай вход стока", (_, _) => CreateStockReceiptFromSelectedReplenishment()));
        toolbar.Controls.Add(ActionButton("Маркирай получена", (_, _) => MarkSelectedReplenishmentReceived()));
        toolbar.Controls.Add(ActionButton("Преглед", (_, _) => PreviewSelectedReplenishment()));
        toolbar.Controls.Add(ActionButton("Печат", (_, _) => PrintSelectedReplenishment()));
        toolbar.Controls.Add(ActionButton("CSV", (_, _) => ExportSelectedReplenishmentCsv()));
        toolbar.Controls.Add(ActionButton("Качи към soltaTia", async (_, _) => await PushReplenishmentRequestsAsync(confirm: true)));
        toolbar.Controls.Add(ActionButton("Запази", (_, _) => SaveReplenishmentRequests()));
        _replenishmentGrid = Grid(readOnly: false);
        _replenishmentGrid.DataSource = _replenishmentRequests;
        _replenishmentGrid.DataBindingComplete += (_, _) =>
        {
            // Columns are matched by property name; the five listed stay bound and keep their
            // values but are not shown.
            HideColumn(_replenishmentGrid, "Id");
            HideColumn(_replenishmentGrid, "Lines");
            HideColumn(_replenishmentGrid, "SourceWarehouseDocumentId");
            HideColumn(_replenishmentGrid, "SupplierEmail");
            HideColumn(_replenishmentGrid, "SupplierPhone");
        };
        layout.Controls.Add(toolbar);
        layout.Controls.Add(_replenishmentGrid);
        page.Controls.Add(layout);
        return page;
    }

    /// <summary>
    /// Batches page; the editable grid over _stockBatches feeds the batch-sheet and label previews
    /// and prints, and SaveBatches stores the edits.
    /// </summary>
    private TabPage BuildBatchesTab()
    {
        var page = new TabPage("Партиди");
        var layout = VerticalLayout();
        var toolbar = Toolbar();
        toolbar.Controls.Add(ActionButton("Изтичащи скоро", (_, _) => ShowExpiringBatches()));
        toolbar.Controls.Add(ActionButton("Преглед партиден лист", (_, _) => PreviewBatchSheet()));
        toolbar.Controls.Add(ActionButton("Печат партиден лист", (_, _) => PrintBatchSheet()));
        toolbar.Controls.Add(ActionButton("Преглед етикет", (_, _) => PreviewSelectedBatchLabel()));
        toolbar.Controls.Add(ActionButton("Печат етикет", (_, _) => PrintSelectedBatchLabel()));
        toolbar.Controls.Add(ActionButton("Запази партиди", (_, _) => SaveBatches()));
        _batchesGrid = Grid(readOnly: false);
        _batchesGrid.DataSource = _stockBatches;
        layout.Controls.Add(toolbar);
        layout.Controls.Add(_batchesGrid);
        page.Controls.Add(layout);
        return page;
    }
}

/*
 * Main window. The constructor loads every persisted list from LocalStore into BindingLists and
 * builds the tab pages in a fixed order, naming each after its key. It then lays out the sidebar,
 * the workspace and a status footer in a shell table, loads the settings into controls and opens
 * the dashboard. Function keys give shortcuts to orders sync and to several tabs.
 */
using System.ComponentModel;
using SoltaTia.Warehouse.Models;
using SoltaTia.Warehouse.Services;

namespace SoltaTia.Warehouse.Forms;

public sealed partial class MainForm : Form
{
    private readonly LocalStore _store;
    private readonly WarehouseApiClient _apiClient;
    private readonly AppSettings _settings;
    private readonly PrintService _printService = new();
    private readonly DocumentFactoryService _documentFactory = new();
    private readonly StockMovementService _stockMovementService = new();
    private readonly ReplenishmentRequestService _replenishmentRequestService = new();
    private readonly BillingDocumentFactoryService _billingFactory = new();
    private readonly PaymentService _paymentService = new();
    private readonly CashbookReportService _cashbookReportService = new();
    private readonly CsvExportService _csvExportService = new();
    private readonly ProductPriceImportService _productPriceImportService = new();
    /// <summary>
    /// Unlike the services, this field is not readonly. It starts as an adapter built from the
    /// settings.
    /// </summary>
    private IFiscalDeviceAdapter _fiscalDevice;

    private readonly BindingList<ProductDto> _products;
    private readonly BindingList<OrderDto> _orders;
    private readonly BindingList<StockItem> _stockItems;
    private readonly BindingList<StockBatch> _stockBatches;
    private readonly BindingList<StockMovement> _stockMovements;
    private readonly BindingList<WarehouseDocument> _documents;
    private readonly BindingList<WarehouseIncomingControl> _incomingControls;
    private readonly BindingList<ReplenishmentRequest> _replenishmentRequests;
    private readonly BindingList<BillingDocument> _billingDocuments;
    private readonly BindingList<PaymentRecord> _payments;
    private readonly BindingSource _counterpartiesSource = new();
    private readonly BindingSource _inventoryDocumentsSource = new();

    /// <summary>
    /// Button lookup by key ignores letter case.
    /// </summary>
    private readonly Dictionary<string, Button> _navigationButtons = new(StringComparer.OrdinalIgnoreCase);
    private readonly TabControl _workspaceTabs = new() { Dock = DockStyle.Fill };
    /// <summary>
    /// These start as null! and so hold null until assigned; using one before that throws.
    /// </summary>
    private DataGridView _productsGrid = null!;
    private DataGridView _ordersGrid = null!;
    private DataGridView _stockGrid = null!;
    private DataGridView _documentsGrid = null!;
    private DataGridView _replenishmentGrid = null!;
    private DataGridView _inventoryStockGrid = null!;
    private DataGridView _inventoryDocumentsGrid = null!;
    private DataGridView _batchesGrid = null!;
    private DataGridView _incomingControlsGrid = null!;
    private DataGridView _movementsGrid = null!;
    private DataGridView _billingGrid = null!;
    private DataGridView _paymentsGrid = null!;
    private TextBox _apiUrlTextBox = null!;
    private TextBox _tokenTextBox = null!;
    private ComboBox _printerComboBox = null!;
    private ComboBox _operatorRoleComboBox = null!;

    /// <summary>
    /// These labels exist from field initialisation, before any tab is built.
    /// </summary>
    private Label _statusLabel = new();
    private Label _workspaceTitleLabel = new();
    private Label _workspaceSubtitleLabel = new();
    private Label _dashboardProductsValue = new();
    private Label _dashboardOrdersValue = new();
    private Label _dashboardLowStockValue = new();
    private Label _dashboardDocumentsValue = new();
    private Label _dashboardCashValue = new();
    private Label _dashboardSyncValue = new();
    private Label _dashboardFocusLabel = new();
    private Label _lastProductsSyncLabel = new();
    private Label _lastOrdersSyncLabel = new();
    private Label _lastReplenishmentSyncLabel = new();
    private Label _lastBillingSyncLabel = new();
    private Label _lastWarehouseDocumentsSyncLabel = new();
    private Label _lastPaymentRecordsSyncLabel = new();
    private Label _fiscalDeviceLabel = new();
    private Label _fiscalConnectionLabel = new();
    private Label _fiscalModeLabel = new();

    public MainForm(LocalStore store, WarehouseApiClient apiClient, AppSettings settings)
    {
        _store = store;
        _apiClient = apiClient;
        _settings = settings;
        _fiscalDevice = new ConfiguredFiscalDeviceAdapter(settings);
        // Every list is loaded before the tab pages are built below.
        _products = new BindingList<ProductDto>(store.LoadProducts());
        _orders = new BindingList<OrderDto>(store.LoadOrders());
        _stockItems = new BindingList<StockItem>(store.LoadStockItems());
        _stockBatches = new BindingList<StockBatch>(store.LoadBatches());
        _stockMovements = new BindingList<StockMovement>(store.LoadMovements());
        _documents = new BindingList<WarehouseDocument>(store.LoadDocuments());
        _incomingControls = new BindingList<WarehouseIncomingControl>(store.LoadIncomingControls());
        _replenishmentRequests = new BindingList<ReplenishmentRequest>(store.LoadReplenishmentRequests());
        _billingDocuments = new BindingList<BillingDocument>(store.LoadBillingDocuments());
        _payments = new BindingList<PaymentRecord>(store.LoadPayments());

        Text = "soltaTia Warehouse";
        Width = 1440;
        Height = 900;
        MinimumSize = new Size(1100, 700);
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = ShellCanvas;

        // Array order gives tab order. Each key becomes the page's Name, and the same keys are
        // passed to NavigateTo below and in ProcessCmdKey.
        var pages = new (string Key, Func<TabPage> Build)[]
        {
            ("dashboard", BuildDashboardTab),
            ("orders", BuildOrdersTab),
            ("stock", BuildStockTab),
            ("documents", BuildDocumentsTab),
            ("replenishment", BuildReplenishmentTab),
            ("inventory", BuildInventoryAuditTab),
            ("products", BuildProductsTab),
            ("counterparties", BuildCounterpartiesTab),
            ("batches", BuildBatchesTab),
            ("incoming-controls", BuildIncomingControlsTab),
            ("movements", BuildMovementsTab),
            ("billing", BuildBillingTab),
            ("payments", BuildPaymentsTab),
            ("sync", BuildSyncTab),
            ("settings", BuildSettingsTab),
            ("devices", BuildDevicesTab)
        };
        foreach (var (key, build) in pages)
        {
            var page = build();
            page.Name = key;
            _workspaceTabs.TabPages.Add(page);
        }

        var shell = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };
        // The sidebar column is a fixed 280 px and the workspace takes the rest of the width.
        shell.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 280));
        shell.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        shell.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        // The bottom row is 30 px high for the footer, which spans both columns.
        shell.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
        shell.Controls.Add(BuildSidebar(), 0, 0);
        shell.Controls.Add(BuildWorkspaceFrame(), 1, 0);
        var footer = BuildStatusFooter();
        shell.Controls.Add(footer, 0, 1);
        shell.SetColumnSpan(footer, 2);
        Controls.Add(shell);

        // This is subscribed only after the pages are added, so selection changes during building
        // do not call it.
        _workspaceTabs.SelectedIndexChanged += (_, _) => SyncNavigationState();
        // Settings are put into the controls before the first navigation.
        LoadSettingsToControls();
        NavigateTo("dashboard");
    }

    /// <summary>
    /// This runs before the focused control gets the key, so shortcuts work inside grids and text
    /// boxes, and returning true consumes the key. keyData includes modifiers, so Shift+F2 does not
    /// match F2.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        switch (keyData)
        {
            case Keys.F2:
                // The task is discarded, so the key returns at once without waiting for the pull.
                _ = PullOrdersAsync();
                return true;
            case Keys.F6:
                NavigateTo("replenishment");
                return true;
            case Keys.F7:
                NavigateTo("inventory");
                return true;
            case Keys.F8:
                NavigateTo("billing");
                return true;
            case Keys.F9:
                NavigateTo("sync");
                return true;
            default:
                return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}

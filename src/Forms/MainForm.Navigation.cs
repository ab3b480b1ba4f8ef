/*
 * Builds the main window's shell: a sidebar of navigation buttons, a header-and-tabs workspace
 * frame, a status footer, and the Dashboard and counterparties tabs. Each sidebar button is stored
 * in `_navigationButtons` under a key, and clicking it calls `NavigateTo`. `NavigateTo` selects
 * the tab page whose `Name` matches that key, ignoring case. `SyncNavigationState` then restyles
 * every stored button, writes the header title and subtitle, and refreshes the shell metrics. The
 * header labels and dashboard value labels are created here and kept in fields, so these builders
 * must run before anything that writes to those fields.
 */
namespace SoltaTia.Warehouse.Forms;

public sealed partial class MainForm : Form
{
    private Control BuildSidebar()
    {
        // Clears the registry first so that rebuilding the sidebar leaves no entries pointing at
        // buttons from an earlier sidebar, which `SyncNavigationState` would otherwise keep
        // restyling.
        _navigationButtons.Clear();
        var sidebar = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = ShellSidebar,
            Padding = new Padding(16, 18, 16, 14)
        };

        var sidebarLayout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 3,
            ColumnCount = 1,
            BackColor = ShellSidebar
        };
        // Three rows: a fixed 118 px brand block, a navigation list that takes all remaining
        // height, and a fixed 74 px footer.
        sidebarLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 118));
        sidebarLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        sidebarLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 74));

        var brandLayout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 4,
            ColumnCount = 1,
            BackColor = ShellSidebar
        };
        // The brand rows add up to 38 + 24 + 32 = 94 px of text; the last row takes the rest of
        // the 118 px block and holds only the divider line.
        brandLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 38));
        brandLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
        brandLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
        brandLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        brandLayout.Controls.Add(new Label
        {
            Text = "soltaTia",
            Dock = DockStyle.Fill,
            ForeColor = Color.White,
            Font = new Font("Segoe UI Semibold", 19f, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleLeft
        }, 0, 0);
        brandLayout.Controls.Add(new Label
        {
            Text = "Warehouse ERP Desktop",
            Dock = DockStyle.Fill,
            ForeColor = ShellSidebarMuted,
            Font = new Font("Segoe UI", 9f, FontStyle.Regular),
            TextAlign = ContentAlignment.MiddleLeft
        }, 0, 1);
        brandLayout.Controls.Add(new Label
        {
            Text = "Оперативен склад | Local-first",
            Dock = DockStyle.Fill,
            ForeColor = Color.FromArgb(243, 190, 135),
            Font = new Font("Segoe UI Semibold", 8f, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleLeft
        }, 0, 2);
        // Docked to the top of the leftover row at 1 px high, this panel draws a thin separator
        // under the brand text rather than filling the row.
        brandLayout.Controls.Add(new Panel { Dock = DockStyle.Top, Height = 1, BackColor = Color.FromArgb(62, 75, 91) }, 0, 3);

        // A single top-down column with no wrapping, so buttons stack in the order they are added
        // and the panel scrolls once the list is taller than the space between the brand and
        // footer rows.
        var navigation = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            AutoScroll = true,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            BackColor = ShellSidebar,
            Padding = new Padding(0, 8, 0, 0)
        };
        // The key argument must equal the `Name` of a tab page, because `NavigateTo` matches on
        // it. The two-digit number and the hint are only part of the button caption.
        AddNavigationButton(navigation, "dashboard", "01", "Dashboard", "оперативен поглед");
        AddNavigationSection(navigation, "Продажби и склад");
        AddNavigationButton(navigation, "orders", "02", "Продажби", "поръчки и експедиции");
        AddNavigationButton(navigation, "stock", "03", "Наличности", "складови количества");
        AddNavigationButton(navigation, "documents", "04", "Складови документи", "вход / изход");
        AddNavigationButton(navigation, "replenishment", "05", "Доставки", "заявки към доставчик");
        AddNavigationButton(navigation, "inventory", "06", "Ревизии и брак", "контрол на склада");
        AddNavigationSection(navigation, "Номенклатури");
        AddNavigationButton(navigation, "products", "07", "Стоки", "SKU, баркод, цени");
        AddNavigationButton(navigation, "counterparties", "08", "Контрагенти", "клиенти и партньори");
        AddNavigationButton(navigation, "batches", "09", "Партиди", "FEFO и срокове");
        AddNavigationButton(navigation, "incoming-controls", "10", "Входящ контрол", "HACCP приемане");
        AddNavigationButton(navigation, "movements", "11", "Движения", "audit следа");
        AddNavigationSection(navigation, "Финанси и система");
        AddNavigationButton(navigation, "billing", "12", "Фактуриране", "фактури и известия");
        AddNavigationButton(navigation, "payments", "13", "Плащания / Каса", "ордери и каса");
        AddNavigationButton(navigation, "sync", "14", "Синхронизация", "Warehouse API");
        AddNavigationButton(navigation, "settings", "15", "Настройки", "API и оператор");
        AddNavigationButton(navigation, "devices", "16", "Устройства", "принтери и fiscal");

        // Static text built once; the shortcut names shown here are display only and are not bound
        // to keys by this method.
        var sidebarFooter = new Label
        {
            Text = "F2 Продажба   F6 Доставка\nSync статус в долната лента",
            Dock = DockStyle.Fill,
            ForeColor = ShellSidebarMuted,
            BackColor = ShellSidebarRaised,
            Font = new Font("Segoe UI", 8f, FontStyle.Regular),
            Padding = new Padding(12, 10, 10, 8),
            TextAlign = ContentAlignment.MiddleLeft
        };
        
        // The brand, navigation and footer are placed in rows 0, 1 and 2, matching the row styles
        // declared above.
        sidebarLayout.Controls.Add(brandLayout, 0, 0);
        sidebarLayout.Controls.Add(navigation, 0, 1);
        sidebarLayout.Controls.Add(sidebarFooter, 0, 2);
        sidebar.Controls.Add(sidebarLayout);
        return sidebar;
    }

    /// <summary>
    /// Lays out a fixed 58 px header over the shared `_workspaceTabs` control. `_workspaceTabs` is
    /// not created here and must already exist when this runs.
    /// </summary>
    private Control BuildWorkspaceFrame()
    {
        var frame = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 2,
            ColumnCount = 1,
            Padding = new Padding(16, 14, 16, 14),
            BackColor = ShellCanvas
        };
        // The header row is 58 px high, which fits the title (32 px) and subtitle (22 px) rows
        // below with 4 px to spare. The tab control fills every remaining pixel.
        frame.RowStyles.Add(new RowStyle(SizeType.Absolute, 58));
        frame.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        var headerText = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 2,
            ColumnCount = 1,
            BackColor = ShellCanvas
        };
        headerText.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
        headerText.RowStyles.Add(new RowStyle(SizeType.Absolute, 22));
        // Both header labels are created here without text. `SyncNavigationState` fills them, so
        // this frame must be built before that method first runs or its label writes would hit
        // unassigned fields.
        _workspaceTitleLabel = new Label
        {
            Dock = DockStyle.Fill,
            Font = new Font("Segoe UI Semibold", 17f, FontStyle.Bold),
            ForeColor = Color.FromArgb(31, 39, 48),
            TextAlign = ContentAlignment.MiddleLeft
        };
        _workspaceSubtitleLabel = new Label
        {
            Dock = DockStyle.Fill,
            Font = new Font("Segoe UI", 9f, FontStyle.Regular),
            ForeColor = Color.FromArgb(91, 101, 115),
            TextAlign = ContentAlignment.MiddleLeft
        };
        headerText.Controls.Add(_workspaceTitleLabel, 0, 0);
        headerText.Controls.Add(_workspaceSubtitleLabel, 0, 1);

        frame.Controls.Add(headerText, 0, 0);
        frame.Controls.Add(_workspaceTabs, 0, 1);
        return frame;
    }

    /// <summary>
    /// Builds a one-row status bar split 55/25/20 percent between the live status message, the
    /// database path and a fixed mode caption.
    /// </summary>
    private Control BuildStatusFooter()
    {
        var footer = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 1,
            ColumnCount = 3,
            BackColor = Color.FromArgb(44, 53, 63),
            Padding = new Padding(12, 0, 12, 0)
        };
        footer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55));
        footer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25));
        footer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));
        // `_statusLabel` is kept in a field so other code can update the message; `AutoEllipsis`
        // cuts long messages with an ellipsis instead of wrapping them.
        _statusLabel = new Label { Dock = DockStyle.Fill, ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
        footer.Controls.Add(_statusLabel, 0, 0);
        // The path is read from `_store` once, when the footer is built, so the label keeps that
        // text for the life of the control. A long path is shortened with an ellipsis.
        footer.Controls.Add(new Label { Text = $"База: {_store.DatabasePath}", Dock = DockStyle.Fill, ForeColor = Color.FromArgb(207, 216, 226), TextAlign = ContentAlignment.MiddleCenter, AutoEllipsis = true }, 1, 0);
        footer.Controls.Add(new Label { Text = "Local-first sync", Dock = DockStyle.Fill, ForeColor = Color.FromArgb(207, 216, 226), TextAlign = ContentAlignment.MiddleRight }, 2, 0);
        return footer;
    }

    /// <summary>
    /// Adds a group heading to the navigation column. It is not registered in `_navigationButtons`
    /// and has no click handler, so it is never highlighted or navigated to.
    /// </summary>
    private void AddNavigationSection(FlowLayoutPanel navigation, string text)
    {
        // The 12 px top margin separates each group from the buttons above it. Bottom alignment
        // with only a 2 px bottom margin keeps the heading close to the first button of its group.
        navigation.Controls.Add(new Label
        {
            Text = text.ToUpperInvariant(),
            Width = 204,
            Height = 28,
            Margin = new Padding(0, 12, 0, 2),
            ForeColor = ShellSidebarMuted,
            Font = new Font("Segoe UI Semibold", 8f, FontStyle.Bold),
            TextAlign = ContentAlignment.BottomLeft
        });
    }

    /// <summary>
    /// Creates one flat sidebar button, wires its click to `NavigateTo` with the captured key, and
    /// records it in `_navigationButtons` so `SyncNavigationState` can restyle it.
    /// </summary>
    private void AddNavigationButton(FlowLayoutPanel navigation, string key, string number, string text, string hint)
    {
        // The caption is two lines: the number and title, then the hint indented with spaces. With
        // number "03" it reads "03   " plus the title, a newline, then six spaces before the hint.
        var button = new Button
        {
            Text = $"{number}   {text}{Environment.NewLine}      {hint}",
            Width = 226,
            Height = 50,
            Margin = new Padding(0, 2, 0, 3),
            Padding = new Padding(11, 4, 8, 4),
            TextAlign = ContentAlignment.MiddleLeft,
            FlatStyle = FlatStyle.Flat,
            BackColor = ShellSidebar,
            ForeColor = Color.White,
            Font = NavigationFont
        };
        // A zero border width leaves only the background colour to mark the active item, which is
        // the colour `SyncNavigationState` switches.
        button.FlatAppearance.BorderSize = 0;
        button.Click += (_, _) => NavigateTo(key);
        navigation.Controls.Add(button);
        // The indexer overwrites any earlier entry with the same key. The earlier button stays in
        // the panel but is no longer restyled; only the last one added with that key is tracked.
        _navigationButtons[key] = button;
    }

    /// <summary>
    /// Scans the tab pages in order and selects the first whose `Name` equals the key ignoring
    /// case, so "Orders" finds a page named "orders". If no page matches, the selection, button
    /// styling and header are all left unchanged.
    /// </summary>
    private void NavigateTo(string key)
    {
        foreach (TabPage page in _workspaceTabs.TabPages)
        {
            if (string.Equals(page.Name, key, StringComparison.OrdinalIgnoreCase))
            {
                _workspaceTabs.SelectedTab = page;
                // Restyling is done right after selecting the page, so the sidebar highlight and
                // header match the tab that was just chosen.
                SyncNavigationState();
                return;
            }
        }
    }

    /// <summary>
    /// Brings the sidebar and header in line with the selected tab. With no selected tab the key is
    /// an empty string, so no button is active, the title falls back to a fixed caption and the
    /// subtitle uses the default text.
    /// </summary>
    private void SyncNavigationState()
    {
        var selected = _workspaceTabs.SelectedTab?.Name ?? "";
        foreach (var item in _navigationButtons)
        {
            // Key matching ignores case here as in `NavigateTo`, so the button registered as
            // "stock" is marked active for a page named "Stock".
            var active = string.Equals(item.Key, selected, StringComparison.OrdinalIgnoreCase);
            item.Value.BackColor = active ? ShellAccent : ShellSidebar;
            item.Value.ForeColor = active ? Color.White : Color.FromArgb(235, 239, 244);
            item.Value.Font = active ? NavigationActiveFont : NavigationFont;
            // The active button keeps the accent colour on hover so it does not flicker; inactive
            // buttons hover to the raised sidebar colour.
            item.Value.FlatAppearance.MouseOverBackColor = active ? ShellAccent : ShellSidebarRaised;
        }
        _workspaceTitleLabel.Text = _workspaceTabs.SelectedTab?.Text ?? "soltaTia Warehouse";
        // `WorkspaceSubtitle` compares keys exactly, unlike the case-insensitive button match. A
        // page named "Stock" would highlight its button but get the default subtitle.
        _workspaceSubtitleLabel.Text = WorkspaceSubtitle(selected);
        // Metrics are refreshed on every navigation so the dashboard counters are current when a
        // page is shown.
        RefreshShellMetrics();
    }

    /// <summary>
    /// Maps a lowercase navigation key to its header subtitle. Any key not listed, including the
    /// empty string used when no tab is selected, gets the final default line.
    /// </summary>
    private static string WorkspaceSubtitle(string key)
    {
        return key switch
        {
            "dashboard" => "Единен оперативен поглед към склад, документи, синхронизация и каса.",
            "products" => "Номенклатура, SKU, баркодове, цени, ДДС и публикуване към soltaTia.",
            "counterparties" => "Обобщен read-only регистър от поръчки, складови документи и фактури.",
            "orders" => "Поръчки от soltaTia, маркиране като импортирани и подготовка за експедиция.",
            "stock" => "Наличности, минимални количества, вход, корекции и складови етикети.",
            "replenishment" => "Заявки за доставка от артикули под минимум и синхронизация към API.",
            "batches" => "Партиди, срокове на годност, произход, FEFO и партидни етикети.",
            "inventory" => "Ревизии, брак, скенерни броения и финализиране с audit следа.",
            "documents" => "Експедиционни документи, входящи разписки, товарни листове и комплектоване.",
            "billing" => "Фактури, дебитни/кредитни известия, дневник продажби и експорт.",
            "payments" => "Плащания, фискални очаквания, платежни ордери и касова книга.",
            "movements" => "Неизтриваема оперативна следа от вход, изход, корекции, ревизии и брак.",
            "incoming-controls" => "HACCP приемателен контрол към входящи стокови разписки.",
            "sync" => "Ръчни sync операции със запазените Warehouse API методи.",
            "settings" => "API, token, принтер по подразбиране и роля на оператора.",
            "devices" => "Принтери и фискално устройство с безопасен adapter слой.",
            _ => "Local-first складов MVP с професионален ERP shell."
        };
    }

    /// <summary>
    /// Builds the Dashboard page in four stacked rows: a dark hero banner, five operation cards, a
    /// row of six counters beside a session note, and a pair of work panels that fills the
    /// remaining height.
    /// </summary>
    private TabPage BuildDashboardTab()
    {
        // The constructor sets only the tab caption, not `Name`. Because `NavigateTo` and the
        // button highlight match on `Name`, the page needs the name "dashboard" before the sidebar
        // can select it.
        var page = new TabPage("Dashboard");
        var root = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(2),
            RowCount = 4,
            ColumnCount = 1,
            BackColor = ShellCanvas
        };
        // The first three rows have fixed heights of 150, 158 and 136 px, 444 px together; only
        // the last row stretches with the window.
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 150));
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 158));
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 136));
        root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        var hero = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 3,
            ColumnCount = 3,
            Padding = new Padding(24, 18, 24, 18),
            BackColor = ShellInk
        };
        // The hero text column takes 58 percent of the width and the two status panels share the
        // rest, 22 and 20 percent.
        hero.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 58));
        hero.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 22));
        hero.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));
        hero.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
        hero.RowStyles.Add(new RowStyle(SizeType.Absolute, 46));
        hero.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        hero.Controls.Add(new Label
        {
            Text = "WAREHOUSE CONTROL CENTER",
            Dock = DockStyle.Fill,
            ForeColor = Color.FromArgb(245, 185, 120),
            Font = new Font("Segoe UI Semibold", 9f, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleLeft
        }, 0, 0);
        hero.Controls.Add(new Label
        {
            Text = "Работен ден в склада",
            Dock = DockStyle.Fill,
            ForeColor = Color.White,
            Font = new Font("Segoe UI Semibold", 22f, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleLeft
        }, 0, 1);
        hero.Controls.Add(new Label
        {
            Text = "Продажби, доставки, ревизии, фактуриране и синхронизация в един локален ERP прозорец. Данните остават local-first, а Warehouse API се използва за контролирана обмяна.",
            Dock = DockStyle.Fill,
            ForeColor = Color.FromArgb(214, 224, 235),
            Font = new Font("Segoe UI", 10f, FontStyle.Regular),
            TextAlign = ContentAlignment.TopLeft
        }, 0, 2);
        // Each status panel is added at row 0 and then fetched back by position to span all three
        // rows. The span must be set after the add, since `GetControlFromPosition` only finds a
        // control that is already placed.
        hero.Controls.Add(HeroStatusPanel("Режим", "Local-first", "SQLite + API sync"), 1, 0);
        hero.SetRowSpan(hero.GetControlFromPosition(1, 0), 3);
        // The operator label is read once here, so this panel keeps that text until the dashboard
        // is built again.
        hero.Controls.Add(HeroStatusPanel("Оператор", CurrentOperatorLabel(), "активна смяна"), 2, 0);
        hero.SetRowSpan(hero.GetControlFromPosition(2, 0), 3);

        var operations = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 5,
            RowCount = 1,
            BackColor = ShellCanvas,
            Padding = new Padding(0, 14, 0, 8)
        };
        // Five equal 20 percent columns give each operation card the same width.
        for (var index = 0; index < 5; index++)
        {
            operations.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));
        }
        // Only this card starts work directly, pulling orders through an async handler. The other
        // four cards only switch tabs through `NavigateTo`.
        operations.Controls.Add(OperationCard("Продажба", "F2", "Поръчки и експедиция", "Изтегли поръчки", Color.FromArgb(39, 126, 190), async (_, _) => await PullOrdersAsync()), 0, 0);
        operations.Controls.Add(OperationCard("Доставка", "F6", "Заявки и входящи разписки", "Към доставки", Color.FromArgb(45, 156, 112), (_, _) => NavigateTo("replenishment")), 1, 0);
        operations.Controls.Add(OperationCard("Ревизия", "F7", "Броене, брак и audit следа", "Отвори ревизии", Color.FromArgb(190, 82, 63), (_, _) => NavigateTo("inventory")), 2, 0);
        operations.Controls.Add(OperationCard("Фактура", "F8", "Издаване, плащане и дневник", "Към фактури", Color.FromArgb(135, 93, 180), (_, _) => NavigateTo("billing")), 3, 0);
        operations.Controls.Add(OperationCard("Синхронизация", "F9", "Warehouse API операции", "Sync център", ShellAccent, (_, _) => NavigateTo("sync")), 4, 0);

        var operationalRow = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 1,
            BackColor = ShellCanvas
        };
        operationalRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        // The counter grid takes all width left after a fixed 176 px column for the session note.
        operationalRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 176));
        // The date, time and operator are formatted once when the page is built, as day.month.year
        // hour:minute, and do not update later.
        var sessionPanel = new Label
        {
            Text = $"Смяна: {DateTime.Now:dd.MM.yyyy HH:mm}\nОператор: {CurrentOperatorLabel()}\nСтатус: готов за работа",
            Dock = DockStyle.Fill,
            BackColor = ShellSurface,
            ForeColor = ShellMutedInk,
            Padding = new Padding(14, 12, 12, 10),
            TextAlign = ContentAlignment.MiddleRight
        };
        var dashboardGrid = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 6,
            RowCount = 1,
            BackColor = ShellCanvas,
            Padding = new Padding(0, 0, 10, 0)
        };
        // Six columns of 100/6 ≈ 16.67 percent each, one for every counter card added below.
        for (var column = 0; column < 6; column++)
        {
            dashboardGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / 6f));
        }
        // The value labels are stored in fields before they are placed in cards, so
        // `RefreshShellMetrics` can later update the numbers without searching the control tree.
        _dashboardProductsValue = DashboardValueLabel();
        _dashboardOrdersValue = DashboardValueLabel();
        _dashboardLowStockValue = DashboardValueLabel();
        _dashboardDocumentsValue = DashboardValueLabel();
        _dashboardCashValue = DashboardValueLabel();
        _dashboardSyncValue = DashboardValueLabel();
        dashboardGrid.Controls.Add(DashboardCard("Стоки", _dashboardProductsValue, "активна номенклатура", Color.FromArgb(39, 126, 190)), 0, 0);
        dashboardGrid.Controls.Add(DashboardCard("Поръчки", _dashboardOrdersValue, "локално изтеглени", Color.FromArgb(45, 156, 112)), 1, 0);
        dashboardGrid.Controls.Add(DashboardCard("Под минимум", _dashboardLowStockValue, "искат внимание", Color.FromArgb(190, 82, 63)), 2, 0);
        dashboardGrid.Controls.Add(DashboardCard("Документи", _dashboardDocumentsValue, "складови активни", Color.FromArgb(135, 93, 180)), 3, 0);
        dashboardGrid.Controls.Add(DashboardCard("Каса", _dashboardCashValue, "плащания", Color.FromArgb(196, 121, 45)), 4, 0);
        dashboardGrid.Controls.Add(DashboardCard("Sync", _dashboardSyncValue, "потенциални качвания", ShellAccent), 5, 0);
        operationalRow.Controls.Add(dashboardGrid, 0, 0);
        operationalRow.Controls.Add(sessionPanel, 1, 0);

        var workRow = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 1,
            BackColor = ShellCanvas
        };
        workRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 46));
        workRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 54));
        // A 2 by 3 grid of shortcut buttons; three rows of 33.333 percent split the panel height
        // evenly.
        var quickActions = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3, Padding = new Padding(4) };
        quickActions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        quickActions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        quickActions.RowStyles.Add(new RowStyle(SizeType.Percent, 33.333f));
        quickActions.RowStyles.Add(new RowStyle(SizeType.Percent, 33.333f));
        quickActions.RowStyles.Add(new RowStyle(SizeType.Percent, 33.333f));
        // The three async shortcuts await their pull or push calls inside the click handler, so
        // the UI thread is not blocked while they run.
        quickActions.Controls.Add(CompactAction("Изтегли поръчки", async (_, _) => await PullOrdersAsync()), 0, 0);
        quickActions.Controls.Add(CompactAction("Синхронизирай продукти", async (_, _) => await PullProductsAsync()), 1, 0);
        quickActions.Controls.Add(CompactAction("Качи продукти", async (_, _) => await PushProductsAsync()), 0, 1);
        quickActions.Controls.Add(CompactAction("Артикули под минимум", (_, _) => ShowLowStockItems()), 1, 1);
        quickActions.Controls.Add(CompactAction("Товарен лист", (_, _) => PreviewLoadingManifest()), 0, 2);
        quickActions.Controls.Add(CompactAction("Към синхронизация", (_, _) => NavigateTo("sync")), 1, 2);

        // Kept in a field and given no text here, so other code can write the focus summary;
        // `AutoEllipsis` cuts text that does not fit the panel.
        _dashboardFocusLabel = new Label
        {
            Dock = DockStyle.Fill,
            ForeColor = ShellMutedInk,
            Font = new Font("Segoe UI", 10f, FontStyle.Regular),
            Padding = new Padding(10),
            AutoEllipsis = true
        };

        workRow.Controls.Add(SectionPanel("Бързи операции", quickActions), 0, 0);
        workRow.Controls.Add(SectionPanel("Оперативен фокус", _dashboardFocusLabel), 1, 0);

        root.Controls.Add(hero, 0, 0);
        root.Controls.Add(operations, 0, 1);
        root.Controls.Add(operationalRow, 0, 2);
        root.Controls.Add(workRow, 0, 3);
        page.Controls.Add(root);
        // Called only after every dashboard value label and the focus label have been assigned, so
        // the first metrics pass has every label it writes to.
        RefreshShellMetrics();
        return page;
    }

    /// <summary>
    /// Builds the counterparties page: a toolbar of refresh and navigation actions above a grid
    /// bound to `_counterpartiesSource`.
    /// </summary>
    private TabPage BuildCounterpartiesTab()
    {
        var page = new TabPage("Контрагенти");
        var root = VerticalLayout();
        var toolbar = Toolbar();
        toolbar.Controls.Add(ActionButton("Обнови", (_, _) => RefreshCounterparties()));
        // This reuses the same order pull as the dashboard. Refreshing the grid afterwards is left
        // to the separate Refresh button.
        toolbar.Controls.Add(ActionButton("Изтегли поръчки", async (_, _) => await PullOrdersAsync()));
        toolbar.Controls.Add(ActionButton("Към документи", (_, _) => NavigateTo("documents")));
        toolbar.Controls.Add(ActionButton("Към фактуриране", (_, _) => NavigateTo("billing")));
        var grid = Grid(true);
        // The grid is bound to the shared source before the first refresh, so the rows loaded by
        // `RefreshCounterparties` appear without binding it again.
        grid.DataSource = _counterpartiesSource;
        RefreshCounterparties();
        root.Controls.Add(toolbar);
        root.Controls.Add(grid);
        page.Controls.Add(root);
        return page;
    }
}

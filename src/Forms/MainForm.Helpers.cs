/*
 * Helpers for the main form fall into four groups. The save methods persist one in-memory
 * collection through _store, refresh the shell metrics and write a timestamped line to the status
 * label. The static factories build the styled WinForms panels, buttons, cards and grids the
 * screens are assembled from, and they share the palette fields below. Role helpers convert
 * between stored role codes and the labels shown to the user. Two modal prompts loop until they
 * get valid input or the user cancels, and a sanitizer turns arbitrary text into a usable file
 * name.
 */
using SoltaTia.Warehouse.Models;
using System.ComponentModel;
using System.Globalization;

namespace SoltaTia.Warehouse.Forms;

public sealed partial class MainForm : Form
{
    /// <summary>
    /// Shared palette for the factories below. ShellBorder is used as the background of outer
    /// frames that have one pixel of padding, so it shows as a thin border around a white inner
    /// surface. ShellAccent is the hover color of action buttons.
    /// </summary>
    private static readonly Color ShellCanvas = Color.FromArgb(232, 237, 242);
    private static readonly Color ShellSurface = Color.FromArgb(255, 255, 255);
    private static readonly Color ShellSidebar = Color.FromArgb(22, 31, 42);
    private static readonly Color ShellSidebarRaised = Color.FromArgb(31, 43, 57);
    private static readonly Color ShellSidebarMuted = Color.FromArgb(151, 165, 181);
    private static readonly Color ShellAccent = Color.FromArgb(204, 104, 42);
    private static readonly Color ShellAccentDark = Color.FromArgb(137, 67, 32);
    private static readonly Color ShellBorder = Color.FromArgb(202, 211, 221);
    private static readonly Color ShellInk = Color.FromArgb(27, 36, 48);
    private static readonly Color ShellMutedInk = Color.FromArgb(86, 100, 116);
    /// <summary>
    /// The navigation fonts differ only in weight, so marking an item active changes boldness
    /// without changing its size.
    /// </summary>
    private static readonly Font NavigationFont = new("Segoe UI", 9f, FontStyle.Regular);
    private static readonly Font NavigationActiveFont = new("Segoe UI", 9f, FontStyle.Bold);

    private void SaveBillingDocuments()
    {
        // Committing the pending cell edit first pushes a value still being typed into the bound
        // object; without this, that value would be missing from _billingDocuments when it is
        // saved.
        _billingGrid.EndEdit();
        _store.SaveBillingDocuments(_billingDocuments);
        RefreshShellMetrics();
        SetStatus("Фактурните документи са запазени локално.");
    }

    private void SavePayments()
    {
        // Same commit-before-save step as for billing documents, so an unfinished cell edit
        // reaches _payments before it is stored.
        _paymentsGrid.EndEdit();
        _store.SavePayments(_payments);
        RefreshShellMetrics();
        SetStatus("Плащанията са запазени локално.");
    }

    private void SaveMovements()
    {
        // No grid edit is committed here; the collection is saved as it currently stands in
        // memory.
        _store.SaveMovements(_stockMovements);
        RefreshShellMetrics();
        SetStatus("Складовите движения са запазени локално.");
    }

    private void SaveIncomingControls()
    {
        _store.SaveIncomingControls(_incomingControls);
        RefreshShellMetrics();
        SetStatus("Входящият контрол е запазен локално.");
    }

    /// <summary>
    /// Only inventory-count and scrap documents are shown on this screen.
    /// </summary>
    private void RefreshInventoryDocuments()
    {
        var allowedTypes = new[]
        {
            WarehouseDocumentType.InventoryCount,
            WarehouseDocumentType.Scrap
        };
        // Newest DocumentDate comes first, and documents on the same date are ordered by Number
        // descending.
        var visibleDocuments = _documents
            .Where(document => allowedTypes.Contains(document.Type))
            .OrderByDescending(document => document.DocumentDate)
            .ThenByDescending(document => document.Number)
            .ToList();
        // Assigning a fresh list replaces every row in the bound grid instead of merging with the
        // previous rows.
        _inventoryDocumentsSource.DataSource = visibleDocuments;
        _inventoryDocumentsGrid.Refresh();
    }

    private void SetStatus(string message)
    {
        // Prefixes local clock time, for example "14:05:09 - " followed by the message. The call
        // to RefreshShellMetrics means any status update also refreshes the metrics.
        _statusLabel.Text = $"{DateTime.Now:HH:mm:ss} - {message}";
        RefreshShellMetrics();
    }

    /// <summary>
    /// The failure is shown twice: once on the status line, which keeps it visible after the dialog
    /// closes, and once in a modal error box that blocks until acknowledged.
    /// </summary>
    private void ShowError(string title, Exception ex)
    {
        SetStatus($"{title}: {ex.Message}");
        MessageBox.Show(ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    /// <summary>
    /// Clears and refills the existing BindingList rather than assigning a new one, so controls
    /// already bound to this instance keep their binding and see the new contents.
    /// </summary>
    private static void Replace<T>(BindingList<T> list, IEnumerable<T> items)
    {
        list.Clear();
        foreach (var item in items)
        {
            list.Add(item);
        }
    }

    /// <summary>
    /// RowStyles are applied by index. The style added here only lines up with the label and
    /// control when callers pass row values in the same order as they call this method, starting at
    /// 0. Each row is 52 px high, with the label in column 0 and the control in column 1.
    /// </summary>
    private static void AddRow(TableLayoutPanel panel, int row, string label, Control control)
    {
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));
        panel.Controls.Add(new Label
        {
            Text = label,
            AutoSize = true,
            ForeColor = Color.FromArgb(39, 48, 58),
            Font = new Font("Segoe UI Semibold", 10F, FontStyle.Bold),
            Anchor = AnchorStyles.Left
        }, 0, row);
        panel.Controls.Add(control, 1, row);
    }

    /// <summary>
    /// Denser variant of AddRow with 36 px rows. The label fills its cell and is vertically
    /// centered so it aligns with single-line inputs, and the same row-order rule applies.
    /// </summary>
    private static void AddCompactRow(TableLayoutPanel panel, int row, string label, Control control)
    {
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
        panel.Controls.Add(new Label
        {
            Text = label,
            Dock = DockStyle.Fill,
            Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold),
            ForeColor = Color.FromArgb(54, 68, 78),
            TextAlign = ContentAlignment.MiddleLeft
        }, 0, row);
        panel.Controls.Add(control, 1, row);
    }

    /// <summary>
    /// AutoSize lets the button grow to fit long text, while MinimumSize keeps it at least 132×38.
    /// The right and bottom margins space the buttons apart when a wrapping toolbar holds them.
    /// </summary>
    private static Button ActionButton(string text, EventHandler handler)
    {
        var button = new Button
        {
            Text = text,
            AutoSize = true,
            Height = 38,
            MinimumSize = new Size(132, 38),
            Margin = new Padding(0, 0, 9, 9),
            Padding = new Padding(14, 7, 14, 7),
            BackColor = Color.FromArgb(44, 63, 83),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold)
        };
        button.FlatAppearance.BorderSize = 0;
        button.FlatAppearance.MouseOverBackColor = ShellAccent;
        button.Click += handler;
        return button;
    }

    /// <summary>
    /// Fixed 78 px strip docked to the top. Buttons wrap onto a second line and the strip scrolls
    /// when they still don't fit.
    /// </summary>
    private static FlowLayoutPanel Toolbar()
    {
        return new FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            Height = 78,
            Padding = new Padding(10, 8, 10, 8),
            FlowDirection = FlowDirection.LeftToRight,
            WrapContents = true,
            AutoScroll = true,
            BackColor = Color.FromArgb(246, 248, 251)
        };
    }

    /// <summary>
    /// Two-row layout: an 84 px first row, sized for a toolbar, and a second row that takes all
    /// remaining height.
    /// </summary>
    private static TableLayoutPanel VerticalLayout()
    {
        var panel = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 2,
            ColumnCount = 1
        };
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 84));
        panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        return panel;
    }

    private static Panel WrapGrid(string title, DataGridView grid)
    {
        var panel = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = ShellSurface,
            Padding = new Padding(1)
        };
        var label = new Label
        {
            Text = title,
            Dock = DockStyle.Top,
            Height = 34,
            Font = new Font("Segoe UI Semibold", 10F, FontStyle.Bold),
            ForeColor = Color.FromArgb(39, 48, 58),
            Padding = new Padding(8, 8, 0, 0),
            BackColor = Color.FromArgb(246, 248, 251)
        };
        // WinForms docks controls from the end of the collection backwards. Because the title
        // label is added last, it claims the top 34 px first, and the grid fills what remains.
        // Reversing these two calls would let the grid sit under the title.
        panel.Controls.Add(grid);
        panel.Controls.Add(label);
        return panel;
    }

    /// <summary>
    /// Forces the content to Dock.Fill so it occupies the whole second row. The outer frame, with a
    /// ShellBorder background and 1 px padding, draws a border around the white table. The title
    /// row is 34 px and the content row takes the rest.
    /// </summary>
    private static Panel SectionPanel(string title, Control content)
    {
        content.Dock = DockStyle.Fill;
        var frame = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = ShellBorder,
            Padding = new Padding(1),
            Margin = new Padding(6)
        };
        var table = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 2,
            ColumnCount = 1,
            BackColor = ShellSurface,
            Padding = new Padding(14)
        };
        table.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
        table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        table.Controls.Add(new Label
        {
            Text = title,
            Dock = DockStyle.Fill,
            Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold),
            ForeColor = Color.FromArgb(39, 48, 58),
            TextAlign = ContentAlignment.MiddleLeft
        }, 0, 0);
        table.Controls.Add(content, 0, 1);
        frame.Controls.Add(table);
        return frame;
    }

    /// <summary>
    /// Returned with no text; the caller keeps the reference and sets Text when the metric values
    /// are known.
    /// </summary>
    private static Label DashboardValueLabel()
    {
        return new Label
        {
            Dock = DockStyle.Fill,
            Font = new Font("Segoe UI Semibold", 22F, FontStyle.Bold),
            ForeColor = ShellInk,
            TextAlign = ContentAlignment.MiddleLeft
        };
    }

    /// <summary>
    /// Three stacked rows: the title upper-cased with invariant rules, a 34 px value line that ends
    /// in an ellipsis when too long, and the detail text filling the remaining height.
    /// </summary>
    private static Control HeroStatusPanel(string title, string value, string detail)
    {
        var panel = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 3,
            ColumnCount = 1,
            BackColor = Color.FromArgb(35, 47, 62),
            Padding = new Padding(14, 12, 14, 12),
            Margin = new Padding(12, 2, 0, 2)
        };
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
        panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        panel.Controls.Add(new Label
        {
            Text = title.ToUpperInvariant(),
            Dock = DockStyle.Fill,
            ForeColor = ShellSidebarMuted,
            Font = new Font("Segoe UI Semibold", 8F, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleLeft
        }, 0, 0);
        panel.Controls.Add(new Label
        {
            Text = value,
            Dock = DockStyle.Fill,
            ForeColor = Color.White,
            Font = new Font("Segoe UI Semibold", 12F, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleLeft,
            AutoEllipsis = true
        }, 0, 1);
        panel.Controls.Add(new Label
        {
            Text = detail,
            Dock = DockStyle.Fill,
            ForeColor = Color.FromArgb(211, 222, 235),
            Font = new Font("Segoe UI", 8F, FontStyle.Regular),
            TextAlign = ContentAlignment.TopLeft
        }, 0, 2);
        return panel;
    }

    /// <summary>
    /// The card's text has three lines: shortcut, two spaces and title; then detail; then action.
    /// The hover color lightens the accent by 36 on each channel, capped at 255. For example,
    /// ShellAccent (204,104,42) becomes (240,140,78), and a channel of 230 would stop at 255.
    /// </summary>
    private static Button OperationCard(string title, string shortcut, string detail, string action, Color accent, EventHandler handler)
    {
        var button = new Button
        {
            Dock = DockStyle.Fill,
            Margin = new Padding(5, 0, 5, 0),
            Padding = new Padding(14, 12, 14, 12),
            FlatStyle = FlatStyle.Flat,
            BackColor = ShellSurface,
            ForeColor = ShellInk,
            TextAlign = ContentAlignment.MiddleLeft,
            Font = new Font("Segoe UI", 9F, FontStyle.Regular),
            Text = $"{shortcut}  {title}{Environment.NewLine}{detail}{Environment.NewLine}{action}"
        };
        button.FlatAppearance.BorderColor = ShellBorder;
        button.FlatAppearance.BorderSize = 1;
        button.FlatAppearance.MouseOverBackColor = Color.FromArgb(Math.Min(255, accent.R + 36), Math.Min(255, accent.G + 36), Math.Min(255, accent.B + 36));
        button.Click += handler;
        return button;
    }

    /// <summary>
    /// Fills its layout cell, so its size comes from the parent table rather than from the text.
    /// Hovering switches to a fixed light blue instead of an accent color.
    /// </summary>
    private static Button CompactAction(string text, EventHandler handler)
    {
        var button = new Button
        {
            Text = text,
            Dock = DockStyle.Fill,
            Margin = new Padding(4),
            Padding = new Padding(10, 4, 10, 4),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(246, 249, 252),
            ForeColor = ShellInk,
            Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleCenter
        };
        button.FlatAppearance.BorderColor = ShellBorder;
        button.FlatAppearance.BorderSize = 1;
        button.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 239, 247);
        button.Click += handler;
        return button;
    }

    /// <summary>
    /// Plain 9 pt label returned without text, to be filled in later by its caller.
    /// </summary>
    private static Label SyncValueLabel()
    {
        return new Label
        {
            Dock = DockStyle.Fill,
            Font = new Font("Segoe UI", 9F, FontStyle.Regular),
            ForeColor = ShellInk,
            TextAlign = ContentAlignment.MiddleLeft
        };
    }

    /// <summary>
    /// The card has four rows: a 4 px strip in the accent color, a 26 px title, a 44 px row for the
    /// caller-supplied valueLabel, and the detail text in the remaining space. The caller keeps
    /// valueLabel so it can update the number without rebuilding the card.
    /// </summary>
    private static Panel DashboardCard(string title, Label valueLabel, string detail, Color accent)
    {
        var frame = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = ShellBorder,
            Padding = new Padding(1),
            Margin = new Padding(5, 0, 5, 0)
        };
        var panel = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 4,
            ColumnCount = 1,
            BackColor = ShellSurface,
            Padding = new Padding(12, 10, 12, 10)
        };
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 4));
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
        panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));
        panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        panel.Controls.Add(new Panel { Dock = DockStyle.Fill, BackColor = accent }, 0, 0);
        panel.Controls.Add(new Label
        {
            Text = title,
            Dock = DockStyle.Fill,
            Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold),
            ForeColor = Color.FromArgb(91, 101, 115),
            TextAlign = ContentAlignment.MiddleLeft
        }, 0, 1);
        panel.Controls.Add(valueLabel, 0, 2);
        panel.Controls.Add(new Label
        {
            Text = detail,
            Dock = DockStyle.Fill,
            Font = new Font("Segoe UI", 8F, FontStyle.Regular),
            ForeColor = Color.FromArgb(112, 124, 139),
            TextAlign = ContentAlignment.TopLeft
        }, 0, 3);
        frame.Controls.Add(panel);
        return frame;
    }

    /// <summary>
    /// Internal rather than private, so other types in the assembly can create grids with the same
    /// style. Columns are generated from the bound object's public properties, which is why
    /// [Browsable(false)] properties stay hidden. Users cannot add or delete rows, and selection is
    /// one full row at a time. EnableHeadersVisualStyles must be false for the custom header colors
    /// to take effect.
    /// </summary>
    internal static DataGridView Grid(bool readOnly = true)
    {
        return new DataGridView
        {
            Dock = DockStyle.Fill,
            ReadOnly = readOnly,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AutoGenerateColumns = true,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            MultiSelect = false,
            BackgroundColor = Color.White,
            BorderStyle = BorderStyle.None,
            EnableHeadersVisualStyles = false,
            GridColor = ShellBorder,
            RowHeadersVisible = false,
            ColumnHeadersDefaultCellStyle = new DataGridViewCellStyle
            {
                BackColor = Color.FromArgb(54, 68, 78),
                ForeColor = Color.White,
                Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold)
            },
            AlternatingRowsDefaultCellStyle = new DataGridViewCellStyle
            {
                BackColor = Color.FromArgb(247, 249, 252)
            }
        };
    }

    private static void HideColumn(DataGridView grid, string columnName)
    {
        if (grid.Columns.Contains(columnName))
        {
            grid.Columns[columnName].Visible = false;
        }
    }

    /// <summary>
    /// Produces "user / role", or only the role label when the environment reports no user name.
    /// </summary>
    private string CurrentOperatorLabel()
    {
        var userName = Environment.UserName;
        var role = RoleLabel(_settings.OperatorRole);
        return string.IsNullOrWhiteSpace(userName) ? role : $"{userName} / {role}";
    }

    /// <summary>
    /// Any code other than "operator" or "admin", including "warehouse_manager" and unrecognized
    /// values, maps to the warehouse-manager label.
    /// </summary>
    private static string RoleLabel(string value)
    {
        return value switch
        {
            "operator" => "Оператор",
            "admin" => "Администратор",
            _ => "Складов отговорник"
        };
    }

    /// <summary>
    /// Inverse of RoleLabel: any label that matches neither of the first two becomes
    /// "warehouse_manager". The three codes survive a RoleLabel to RoleValue round trip.
    /// </summary>
    private static string RoleValue(string label)
    {
        return label switch
        {
            "Оператор" => "operator",
            "Администратор" => "admin",
            _ => "warehouse_manager"
        };
    }

    /// <summary>
    /// Only the warehouse_manager and admin codes may finalize; "operator" and any other stored
    /// value are refused.
    /// </summary>
    private bool CanFinalizeDocuments()
    {
        return _settings.OperatorRole is "warehouse_manager" or "admin";
    }

    /// <summary>
    /// A blank or whitespace-only existing note is replaced rather than kept. Otherwise the new
    /// note is added on its own line, for example "A" plus "B" gives "A", a newline, then "B".
    /// </summary>
    private static string AppendDocumentNote(string existingNote, string newNote)
    {
        return string.IsNullOrWhiteSpace(existingNote)
            ? newNote
            : existingNote + Environment.NewLine + newNote;
    }

    /// <summary>
    /// Returns the trimmed text, or null when the dialog is cancelled or closed. The same form
    /// instance is shown again after each rejected attempt, so typed text is preserved between
    /// tries.
    /// </summary>
    private static string? PromptForRequiredText(string title, string label)
    {
        using var prompt = new Form
        {
            Text = title,
            Width = 460,
            Height = 220,
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MinimizeBox = false,
            MaximizeBox = false
        };
        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(16),
            RowCount = 3,
            ColumnCount = 1
        };
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 48));
        var labelControl = new Label { Text = label, Dock = DockStyle.Fill, Font = new Font("Segoe UI", 10F, FontStyle.Bold) };
        var inputControl = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
        var actions = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 90 };
        var cancel = new Button { Text = "Отказ", DialogResult = DialogResult.Cancel, Width = 90 };
        actions.Controls.Add(ok);
        actions.Controls.Add(cancel);
        layout.Controls.Add(labelControl, 0, 0);
        layout.Controls.Add(inputControl, 0, 1);
        layout.Controls.Add(actions, 0, 2);
        prompt.Controls.Add(layout);
        prompt.AcceptButton = ok;
        prompt.CancelButton = cancel;

        // ShowDialog is re-entered after every blank submission, so OK on an empty or
        // whitespace-only box never closes the prompt with a value.
        while (prompt.ShowDialog() == DialogResult.OK)
        {
            var value = inputControl.Text.Trim();
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            MessageBox.Show("Въведете причина, за да остане следа.", title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        return null;
    }

    /// <summary>
    /// Returns a value greater than zero, or null on cancel or close. The dialog re-appears after a
    /// message whenever parsing fails or the number is zero or negative.
    /// </summary>
    private static decimal? PromptForRequiredDecimal(string title, string label)
    {
        using var prompt = new Form
        {
            Text = title,
            Width = 420,
            Height = 180,
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MinimizeBox = false,
            MaximizeBox = false
        };
        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(16),
            RowCount = 3,
            ColumnCount = 1
        };
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 42));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 48));
        var labelControl = new Label { Text = label, Dock = DockStyle.Fill, Font = new Font("Segoe UI", 10F, FontStyle.Bold) };
        var inputControl = new TextBox { Dock = DockStyle.Fill };
        var actions = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 90 };
        var cancel = new Button { Text = "Отказ", DialogResult = DialogResult.Cancel, Width = 90 };
        actions.Controls.Add(ok);
        actions.Controls.Add(cancel);
        layout.Controls.Add(labelControl, 0, 0);
        layout.Controls.Add(inputControl, 0, 1);
        layout.Controls.Add(actions, 0, 2);
        prompt.Controls.Add(layout);
        prompt.AcceptButton = ok;
        prompt.CancelButton = cancel;

        while (prompt.ShowDialog() == DialogResult.OK)
        {
            // Commas become dots before an invariant-culture parse. For example, "12,50" becomes
            // "12.50" and parses to 12.50, while "1,234.5" becomes "1.234.5" and is rejected.
            if (decimal.TryParse(inputControl.Text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var value) && value > 0)
            {
                return value;
            }

            MessageBox.Show("Въведете положителна сума.", title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        return null;
    }

    /// <summary>
    /// Row shape for the counterparty grid, holding per-counterparty counts, turnover and
    /// last-activity time.
    /// </summary>
    private sealed class CounterpartyRow
    {
        public string Name { get; set; } = "";
        public string Bulstat { get; set; } = "";
        public string Source { get; set; } = "";
        public string Email { get; set; } = "";
        public string Phone { get; set; } = "";
        public int Orders { get; set; }
        public int WarehouseDocuments { get; set; }
        public int BillingDocuments { get; set; }
        public int ReplenishmentRequests { get; set; }
        public decimal Turnover { get; set; }
        [Browsable(false)]
        public DateTime? LastActivityAt { get; set; }
        /// <summary>
        /// Formats the date as day.month.year, for example 05.03.2024, or an empty string when
        /// there has been no activity.
        /// </summary>
        public string LastActivity => LastActivityAt.HasValue ? LastActivityAt.Value.ToString("dd.MM.yyyy") : "";
    }

    /// <summary>
    /// Replaces each character the platform forbids in file names with '-'; for example, on Windows
    /// "INV/12" becomes "INV-12". A result that is empty or only whitespace falls back to
    /// "document".
    /// </summary>
    private static string SafeFileName(string value)
    {
        var invalidChars = Path.GetInvalidFileNameChars();
        var safe = new string(value.Select(ch => invalidChars.Contains(ch) ? '-' : ch).ToArray());
        return string.IsNullOrWhiteSpace(safe) ? "document" : safe;
    }
}

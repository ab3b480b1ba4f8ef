/*
 * Subclasses build their rows in the constructor with AddField, AddText and AddGrid, which append
 * to a two-column table in call order. OK calls TryAccept, and only a true result sets
 * DialogResult.OK, which closes a modal dialog. Refuse shows a message and returns false, so
 * subclasses write "return Refuse(...)" or "condition || Refuse(...)". The Cancel button is the
 * form's CancelButton, so Esc also closes.
 */
using System.Globalization;

namespace SoltaTia.Warehouse.Forms;

/// <summary>
/// Common frame of the dialogs: "label / field" rows and OK / Отказ. OK closes only when TryAccept agrees.
/// </summary>
public abstract class InputDialog : Form
{
    private readonly TableLayoutPanel _fields;

    protected InputDialog(string title, int width, int height)
    {
        Text = title;
        Width = width;
        Height = height;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        // Column 0 is a fixed 210 px for the labels, and column 1 takes the rest of the width.
        _fields = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(16), ColumnCount = 2 };
        _fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 210));
        _fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        // Controls flow right to left, so OK, added first, sits at the right edge with Отказ to
        // its left.
        var actions = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 48, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
        var ok = new Button { Text = "OK", Width = 90 };
        // The button's own DialogResult closes the dialog without calling TryAccept.
        var cancel = new Button { Text = "Отказ", DialogResult = DialogResult.Cancel, Width = 90 };
        ok.Click += (_, _) =>
        {
            if (TryAccept())
            {
                DialogResult = DialogResult.OK;
            }
        };
        actions.Controls.Add(ok);
        actions.Controls.Add(cancel);
        Controls.Add(_fields);
        Controls.Add(actions);
        CancelButton = cancel;
    }

    protected abstract bool TryAccept();

    protected T AddField<T>(string label, T control) where T : Control
    {
        // The post-increment returns the old count as the new row's index, so the first row is 0.
        var row = _fields.RowCount++;
        _fields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        _fields.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
        // The label text also becomes the control's accessible name.
        control.AccessibleName = label;
        control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        _fields.Controls.Add(control, 1, row);
        return control;
    }

    protected TextBox AddText(string label, string? value)
    {
        return AddField(label, new TextBox { Text = value ?? "" });
    }

    protected DataGridView AddGrid(DataGridView grid)
    {
        var row = _fields.RowCount++;
        // The grid's row takes 100 percent of the free height while auto-size rows keep their
        // natural height. The grid spans both columns.
        _fields.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        grid.Dock = DockStyle.Fill;
        _fields.Controls.Add(grid, 0, row);
        _fields.SetColumnSpan(grid, 2);
        return grid;
    }

    protected bool Refuse(string message)
    {
        MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        return false;
    }

    protected static bool TryParseDecimal(string text, out decimal value)
    {
        // Commas become dots before an invariant parse, so "12,5" and "12.5" both give 12.5, while
        // "1,234.5" becomes "1.234.5" and fails.
        return decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out value);
    }

    protected static bool TryParseOptionalDecimal(string text, out decimal? value)
    {
        // A blank or whitespace text succeeds with null. A failed parse returns false with value
        // 0.
        value = null;
        if (string.IsNullOrWhiteSpace(text))
        {
            return true;
        }

        var parsed = TryParseDecimal(text, out var number);
        value = number;
        return parsed;
    }
}

/*
 * Scanner variant of the count dialog, in which counts cannot be typed in the grid. Each Enter in
 * the scan box looks up a row by barcode or SKU, ignoring letter case, and adds one to its count.
 * ChangedRows then only includes rows that were scanned.
 */
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Forms;

public sealed class InventoryScanCountDialog : InventoryCountDialog
{
    private readonly HashSet<InventoryAuditDraftLine> _scanned = [];
    private readonly TextBox _scanBox;

    public InventoryScanCountDialog(IEnumerable<StockItem> items)
        : this("Бърза ревизия със скенер", ItemRows(items))
    {
    }

    public InventoryScanCountDialog(IEnumerable<StockBatch> batches)
        : this("Бърза партидна ревизия", BatchRows(batches))
    {
    }

    private InventoryScanCountDialog(string title, IEnumerable<InventoryAuditDraftLine> rows)
        : base(title, rows, countEditable: false)
    {
        _scanBox = AddText("Баркод / SKU (Enter)", "");
        _scanBox.KeyDown += (_, e) =>
        {
            if (e.KeyCode == Keys.Enter)
            {
                // This keeps Enter from going on as a normal key press once the scan is handled.
                e.SuppressKeyPress = true;
                Scan(_scanBox.Text);
                _scanBox.Clear();
            }
        };
    }

    public override List<InventoryAuditDraftLine> ChangedRows =>
        Rows.Where(row => _scanned.Contains(row) && row.CountedQuantity != row.SystemQuantity).ToList();

    public void Scan(string code)
    {
        var value = code.Trim();
        if (value.Length == 0)
        {
            return;
        }

        // If several rows share a code, the first one wins.
        var row = Rows.FirstOrDefault(line =>
            string.Equals(line.Barcode, value, StringComparison.OrdinalIgnoreCase)
            || string.Equals(line.Sku, value, StringComparison.OrdinalIgnoreCase));
        if (row is null)
        {
            Refuse($"Непознат код: {value}");
            return;
        }

        // The first scan of a row resets it to 0, so with a system quantity of 5 the first scan
        // gives 1 and the third gives 3. Rows never scanned keep their system quantity.
        if (_scanned.Add(row))
        {
            row.CountedQuantity = 0;
        }

        row.CountedQuantity += 1;
        Grid.Refresh();
    }
}

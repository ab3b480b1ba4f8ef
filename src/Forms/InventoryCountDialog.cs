/*
 * Holds a stock count grid. Each row comes from a stock item or a batch and carries a system
 * quantity and a counted quantity that starts equal to it. The user edits the counted quantity and
 * a reason. Only columns listed in VisibleColumns are shown, with local headers, and only Reason
 * and, when countEditable, CountedQuantity can be edited. ChangedRows gives the rows whose count
 * differs from the system quantity, and GeneralReason is a free text for all of them. Protected
 * members let the scanner variant reuse the rows and grid.
 */
using System.ComponentModel;
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Forms;

public class InventoryCountDialog : InputDialog
{
    /// <summary>
    /// Keys are property names matched against each column's DataPropertyName. Any property not
    /// listed, such as ProductId or UnitPrice, stays hidden.
    /// </summary>
    private static readonly Dictionary<string, string> VisibleColumns = new()
    {
        [nameof(InventoryAuditDraftLine.ProductName)] = "Артикул",
        [nameof(InventoryAuditDraftLine.Sku)] = "SKU",
        [nameof(InventoryAuditDraftLine.Barcode)] = "Баркод",
        [nameof(InventoryAuditDraftLine.BatchNumber)] = "Партида",
        [nameof(InventoryAuditDraftLine.ExpiryDate)] = "Срок",
        [nameof(InventoryAuditDraftLine.Unit)] = "Мярка",
        [nameof(InventoryAuditDraftLine.SystemQuantity)] = "Системно",
        [nameof(InventoryAuditDraftLine.CountedQuantity)] = "Преброено",
        [nameof(InventoryAuditDraftLine.Reason)] = "Причина"
    };

    private readonly TextBox _generalReason;

    public InventoryCountDialog(IEnumerable<StockItem> items)
        : this("Масова ревизия", ItemRows(items), countEditable: true)
    {
    }

    public InventoryCountDialog(IEnumerable<StockBatch> batches)
        : this("Ревизия по партиди", BatchRows(batches), countEditable: true)
    {
    }

    protected InventoryCountDialog(string title, IEnumerable<InventoryAuditDraftLine> rows, bool countEditable)
        : base(title, 980, 600)
    {
        // Rows are taken into a BindingList once, so grid edits land on these same objects.
        Rows = new BindingList<InventoryAuditDraftLine>(rows.ToList());
        Grid = AddGrid(MainForm.Grid(readOnly: false));
        Grid.DataBindingComplete += (_, _) =>
        {
            foreach (DataGridViewColumn column in Grid.Columns)
            {
                column.Visible = VisibleColumns.TryGetValue(column.DataPropertyName, out var header);
                // A column without a mapping keeps its generated header.
                column.HeaderText = header ?? column.HeaderText;
                column.ReadOnly = !(column.DataPropertyName == nameof(InventoryAuditDraftLine.Reason)
                    || (countEditable && column.DataPropertyName == nameof(InventoryAuditDraftLine.CountedQuantity)));
            }
        };
        Grid.DataSource = Rows;
        _generalReason = AddText("Общо основание", "");
    }

    /// <summary>
    /// For example, system 10 and counted 8 is included, while untouched rows stay equal and are
    /// left out. This is virtual so the scanner dialog can narrow it.
    /// </summary>
    public virtual List<InventoryAuditDraftLine> ChangedRows =>
        Rows.Where(row => row.CountedQuantity != row.SystemQuantity).ToList();

    public string GeneralReason => _generalReason.Text.Trim();

    protected BindingList<InventoryAuditDraftLine> Rows { get; }

    protected DataGridView Grid { get; }

    protected static IEnumerable<InventoryAuditDraftLine> ItemRows(IEnumerable<StockItem> items)
    {
        // Counted starts equal to the system quantity, so untouched rows count as unchanged. Item
        // rows take the last known price and the VAT rate.
        return items.Select(item => new InventoryAuditDraftLine
        {
            ProductId = item.ProductId,
            ExternalProductId = item.ExternalProductId,
            Sku = item.Sku,
            Barcode = item.Barcode,
            ProductName = item.Name,
            Unit = item.Unit,
            SystemQuantity = item.Quantity,
            CountedQuantity = item.Quantity,
            UnitPrice = item.LastKnownPrice,
            VatPercent = item.VatPercent
        });
    }

    protected static IEnumerable<InventoryAuditDraftLine> BatchRows(IEnumerable<StockBatch> batches)
    {
        // Batch rows take the last cost price and carry the batch number, expiry, origin and
        // location, with no VAT rate.
        return batches.Select(batch => new InventoryAuditDraftLine
        {
            ProductId = batch.ProductId,
            ExternalProductId = batch.ExternalProductId,
            Sku = batch.Sku,
            Barcode = batch.Barcode,
            ProductName = batch.ProductName,
            Unit = batch.Unit,
            SystemQuantity = batch.Quantity,
            CountedQuantity = batch.Quantity,
            UnitPrice = batch.LastCostPrice,
            BatchNumber = batch.BatchNumber,
            ExpiryDate = batch.ExpiryDate,
            OriginCountry = batch.OriginCountry,
            StorageLocation = batch.StorageLocation
        });
    }

    protected override bool TryAccept()
    {
        // This commits a value still being typed in the current cell; without it, that value would
        // be missed by the check and by ChangedRows.
        Grid.EndEdit();
        // Zero passes, and only negative counts are refused.
        return Rows.All(row => row.CountedQuantity >= 0) || Refuse("Преброеното количество не може да е отрицателно.");
    }
}

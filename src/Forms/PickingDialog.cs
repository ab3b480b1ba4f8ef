/*
 * Lets the user record picking for a warehouse document. Each line gets a row with editable picked
 * quantity and note. On OK the pending edit is committed and negatives are refused. Then the
 * picked quantity, a timestamp and the note are written back to every line. Cancel leaves the
 * lines untouched, since rows hold their own copies of these values.
 */
using System.ComponentModel;
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Forms;

public sealed class PickingDialog : InputDialog
{
    private readonly List<PickingRow> _rows;
    private readonly DataGridView _grid;

    public PickingDialog(WarehouseDocument document)
        : base($"Комплектоване {document.Number}", 860, 520)
    {
        _rows = document.Lines.Select(line => new PickingRow(line)).ToList();
        _grid = AddGrid(MainForm.Grid(readOnly: false));
        _grid.DataSource = _rows;
    }

    protected override bool TryAccept()
    {
        _grid.EndEdit();
        // The check comes before any write, so a refusal leaves all lines unchanged.
        if (_rows.Any(row => row.Picked < 0))
        {
            return Refuse("Комплектованото количество не може да е отрицателно.");
        }

        foreach (var row in _rows)
        {
            row.Line.PickedQuantity = row.Picked;
            // Every line is stamped, including those whose quantity did not change.
            row.Line.PickedAt = DateTime.Now;
            // A blank note is stored as null.
            row.Line.PickingNote = string.IsNullOrWhiteSpace(row.Note) ? null : row.Note.Trim();
        }

        return true;
    }

    private sealed class PickingRow(WarehouseDocumentLine line)
    {
        [Browsable(false)]
        public WarehouseDocumentLine Line { get; } = line;

        [DisplayName("Артикул")]
        public string Product => Line.ProductName;

        [DisplayName("Партида")]
        public string? Batch => Line.BatchNumber;

        [DisplayName("Количество")]
        public decimal Quantity => Line.Quantity;

        [DisplayName("Мярка")]
        public string Unit => Line.Unit;

        [DisplayName("Комплектовано")]
        public decimal Picked { get; set; } = line.PickedQuantity ?? line.Quantity;

        [DisplayName("Бележка")]
        public string? Note { get; set; } = line.PickingNote;
    }
}

/*
 * Lets the user assign stock batches to the lines of a warehouse document. The grid has one row
 * for each pair of a document line and a batch that StockMovementService.MatchingBatches returns
 * for it with positive available quantity. Pressing the choose button copies the selected batch's
 * number, expiry, origin and location straight onto that line and sets Changed. OK therefore
 * accepts without checks, and Changed reports whether any line was edited.
 */
using System.ComponentModel;
using SoltaTia.Warehouse.Models;
using SoltaTia.Warehouse.Services;

namespace SoltaTia.Warehouse.Forms;

public sealed class BatchSelectionDialog : InputDialog
{
    private readonly DataGridView _grid;

    public BatchSelectionDialog(WarehouseDocument document, BindingList<StockBatch> batches)
        : base($"Избор на партида {document.Number}", 900, 520)
    {
        _grid = AddGrid(MainForm.Grid());
        // A line with several matching batches appears in several rows, and a line with none has
        // no row. Batches at zero or negative availability are left out.
        _grid.DataSource = document.Lines
            .SelectMany(line => StockMovementService.MatchingBatches(batches, line)
                .Where(batch => batch.AvailableQuantity > 0)
                .Select(batch => new BatchChoice(line, batch)))
            .ToList();
        var choose = new Button { Text = "Избери партида", AutoSize = true };
        choose.Click += (_, _) => ChooseSelectedBatch();
        AddField("", choose);
    }

    public bool Changed { get; private set; }

    protected override bool TryAccept()
    {
        // Choices are written to the lines when the button is pressed, not here, so Cancel does
        // not undo them either.
        return true;
    }

    private void ChooseSelectedBatch()
    {
        // This covers no current row as well as a row of another type.
        if (_grid.CurrentRow?.DataBoundItem is not BatchChoice choice)
        {
            Refuse("Изберете партида.");
            return;
        }

        choice.Line.BatchNumber = choice.Batch.BatchNumber;
        choice.Line.ExpiryDate = choice.Batch.ExpiryDate;
        choice.Line.OriginCountry = choice.Batch.OriginCountry;
        choice.Line.StorageLocation = choice.Batch.StorageLocation;
        Changed = true;
        // The chosen-batch column reads the line live, so a redraw shows the new value on every
        // row of that line.
        _grid.Refresh();
    }

    /// <summary>
    /// This is a grid row over one line and batch pair. The two objects are hidden from the grid,
    /// and every visible column reads through to them, so the grid always shows their current
    /// state.
    /// </summary>
    private sealed class BatchChoice(WarehouseDocumentLine line, StockBatch batch)
    {
        [Browsable(false)]
        public WarehouseDocumentLine Line { get; } = line;

        [Browsable(false)]
        public StockBatch Batch { get; } = batch;

        [DisplayName("Артикул")]
        public string Product => Line.ProductName;

        [DisplayName("Количество")]
        public decimal Quantity => Line.Quantity;

        [DisplayName("Избрана партида")]
        public string? ChosenBatch => Line.BatchNumber;

        [DisplayName("Партида")]
        public string? BatchNumber => Batch.BatchNumber;

        [DisplayName("Срок")]
        public DateTime? ExpiryDate => Batch.ExpiryDate;

        [DisplayName("Налично")]
        public decimal Available => Batch.AvailableQuantity;

        [DisplayName("Локация")]
        public string? Location => Batch.StorageLocation;
    }
}

/*
 * Sets the loading state of several route documents at once. A read-only grid lists them by stop
 * number. One checkbox and one note apply to all of them, and a second checkbox chooses whether
 * the status is sent on. On OK each document gets IsLoaded, LoadedAt and LoadingNote.
 */
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Forms;

public sealed class RouteLoadingDialog : InputDialog
{
    private readonly IReadOnlyList<WarehouseDocument> _documents;
    private readonly CheckBox _loaded;
    private readonly TextBox _note;
    private readonly CheckBox _sync;

    public RouteLoadingDialog(IReadOnlyList<WarehouseDocument> documents)
        : base("Товарене по маршрут", 860, 520)
    {
        _documents = documents;
        var grid = AddGrid(MainForm.Grid());
        // Documents without a stop number sort last. The anonymous type's property names become
        // the column headers.
        grid.DataSource = documents
            .OrderBy(document => document.StopSequence ?? int.MaxValue)
            .Select(document => new
            {
                Стоп = document.StopSequence,
                Документ = document.Number,
                Клиент = document.PartnerName,
                Обект = document.DeliveryObject,
                Град = document.DeliveryCity,
                Товарене = document.LoadingStatusLabel
            })
            .ToList();
        // This starts checked only when every document is already loaded, and also for an empty
        // list.
        _loaded = AddField("Натоварено", new CheckBox { Checked = documents.All(document => document.IsLoaded) });
        // The first non-blank note among the documents is filled in.
        _note = AddText("Бележка", documents.Select(document => document.LoadingNote).FirstOrDefault(note => !string.IsNullOrWhiteSpace(note)));
        _sync = AddField("Изпрати статуса към soltaTia", new CheckBox { Checked = true });
    }

    public bool ShouldSyncLoadingStatus => _sync.Checked;

    public bool IsLoadedForSync => _loaded.Checked;

    public string? LoadingNote => string.IsNullOrWhiteSpace(_note.Text) ? null : _note.Text.Trim();

    protected override bool TryAccept()
    {
        foreach (var document in _documents)
        {
            document.IsLoaded = IsLoadedForSync;
            // A document that stays loaded keeps its earlier LoadedAt, a newly loaded one gets the
            // current time, and unloading clears it.
            document.LoadedAt = IsLoadedForSync ? document.LoadedAt ?? DateTime.Now : null;
            document.LoadingNote = LoadingNote;
        }

        return true;
    }
}

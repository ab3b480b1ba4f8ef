/*
 * Maps the JSON reply of a warehouse-document upsert, whose "meta" object reports how many records
 * were created and updated.
 */
using System.Text.Json.Serialization;

namespace SoltaTia.Warehouse.Models;

public sealed class WarehouseDocumentUpsertResponse
{
    [JsonPropertyName("meta")]
    public WarehouseDocumentUpsertMeta Meta { get; set; } = new();
}

public sealed class WarehouseDocumentUpsertMeta
{
    [JsonPropertyName("created")]
    public int Created { get; set; }

    [JsonPropertyName("updated")]
    public int Updated { get; set; }
}

using System.Text.Json.Serialization;

namespace SoltaTia.Warehouse.Models;

public sealed class WarehouseDocumentUpsertResponse
{
    [JsonPropertyName("meta")]
    public WarehouseDocumentUpsertMeta Meta { get; set; } = new();
}

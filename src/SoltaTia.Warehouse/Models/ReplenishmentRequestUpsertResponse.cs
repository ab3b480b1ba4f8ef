using System.Text.Json.Serialization;

namespace SoltaTia.Warehouse.Models;

public sealed class ReplenishmentRequestUpsertResponse
{
    [JsonPropertyName("meta")]
    public ReplenishmentRequestUpsertMeta Meta { get; set; } = new();
}

/*
 * Maps the JSON reply of a replenishment-request upsert, whose "meta" object carries the counts of
 * records created and updated.
 */
using System.Text.Json.Serialization;

namespace SoltaTia.Warehouse.Models;

public sealed class ReplenishmentRequestUpsertResponse
{
    [JsonPropertyName("meta")]
    public ReplenishmentRequestUpsertMeta Meta { get; set; } = new();
}

public sealed class ReplenishmentRequestUpsertMeta
{
    [JsonPropertyName("created")]
    public int Created { get; set; }

    [JsonPropertyName("updated")]
    public int Updated { get; set; }
}

/*
 * JSON shape for a billing document upsert reply, whose "meta" object gives counts of created and
 * updated documents.
 */
using System.Text.Json.Serialization;

namespace SoltaTia.Warehouse.Models;

public sealed class BillingDocumentUpsertResponse
{
    [JsonPropertyName("meta")]
    public BillingDocumentUpsertMeta Meta { get; set; } = new();
}

public sealed class BillingDocumentUpsertMeta
{
    [JsonPropertyName("created")]
    public int Created { get; set; }

    [JsonPropertyName("updated")]
    public int Updated { get; set; }
}

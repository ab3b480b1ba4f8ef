using System.Text.Json.Serialization;

namespace SoltaTia.Warehouse.Models;

public sealed class BillingDocumentUpsertResponse
{
    [JsonPropertyName("meta")]
    public BillingDocumentUpsertMeta Meta { get; set; } = new();
}

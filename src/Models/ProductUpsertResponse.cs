/*
 * Reply to a product upsert: "data" echoes products as ProductDto and "meta" counts how many were
 * created and updated. Both default to empty objects when the JSON omits them.
 */
using System.Text.Json.Serialization;

namespace SoltaTia.Warehouse.Models;

public sealed class ProductUpsertResponse
{
    [JsonPropertyName("data")]
    public List<ProductDto> Data { get; set; } = [];

    [JsonPropertyName("meta")]
    public ProductUpsertMeta Meta { get; set; } = new();
}

public sealed class ProductUpsertMeta
{
    [JsonPropertyName("created")]
    public int Created { get; set; }

    [JsonPropertyName("updated")]
    public int Updated { get; set; }
}

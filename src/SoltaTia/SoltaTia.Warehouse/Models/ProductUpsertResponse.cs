using System.Text.Json.Serialization;

namespace SoltaTia.Warehouse.Models;

public sealed class ProductUpsertResponse
{
    [JsonPropertyName("data")]
    public List<ProductDto> Data { get; set; } = [];

    [JsonPropertyName("meta")]
    public ProductUpsertMeta Meta { get; set; } = new();
}

using System.Text.Json.Serialization;

namespace SoltaTia.Warehouse.Models;

public sealed class ProductsResponse
{
    [JsonPropertyName("data")]
    public List<ProductDto> Data { get; set; } = [];
}

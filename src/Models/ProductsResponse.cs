/*
 * JSON shapes for a product list reply: a "data" array of ProductDto, mapped by snake_case
 * property names.
 */
using System.Text.Json.Serialization;

namespace SoltaTia.Warehouse.Models;

public sealed class ProductsResponse
{
    [JsonPropertyName("data")]
    public List<ProductDto> Data { get; set; } = [];
}

public sealed class ProductDto
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("external_id")]
    public string? ExternalId { get; set; }

    [JsonPropertyName("sku")]
    public string? Sku { get; set; }

    [JsonPropertyName("barcode")]
    public string? Barcode { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("unit")]
    public string Unit { get; set; } = "";

    /// <summary>
    /// IsWeighted, MinimumQuantity and QuantityStep are independent values; nothing here checks a
    /// quantity against them.
    /// </summary>
    [JsonPropertyName("is_weighted")]
    public bool IsWeighted { get; set; }

    [JsonPropertyName("price")]
    public decimal Price { get; set; }

    [JsonPropertyName("vat")]
    public decimal Vat { get; set; }

    [JsonPropertyName("minimum_quantity")]
    public decimal MinimumQuantity { get; set; }

    [JsonPropertyName("quantity_step")]
    public decimal QuantityStep { get; set; }

    [JsonPropertyName("availability_status")]
    public string? AvailabilityStatus { get; set; }

    [JsonPropertyName("is_active")]
    public bool IsActive { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }
}

/*
 * JSON shapes for an orders list reply, with snake_case names mapped through JsonPropertyName.
 * Each order in the "data" array carries a client, a delivery, an optional route and its items.
 * The nested objects are marked [Browsable(false)], which hides them from grids and designers that
 * honour System.ComponentModel attributes. ClientName and DeliveryObject surface the client
 * company and delivery object name as flat columns.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace SoltaTia.Warehouse.Models;

public sealed class OrdersResponse
{
    [JsonPropertyName("data")]
    public List<OrderDto> Data { get; set; } = [];
}

public sealed class OrderDto
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("order_number")]
    public string OrderNumber { get; set; } = "";

    [JsonPropertyName("status")]
    public string Status { get; set; } = "";

    [JsonPropertyName("total")]
    public decimal Total { get; set; }

    /// <summary>
    /// Falls back to "BGN" when the JSON omits the currency.
    /// </summary>
    [JsonPropertyName("currency")]
    public string Currency { get; set; } = "BGN";

    [JsonPropertyName("warehouse_sync_status")]
    public string? WarehouseSyncStatus { get; set; }

    [JsonPropertyName("warehouse_external_id")]
    public string? WarehouseExternalId { get; set; }

    [Browsable(false)]
    [JsonPropertyName("client")]
    public OrderClientDto Client { get; set; } = new();

    [Browsable(false)]
    [JsonPropertyName("delivery")]
    public OrderDeliveryDto Delivery { get; set; } = new();

    [Browsable(false)]
    [JsonPropertyName("route")]
    public OrderRouteDto? Route { get; set; }

    [Browsable(false)]
    [JsonPropertyName("items")]
    public List<OrderItemDto> Items { get; set; } = [];

    public string ClientName => Client.CompanyName;

    public string DeliveryObject => Delivery.ObjectName;
}

public sealed class OrderClientDto
{
    [JsonPropertyName("company_name")]
    public string CompanyName { get; set; } = "";

    [JsonPropertyName("bulstat")]
    public string? Bulstat { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }
}

public sealed class OrderDeliveryDto
{
    [JsonPropertyName("object_name")]
    public string ObjectName { get; set; } = "";

    [JsonPropertyName("address")]
    public string? Address { get; set; }

    [JsonPropertyName("city")]
    public string? City { get; set; }
}

public sealed class OrderItemDto
{
    /// <summary>
    /// Nullable, as are ExternalProductId, Sku and Barcode, so an item can arrive with any subset
    /// of these identifiers.
    /// </summary>
    [JsonPropertyName("product_id")]
    public int? ProductId { get; set; }

    [JsonPropertyName("external_product_id")]
    public string? ExternalProductId { get; set; }

    [JsonPropertyName("sku")]
    public string? Sku { get; set; }

    [JsonPropertyName("barcode")]
    public string? Barcode { get; set; }

    [JsonPropertyName("product_name")]
    public string ProductName { get; set; } = "";

    [JsonPropertyName("unit")]
    public string Unit { get; set; } = "";

    [JsonPropertyName("quantity")]
    public decimal Quantity { get; set; }

    [JsonPropertyName("unit_price")]
    public decimal UnitPrice { get; set; }
}

public sealed class OrderRouteDto
{
    [JsonPropertyName("route_name")]
    public string? RouteName { get; set; }

    [JsonPropertyName("driver_name")]
    public string? DriverName { get; set; }

    [JsonPropertyName("vehicle_name")]
    public string? VehicleName { get; set; }

    /// <summary>
    /// Stays null when the JSON has no stop position.
    /// </summary>
    [JsonPropertyName("stop_sequence")]
    public int? StopSequence { get; set; }
}

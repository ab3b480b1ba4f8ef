using System.Text.Json.Serialization;

namespace SoltaTia.Warehouse.Models;

public sealed class OrdersResponse
{
    [JsonPropertyName("data")]
    public List<OrderDto> Data { get; set; } = [];
}

public sealed class OrderRouteDto
{
    [JsonPropertyName("route_name")]
    public string? RouteName { get; set; }

    [JsonPropertyName("driver_name")]
    public string? DriverName { get; set; }

    [JsonPropertyName("vehicle_name")]
    public string? VehicleName { get; set; }

    [JsonPropertyName("stop_sequence")]
    public int? StopSequence { get; set; }
}

/*
 * Records an incoming-goods check against a warehouse document: the receiver, supplier and origin
 * document numbers, product and vehicle temperatures, package condition and an accept or reject
 * outcome. Bulgarian labels for the status and both temperatures are derived on each read, with a
 * fallback text when a temperature is missing.
 */
namespace SoltaTia.Warehouse.Models;

public sealed class WarehouseIncomingControl
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string DocumentId { get; set; } = "";
    public string DocumentNumber { get; set; } = "";
    public DateTime CheckedAt { get; set; } = DateTime.Now;

    public string PartnerName { get; set; } = "";
    public string ReceiverName { get; set; } = "";

    public string? SupplierDocumentNumber { get; set; }
    public string? OriginDocumentNumber { get; set; }

    public decimal? ProductTemperatureCelsius { get; set; }
    public decimal? VehicleTemperatureCelsius { get; set; }
    public string? PackageCondition { get; set; }

    public IncomingControlStatus Status { get; set; }
    public string? Note { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime LastUpdatedAt { get; set; } = DateTime.Now;

    public string StatusLabel =>
        Status switch
        {
            IncomingControlStatus.Accepted => "Приета",
            IncomingControlStatus.AcceptedWithRemarks => "Приета със забележки",
            IncomingControlStatus.Rejected => "Отказана",
            _ => Status.ToString()
        };

    /// <summary>
    /// Shows up to two decimals without trailing zeros, e.g. 4.50 becomes "4.5 °C", using the
    /// current culture's decimal separator; a null reading shows "Без данни".
    /// </summary>
    public string ProductTemperatureLabel => ProductTemperatureCelsius.HasValue
        ? $"{ProductTemperatureCelsius:0.##} °C"
        : "Без данни";

    public string VehicleTemperatureLabel => VehicleTemperatureCelsius.HasValue
        ? $"{VehicleTemperatureCelsius:0.##} °C"
        : "Без данни";
}

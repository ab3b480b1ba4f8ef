/*
 * Provides two fiscal device adapters. The null adapter always reports no connection and refuses
 * to print. The configured adapter builds display labels from settings and treats test mode as a
 * successful connection and a print that completes without sending anything. With the device
 * disabled, or outside test mode, printing throws NotSupportedException.
 */
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Services;

public sealed class NullFiscalDeviceAdapter : IFiscalDeviceAdapter
{
    public string Name => "Няма избрано фискално устройство";

    public Task<bool> TestConnectionAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(false);
    }

    public Task PrintFiscalReceiptAsync(string documentNumber, decimal total, CancellationToken cancellationToken = default)
    {
        // Always throws, so callers must handle NotSupportedException instead of relying on
        // TestConnectionAsync.
        throw new NotSupportedException("Фискален adapter още не е настроен.");
    }
}

public sealed class ConfiguredFiscalDeviceAdapter : IFiscalDeviceAdapter
{
    private readonly AppSettings _settings;

    public ConfiguredFiscalDeviceAdapter(AppSettings settings)
    {
        _settings = settings;
    }

    public string Name => _settings.FiscalDeviceEnabled
        ? $"{DeviceModelLabel} ({ConnectionLabel})"
        : "Няма избрано фискално устройство";

    public string DeviceModelLabel => string.IsNullOrWhiteSpace(_settings.FiscalDeviceModel)
        ? "Ненастроен модел"
        : _settings.FiscalDeviceModel;

    public string ConnectionLabel
    {
        get
        {
            // Only "TCP" (in any case) picks the address and port. Any other value shows the
            // serial port and baud rate.
            return _settings.FiscalDeviceConnectionType.Equals("TCP", StringComparison.OrdinalIgnoreCase)
                ? $"{_settings.FiscalDeviceIpAddress}:{_settings.FiscalDeviceTcpPort}"
                : $"{_settings.FiscalDevicePortName} / {_settings.FiscalDeviceBaudRate}";
        }
    }

    public Task<bool> TestConnectionAsync(CancellationToken cancellationToken = default)
    {
        if (!_settings.FiscalDeviceEnabled)
        {
            return Task.FromResult(false);
        }

        // Този adapter пази модела/настройките и не праща фискален чек автоматично.
        return Task.FromResult(_settings.FiscalDeviceTestMode);
    }

    public Task PrintFiscalReceiptAsync(string documentNumber, decimal total, CancellationToken cancellationToken = default)
    {
        if (!_settings.FiscalDeviceEnabled)
        {
            throw new NotSupportedException("Фискалното устройство не е включено.");
        }

        // In test mode printing succeeds without contacting a device.
        if (_settings.FiscalDeviceTestMode)
        {
            return Task.CompletedTask;
        }

        throw new NotSupportedException("Реалното фискално печатане изисква adapter за конкретен модел и протокол.");
    }
}

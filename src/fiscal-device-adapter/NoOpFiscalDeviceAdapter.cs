namespace SoltaTia.Warehouse.Fiscal;

/// <summary>
/// Safe default used when no cash register / POS driver is configured.
/// It never prints anything and clearly reports that the operation was skipped.
/// </summary>
public sealed class NoOpFiscalDeviceAdapter : IFiscalDeviceAdapter
{
    public string AdapterName => "No-op fiscal adapter";
    public FiscalDeviceCapabilities Capabilities => FiscalDeviceCapabilities.None;

    public Task<FiscalReceiptResult> PrintReceiptAsync(
        FiscalReceiptRequest request,
        CancellationToken cancellationToken = default)
    {
        // A null request fails even with no driver configured.
        ArgumentNullException.ThrowIfNull(request);
        // Reported as skipped, never as confirmed, so the local receipt is not marked accepted.
        return Task.FromResult(FiscalReceiptResult.Skipped(
            "No fiscal driver is configured. No command was sent to a fiscal device."));
    }
}

namespace SoltaTia.Warehouse.Fiscal;

/// <summary>
/// Fiscal device adapter for POS / printer integration.
/// </summary>
public interface IFiscalDeviceAdapter
{
    string AdapterName { get; }
    /// <summary>
    /// Capabilities let callers tell a real device from the no-op default, which reports None.
    /// </summary>
    FiscalDeviceCapabilities Capabilities { get; }

    /// <summary>
    /// Sends a fiscal receipt to the connected device. Implementations must never mark the local
    /// receipt as accepted by tax authority unless/until the device confirms it.
    /// </summary>
    Task<FiscalReceiptResult> PrintReceiptAsync(
        FiscalReceiptRequest request,
        CancellationToken cancellationToken = default);
}

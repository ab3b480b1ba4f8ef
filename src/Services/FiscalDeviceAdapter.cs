/*
 * Declares a device contract with a name, a bool connection test and a receipt print; the Fiscal
 * namespace holds a same-named, different interface.
 */
namespace SoltaTia.Warehouse.Services;

/// <summary>
/// ECR / POS integration abstraction.
/// </summary>
public interface IFiscalDeviceAdapter
{
    string Name { get; }
    Task<bool> TestConnectionAsync(CancellationToken cancellationToken = default);
    Task PrintFiscalReceiptAsync(string documentNumber, decimal total, CancellationToken cancellationToken = default);
}

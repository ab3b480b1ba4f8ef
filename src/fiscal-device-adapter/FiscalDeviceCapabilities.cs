/*
 * Declares a flags enum whose only defined member, None, has the value zero.
 */
namespace SoltaTia.Warehouse.Fiscal;

[Flags]
public enum FiscalDeviceCapabilities
{
    None = 0
}

/*
 * Declares a sealed request class that has no fields, properties or methods.
 */
namespace SoltaTia.Warehouse.Fiscal;

public sealed class FiscalReceiptRequest
{
}

namespace SoltaTia.Warehouse.Fiscal;

/// <summary>
/// Outcome of a fiscal receipt request. Accepted is true only when a device confirmed the receipt.
/// </summary>
public sealed class FiscalReceiptResult
{
    private FiscalReceiptResult(bool accepted, string message)
    {
        Accepted = accepted;
        Message = message;
    }

    public bool Accepted { get; }

    public string Message { get; }

    public static FiscalReceiptResult Skipped(string message) => new(false, message);
}

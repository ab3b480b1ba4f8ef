/*
 * Declares the type and status enumerations for warehouse documents, billing, payments, stock
 * movements, incoming control and replenishment. Each member has an explicit integer, so
 * reordering members is harmless, but changing a number alters what any stored value means.
 */
namespace SoltaTia.Warehouse.Models;

public enum WarehouseDocumentType
{
    StockReceipt = 0,
    Expedition = 1,
    Invoice = 2,
    CreditNote = 3,
    DebitNote = 4,
    StockCorrection = 5,
    Transfer = 6,
    InventoryCount = 7,
    Scrap = 8
}

public enum WarehouseDocumentStatus
{
    Draft = 0,
    Finalized = 1,
    Cancelled = 2,
    Exported = 3
}

/// <summary>
/// These names also appear in WarehouseDocumentType with different numbers (CreditNote is 2 here
/// but 3 there), so map between the two by name, not by cast.
/// </summary>
public enum BillingDocumentType
{
    Invoice = 0,
    DebitNote = 1,
    CreditNote = 2
}

public enum BillingDocumentStatus
{
    Draft = 0,
    Issued = 1,
    Cancelled = 2
}

public enum PaymentMethod
{
    Cash = 0,
    BankTransfer = 1,
    Card = 2,
    Deferred = 3,
    Offset = 4,
    Other = 5
}

public enum PaymentRecordType
{
    Incoming = 0,
    Outgoing = 1,
    Offset = 2
}

public enum StockMovementType
{
    Incoming = 0,
    Outgoing = 1,
    TransferIn = 2,
    TransferOut = 3,
    Correction = 4,
    Scrap = 5,
    ReturnIn = 6,
    Reversal = 7
}

public enum IncomingControlStatus
{
    Accepted = 0,
    AcceptedWithRemarks = 1,
    Rejected = 2
}

public enum ReplenishmentRequestStatus
{
    Draft = 0,
    Sent = 1,
    Received = 2,
    Cancelled = 3
}

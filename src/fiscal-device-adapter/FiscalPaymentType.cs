/*
 * Numbers differ from PaymentMethod (Card 1 versus 2), so casting between them mismatches.
 */
namespace SoltaTia.Warehouse.Fiscal;

public enum FiscalPaymentType
{
    Cash = 0,
    Card = 1,
    BankTransfer = 2,
    Mixed = 3
}

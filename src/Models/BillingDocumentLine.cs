/*
 * One billing line whose amounts derive in a chain, each step rounded to 2 decimals. Quantity
 * times unit price gives the gross, the percent discount reduces it to the net, and the percent
 * VAT on the net gives the line total.
 */
namespace SoltaTia.Warehouse.Models;

public sealed class BillingDocumentLine
{
    public int? ProductId { get; set; }

    public string? ExternalProductId { get; set; }

    public string? Sku { get; set; }

    public string? Barcode { get; set; }

    public string Description { get; set; } = "";

    public string Unit { get; set; } = "";

    public decimal Quantity { get; set; }

    public decimal UnitPriceWithoutVat { get; set; }

    public decimal DiscountPercent { get; set; }

    public decimal VatPercent { get; set; }

    public string? BatchNumber { get; set; }

    public string? Note { get; set; }

    public decimal GrossBeforeDiscount => Math.Round(Quantity * UnitPriceWithoutVat, 2);

    /// <summary>
    /// Math.Round uses round-half-to-even. Example: 3 × 12.35 = 37.05, and a 10% discount is 3.705,
    /// which rounds to 3.70. That leaves a net of 33.35, 20% VAT of 6.67 and a total of 40.02. A
    /// zero or negative percent gives 0.
    /// </summary>
    public decimal DiscountAmount =>
        DiscountPercent <= 0 ? 0 : Math.Round(GrossBeforeDiscount * DiscountPercent / 100m, 2);

    public decimal NetTotal => Math.Round(GrossBeforeDiscount - DiscountAmount, 2);

    public decimal VatAmount => VatPercent <= 0 ? 0 : Math.Round(NetTotal * VatPercent / 100m, 2);

    public decimal LineTotal => Math.Round(NetTotal + VatAmount, 2);
}

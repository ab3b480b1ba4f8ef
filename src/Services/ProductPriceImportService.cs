/*
 * Imports product data from delimited text files into a product list owned by the caller, changing
 * that list in place. ImportCatalogCsv appends products that are not yet present, while ImportCsv
 * updates price, VAT, availability and the active flag on products already present. Both read the
 * file as UTF-8, drop blank lines, pick the delimiter from the header, and map English or
 * Bulgarian header aliases to column indexes. Each row is then matched to a product by external
 * id, SKU or barcode through FindProduct. File-level problems return a Failed result before any
 * product is touched.
 */
using System.Text;
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Services;

public sealed class ProductPriceImportService
{
    public ProductCatalogImportResult ImportCatalogCsv(string path, IList<ProductDto> products)
    {
        // Blank lines are removed before numbering, so the row numbers in issue messages count
        // non-blank lines, with the header as row 1. Because the file is split on line breaks
        // first, a quoted field cannot span lines.
        var lines = File.ReadAllLines(path, Encoding.UTF8)
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .ToList();

        if (lines.Count < 2)
        {
            return ProductCatalogImportResult.Failed("Файлът трябва да има header ред и поне един продуктов ред.");
        }

        var delimiter = DetectDelimiter(lines[0]);
        var headers = SplitCsvLine(lines[0], delimiter).Select(NormalizeHeader).ToList();
        // A header that is not found yields -1, which Cell turns into null for every row. Optional
        // columns therefore fall back to their defaults.
        var externalIndex = FindHeader(headers, "external_id", "externalid", "external id", "външен id", "външен код");
        var skuIndex = FindHeader(headers, "sku", "код", "артикул", "product_code", "product code", "номенклатурен номер");
        var barcodeIndex = FindHeader(headers, "barcode", "bar code", "баркод", "ean", "gtin");
        var nameIndex = FindHeader(headers, "name", "product_name", "product name", "име", "име на продукт", "продукт");
        var unitIndex = FindHeader(headers, "unit", "мярка", "мерна единица");
        var weightedIndex = FindHeader(headers, "is_weighted", "is weighted", "теглови", "тегловен");
        var priceIndex = FindHeader(headers, "price", "unit_price", "unit price", "цена", "единична цена", "продажна цена");
        var vatIndex = FindHeader(headers, "vat", "vat_percent", "vat percent", "ддс", "ддс %");
        var minimumIndex = FindHeader(headers, "minimum_quantity", "minimum quantity", "минимално количество", "мин. количество");
        var stepIndex = FindHeader(headers, "quantity_step", "quantity step", "стъпка", "стъпка количество");
        var statusIndex = FindHeader(headers, "availability_status", "availability status", "status", "статус", "наличност");
        var activeIndex = FindHeader(headers, "is_active", "is active", "active", "активен", "активна");

        if (nameIndex < 0)
        {
            return ProductCatalogImportResult.Failed("Не е намерена колона за име на продукт. Използвайте header `name` или `име`.");
        }

        // At least one identifier column is required because FindProduct matches on nothing else.
        // A row with a name but all identifiers blank matches no product and is created.
        if (externalIndex < 0 && skuIndex < 0 && barcodeIndex < 0)
        {
            return ProductCatalogImportResult.Failed("Не е намерена колона за разпознаване на продукт. Използвайте `external_id`, `sku` или `barcode`.");
        }

        var result = new ProductCatalogImportResult();
        for (var row = 2; row <= lines.Count; row++)
        {
            result.TotalRows++;
            var cells = SplitCsvLine(lines[row - 1], delimiter);
            var name = Cell(cells, nameIndex)?.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                result.InvalidRows++;
                result.Issues.Add($"Ред {row}: липсва име на продукт.");
                continue;
            }

            var externalId = Cell(cells, externalIndex);
            var sku = Cell(cells, skuIndex);
            var barcode = Cell(cells, barcodeIndex);

            // Existing products are skipped, never updated. Created products go into the same
            // list, so a later row that repeats an earlier row's identifier is also counted as
            // skipped.
            if (FindProduct(products, externalId, sku, barcode) is not null)
            {
                result.SkippedExistingRows++;
                continue;
            }

            // Missing values get defaults: an external id of the form CSV-<timestamp>-<row>, where
            // the row part keeps ids distinct within one import; unit бр; VAT 20; price 0; and
            // status available. Minimum quantity and step fall back to 1 when missing, unparsable
            // or not positive. The product is active unless its cell parses as false.
            var product = new ProductDto
            {
                ExternalId = CleanOrNull(externalId) ?? $"CSV-{DateTime.Now:yyyyMMddHHmmss}-{row}",
                Sku = CleanOrNull(sku),
                Barcode = CleanOrNull(barcode),
                Name = name,
                Unit = CleanOrNull(Cell(cells, unitIndex)) ?? "бр",
                Vat = TryParseDecimal(Cell(cells, vatIndex), out var vat) ? vat : 20m,
                Price = TryParseDecimal(Cell(cells, priceIndex), out var price) ? price : 0m,
                MinimumQuantity = TryParseDecimal(Cell(cells, minimumIndex), out var minimum) && minimum > 0 ? minimum : 1m,
                QuantityStep = TryParseDecimal(Cell(cells, stepIndex), out var step) && step > 0 ? step : 1m,
                AvailabilityStatus = CleanOrNull(Cell(cells, statusIndex)) ?? "available",
                IsActive = !TryParseBoolean(Cell(cells, activeIndex), out var active) || active,
                UpdatedAt = DateTime.Now
            };

            // IsWeighted is assigned only when the cell is recognised; otherwise the ProductDto
            // default stands.
            if (TryParseBoolean(Cell(cells, weightedIndex), out var weighted))
            {
                product.IsWeighted = weighted;
            }

            products.Add(product);
            result.CreatedRows++;
        }

        return result;
    }

    public ProductPriceImportResult ImportCsv(string path, IList<ProductDto> products)
    {
        var lines = File.ReadAllLines(path, Encoding.UTF8)
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .ToList();

        if (lines.Count < 2)
        {
            return ProductPriceImportResult.Failed("Файлът трябва да има header ред и поне един ред с цена.");
        }

        var delimiter = DetectDelimiter(lines[0]);
        var headers = SplitCsvLine(lines[0], delimiter).Select(NormalizeHeader).ToList();
        var externalIndex = FindHeader(headers, "external_id", "externalid", "external id", "външен id", "външен код");
        var skuIndex = FindHeader(headers, "sku", "код", "артикул", "product_code", "product code", "номенклатурен номер");
        var barcodeIndex = FindHeader(headers, "barcode", "bar code", "баркод", "ean", "gtin");
        var priceIndex = FindHeader(headers, "price", "unit_price", "unit price", "цена", "единична цена", "продажна цена");
        var vatIndex = FindHeader(headers, "vat", "vat_percent", "vat percent", "ддс", "ддс %");
        var statusIndex = FindHeader(headers, "availability_status", "availability status", "status", "статус", "наличност");
        var activeIndex = FindHeader(headers, "is_active", "is active", "active", "активен", "активна");

        if (priceIndex < 0)
        {
            return ProductPriceImportResult.Failed("Не е намерена колона за цена. Използвайте header `price` или `цена`.");
        }

        if (externalIndex < 0 && skuIndex < 0 && barcodeIndex < 0)
        {
            return ProductPriceImportResult.Failed("Не е намерена колона за разпознаване на продукт. Използвайте `external_id`, `sku` или `barcode`.");
        }

        var result = new ProductPriceImportResult();
        for (var row = 2; row <= lines.Count; row++)
        {
            result.TotalRows++;
            var cells = SplitCsvLine(lines[row - 1], delimiter);
            // The lookup happens before the price is parsed, so a row that matches nothing is
            // reported as not found even when its price is also invalid.
            var product = FindProduct(
                products,
                Cell(cells, externalIndex),
                Cell(cells, skuIndex),
                Cell(cells, barcodeIndex));

            if (product is null)
            {
                result.NotFoundRows++;
                result.Issues.Add($"Ред {row}: няма намерен продукт по external_id/SKU/баркод.");
                continue;
            }

            // An invalid price rejects the row before any field is written, so the product stays
            // unchanged.
            if (!TryParseDecimal(Cell(cells, priceIndex), out var price))
            {
                result.InvalidRows++;
                result.Issues.Add($"Ред {row}: невалидна цена.");
                continue;
            }

            // When several rows match the same product, each one overwrites it in turn, and the
            // last row's values remain.
            product.Price = price;
            product.UpdatedAt = DateTime.Now;

            // VAT, status and the active flag are optional. A blank or unrecognised cell keeps the
            // product's current value instead of resetting it.
            if (vatIndex >= 0 && TryParseDecimal(Cell(cells, vatIndex), out var vat))
            {
                product.Vat = vat;
            }

            if (statusIndex >= 0)
            {
                var status = Cell(cells, statusIndex);
                if (!string.IsNullOrWhiteSpace(status))
                {
                    product.AvailabilityStatus = status.Trim();
                }
            }

            if (activeIndex >= 0 && TryParseBoolean(Cell(cells, activeIndex), out var active))
            {
                product.IsActive = active;
            }

            result.UpdatedRows++;
        }

        return result;
    }

    private static ProductDto? FindProduct(IEnumerable<ProductDto> products, string? externalId, string? sku, string? barcode)
    {
        // Returns the first product in list order for which any one identifier matches. A row
        // whose SKU points to one product and whose barcode points to another gets whichever comes
        // first.
        return products.FirstOrDefault(product =>
            Matches(product.ExternalId, externalId) ||
            Matches(product.Sku, sku) ||
            Matches(product.Barcode, barcode));
    }

    private static bool Matches(string productValue, string? importValue)
    {
        // A blank value on either side never matches, so empty identifiers cannot pair unrelated
        // products. Values are compared trimmed and case-insensitively.
        return !string.IsNullOrWhiteSpace(productValue)
            && !string.IsNullOrWhiteSpace(importValue)
            && string.Equals(productValue.Trim(), importValue.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    private static char DetectDelimiter(string headerLine)
    {
        var semicolons = headerLine.Count(character => character == ';');
        var commas = headerLine.Count(character => character == ',');
        // Ties go to the semicolon, including a header with neither character. For example, a,b;c
        // has one of each and is split on ';'.
        return commas > semicolons ? ',' : ';';
    }

    private static List<string> SplitCsvLine(string line, char delimiter)
    {
        var values = new List<string>();
        var current = new StringBuilder();
        var inQuotes = false;
        for (var i = 0; i < line.Length; i++)
        {
            var character = line[i];
            // Quote characters are dropped and only toggle quoted mode; inside quotes, a doubled
            // quote becomes one literal quote. With ';' as delimiter, "a;b";"say ""hi""" yields
            // a;b and say "hi".
            if (character == '"')
            {
                if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                {
                    current.Append('"');
                    i++;
                    continue;
                }

                inQuotes = !inQuotes;
                continue;
            }

            if (character == delimiter && !inQuotes)
            {
                values.Add(current.ToString().Trim());
                current.Clear();
                continue;
            }

            current.Append(character);
        }

        // The last field is added unconditionally, so a trailing delimiter yields an empty final
        // field. Values are trimmed after quote removal, so spaces at the edges inside quotes are
        // lost as well.
        values.Add(current.ToString().Trim());
        return values;
    }

    private static string NormalizeHeader(string value)
    {
        return value.Trim().Trim('"').ToLowerInvariant();
    }

    private static int FindHeader(IReadOnlyList<string> headers, params string[] names)
    {
        // Aliases are tried in the order given, and the first alias present wins regardless of
        // column position. With headers цена and price, the alias price is listed first, so it
        // selects the second column.
        foreach (var name in names.Select(NormalizeHeader))
        {
            for (var i = 0; i < headers.Count; i++)
            {
                if (headers[i] == name)
                {
                    return i;
                }
            }
        }

        return -1;
    }

    private static string? Cell(IReadOnlyList<string> cells, int index)
    {
        return index >= 0 && index < cells.Count ? cells[index] : null;
    }

    private static string? CleanOrNull(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    private static bool TryParseDecimal(string? value, out decimal result)
    {
        result = 0m;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // лв. is removed before лв so that no stray period is left behind.
        var normalized = value.Trim().Replace("лв.", "", StringComparison.OrdinalIgnoreCase)
            .Replace("лв", "", StringComparison.OrdinalIgnoreCase);

        // Tries three parses in order: invariant culture with Float style, then bg-BG with Number
        // style, then invariant culture after turning commas into dots. For 12,50 лв., the suffix
        // is removed, invariant parsing rejects the comma, and bg-BG reads 12.50.
        return decimal.TryParse(normalized, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result)
            || decimal.TryParse(normalized, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.GetCultureInfo("bg-BG"), out result)
            || decimal.TryParse(normalized.Replace(',', '.'), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out result);
    }

    private static bool TryParseBoolean(string? value, out bool result)
    {
        result = false;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var normalized = value.Trim().ToLowerInvariant();
        // Only the listed tokens count, after trimming and lowercasing. Anything else returns
        // false, and callers treat that as not supplied rather than as a false value.
        if (normalized is "1" or "true" or "yes" or "да" or "активен" or "активна" or "active")
        {
            result = true;
            return true;
        }

        if (normalized is "0" or "false" or "no" or "не" or "неактивен" or "неактивна" or "inactive")
        {
            result = false;
            return true;
        }

        return false;
    }
}

public sealed class ProductPriceImportResult
{
    public int TotalRows { get; set; }
    public int UpdatedRows { get; set; }
    public int NotFoundRows { get; set; }
    public int InvalidRows { get; set; }
    public List<string> Issues { get; } = [];
    /// <summary>
    /// This is true for any issue, including per-row ones, so an import that updated most rows
    /// still reports errors.
    /// </summary>
    public bool HasErrors => Issues.Count > 0;

    /// <summary>
    /// A failed result carries its message as the only issue, with every counter at zero.
    /// </summary>
    public static ProductPriceImportResult Failed(string message) => new()
    {
        Issues = { message }
    };
}

public sealed class ProductCatalogImportResult
{
    public int TotalRows { get; set; }
    public int CreatedRows { get; set; }
    public int SkippedExistingRows { get; set; }
    public int InvalidRows { get; set; }
    public List<string> Issues { get; } = [];
    /// <summary>
    /// Skipped existing rows add no issue, so a file whose rows all match existing products reports
    /// no errors.
    /// </summary>
    public bool HasErrors => Issues.Count > 0;

    public static ProductCatalogImportResult Failed(string message) => new()
    {
        Issues = { message }
    };
}

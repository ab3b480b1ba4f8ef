/*
 * Wraps the warehouse HTTP API for a desktop client by pulling products, orders and payment
 * records, and by pushing products, replenishment requests, billing documents, payment records and
 * warehouse documents as JSON upsert batches. Each public method builds a fresh authenticated
 * HttpClient through CreateClient, sends one request, and disposes the client when it returns.
 * Outgoing local models are flattened into anonymous objects, and their enums are turned into
 * snake_case API strings by the private switch helpers. Incoming payment records go the other way
 * through ToPaymentRecord and the FromApi helpers. A non-success HTTP status surfaces as an
 * exception rather than a return value.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Services;

/// <summary>
/// Sealed stateless wrapper: the only state is the settings reference, and no HttpClient outlives a
/// single call.
/// </summary>
public sealed class WarehouseApiClient
{
    /// <summary>
    /// Read on every CreateClient call rather than copied into fields, so the URL and token are
    /// checked again before each request.
    /// </summary>
    private readonly AppSettings _settings;

    public WarehouseApiClient(AppSettings settings)
    {
        _settings = settings;
    }

    /// <summary>
    /// Succeeds silently or throws. It asks for a single product so the probe exercises routing,
    /// authentication and JSON negotiation with a minimal response.
    /// </summary>
    public async Task TestConnectionAsync(CancellationToken cancellationToken = default)
    {
        // CreateClient throws InvalidOperationException here, before any network traffic, if the
        // URL or token is blank.
        using var http = CreateClient();
        using var response = await http.GetAsync("/api/warehouse/v1/products?limit=1", cancellationToken);
        // Turns any non-2xx status, such as 401 for a rejected token, into an HttpRequestException
        // for the caller.
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Returns at most 1000 products from one request; no further pages are requested.
    /// </summary>
    public async Task<List<ProductDto>> PullProductsAsync(CancellationToken cancellationToken = default)
    {
        using var http = CreateClient();
        // GetFromJsonAsync throws HttpRequestException on a non-success status, and it yields null
        // when the body is the JSON literal null.
        var response = await http.GetFromJsonAsync<ProductsResponse>("/api/warehouse/v1/products?limit=1000", cancellationToken);
        // A null response or a null Data list both become an empty list, so callers never receive
        // null.
        return response?.Data ?? [];
    }

    /// <summary>
    /// Sends the whole product set in one upsert request and returns the server's summary of the
    /// result.
    /// </summary>
    public async Task<ProductUpsertResponse> PushProductsAsync(IEnumerable<ProductDto> products, CancellationToken cancellationToken = default)
    {
        using var http = CreateClient();
        // Defaults are applied on the way out: a minimum quantity or step of zero or less is sent
        // as 1, so -3 or 0 become 1 while 0.5 stays 0.5. A blank or whitespace-only availability
        // status is sent as "available". The products sequence is enumerated once here by ToList.
        var payload = new
        {
            data = products.Select(product => new
            {
                externalId = product.ExternalId,
                sku = product.Sku,
                barcode = product.Barcode,
                name = product.Name,
                unit = product.Unit,
                isWeighted = product.IsWeighted,
                price = product.Price,
                vat = product.Vat,
                minimumQuantity = product.MinimumQuantity <= 0 ? 1 : product.MinimumQuantity,
                quantityStep = product.QuantityStep <= 0 ? 1 : product.QuantityStep,
                availabilityStatus = string.IsNullOrWhiteSpace(product.AvailabilityStatus) ? "available" : product.AvailabilityStatus,
                isActive = product.IsActive
            }).ToList()
        };

        // JsonSerializer with default options keeps the anonymous property names exactly as
        // written, so the camelCase names above are the wire contract. Null values are written as
        // JSON null.
        using var content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
        using var response = await http.PostAsync("/api/warehouse/v1/products/upsert", content, cancellationToken);
        response.EnsureSuccessStatusCode();
        // A body of JSON null gives an empty default response object instead of null.
        return await response.Content.ReadFromJsonAsync<ProductUpsertResponse>(cancellationToken) ?? new ProductUpsertResponse();
    }

    /// <summary>
    /// Pulls at most 500 orders in a single request and has the same null-to-empty handling as
    /// PullProductsAsync.
    /// </summary>
    public async Task<List<OrderDto>> PullOrdersAsync(CancellationToken cancellationToken = default)
    {
        using var http = CreateClient();
        var response = await http.GetFromJsonAsync<OrdersResponse>("/api/warehouse/v1/orders?limit=500", cancellationToken);
        return response?.Data ?? [];
    }

    /// <summary>
    /// Tells the server an order was taken in, with a caller-chosen syncStatus string that is
    /// passed through unchanged.
    /// </summary>
    public async Task AcknowledgeOrderAsync(OrderDto order, string syncStatus, CancellationToken cancellationToken = default)
    {
        using var http = CreateClient();
        // When the order has no warehouse external id, one is made from its numeric id, so order
        // 42 is acknowledged as "LOCAL-42".
        var payload = new
        {
            warehouseExternalId = order.WarehouseExternalId ?? $"LOCAL-{order.Id}",
            syncStatus,
            message = "Imported by soltaTia Warehouse Desktop"
        };

        using var content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
        // The order id goes into the URL path as well as selecting the order. The body identifies
        // the local counterpart.
        using var response = await http.PostAsync($"/api/warehouse/v1/orders/{order.Id}/acknowledge", content, cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Reports whether an order is loaded. Nothing ties isLoaded to loadedAt, so any combination is
    /// sent as given.
    /// </summary>
    public async Task UpdateOrderLoadingStatusAsync(int orderId, bool isLoaded, DateTime? loadedAt, string? message, CancellationToken cancellationToken = default)
    {
        using var http = CreateClient();
        // loadedAt is converted to UTC and written in round-trip "O" form, ending in Z. A null
        // time or message is sent as JSON null.
        var payload = new
        {
            isLoaded,
            loadedAt = loadedAt?.ToUniversalTime().ToString("O"),
            message
        };

        using var content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
        using var response = await http.PostAsync($"/api/warehouse/v1/orders/{orderId}/loading-status", content, cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Upserts replenishment requests with their lines nested. The local Id is sent as the external
    /// document id, so pushing the same request again targets the same server record.
    /// </summary>
    public async Task<ReplenishmentRequestUpsertResponse> PushReplenishmentRequestsAsync(
        IEnumerable<ReplenishmentRequest> requests,
        CancellationToken cancellationToken = default)
    {
        using var http = CreateClient();
        // Timestamps go through ToUniversalTime before formatting, and a DateTime of unspecified
        // kind is treated as local there. The requested delivery date and the line expiry dates
        // are written as plain yyyy-MM-dd with no time-zone shift, so the stored calendar day is
        // kept. The status falls back to "draft" for any unmapped enum value.
        var payload = new
        {
            data = requests.Select(request => new
            {
                externalDocumentId = request.Id,
                number = request.Number,
                status = ToApiReplenishmentStatus(request.Status),
                createdAt = request.CreatedAt.ToUniversalTime().ToString("O"),
                sentAt = request.SentAt?.ToUniversalTime().ToString("O"),
                receivedAt = request.ReceivedAt?.ToUniversalTime().ToString("O"),
                requestedDeliveryDate = request.RequestedDeliveryDate?.ToString("yyyy-MM-dd"),
                supplierName = request.SupplierName,
                supplierEmail = request.SupplierEmail,
                supplierPhone = request.SupplierPhone,
                currency = request.Currency,
                estimatedTotal = request.EstimatedTotal,
                sourceWarehouseDocumentNumber = request.SourceWarehouseDocumentNumber,
                note = request.Note,
                lines = request.Lines.Select(line => new
                {
                    productId = line.ProductId,
                    externalProductId = line.ExternalProductId,
                    sku = line.Sku,
                    barcode = line.Barcode,
                    productName = line.ProductName,
                    unit = line.Unit,
                    currentQuantity = line.CurrentQuantity,
                    reservedQuantity = line.ReservedQuantity,
                    availableQuantity = line.AvailableQuantity,
                    minimumQuantity = line.MinimumQuantity,
                    targetQuantity = line.TargetQuantity,
                    requestedQuantity = line.RequestedQuantity,
                    estimatedUnitPrice = line.EstimatedUnitPrice,
                    vatPercent = line.VatPercent,
                    batchNumber = line.BatchNumber,
                    expiryDate = line.ExpiryDate?.ToString("yyyy-MM-dd"),
                    originCountry = line.OriginCountry,
                    note = line.Note
                }).ToList()
            }).ToList()
        };

        using var content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
        using var response = await http.PostAsync("/api/warehouse/v1/replenishment-requests/upsert", content, cancellationToken);
        response.EnsureSuccessStatusCode();
        // JSON null in the reply becomes a default response object.
        return await response.Content.ReadFromJsonAsync<ReplenishmentRequestUpsertResponse>(cancellationToken) ?? new ReplenishmentRequestUpsertResponse();
    }

    /// <summary>
    /// Upserts billing documents with their lines nested. The totals and the per-line net, VAT and
    /// line totals are sent as stored, with none of them recomputed here.
    /// </summary>
    public async Task<BillingDocumentUpsertResponse> PushBillingDocumentsAsync(IEnumerable<BillingDocument> documents, CancellationToken cancellationToken = default)
    {
        using var http = CreateClient();
        // IssueDate and TaxEventDate are non-nullable and always sent as dates, while DueDate and
        // IssuedAt become null when absent. Type and status strings come from ToApiBillingType and
        // ToApiBillingStatus, which fall back to "invoice" and "draft".
        var payload = new
        {
            data = documents.Select(document => new
            {
                externalDocumentId = document.Id,
                number = document.Number,
                type = ToApiBillingType(document.Type),
                status = ToApiBillingStatus(document.Status),
                issueDate = document.IssueDate.ToString("yyyy-MM-dd"),
                taxEventDate = document.TaxEventDate.ToString("yyyy-MM-dd"),
                dueDate = document.DueDate?.ToString("yyyy-MM-dd"),
                createdAt = document.CreatedAt.ToUniversalTime().ToString("O"),
                issuedAt = document.IssuedAt?.ToUniversalTime().ToString("O"),
                sourceWarehouseDocumentNumber = document.SourceWarehouseDocumentNumber,
                sourceOrderNumber = document.SourceOrderNumber,
                relatedBillingDocumentId = document.RelatedBillingDocumentId,
                relatedBillingDocumentNumber = document.RelatedBillingDocumentNumber,
                recipientName = document.RecipientName,
                recipientBulstat = document.RecipientBulstat,
                recipientVatNumber = document.RecipientVatNumber,
                paymentMethod = document.PaymentMethod,
                paymentStatus = document.PaymentStatus,
                currency = document.Currency,
                taxBaseTotal = document.TaxBaseTotal,
                discountTotal = document.DiscountTotal,
                vatTotal = document.VatTotal,
                grandTotal = document.GrandTotal,
                accountingAmount = document.AccountingAmount,
                note = document.Note,
                lines = document.Lines.Select(line => new
                {
                    productId = line.ProductId,
                    externalProductId = line.ExternalProductId,
                    sku = line.Sku,
                    barcode = line.Barcode,
                    description = line.Description,
                    unit = line.Unit,
                    quantity = line.Quantity,
                    unitPriceWithoutVat = line.UnitPriceWithoutVat,
                    discountPercent = line.DiscountPercent,
                    vatPercent = line.VatPercent,
                    netTotal = line.NetTotal,
                    vatAmount = line.VatAmount,
                    lineTotal = line.LineTotal,
                    batchNumber = line.BatchNumber,
                    note = line.Note
                }).ToList()
            }).ToList()
        };

        using var content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
        using var response = await http.PostAsync("/api/warehouse/v1/billing-documents/upsert", content, cancellationToken);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<BillingDocumentUpsertResponse>(cancellationToken) ?? new BillingDocumentUpsertResponse();
    }

    /// <summary>
    /// Pulls up to 500 payment records and converts each DTO into the local model through
    /// ToPaymentRecord.
    /// </summary>
    public async Task<List<PaymentRecord>> PullPaymentRecordsAsync(CancellationToken cancellationToken = default)
    {
        using var http = CreateClient();
        var response = await http.GetFromJsonAsync<PaymentRecordsResponse>("/api/warehouse/v1/payment-records?limit=500", cancellationToken);
        // Both a null response and a null Data collection give an empty list. Records are
        // converted in server order.
        return response?.Data?.Select(ToPaymentRecord).ToList() ?? [];
    }

    /// <summary>
    /// Upserts payment records. The local Id becomes the external payment id, and the linked
    /// billing document is referenced by its local id.
    /// </summary>
    public async Task<PaymentRecordUpsertResponse> PushPaymentRecordsAsync(IEnumerable<PaymentRecord> payments, CancellationToken cancellationToken = default)
    {
        using var http = CreateClient();
        // The billing document type is optional: null stays null, and any value is mapped with
        // ToApiBillingType, the same mapping used for billing documents. Payment and fiscalization
        // timestamps go out as UTC "O" strings, while the payment date goes out as yyyy-MM-dd.
        var payload = new
        {
            data = payments.Select(payment => new
            {
                externalPaymentId = payment.Id,
                number = payment.Number,
                type = ToApiPaymentType(payment.Type),
                method = ToApiPaymentMethod(payment.Method),
                paymentDate = payment.PaymentDate.ToString("yyyy-MM-dd"),
                createdAt = payment.CreatedAt.ToUniversalTime().ToString("O"),
                partnerName = payment.PartnerName,
                partnerBulstat = payment.PartnerBulstat,
                billingDocumentExternalId = payment.BillingDocumentId,
                billingDocumentNumber = payment.BillingDocumentNumber,
                billingDocumentType = payment.BillingDocumentType == null ? null : ToApiBillingType(payment.BillingDocumentType.Value),
                sourceWarehouseDocumentNumber = payment.SourceWarehouseDocumentNumber,
                amount = payment.Amount,
                accountingAmount = payment.AccountingAmount,
                currency = payment.Currency,
                reason = payment.Reason,
                note = payment.Note,
                operatorName = payment.OperatorName,
                fiscalReceiptRequired = payment.FiscalReceiptRequired,
                fiscalized = payment.Fiscalized,
                fiscalReceiptNumber = payment.FiscalReceiptNumber,
                fiscalizedAt = payment.FiscalizedAt?.ToUniversalTime().ToString("O")
            }).ToList()
        };

        using var content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
        using var response = await http.PostAsync("/api/warehouse/v1/payment-records/upsert", content, cancellationToken);
        response.EnsureSuccessStatusCode();
        // JSON null in the reply becomes a default response object.
        return await response.Content.ReadFromJsonAsync<PaymentRecordUpsertResponse>(cancellationToken) ?? new PaymentRecordUpsertResponse();
    }

    /// <summary>
    /// Upserts warehouse documents. Each one carries both its detailed lines and a parallel
    /// movements list built from those same lines.
    /// </summary>
    public async Task<WarehouseDocumentUpsertResponse> PushWarehouseDocumentsAsync(IEnumerable<WarehouseDocument> documents, CancellationToken cancellationToken = default)
    {
        using var http = CreateClient();
        // The movements list has one entry per line, in line order, with the movement type taken
        // from the document type and that line's quantity. The lines list also carries picking and
        // counting fields, with pickedAt and loadedAt converted to UTC and expiry dates kept as
        // plain dates.
        var payload = new
        {
            data = documents.Select(document => new
            {
                externalDocumentId = document.Id,
                number = document.Number,
                type = ToApiWarehouseDocumentType(document.Type),
                status = ToApiWarehouseDocumentStatus(document.Status),
                documentDate = document.DocumentDate.ToString("yyyy-MM-dd"),
                finalizedAt = document.FinalizedAt?.ToUniversalTime().ToString("O"),
                sourceOrderId = document.SourceOrderId,
                sourceOrderNumber = document.SourceOrderNumber,
                partnerName = document.PartnerName,
                partnerBulstat = document.PartnerBulstat,
                partnerEmail = document.PartnerEmail,
                partnerPhone = document.PartnerPhone,
                deliveryObject = document.DeliveryObject,
                deliveryAddress = document.DeliveryAddress,
                deliveryCity = document.DeliveryCity,
                routeName = document.RouteName,
                driverName = document.DriverName,
                vehicleName = document.VehicleName,
                stopSequence = document.StopSequence,
                isLoaded = document.IsLoaded,
                loadedAt = document.LoadedAt?.ToUniversalTime().ToString("O"),
                loadingNote = document.LoadingNote,
                operatorName = document.OperatorName,
                operationReason = document.OperationReason,
                currency = document.Currency,
                total = document.Total,
                vatTotal = document.VatTotal,
                note = document.Note,
                lines = document.Lines.Select(line => new
                {
                    productId = line.ProductId,
                    externalProductId = line.ExternalProductId,
                    sku = line.Sku,
                    barcode = line.Barcode,
                    productName = line.ProductName,
                    unit = line.Unit,
                    quantity = line.Quantity,
                    pickedQuantity = line.PickedQuantity,
                    pickedAt = line.PickedAt?.ToUniversalTime().ToString("O"),
                    pickingNote = line.PickingNote,
                    systemQuantity = line.SystemQuantity,
                    countedQuantity = line.CountedQuantity,
                    unitPrice = line.UnitPrice,
                    vatPercent = line.VatPercent,
                    lineTotal = line.LineTotal,
                    vatAmount = line.VatAmount,
                    batchNumber = line.BatchNumber,
                    expiryDate = line.ExpiryDate?.ToString("yyyy-MM-dd"),
                    originCountry = line.OriginCountry,
                    storageLocation = line.StorageLocation,
                    lineNote = line.LineNote,
                    priceSource = line.PriceSource
                }).ToList(),
                movements = document.Lines.Select(line => new
                {
                    movementType = ToApiWarehouseMovementType(document.Type, line.Quantity),
                    sku = line.Sku,
                    barcode = line.Barcode,
                    productName = line.ProductName,
                    quantity = line.Quantity,
                    unit = line.Unit,
                    batchNumber = line.BatchNumber,
                    expiryDate = line.ExpiryDate?.ToString("yyyy-MM-dd"),
                    originCountry = line.OriginCountry,
                    storageLocation = line.StorageLocation
                }).ToList()
            }).ToList()
        };

        using var content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
        using var response = await http.PostAsync("/api/warehouse/v1/warehouse-documents/upsert", content, cancellationToken);
        response.EnsureSuccessStatusCode();
        // JSON null in the reply becomes a default response object.
        return await response.Content.ReadFromJsonAsync<WarehouseDocumentUpsertResponse>(cancellationToken) ?? new WarehouseDocumentUpsertResponse();
    }

    /// <summary>
    /// Builds a new client per call, and the caller must dispose it. Every public method here does
    /// so with using.
    /// </summary>
    private HttpClient CreateClient()
    {
        // Validation runs before the Uri is built, so a blank setting gives this clear message
        // instead of a UriFormatException. A non-blank but malformed or relative URL still throws
        // from the Uri constructor.
        if (string.IsNullOrWhiteSpace(_settings.ApiBaseUrl))
        {
            throw new InvalidOperationException("Missing soltaTia API URL.");
        }

        if (string.IsNullOrWhiteSpace(_settings.WarehouseApiToken))
        {
            throw new InvalidOperationException("Missing Warehouse API token.");
        }

        // Every request path used here begins with '/', so it resolves from the host root. Only
        // the scheme, host and port of this base address affect the final URL.
        var http = new HttpClient
        {
            BaseAddress = new Uri(_settings.ApiBaseUrl.TrimEnd('/'))
        };
        // The token is sent as a Bearer credential on every request made through this client.
        http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _settings.WarehouseApiToken);
        // Asks the server for JSON. The response readers above parse the body as JSON in any case.
        http.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        return http;
    }

    /// <summary>
    /// Maps request states to lowercase API strings. Any value outside the four named cases is sent
    /// as "draft".
    /// </summary>
    private static string ToApiReplenishmentStatus(ReplenishmentRequestStatus status) => status switch
    {
        ReplenishmentRequestStatus.Draft => "draft",
        ReplenishmentRequestStatus.Sent => "sent",
        ReplenishmentRequestStatus.Received => "received",
        ReplenishmentRequestStatus.Cancelled => "cancelled",
        _ => "draft"
    };

    /// <summary>
    /// Shared by billing documents and by the optional billing type on payments. Unknown values are
    /// sent as "invoice".
    /// </summary>
    private static string ToApiBillingType(BillingDocumentType type) => type switch
    {
        BillingDocumentType.Invoice => "invoice",
        BillingDocumentType.DebitNote => "debit_note",
        BillingDocumentType.CreditNote => "credit_note",
        _ => "invoice"
    };

    /// <summary>
    /// Unknown billing statuses are sent as "draft", the same fallback the other status maps use.
    /// </summary>
    private static string ToApiBillingStatus(BillingDocumentStatus status) => status switch
    {
        BillingDocumentStatus.Draft => "draft",
        BillingDocumentStatus.Issued => "issued",
        BillingDocumentStatus.Cancelled => "cancelled",
        _ => "draft"
    };

    /// <summary>
    /// Multi-word types become snake_case, so StockCorrection is sent as "stock_correction". Any
    /// unlisted value is sent as "stock_receipt".
    /// </summary>
    private static string ToApiWarehouseDocumentType(WarehouseDocumentType type) => type switch
    {
        WarehouseDocumentType.StockReceipt => "stock_receipt",
        WarehouseDocumentType.Expedition => "expedition",
        WarehouseDocumentType.Invoice => "invoice",
        WarehouseDocumentType.CreditNote => "credit_note",
        WarehouseDocumentType.DebitNote => "debit_note",
        WarehouseDocumentType.StockCorrection => "stock_correction",
        WarehouseDocumentType.Transfer => "transfer",
        WarehouseDocumentType.InventoryCount => "inventory_count",
        WarehouseDocumentType.Scrap => "scrap",
        _ => "stock_receipt"
    };

    /// <summary>
    /// Unknown document statuses are sent as "draft".
    /// </summary>
    private static string ToApiWarehouseDocumentStatus(WarehouseDocumentStatus status) => status switch
    {
        WarehouseDocumentStatus.Draft => "draft",
        WarehouseDocumentStatus.Finalized => "finalized",
        WarehouseDocumentStatus.Cancelled => "cancelled",
        WarehouseDocumentStatus.Exported => "exported",
        _ => "draft"
    };

    /// <summary>
    /// Only StockCorrection depends on quantity: -2 gives "correction_out", while 0 or 5 gives
    /// "correction_in". Invoice, CreditNote, DebitNote and any other type fall through to the
    /// generic "document".
    /// </summary>
    private static string ToApiWarehouseMovementType(WarehouseDocumentType type, decimal quantity) => type switch
    {
        WarehouseDocumentType.StockReceipt => "inbound",
        WarehouseDocumentType.Expedition => "outbound",
        WarehouseDocumentType.StockCorrection => quantity < 0 ? "correction_out" : "correction_in",
        WarehouseDocumentType.Transfer => "transfer",
        WarehouseDocumentType.InventoryCount => "inventory_count",
        WarehouseDocumentType.Scrap => "scrap",
        _ => "document"
    };

    /// <summary>
    /// Unknown payment types are sent as "incoming".
    /// </summary>
    private static string ToApiPaymentType(PaymentRecordType type) => type switch
    {
        PaymentRecordType.Incoming => "incoming",
        PaymentRecordType.Outgoing => "outgoing",
        PaymentRecordType.Offset => "offset",
        _ => "incoming"
    };

    /// <summary>
    /// Unknown payment methods are sent as "cash".
    /// </summary>
    private static string ToApiPaymentMethod(PaymentMethod method) => method switch
    {
        PaymentMethod.Cash => "cash",
        PaymentMethod.BankTransfer => "bank_transfer",
        PaymentMethod.Card => "card",
        PaymentMethod.Deferred => "deferred",
        PaymentMethod.Offset => "offset",
        PaymentMethod.Other => "other",
        _ => "cash"
    };

    /// <summary>
    /// Fills gaps in incoming data. A blank external id gets a fresh 32-hex-digit GUID, so such a
    /// record gets a different Id on every pull. Missing payment and creation dates become the
    /// current local time. A missing partner name becomes an empty string, and a blank currency
    /// becomes the fixed code shown.
    /// </summary>
    private static PaymentRecord ToPaymentRecord(PaymentRecordSyncDto dto) => new()
    {
        Id = string.IsNullOrWhiteSpace(dto.ExternalId) ? Guid.NewGuid().ToString("N") : dto.ExternalId!,
        Number = dto.Number,
        Type = FromApiPaymentType(dto.Type),
        Method = FromApiPaymentMethod(dto.Method),
        PaymentDate = dto.PaymentDate ?? DateTime.Now,
        PartnerName = dto.PartnerName ?? "",
        PartnerBulstat = dto.PartnerBulstat,
        BillingDocumentId = dto.BillingDocumentExternalId,
        BillingDocumentNumber = dto.BillingDocumentNumber,
        BillingDocumentType = FromApiBillingType(dto.BillingDocumentType),
        SourceWarehouseDocumentNumber = dto.SourceWarehouseDocumentNumber,
        Amount = dto.Amount,
        Currency = string.IsNullOrWhiteSpace(dto.Currency) ? "BGN" : dto.Currency!,
        Reason = dto.Reason,
        Note = dto.Note,
        OperatorName = dto.OperatorName,
        FiscalReceiptRequired = dto.FiscalReceiptRequired,
        Fiscalized = dto.Fiscalized,
        FiscalReceiptNumber = dto.FiscalReceiptNumber,
        FiscalizedAt = dto.FiscalizedAt,
        CreatedAt = dto.CreatedAt ?? DateTime.Now
    };

    /// <summary>
    /// Matching is exact and case-sensitive: only "outgoing" and "offset" are recognized, and
    /// everything else, including "incoming", "Outgoing" or null, becomes Incoming.
    /// </summary>
    private static PaymentRecordType FromApiPaymentType(string type) => type switch
    {
        "outgoing" => PaymentRecordType.Outgoing,
        "offset" => PaymentRecordType.Offset,
        _ => PaymentRecordType.Incoming
    };

    /// <summary>
    /// Exact, case-sensitive match against the same strings ToApiPaymentMethod produces. Anything
    /// unrecognized, "cash" included, becomes Cash.
    /// </summary>
    private static PaymentMethod FromApiPaymentMethod(string method) => method switch
    {
        "bank_transfer" => PaymentMethod.BankTransfer,
        "card" => PaymentMethod.Card,
        "deferred" => PaymentMethod.Deferred,
        "offset" => PaymentMethod.Offset,
        "other" => PaymentMethod.Other,
        _ => PaymentMethod.Cash
    };

    /// <summary>
    /// Unlike the other reverse maps, this one returns null for unknown or missing values instead
    /// of picking a default, so the payment's billing type stays unset.
    /// </summary>
    private static BillingDocumentType? FromApiBillingType(string? type) => type switch
    {
        "invoice" => BillingDocumentType.Invoice,
        "debit_note" => BillingDocumentType.DebitNote,
        "credit_note" => BillingDocumentType.CreditNote,
        _ => null
    };
}

/*
 * Stores the warehouse application's settings and record lists in one SQLite file inside a data
 * folder chosen at construction, and creates the schema there if it is missing. Each list is saved
 * as a whole-table snapshot. A Save method deletes every row and inserts the given items in one
 * transaction, writing each object as a JSON payload plus a few columns copied out for sorting and
 * indexes. The matching Load method reads back only the payloads, in a fixed order. For settings,
 * products, orders, stock items and warehouse documents, an empty table triggers an import from a
 * JSON file in the data folder. That file is then renamed so it is not read again, and the
 * imported data is saved to the database at once.
 */
using System.Text.Json;
using System.Globalization;
using Microsoft.Data.Sqlite;
using SoltaTia.Warehouse.Models;

namespace SoltaTia.Warehouse.Services;

/// <summary>
/// Keeps no open connection and no cache. Each public method opens, uses and disposes its own
/// SQLite connection, so every Load reflects what is in the database file at that moment.
/// </summary>
public sealed class LocalStore
{
    /// <summary>
    /// One options instance is used for payload columns, the settings value and legacy files, so
    /// all of them share compact output and camelCase property names. Deserialization matches names
    /// case-sensitively by default, so a legacy file's properties bind only when they are spelled
    /// in camelCase. Properties that don't match keep their type's default values.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = false,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    /// Folder holding the database file and any legacy JSON files. It is fixed for the lifetime of
    /// the instance.
    /// </summary>
    private readonly string _rootPath;
    /// <summary>
    /// Always the file "warehouse.db" directly inside _rootPath.
    /// </summary>
    private readonly string _databasePath;

    public LocalStore()
    {
        // An environment variable can override the data folder. A null, empty or whitespace-only
        // value counts as unset and falls back to a fixed subfolder of the per-user application
        // data folder.
        var configured = Environment.GetEnvironmentVariable("SOLTATIA_WAREHOUSE_DATA_DIR");
        _rootPath = string.IsNullOrWhiteSpace(configured)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "soltaTia", "Warehouse")
            : configured!;
        _databasePath = Path.Combine(_rootPath, "warehouse.db");

        // Creates the folder and any missing parents, and does nothing if it already exists. It
        // must run before EnsureDatabase, because SQLite creates the database file but not the
        // folder that holds it.
        Directory.CreateDirectory(_rootPath);
        // The schema is built in the constructor, so a file-system or SQLite error surfaces here.
        // Every later method can then assume that all tables and indexes exist.
        EnsureDatabase();
    }

    public string RootPath => _rootPath;

    public string DatabasePath => _databasePath;

    /// <summary>
    /// Settings are kept as a single JSON string under the key 'app_settings' in the key/value
    /// settings table, not as typed columns.
    /// </summary>
    public AppSettings LoadSettings()
    {
        using var connection = OpenConnection();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT value FROM settings WHERE key = 'app_settings' LIMIT 1";
        // ExecuteScalar gives null when no row matches, and the string pattern also rejects
        // DBNull. A whitespace-only value is treated the same as a missing row.
        if (command.ExecuteScalar() is string raw && !string.IsNullOrWhiteSpace(raw))
        {
            // If the stored JSON is malformed or is the JSON literal null, Deserialize returns a
            // fresh AppSettings. That default is not written back, so the stored value stays as it
            // is until the next SaveSettings.
            return Deserialize(raw, new AppSettings());
        }

        // Reached only when no usable row exists. It imports settings.json once, or yields a
        // default AppSettings when that file is absent or unreadable.
        var legacy = LoadJsonLegacy("settings.json", new AppSettings());
        // Saving straight away means later calls find the row and never look at the legacy file
        // again, even if only defaults were stored.
        SaveSettings(legacy);
        return legacy;
    }

    public void SaveSettings(AppSettings settings)
    {
        using var connection = OpenConnection();
        using var command = connection.CreateCommand();
        // INSERT OR REPLACE on the primary key keeps at most one row for 'app_settings'. A second
        // save overwrites the value instead of failing on the duplicate key.
        command.CommandText = """
            INSERT OR REPLACE INTO settings (key, value)
            VALUES ('app_settings', $value)
            """;
        command.Parameters.AddWithValue("$value", Serialize(settings));
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Products come back sorted by name, then by SKU compared as text. Within one name, rows whose
    /// SKU was stored as NULL sort before any SKU text, because SQLite puts NULL first in ascending
    /// order.
    /// </summary>
    public List<ProductDto> LoadProducts()
    {
        var products = LoadPayloadRows<ProductDto>("products", "name, sku");
        // An empty table is the signal to look for the legacy file. A product list that was saved
        // empty also leads here, and the legacy path is checked again on each such load.
        if (products.Count > 0)
        {
            return products;
        }

        var legacy = LoadJsonLegacy("products.json", new List<ProductDto>());
        // Writes the imported list into the table. When the legacy list is empty, SaveProducts
        // only clears a table that is already empty.
        SaveProducts(legacy);
        return legacy;
    }

    /// <summary>
    /// Replaces the whole products table with the given sequence, which is enumerated once inside
    /// the transaction.
    /// </summary>
    public void SaveProducts(IEnumerable<ProductDto> products)
    {
        using var connection = OpenConnection();
        // The delete and all inserts share this transaction. If any step throws before Commit, the
        // using disposes the uncommitted transaction and rolls it back, so the earlier rows stay
        // as they were.
        using var transaction = connection.BeginTransaction();
        // Clearing first makes the call a full snapshot: rows not in products disappear, and an
        // empty sequence empties the table.
        DeleteRows(connection, transaction, "products");

        foreach (var product in products)
        {
            using var command = connection.CreateCommand();
            // Microsoft.Data.Sqlite requires each command on a connection with a pending
            // transaction to be given that transaction, or execution throws. The same assignment
            // appears in every save loop.
            command.Transaction = transaction;
            command.CommandText = """
                INSERT INTO products (
                    remote_id, external_id, sku, barcode, name, unit, price, vat,
                    availability_status, is_active, updated_at, payload
                )
                VALUES (
                    $remote_id, $external_id, $sku, $barcode, $name, $unit, $price, $vat,
                    $availability_status, $is_active, $updated_at, $payload
                )
                """;
            // The model's Id goes into remote_id. The table's own id is a fresh AUTOINCREMENT
            // value, so row ids change on every save and play no part in loading products.
            command.Parameters.AddWithValue("$remote_id", product.Id);
            // Db turns null, empty or whitespace-only strings into SQL NULL in these helper
            // columns only. The payload still holds the original string.
            command.Parameters.AddWithValue("$external_id", Db(product.ExternalId));
            command.Parameters.AddWithValue("$sku", Db(product.Sku));
            command.Parameters.AddWithValue("$barcode", Db(product.Barcode));
            // Values passed without Db go in as they are. Their columns are NOT NULL, so a null
            // here makes the insert fail and the whole save roll back.
            command.Parameters.AddWithValue("$name", product.Name);
            command.Parameters.AddWithValue("$unit", product.Unit);
            command.Parameters.AddWithValue("$price", product.Price);
            command.Parameters.AddWithValue("$vat", product.Vat);
            command.Parameters.AddWithValue("$availability_status", Db(product.AvailabilityStatus));
            // Only a false value is stored as 0. Every other value is stored as 1.
            command.Parameters.AddWithValue("$is_active", product.IsActive == false ? 0 : 1);
            // The timestamp is written as round-trip ISO 8601 text by ToIso, and Db maps a null
            // result to SQL NULL.
            command.Parameters.AddWithValue("$updated_at", Db(ToIso(product.UpdatedAt)));
            // The payload is the only column read back when loading. The other columns are copies
            // used for ordering and indexes, so a model property reaches loaded objects only
            // through this JSON.
            command.Parameters.AddWithValue("$payload", Serialize(product));
            command.ExecuteNonQuery();
        }

        // The commit makes the delete and every insert visible together; readers never see a
        // half-replaced table.
        transaction.Commit();
    }

    public List<OrderDto> LoadOrders()
    {
        // "id DESC" orders by the AUTOINCREMENT row id, so orders load in the reverse of the
        // sequence given to the latest SaveOrders. For example, saving A, B, C assigns rising ids
        // in that order and loads C, B, A.
        var orders = LoadPayloadRows<OrderDto>("orders", "id DESC");
        if (orders.Count > 0)
        {
            return orders;
        }

        // Imports orders.json once when the table is empty, under the same rules as the products
        // import.
        var legacy = LoadJsonLegacy("orders.json", new List<OrderDto>());
        SaveOrders(legacy);
        return legacy;
    }

    /// <summary>
    /// Same delete-then-insert snapshot in one transaction as SaveProducts. Here remote_id takes
    /// the order's Id, and the row id is again generated.
    /// </summary>
    public void SaveOrders(IEnumerable<OrderDto> orders)
    {
        using var connection = OpenConnection();
        using var transaction = connection.BeginTransaction();
        DeleteRows(connection, transaction, "orders");

        foreach (var order in orders)
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = """
                INSERT INTO orders (
                    remote_id, order_number, status, total, currency, warehouse_sync_status,
                    client_name, delivery_object, payload
                )
                VALUES (
                    $remote_id, $order_number, $status, $total, $currency, $warehouse_sync_status,
                    $client_name, $delivery_object, $payload
                )
                """;
            command.Parameters.AddWithValue("$remote_id", order.Id);
            // Order number, status, currency, client name and delivery object go into NOT NULL
            // columns without Db, so each must be non-null for the insert to succeed.
            command.Parameters.AddWithValue("$order_number", order.OrderNumber);
            command.Parameters.AddWithValue("$status", order.Status);
            command.Parameters.AddWithValue("$total", order.Total);
            command.Parameters.AddWithValue("$currency", order.Currency);
            // Only the sync status may be missing. Blank or whitespace text is stored as NULL.
            command.Parameters.AddWithValue("$warehouse_sync_status", Db(order.WarehouseSyncStatus));
            command.Parameters.AddWithValue("$client_name", order.ClientName);
            command.Parameters.AddWithValue("$delivery_object", order.DeliveryObject);
            command.Parameters.AddWithValue("$payload", Serialize(order));
            command.ExecuteNonQuery();
        }

        transaction.Commit();
    }

    public List<StockItem> LoadStockItems()
    {
        // Stock items sort by name and then by SKU text, like products.
        var stock = LoadPayloadRows<StockItem>("stock_items", "name, sku");
        if (stock.Count > 0)
        {
            return stock;
        }

        // The legacy import reads stock-items.json and, on success, renames it to
        // stock-items.json.imported.
        var legacy = LoadJsonLegacy("stock-items.json", new List<StockItem>());
        SaveStockItems(legacy);
        return legacy;
    }

    /// <summary>
    /// Full replacement of stock_items in one transaction. Passing an empty sequence removes every
    /// stock row.
    /// </summary>
    public void SaveStockItems(IEnumerable<StockItem> stockItems)
    {
        using var connection = OpenConnection();
        using var transaction = connection.BeginTransaction();
        DeleteRows(connection, transaction, "stock_items");

        foreach (var item in stockItems)
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = """
                INSERT INTO stock_items (
                    product_id, external_product_id, sku, barcode, name, unit, quantity,
                    reserved_quantity, minimum_quantity, batch_number, expiry_date, origin_country,
                    last_known_price, vat_percent, last_updated_at, payload
                )
                VALUES (
                    $product_id, $external_product_id, $sku, $barcode, $name, $unit, $quantity,
                    $reserved_quantity, $minimum_quantity, $batch_number, $expiry_date, $origin_country,
                    $last_known_price, $vat_percent, $last_updated_at, $payload
                )
                """;
            // Db(int?) writes NULL when the item has no product id.
            command.Parameters.AddWithValue("$product_id", Db(item.ProductId));
            command.Parameters.AddWithValue("$external_product_id", Db(item.ExternalProductId));
            command.Parameters.AddWithValue("$sku", Db(item.Sku));
            command.Parameters.AddWithValue("$barcode", Db(item.Barcode));
            command.Parameters.AddWithValue("$name", item.Name);
            command.Parameters.AddWithValue("$unit", item.Unit);
            command.Parameters.AddWithValue("$quantity", item.Quantity);
            command.Parameters.AddWithValue("$reserved_quantity", item.ReservedQuantity);
            command.Parameters.AddWithValue("$minimum_quantity", item.MinimumQuantity);
            command.Parameters.AddWithValue("$batch_number", Db(item.BatchNumber));
            // A missing expiry date becomes NULL. A present one is stored as round-trip text so
            // that it sorts by time.
            command.Parameters.AddWithValue("$expiry_date", Db(ToIso(item.ExpiryDate)));
            command.Parameters.AddWithValue("$origin_country", Db(item.OriginCountry));
            command.Parameters.AddWithValue("$last_known_price", item.LastKnownPrice);
            command.Parameters.AddWithValue("$vat_percent", item.VatPercent);
            // LastUpdatedAt is passed without Db because its column is NOT NULL.
            command.Parameters.AddWithValue("$last_updated_at", ToIso(item.LastUpdatedAt));
            command.Parameters.AddWithValue("$payload", Serialize(item));
            command.ExecuteNonQuery();
        }

        transaction.Commit();
    }

    /// <summary>
    /// Batches have no legacy import, so an empty table simply yields an empty list. "expiry_date
    /// IS NULL" evaluates to 0 or 1, which puts dated batches first in ascending expiry order and
    /// undated ones last. For example, expiries X (earlier), none, Y (later) load as X, Y, then the
    /// undated batch; ties are broken by product name and then batch number.
    /// </summary>
    public List<StockBatch> LoadBatches() =>
        LoadPayloadRows<StockBatch>("stock_batches", "expiry_date IS NULL, expiry_date, product_name, batch_number");

    /// <summary>
    /// Replaces stock_batches as a whole inside one transaction.
    /// </summary>
    public void SaveBatches(IEnumerable<StockBatch> batches)
    {
        using var connection = OpenConnection();
        using var transaction = connection.BeginTransaction();
        DeleteRows(connection, transaction, "stock_batches");

        foreach (var batch in batches)
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = """
                INSERT INTO stock_batches (
                    id, product_id, external_product_id, sku, barcode, product_name, unit,
                    batch_number, expiry_date, origin_country, quantity, reserved_quantity,
                    last_cost_price, created_at, last_updated_at, payload
                )
                VALUES (
                    $id, $product_id, $external_product_id, $sku, $barcode, $product_name, $unit,
                    $batch_number, $expiry_date, $origin_country, $quantity, $reserved_quantity,
                    $last_cost_price, $created_at, $last_updated_at, $payload
                )
                """;
            // batch.Id is the text primary key. Two batches with the same Id in one call violate
            // the key, the insert throws and the whole save rolls back.
            command.Parameters.AddWithValue("$id", batch.Id);
            command.Parameters.AddWithValue("$product_id", Db(batch.ProductId));
            command.Parameters.AddWithValue("$external_product_id", Db(batch.ExternalProductId));
            command.Parameters.AddWithValue("$sku", Db(batch.Sku));
            command.Parameters.AddWithValue("$barcode", Db(batch.Barcode));
            command.Parameters.AddWithValue("$product_name", batch.ProductName);
            command.Parameters.AddWithValue("$unit", batch.Unit);
            command.Parameters.AddWithValue("$batch_number", Db(batch.BatchNumber));
            // A null expiry becomes NULL, which sends that batch to the end of the LoadBatches
            // order.
            command.Parameters.AddWithValue("$expiry_date", Db(ToIso(batch.ExpiryDate)));
            command.Parameters.AddWithValue("$origin_country", Db(batch.OriginCountry));
            command.Parameters.AddWithValue("$quantity", batch.Quantity);
            command.Parameters.AddWithValue("$reserved_quantity", batch.ReservedQuantity);
            command.Parameters.AddWithValue("$last_cost_price", batch.LastCostPrice);
            // CreatedAt and LastUpdatedAt are non-nullable here and fill NOT NULL columns.
            command.Parameters.AddWithValue("$created_at", ToIso(batch.CreatedAt));
            command.Parameters.AddWithValue("$last_updated_at", ToIso(batch.LastUpdatedAt));
            command.Parameters.AddWithValue("$payload", Serialize(batch));
            command.ExecuteNonQuery();
        }

        transaction.Commit();
    }

    public List<WarehouseDocument> LoadDocuments()
    {
        // Newest document date first. Equal dates are then ordered by number descending as text,
        // so "9" comes before "10" because the character '9' is greater than '1'.
        var documents = LoadPayloadRows<WarehouseDocument>("warehouse_documents", "document_date DESC, number DESC");
        if (documents.Count > 0)
        {
            return documents;
        }

        // One-time import from documents.json when the table is empty.
        var legacy = LoadJsonLegacy("documents.json", new List<WarehouseDocument>());
        SaveDocuments(legacy);
        return legacy;
    }

    /// <summary>
    /// Rewrites warehouse_documents in one transaction. A duplicate Id makes the save fail and roll
    /// back.
    /// </summary>
    public void SaveDocuments(IEnumerable<WarehouseDocument> documents)
    {
        using var connection = OpenConnection();
        using var transaction = connection.BeginTransaction();
        DeleteRows(connection, transaction, "warehouse_documents");

        foreach (var document in documents)
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = """
                INSERT INTO warehouse_documents (
                    id, number, type, status, document_date, source_order_id, source_order_number,
                    partner_name, delivery_object, total, payload
                )
                VALUES (
                    $id, $number, $type, $status, $document_date, $source_order_id, $source_order_number,
                    $partner_name, $delivery_object, $total, $payload
                )
                """;
            command.Parameters.AddWithValue("$id", document.Id);
            command.Parameters.AddWithValue("$number", document.Number);
            // Enum columns hold the member name from ToString. They exist only for filtering and
            // indexing, while the loaded object's value comes from the payload.
            command.Parameters.AddWithValue("$type", document.Type.ToString());
            command.Parameters.AddWithValue("$status", document.Status.ToString());
            // The document date is required and stored as round-trip text, which is what the date
            // ordering in LoadDocuments compares.
            command.Parameters.AddWithValue("$document_date", ToIso(document.DocumentDate));
            // The source order link is optional. Db(int?) writes NULL when it is absent.
            command.Parameters.AddWithValue("$source_order_id", Db(document.SourceOrderId));
            command.Parameters.AddWithValue("$source_order_number", Db(document.SourceOrderNumber));
            command.Parameters.AddWithValue("$partner_name", document.PartnerName);
            command.Parameters.AddWithValue("$delivery_object", document.DeliveryObject);
            command.Parameters.AddWithValue("$total", document.Total);
            command.Parameters.AddWithValue("$payload", Serialize(document));
            command.ExecuteNonQuery();
        }

        transaction.Commit();
    }

    /// <summary>
    /// Replenishment requests have no legacy import. They load newest created_at first, then by
    /// number descending as text.
    /// </summary>
    public List<ReplenishmentRequest> LoadReplenishmentRequests() =>
        LoadPayloadRows<ReplenishmentRequest>("replenishment_requests", "created_at DESC, number DESC");

    /// <summary>
    /// Replaces replenishment_requests in one transaction.
    /// </summary>
    public void SaveReplenishmentRequests(IEnumerable<ReplenishmentRequest> requests)
    {
        using var connection = OpenConnection();
        using var transaction = connection.BeginTransaction();
        DeleteRows(connection, transaction, "replenishment_requests");

        foreach (var request in requests)
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = """
                INSERT INTO replenishment_requests (
                    id, number, status, created_at, supplier_name,
                    requested_delivery_date, estimated_total, payload
                )
                VALUES (
                    $id, $number, $status, $created_at, $supplier_name,
                    $requested_delivery_date, $estimated_total, $payload
                )
                """;
            command.Parameters.AddWithValue("$id", request.Id);
            command.Parameters.AddWithValue("$number", request.Number);
            // The status is stored by name and indexed.
            command.Parameters.AddWithValue("$status", request.Status.ToString());
            command.Parameters.AddWithValue("$created_at", ToIso(request.CreatedAt));
            command.Parameters.AddWithValue("$supplier_name", request.SupplierName);
            // The requested delivery date is optional and becomes NULL when missing.
            command.Parameters.AddWithValue("$requested_delivery_date", Db(ToIso(request.RequestedDeliveryDate)));
            command.Parameters.AddWithValue("$estimated_total", request.EstimatedTotal);
            command.Parameters.AddWithValue("$payload", Serialize(request));
            command.ExecuteNonQuery();
        }

        transaction.Commit();
    }

    /// <summary>
    /// Movements load newest first. Movements sharing the same created_at text have no defined
    /// relative order, since this is the only sort key.
    /// </summary>
    public List<StockMovement> LoadMovements() =>
        LoadPayloadRows<StockMovement>("stock_movements", "created_at DESC");

    /// <summary>
    /// Full replacement of stock_movements inside one transaction.
    /// </summary>
    public void SaveMovements(IEnumerable<StockMovement> movements)
    {
        using var connection = OpenConnection();
        using var transaction = connection.BeginTransaction();
        DeleteRows(connection, transaction, "stock_movements");

        foreach (var movement in movements)
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = """
                INSERT INTO stock_movements (
                    id, document_id, document_number, document_type, movement_type, product_id,
                    external_product_id, sku, barcode, product_name, unit, quantity, cost_price,
                    sale_price, batch_number, expiry_date, origin_country, created_at, payload
                )
                VALUES (
                    $id, $document_id, $document_number, $document_type, $movement_type, $product_id,
                    $external_product_id, $sku, $barcode, $product_name, $unit, $quantity, $cost_price,
                    $sale_price, $batch_number, $expiry_date, $origin_country, $created_at, $payload
                )
                """;
            command.Parameters.AddWithValue("$id", movement.Id);
            // DocumentId is required and indexed, which ties each movement to a document row by
            // its text id.
            command.Parameters.AddWithValue("$document_id", movement.DocumentId);
            command.Parameters.AddWithValue("$document_number", movement.DocumentNumber);
            // The document type and movement type are stored as member names.
            command.Parameters.AddWithValue("$document_type", movement.DocumentType.ToString());
            command.Parameters.AddWithValue("$movement_type", movement.MovementType.ToString());
            command.Parameters.AddWithValue("$product_id", Db(movement.ProductId));
            command.Parameters.AddWithValue("$external_product_id", Db(movement.ExternalProductId));
            command.Parameters.AddWithValue("$sku", Db(movement.Sku));
            command.Parameters.AddWithValue("$barcode", Db(movement.Barcode));
            command.Parameters.AddWithValue("$product_name", movement.ProductName);
            command.Parameters.AddWithValue("$unit", movement.Unit);
            command.Parameters.AddWithValue("$quantity", movement.Quantity);
            command.Parameters.AddWithValue("$cost_price", movement.CostPrice);
            command.Parameters.AddWithValue("$sale_price", movement.SalePrice);
            command.Parameters.AddWithValue("$batch_number", Db(movement.BatchNumber));
            // The optional expiry date follows the same NULL mapping as in the batch and stock
            // item tables.
            command.Parameters.AddWithValue("$expiry_date", Db(ToIso(movement.ExpiryDate)));
            command.Parameters.AddWithValue("$origin_country", Db(movement.OriginCountry));
            command.Parameters.AddWithValue("$created_at", ToIso(movement.CreatedAt));
            command.Parameters.AddWithValue("$payload", Serialize(movement));
            command.ExecuteNonQuery();
        }

        transaction.Commit();
    }

    /// <summary>
    /// Incoming controls load with the latest check first, then by document number descending as
    /// text.
    /// </summary>
    public List<WarehouseIncomingControl> LoadIncomingControls() =>
        LoadPayloadRows<WarehouseIncomingControl>("incoming_controls", "checked_at DESC, document_number DESC");

    /// <summary>
    /// Rewrites incoming_controls inside one transaction.
    /// </summary>
    public void SaveIncomingControls(IEnumerable<WarehouseIncomingControl> controls)
    {
        using var connection = OpenConnection();
        using var transaction = connection.BeginTransaction();
        DeleteRows(connection, transaction, "incoming_controls");

        foreach (var control in controls)
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = """
                INSERT INTO incoming_controls (
                    id, document_id, document_number, checked_at, partner_name, receiver_name,
                    supplier_document_number, origin_document_number, product_temperature_celsius,
                    vehicle_temperature_celsius, package_condition, status, note, created_at,
                    last_updated_at, payload
                )
                VALUES (
                    $id, $document_id, $document_number, $checked_at, $partner_name, $receiver_name,
                    $supplier_document_number, $origin_document_number, $product_temperature_celsius,
                    $vehicle_temperature_celsius, $package_condition, $status, $note, $created_at,
                    $last_updated_at, $payload
                )
                """;
            command.Parameters.AddWithValue("$id", control.Id);
            command.Parameters.AddWithValue("$document_id", control.DocumentId);
            command.Parameters.AddWithValue("$document_number", control.DocumentNumber);
            // CheckedAt is required and is the main sort key when loading.
            command.Parameters.AddWithValue("$checked_at", ToIso(control.CheckedAt));
            command.Parameters.AddWithValue("$partner_name", control.PartnerName);
            command.Parameters.AddWithValue("$receiver_name", control.ReceiverName);
            command.Parameters.AddWithValue("$supplier_document_number", Db(control.SupplierDocumentNumber));
            command.Parameters.AddWithValue("$origin_document_number", Db(control.OriginDocumentNumber));
            // Db(decimal?) writes NULL for a temperature that was not measured, matching the
            // nullable REAL columns.
            command.Parameters.AddWithValue("$product_temperature_celsius", Db(control.ProductTemperatureCelsius));
            command.Parameters.AddWithValue("$vehicle_temperature_celsius", Db(control.VehicleTemperatureCelsius));
            command.Parameters.AddWithValue("$package_condition", Db(control.PackageCondition));
            command.Parameters.AddWithValue("$status", control.Status.ToString());
            // A blank or whitespace-only note is stored as NULL in this column, but keeps its text
            // in the payload.
            command.Parameters.AddWithValue("$note", Db(control.Note));
            command.Parameters.AddWithValue("$created_at", ToIso(control.CreatedAt));
            command.Parameters.AddWithValue("$last_updated_at", ToIso(control.LastUpdatedAt));
            command.Parameters.AddWithValue("$payload", Serialize(control));
            command.ExecuteNonQuery();
        }

        transaction.Commit();
    }

    /// <summary>
    /// Billing documents load newest issue date first, then by number descending as text.
    /// </summary>
    public List<BillingDocument> LoadBillingDocuments() =>
        LoadPayloadRows<BillingDocument>("billing_documents", "issue_date DESC, number DESC");

    /// <summary>
    /// Replaces billing_documents in one transaction.
    /// </summary>
    public void SaveBillingDocuments(IEnumerable<BillingDocument> documents)
    {
        using var connection = OpenConnection();
        using var transaction = connection.BeginTransaction();
        DeleteRows(connection, transaction, "billing_documents");

        foreach (var document in documents)
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = """
                INSERT INTO billing_documents (
                    id, number, type, status, issue_date, tax_event_date,
                    source_warehouse_document_id, source_warehouse_document_number,
                    related_billing_document_id, related_billing_document_number,
                    recipient_name, tax_base_total, vat_total, grand_total, payload
                )
                VALUES (
                    $id, $number, $type, $status, $issue_date, $tax_event_date,
                    $source_warehouse_document_id, $source_warehouse_document_number,
                    $related_billing_document_id, $related_billing_document_number,
                    $recipient_name, $tax_base_total, $vat_total, $grand_total, $payload
                )
                """;
            command.Parameters.AddWithValue("$id", document.Id);
            command.Parameters.AddWithValue("$number", document.Number);
            command.Parameters.AddWithValue("$type", document.Type.ToString());
            command.Parameters.AddWithValue("$status", document.Status.ToString());
            command.Parameters.AddWithValue("$issue_date", ToIso(document.IssueDate));
            // The tax event date is required, like the issue date, and is stored as round-trip
            // text.
            command.Parameters.AddWithValue("$tax_event_date", ToIso(document.TaxEventDate));
            // Links to a warehouse document and to a related billing document are optional. Blank
            // ids and numbers become NULL, and the source id column is indexed.
            command.Parameters.AddWithValue("$source_warehouse_document_id", Db(document.SourceWarehouseDocumentId));
            command.Parameters.AddWithValue("$source_warehouse_document_number", Db(document.SourceWarehouseDocumentNumber));
            command.Parameters.AddWithValue("$related_billing_document_id", Db(document.RelatedBillingDocumentId));
            command.Parameters.AddWithValue("$related_billing_document_number", Db(document.RelatedBillingDocumentNumber));
            command.Parameters.AddWithValue("$recipient_name", document.RecipientName);
            command.Parameters.AddWithValue("$tax_base_total", document.TaxBaseTotal);
            command.Parameters.AddWithValue("$vat_total", document.VatTotal);
            command.Parameters.AddWithValue("$grand_total", document.GrandTotal);
            command.Parameters.AddWithValue("$payload", Serialize(document));
            command.ExecuteNonQuery();
        }

        transaction.Commit();
    }

    /// <summary>
    /// Payments load newest payment date first, then by number descending as text.
    /// </summary>
    public List<PaymentRecord> LoadPayments() =>
        LoadPayloadRows<PaymentRecord>("payment_records", "payment_date DESC, number DESC");

    /// <summary>
    /// Replaces payment_records in one transaction.
    /// </summary>
    public void SavePayments(IEnumerable<PaymentRecord> payments)
    {
        using var connection = OpenConnection();
        using var transaction = connection.BeginTransaction();
        DeleteRows(connection, transaction, "payment_records");

        foreach (var payment in payments)
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = """
                INSERT INTO payment_records (
                    id, number, type, method, payment_date, partner_name,
                    billing_document_id, billing_document_number, amount, currency,
                    fiscal_receipt_required, fiscalized, payload
                )
                VALUES (
                    $id, $number, $type, $method, $payment_date, $partner_name,
                    $billing_document_id, $billing_document_number, $amount, $currency,
                    $fiscal_receipt_required, $fiscalized, $payload
                )
                """;
            command.Parameters.AddWithValue("$id", payment.Id);
            command.Parameters.AddWithValue("$number", payment.Number);
            command.Parameters.AddWithValue("$type", payment.Type.ToString());
            command.Parameters.AddWithValue("$method", payment.Method.ToString());
            command.Parameters.AddWithValue("$payment_date", ToIso(payment.PaymentDate));
            command.Parameters.AddWithValue("$partner_name", payment.PartnerName);
            // The billing document link is optional and indexed for looking up payments by
            // invoice.
            command.Parameters.AddWithValue("$billing_document_id", Db(payment.BillingDocumentId));
            command.Parameters.AddWithValue("$billing_document_number", Db(payment.BillingDocumentNumber));
            command.Parameters.AddWithValue("$amount", payment.Amount);
            command.Parameters.AddWithValue("$currency", payment.Currency);
            // Each flag is stored as 0 only when its value is false, and as 1 otherwise.
            command.Parameters.AddWithValue("$fiscal_receipt_required", payment.FiscalReceiptRequired == false ? 0 : 1);
            command.Parameters.AddWithValue("$fiscalized", payment.Fiscalized == false ? 0 : 1);
            command.Parameters.AddWithValue("$payload", Serialize(payment));
            command.ExecuteNonQuery();
        }

        transaction.Commit();
    }

    /// <summary>
    /// Runs on every construction. CREATE ... IF NOT EXISTS leaves an existing table with its old
    /// columns, so a column added to a definition here does not reach an existing database file.
    /// </summary>
    private void EnsureDatabase()
    {
        using var connection = OpenConnection();
        Execute(connection, """
            CREATE TABLE IF NOT EXISTS settings (
                key TEXT PRIMARY KEY,
                value TEXT NOT NULL
            )
            """);

        // Products and orders use a generated integer id, with remote_id carrying the model's Id.
        // remote_id has no unique constraint, so repeated values are accepted.
        Execute(connection, """
            CREATE TABLE IF NOT EXISTS products (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                remote_id INTEGER NOT NULL,
                external_id TEXT NULL,
                sku TEXT NULL,
                barcode TEXT NULL,
                name TEXT NOT NULL,
                unit TEXT NOT NULL,
                price REAL NOT NULL DEFAULT 0,
                vat REAL NOT NULL DEFAULT 0,
                availability_status TEXT NULL,
                is_active INTEGER NOT NULL DEFAULT 1,
                updated_at TEXT NULL,
                payload TEXT NOT NULL
            )
            """);

        Execute(connection, """
            CREATE TABLE IF NOT EXISTS orders (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                remote_id INTEGER NOT NULL,
                order_number TEXT NOT NULL,
                status TEXT NOT NULL,
                total REAL NOT NULL DEFAULT 0,
                currency TEXT NOT NULL,
                warehouse_sync_status TEXT NULL,
                client_name TEXT NOT NULL,
                delivery_object TEXT NOT NULL,
                payload TEXT NOT NULL
            )
            """);

        // Stock items also use a generated id and have no unique key, so several rows may share a
        // SKU or barcode.
        Execute(connection, """
            CREATE TABLE IF NOT EXISTS stock_items (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                product_id INTEGER NULL,
                external_product_id TEXT NULL,
                sku TEXT NULL,
                barcode TEXT NULL,
                name TEXT NOT NULL,
                unit TEXT NOT NULL,
                quantity REAL NOT NULL DEFAULT 0,
                reserved_quantity REAL NOT NULL DEFAULT 0,
                minimum_quantity REAL NOT NULL DEFAULT 0,
                batch_number TEXT NULL,
                expiry_date TEXT NULL,
                origin_country TEXT NULL,
                last_known_price REAL NOT NULL DEFAULT 0,
                vat_percent REAL NOT NULL DEFAULT 0,
                last_updated_at TEXT NOT NULL,
                payload TEXT NOT NULL
            )
            """);

        // From here on, tables key on the model's own text Id, so duplicates within one save fail
        // the insert.
        Execute(connection, """
            CREATE TABLE IF NOT EXISTS warehouse_documents (
                id TEXT PRIMARY KEY,
                number TEXT NOT NULL,
                type TEXT NOT NULL,
                status TEXT NOT NULL,
                document_date TEXT NOT NULL,
                source_order_id INTEGER NULL,
                source_order_number TEXT NULL,
                partner_name TEXT NOT NULL,
                delivery_object TEXT NOT NULL,
                total REAL NOT NULL DEFAULT 0,
                payload TEXT NOT NULL
            )
            """);

        Execute(connection, """
            CREATE TABLE IF NOT EXISTS stock_batches (
                id TEXT PRIMARY KEY,
                product_id INTEGER NULL,
                external_product_id TEXT NULL,
                sku TEXT NULL,
                barcode TEXT NULL,
                product_name TEXT NOT NULL,
                unit TEXT NOT NULL,
                batch_number TEXT NULL,
                expiry_date TEXT NULL,
                origin_country TEXT NULL,
                quantity REAL NOT NULL DEFAULT 0,
                reserved_quantity REAL NOT NULL DEFAULT 0,
                last_cost_price REAL NOT NULL DEFAULT 0,
                created_at TEXT NOT NULL,
                last_updated_at TEXT NOT NULL,
                payload TEXT NOT NULL
            )
            """);

        Execute(connection, """
            CREATE TABLE IF NOT EXISTS stock_movements (
                id TEXT PRIMARY KEY,
                document_id TEXT NOT NULL,
                document_number TEXT NOT NULL,
                document_type TEXT NOT NULL,
                movement_type TEXT NOT NULL,
                product_id INTEGER NULL,
                external_product_id TEXT NULL,
                sku TEXT NULL,
                barcode TEXT NULL,
                product_name TEXT NOT NULL,
                unit TEXT NOT NULL,
                quantity REAL NOT NULL DEFAULT 0,
                cost_price REAL NOT NULL DEFAULT 0,
                sale_price REAL NOT NULL DEFAULT 0,
                batch_number TEXT NULL,
                expiry_date TEXT NULL,
                origin_country TEXT NULL,
                created_at TEXT NOT NULL,
                payload TEXT NOT NULL
            )
            """);

        Execute(connection, """
            CREATE TABLE IF NOT EXISTS incoming_controls (
                id TEXT PRIMARY KEY,
                document_id TEXT NOT NULL,
                document_number TEXT NOT NULL,
                checked_at TEXT NOT NULL,
                partner_name TEXT NOT NULL,
                receiver_name TEXT NOT NULL,
                supplier_document_number TEXT NULL,
                origin_document_number TEXT NULL,
                product_temperature_celsius REAL NULL,
                vehicle_temperature_celsius REAL NULL,
                package_condition TEXT NULL,
                status TEXT NOT NULL,
                note TEXT NULL,
                created_at TEXT NOT NULL,
                last_updated_at TEXT NOT NULL,
                payload TEXT NOT NULL
            )
            """);

        Execute(connection, """
            CREATE TABLE IF NOT EXISTS replenishment_requests (
                id TEXT PRIMARY KEY,
                number TEXT NOT NULL,
                status TEXT NOT NULL,
                created_at TEXT NOT NULL,
                supplier_name TEXT NOT NULL,
                requested_delivery_date TEXT NULL,
                estimated_total REAL NOT NULL DEFAULT 0,
                payload TEXT NOT NULL
            )
            """);

        Execute(connection, """
            CREATE TABLE IF NOT EXISTS billing_documents (
                id TEXT PRIMARY KEY,
                number TEXT NOT NULL,
                type TEXT NOT NULL,
                status TEXT NOT NULL,
                issue_date TEXT NOT NULL,
                tax_event_date TEXT NOT NULL,
                source_warehouse_document_id TEXT NULL,
                source_warehouse_document_number TEXT NULL,
                related_billing_document_id TEXT NULL,
                related_billing_document_number TEXT NULL,
                recipient_name TEXT NOT NULL,
                tax_base_total REAL NOT NULL DEFAULT 0,
                vat_total REAL NOT NULL DEFAULT 0,
                grand_total REAL NOT NULL DEFAULT 0,
                payload TEXT NOT NULL
            )
            """);

        Execute(connection, """
            CREATE TABLE IF NOT EXISTS payment_records (
                id TEXT PRIMARY KEY,
                number TEXT NOT NULL,
                type TEXT NOT NULL,
                method TEXT NOT NULL,
                payment_date TEXT NOT NULL,
                partner_name TEXT NOT NULL,
                billing_document_id TEXT NULL,
                billing_document_number TEXT NULL,
                amount REAL NOT NULL DEFAULT 0,
                currency TEXT NOT NULL,
                fiscal_receipt_required INTEGER NOT NULL DEFAULT 0,
                fiscalized INTEGER NOT NULL DEFAULT 0,
                payload TEXT NOT NULL
            )
            """);

        // All of these indexes are non-unique. They speed up lookups by document, number, status,
        // SKU and barcode without restricting duplicates.
        Execute(connection, "CREATE INDEX IF NOT EXISTS idx_stock_movements_document_id ON stock_movements (document_id)");
        Execute(connection, "CREATE INDEX IF NOT EXISTS idx_incoming_controls_document_id ON incoming_controls (document_id)");
        Execute(connection, "CREATE INDEX IF NOT EXISTS idx_replenishment_requests_number ON replenishment_requests (number)");
        Execute(connection, "CREATE INDEX IF NOT EXISTS idx_replenishment_requests_status ON replenishment_requests (status)");
        Execute(connection, "CREATE INDEX IF NOT EXISTS idx_billing_documents_number ON billing_documents (number)");
        Execute(connection, "CREATE INDEX IF NOT EXISTS idx_billing_documents_source ON billing_documents (source_warehouse_document_id)");
        Execute(connection, "CREATE INDEX IF NOT EXISTS idx_payment_records_billing_document ON payment_records (billing_document_id)");
        Execute(connection, "CREATE INDEX IF NOT EXISTS idx_payment_records_date ON payment_records (payment_date)");
        Execute(connection, "CREATE INDEX IF NOT EXISTS idx_stock_batches_product_id ON stock_batches (product_id)");
        Execute(connection, "CREATE INDEX IF NOT EXISTS idx_stock_batches_sku ON stock_batches (sku)");
        Execute(connection, "CREATE INDEX IF NOT EXISTS idx_stock_batches_barcode ON stock_batches (barcode)");
        Execute(connection, "CREATE INDEX IF NOT EXISTS idx_stock_items_sku ON stock_items (sku)");
        Execute(connection, "CREATE INDEX IF NOT EXISTS idx_stock_items_barcode ON stock_items (barcode)");
    }

    /// <summary>
    /// Returns a newly opened connection that the caller owns and must dispose. SQLite creates the
    /// database file if it is missing, which is how EnsureDatabase gets a file on first run.
    /// </summary>
    private SqliteConnection OpenConnection()
    {
        var connection = new SqliteConnection($"Data Source={_databasePath}");
        connection.Open();
        return connection;
    }

    /// <summary>
    /// Runs a statement with no parameters outside any transaction. Only schema creation uses it.
    /// </summary>
    private static void Execute(SqliteConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Must run on the caller's transaction so that the clear and the following inserts commit or
    /// roll back together. The table name goes straight into the SQL text, and only the fixed table
    /// names in this class are passed.
    /// </summary>
    private static void DeleteRows(SqliteConnection connection, SqliteTransaction transaction, string table)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = $"DELETE FROM {table}";
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Shared reader for every list. It returns only the deserialized payloads, in the given order,
    /// and an empty list when the table has no rows.
    /// </summary>
    private List<T> LoadPayloadRows<T>(string table, string orderBy)
    {
        var items = new List<T>();
        using var connection = OpenConnection();
        using var command = connection.CreateCommand();
        // orderBy is inserted into the SQL text as written. Callers pass fixed column lists,
        // including expressions such as "expiry_date IS NULL".
        command.CommandText = $"SELECT payload FROM {table} ORDER BY {orderBy}";

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            // The payload column is NOT NULL, so reading it as a string does not meet a database
            // NULL.
            var raw = reader.GetString(0);
            // Unlike the Deserialize helper, a malformed payload throws here and aborts the whole
            // load. A payload of JSON null yields null and is skipped.
            var item = JsonSerializer.Deserialize<T>(raw, JsonOptions);
            if (item is not null)
            {
                items.Add(item);
            }
        }

        return items;
    }

    /// <summary>
    /// Reads one legacy JSON file from the data folder and marks it as consumed by renaming it. Any
    /// problem returns the fallback.
    /// </summary>
    private T LoadJsonLegacy<T>(string fileName, T fallback)
    {
        var path = Path.Combine(_rootPath, fileName);
        // With no file present, the fallback is returned and nothing on disk changes.
        if (!File.Exists(path))
        {
            return fallback;
        }

        try
        {
            var raw = File.ReadAllText(path);
            // A file that holds only JSON null gives the fallback, and the file is still renamed.
            var imported = JsonSerializer.Deserialize<T>(raw, JsonOptions) ?? fallback;
            // Removes a leftover .imported file from an earlier run so that Move does not fail on
            // an existing target. File.Delete does nothing when the file is missing.
            File.Delete(path + ".imported");
            // After the rename the file no longer matches fileName, so later loads do not import
            // it again. Its content stays on disk under the new name.
            File.Move(path, path + ".imported");
            return imported;
        }
        catch
        {
            // Any exception returns the fallback: a read error, invalid JSON, or a failed delete
            // or rename. Data already parsed is then discarded, and a file that was not renamed is
            // tried again on the next load of an empty table.
            return fallback;
        }
    }

    /// <summary>
    /// Uses the shared options, so payloads are compact camelCase JSON.
    /// </summary>
    private static string Serialize<T>(T value) => JsonSerializer.Serialize(value, JsonOptions);

    /// <summary>
    /// Used for the settings value. It never lets a parse error escape, and returns fallback for
    /// invalid JSON or for JSON null.
    /// </summary>
    private static T Deserialize<T>(string value, T fallback)
    {
        try
        {
            return JsonSerializer.Deserialize<T>(value, JsonOptions) ?? fallback;
        }
        catch
        {
            return fallback;
        }
    }

    /// <summary>
    /// Maps blank text to SQL NULL for the nullable helper columns. For example, "  " is stored as
    /// NULL and "A1" as "A1".
    /// </summary>
    private static object Db(string? value) =>
        string.IsNullOrWhiteSpace(value) ? DBNull.Value : value;

    /// <summary>
    /// A missing integer becomes DBNull.Value; a present value is boxed as it is.
    /// </summary>
    private static object Db(int? value) => value.HasValue ? value.Value : DBNull.Value;

    /// <summary>
    /// A missing decimal becomes DBNull.Value, as used for the optional temperature readings.
    /// </summary>
    private static object Db(decimal? value) => value.HasValue ? value.Value : DBNull.Value;

    /// <summary>
    /// The "O" round-trip format keeps seven fractional digits and a Kind suffix: Z for UTC, an
    /// offset for Local, nothing for Unspecified. Values with the same suffix therefore sort by
    /// time when compared as text. Invariant culture keeps the text independent of machine
    /// settings.
    /// </summary>
    private static string ToIso(DateTime value) => value.ToString("O", CultureInfo.InvariantCulture);

    /// <summary>
    /// A null DateTime gives null, which callers pass through Db so that SQL NULL is stored.
    /// </summary>
    private static string? ToIso(DateTime? value) => value?.ToString("O", CultureInfo.InvariantCulture);
}

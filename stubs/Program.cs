// STAND-IN for the soltaTia Warehouse API, which cannot be had here. It is not the real server.
// A small local server on 127.0.0.1 that does the work behind every WarehouseApiClient call:
// a Bearer token (401 without it), products (list and upsert matched by external id, SKU or barcode),
// orders filled from a JSON data file (acknowledge and loading status, 404 for an unknown order),
// upserts of replenishment requests, billing documents, warehouse documents and payment records
// kept by their external id, and the payment records list. Everything lives in memory while it runs.
// Start: dotnet run --project stubs -- --token TOKEN [--port 5080] [--data FILE]
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateBuilder(args);
var token = builder.Configuration["token"];
if (string.IsNullOrWhiteSpace(token))
{
    Console.Error.WriteLine("Usage: dotnet run --project stubs -- --token TOKEN [--port 5080] [--data FILE]");
    return 2;
}

builder.WebHost.UseUrls($"http://127.0.0.1:{builder.Configuration["port"] ?? "5080"}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

var data = JsonNode.Parse(File.ReadAllText(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "sample-data.json")))!.AsObject();
var products = Items(data["products"]).ToList();
var orders = Items(data["orders"]).ToList();
var stores = new Dictionary<string, Dictionary<string, JsonObject>>();
var gate = new object();

app.Use(async (context, next) =>
{
    if (context.Request.Headers.Authorization.ToString() != $"Bearer {token}")
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        await context.Response.WriteAsJsonAsync(new { message = "Unauthenticated." });
        return;
    }

    await next();
});

var api = app.MapGroup("/api/warehouse/v1");
api.MapGet("/products", (int? limit) => Listed(products, limit));
api.MapGet("/orders", (int? limit) => Listed(orders, limit));
api.MapPost("/products/upsert", (JsonObject body) =>
{
    lock (gate)
    {
        var created = 0;
        var upserted = new JsonArray();
        foreach (var product in Items(body["data"]).Select(SnakeCase))
        {
            var existing = products.FirstOrDefault(item => Same(item, product, "external_id") || Same(item, product, "sku") || Same(item, product, "barcode"));
            if (existing is null)
            {
                product["id"] = products.Select(item => item["id"]!.GetValue<int>()).DefaultIfEmpty(0).Max() + 1;
                products.Add(existing = product);
                created++;
            }
            else
            {
                foreach (var (name, value) in product)
                {
                    existing[name] = value?.DeepClone();
                }
            }

            existing["updated_at"] = DateTime.UtcNow.ToString("O");
            upserted.Add(existing.DeepClone());
        }

        var result = Meta(created, upserted.Count - created);
        result["data"] = upserted;
        return Results.Ok(result);
    }
});
api.MapPost("/orders/{id:int}/acknowledge", (int id, JsonObject body) => UpdateOrder(id, order =>
{
    order["warehouse_sync_status"] = body["syncStatus"]?.DeepClone();
    order["warehouse_external_id"] = body["warehouseExternalId"]?.DeepClone();
}));
api.MapPost("/orders/{id:int}/loading-status", (int id, JsonObject body) => UpdateOrder(id, order => order["loading_status"] = SnakeCase(body)));
foreach (var (kind, key) in new[]
{
    ("replenishment-requests", "externalDocumentId"),
    ("billing-documents", "externalDocumentId"),
    ("warehouse-documents", "externalDocumentId"),
    ("payment-records", "externalPaymentId")
})
{
    var store = stores[kind] = new Dictionary<string, JsonObject>();
    api.MapPost($"/{kind}/upsert", (JsonObject body) =>
    {
        lock (gate)
        {
            var created = 0;
            var items = Items(body["data"]).ToList();
            foreach (var item in items)
            {
                var id = item[key]?.ToString() ?? Guid.NewGuid().ToString("N");
                created += store.ContainsKey(id) ? 0 : 1;
                store[id] = item;
            }

            return Results.Ok(Meta(created, items.Count - created));
        }
    });
}

api.MapGet("/payment-records", (int? limit) =>
{
    lock (gate)
    {
        return Listed(stores["payment-records"].Values.Select(payment =>
        {
            var record = SnakeCase(payment);
            record["external_id"] = record["external_payment_id"]?.DeepClone();
            return record;
        }).ToList(), limit);
    }
});

app.Run();
return 0;

IResult UpdateOrder(int id, Action<JsonObject> update)
{
    lock (gate)
    {
        var order = orders.FirstOrDefault(item => item["id"]?.GetValue<int>() == id);
        if (order is null)
        {
            return Results.NotFound(new { message = $"Order {id} not found." });
        }

        update(order);
        return Results.Ok(new JsonObject { ["data"] = order.DeepClone() });
    }
}

IResult Listed(List<JsonObject> items, int? limit)
{
    lock (gate)
    {
        return Results.Ok(new JsonObject { ["data"] = new JsonArray(items.Take(limit ?? int.MaxValue).Select(item => (JsonNode)item.DeepClone()).ToArray()) });
    }
}

static IEnumerable<JsonObject> Items(JsonNode? array) =>
    array?.AsArray().Select(item => item!.DeepClone().AsObject()) ?? [];

static JsonObject SnakeCase(JsonObject item) =>
    new(item.Select(pair => KeyValuePair.Create(Regex.Replace(pair.Key, "([a-z0-9])([A-Z])", "$1_$2").ToLowerInvariant(), pair.Value?.DeepClone())));

static bool Same(JsonObject left, JsonObject right, string name)
{
    var value = left[name]?.ToString();
    return !string.IsNullOrWhiteSpace(value) && string.Equals(value, right[name]?.ToString(), StringComparison.OrdinalIgnoreCase);
}

static JsonObject Meta(int created, int updated) =>
    new() { ["meta"] = new JsonObject { ["created"] = created, ["updated"] = updated } };

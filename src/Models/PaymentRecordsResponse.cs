/*
 * JSON wrappers for exchanging payment records: a "data" list of PaymentRecordSyncDto for fetched
 * records, and an upsert reply whose "meta" counts the created and updated records.
 */
using System.Text.Json.Serialization;

namespace SoltaTia.Warehouse.Models;

public sealed class PaymentRecordsResponse
{
    [JsonPropertyName("data")]
    public List<PaymentRecordSyncDto> Data { get; set; } = [];
}

public sealed class PaymentRecordUpsertResponse
{
    [JsonPropertyName("meta")]
    public PaymentRecordUpsertMeta Meta { get; set; } = new();
}

public sealed class PaymentRecordUpsertMeta
{
    [JsonPropertyName("created")]
    public int Created { get; set; }

    [JsonPropertyName("updated")]
    public int Updated { get; set; }
}

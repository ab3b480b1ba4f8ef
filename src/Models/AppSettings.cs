/*
 * Holds the application's settings as plain get/set properties with defaults. They cover the API
 * connection and token, the printer, the operator role and the company identity details. They also
 * cover the default payment method, a running billing number, one last-sync timestamp per synced
 * kind of record, and the fiscal device connection parameters. Nothing here validates or stores
 * the values, so a new instance carries exactly the defaults written below.
 */
namespace SoltaTia.Warehouse.Models;

public sealed class AppSettings
{
    public string ApiBaseUrl { get; set; } = "https://soltatia.com";

    public string WarehouseApiToken { get; set; } = "";

    public string DefaultPrinterName { get; set; } = "";

    public string OperatorRole { get; set; } = "warehouse_manager";

    public string CompanyName { get; set; } = "";

    public string CompanyBulstat { get; set; } = "";

    public string CompanyVatNumber { get; set; } = "";

    public string CompanyAddress { get; set; } = "";

    public string CompanyMol { get; set; } = "";

    public string CompanyEmail { get; set; } = "";

    public string CompanyPhone { get; set; } = "";

    /// <summary>
    /// Same text as the default of BillingDocument.PaymentMethod and as the label
    /// PaymentRecord.MethodLabel shows for PaymentMethod.Deferred.
    /// </summary>
    public string DefaultPaymentMethod { get; set; } = "Отложено плащане";

    /// <summary>
    /// Starts at 1; nothing in this class advances it.
    /// </summary>
    public int BillingNextNumber { get; set; } = 1;

    /// <summary>
    /// Each Last...SyncAt value starts as null on a new instance.
    /// </summary>
    public DateTime? LastProductSyncAt { get; set; }

    public DateTime? LastOrderSyncAt { get; set; }

    public DateTime? LastReplenishmentRequestSyncAt { get; set; }

    public DateTime? LastBillingDocumentSyncAt { get; set; }

    public DateTime? LastWarehouseDocumentSyncAt { get; set; }

    public DateTime? LastPaymentRecordSyncAt { get; set; }

    public bool FiscalDeviceEnabled { get; set; }

    public bool FiscalDeviceTestMode { get; set; } = true;

    public string FiscalDeviceModel { get; set; } = "";

    /// <summary>
    /// Serial values (port name, baud rate) and network values (IP address, TCP port) are kept side
    /// by side with their own defaults; nothing here ties them to this connection type string.
    /// </summary>
    public string FiscalDeviceConnectionType { get; set; } = "COM";

    public string FiscalDevicePortName { get; set; } = "COM1";

    public int FiscalDeviceBaudRate { get; set; } = 9600;

    public string FiscalDeviceIpAddress { get; set; } = "";

    public int FiscalDeviceTcpPort { get; set; } = 9100;
}

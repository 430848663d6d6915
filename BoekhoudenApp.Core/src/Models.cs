/*
 * Immutable record types for bookkeeping data: invoice lines, time entries, ledger accounts,
 * key-value settings and quarterly VAT totals. An invoice line can be built from a whole invoice,
 * and a time entry derives its amount from hours and rate.
 */
namespace BoekhoudenApp.Core;

public sealed record InvoiceLine(int Id, int InvoiceId, string Description, decimal Quantity, decimal UnitPrice, decimal VatRate, decimal NetAmount, decimal VatAmount, decimal GrossAmount, int? TimeEntryId)
{
    /// <summary>
    /// Creates a single invoice line from an invoice (backward compatible single-line invoice
    /// where Quantity=1 and UnitPrice=NetAmount).
    /// </summary>
    public static InvoiceLine FromInvoice(int invoiceId, Invoice invoice) =>
        new(0, invoiceId, invoice.Description, 1, invoice.NetAmount, invoice.VatRate, invoice.NetAmount, invoice.VatAmount, invoice.GrossAmount, null);
}

public sealed record TimeEntry(int Id, DateTime Date, string RelationName, string Project, string Description, decimal Hours, decimal HourlyRate, bool IsBillable, bool IsInvoiced, int? InvoiceId = null)
{
    /// <summary>
    /// Recomputed on every access, e.g. 1.5 hours at 33.33 gives 49.995 before Money.Round is
    /// applied.
    /// </summary>
    public decimal Amount => Money.Round(Hours * HourlyRate);
}

public sealed record LedgerAccount(
    int Number,
    string Name,
    bool IsActive = true,
    string? AccountType = null,
    string? VatCode = null,
    string? GblCode = null,
    string? SoleProprietorCode = null
)
{
    /// <summary>
    /// Gives, for example, "8000 - Sales".
    /// </summary>
    public string DisplayName => $"{Number} - {Name}";
}

public sealed record Setting(string Key, string Value);

/// <summary>
/// PayableVat is stored as given, not derived here from OutputVat and InputVat.
/// </summary>
public sealed record VatQuarter(int Quarter, decimal OutputVat, decimal InputVat, decimal PayableVat);

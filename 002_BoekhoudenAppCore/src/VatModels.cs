namespace BoekhoudenApp.Core;

public sealed record VatSplit(decimal NetAmount, decimal VatAmount, decimal GrossAmount);

public sealed record VatReturn(
    int Year,
    int Quarter,
    IReadOnlyList<VatReturnLine> Lines,
    IReadOnlyList<VatReturnDetail> Details,
    IReadOnlyList<VatCheck> Checks);

public sealed record VatReturnLine(string Code, string Description, decimal? Turnover, decimal VatAmount)
{
    /// <summary>
    /// Truncates toward zero instead of rounding: 123.99 becomes 123, and -123.99 becomes -123.
    /// </summary>
    public decimal RoundedVatAmount => decimal.Truncate(VatAmount);
}

public sealed record VatReturnDetail(
    int Id,
    string Source,
    DateTime Date,
    string RelationName,
    string Description,
    decimal VatRate,
    decimal NetAmount,
    decimal VatAmount,
    decimal GrossAmount)
{
    /// <summary>
    /// Copies the transaction's fields unchanged; Source comes from the caller, not from the
    /// transaction.
    /// </summary>
    public static VatReturnDetail From(BookTransaction transaction, string source) => new(
        transaction.Id,
        source,
        transaction.InvoiceDate,
        transaction.RelationName,
        transaction.Description,
        transaction.VatRate,
        transaction.NetAmount,
        transaction.VatAmount,
        transaction.GrossAmount);
}

public sealed record VatCheck(string Severity, string Source, int? TransactionId, string Message);

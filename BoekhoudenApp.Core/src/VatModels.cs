/*
 * Records for a VAT return: splitting gross amounts into net and VAT, and a quarterly return made
 * of coded lines, per-transaction details and check messages.
 */
namespace BoekhoudenApp.Core;

public sealed record VatSplit(decimal NetAmount, decimal VatAmount, decimal GrossAmount)
{
    /// <summary>
    /// Splits an amount including VAT: the VAT is rounded to cents and the net amount is the rest,
    /// so 121 at 21% gives 100 net and 21 VAT.
    /// </summary>
    public static VatSplit FromGross(decimal grossAmount, decimal vatRate)
    {
        // Net is taken as the remainder, so net plus VAT always equals the gross amount exactly.
        var vatAmount = Money.Round(grossAmount * vatRate / (100m + vatRate));
        return new VatSplit(grossAmount - vatAmount, vatAmount, grossAmount);
    }
}

public sealed record VatReturn(
    int Year,
    int Quarter,
    IReadOnlyList<VatReturnLine> Lines,
    IReadOnlyList<VatReturnDetail> Details,
    IReadOnlyList<VatCheck> Checks);

public sealed record VatReturnLine(string Code, string Description, decimal? Turnover, decimal VatAmount)
{
    /// <summary>
    /// Truncate drops the fraction toward zero, so 20.99 becomes 20 and -5.70 becomes -5.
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
    /// The transaction's invoice date becomes the detail's Date; the source label is supplied by
    /// the caller.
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

using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

/// <summary>
/// Represents one row in the per-quarter VAT grid. Each value is a pre-formatted money string
/// (as produced by Money.Format).
/// </summary>
public sealed record VatRow(string QuarterLabel, string OutputVat, string InputVat, string PayableVat)
{
    /// <summary>
    /// Quarter label is "Q" plus the quarter number, so quarter 3 shows as "Q3"; amounts share
    /// Money.Format's style.
    /// </summary>
    public static VatRow From(VatQuarter quarter) => new(
        QuarterLabel: $"Q{quarter.Quarter}",
        OutputVat: Money.Format(quarter.OutputVat),
        InputVat: Money.Format(quarter.InputVat),
        PayableVat: Money.Format(quarter.PayableVat));
}

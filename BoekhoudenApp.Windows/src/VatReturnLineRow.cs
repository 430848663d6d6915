using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

/// <summary>
/// One row in the VAT-return lines panel: Code, Description, Turnover, VatAmount, RoundedVatAmount.
/// </summary>
public sealed record VatReturnLineRow(string Code, string Description, string Turnover, string VatAmount,
    string RoundedVatAmount)
{
    /// <summary>
    /// A null Turnover gives a blank cell, not a zero amount. RoundedVatAmount is shown as whole
    /// currency units in nl-NL style, whatever the current culture.
    /// </summary>
    public static VatReturnLineRow From(VatReturnLine line) => new(
        Code: line.Code,
        Description: line.Description,
        Turnover: line.Turnover.HasValue ? Money.Format(line.Turnover.Value) : string.Empty,
        VatAmount: Money.Format(line.VatAmount),
        RoundedVatAmount: line.RoundedVatAmount.ToString("C0", System.Globalization.CultureInfo.GetCultureInfo("nl-NL")));
}

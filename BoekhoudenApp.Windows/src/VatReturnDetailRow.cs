namespace BoekhoudenApp.Windows;

using BoekhoudenApp.Core;

/// <summary>
/// One row in the VAT-return detail grid: Source, Date, RelationName, Description,
/// VatRate, NetAmount, VatAmount and GrossAmount.
/// </summary>
public sealed record VatReturnDetailRow(
    string Source,
    string Date,
    string RelationName,
    string Description,
    string VatRate,
    string NetAmount,
    string VatAmount,
    string GrossAmount)
{
    /// <summary>
    /// VatRate drops trailing zeros and keeps at most two decimals, so 21.00 shows "21". Its
    /// decimal separator follows the current culture, not nl-NL, so 5.5 may show as "5.5".
    /// </summary>
    public static VatReturnDetailRow From(VatReturnDetail detail) => new(
        Source: detail.Source,
        Date: detail.Date.ToString("dd-MM-yyyy"),
        RelationName: detail.RelationName,
        Description: detail.Description,
        VatRate: detail.VatRate.ToString("0.##"),
        NetAmount: Money.Format(detail.NetAmount),
        VatAmount: Money.Format(detail.VatAmount),
        GrossAmount: Money.Format(detail.GrossAmount));
}

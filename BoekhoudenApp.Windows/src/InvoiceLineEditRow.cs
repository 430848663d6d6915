/*
 * Wraps one invoice line as editable text fields and derives the net, VAT and gross amounts from
 * those fields each time they are read, so the amounts follow whatever text the row holds. All
 * number parsing and formatting go through the nl-NL culture, so commas are the decimal separator.
 */
using System.Globalization;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

/// <summary>Een factuurregel in het venster met bruto, BTW en netto per regel.</summary>
public sealed class InvoiceLineEditRow
{
    /// <summary>
    /// Dutch culture, so "12,50" reads as twelve and a half and formatted values use a comma.
    /// </summary>
    private static readonly CultureInfo Culture = CultureInfo.GetCultureInfo("nl-NL");

    public int Id { get; set; }
    public int? TimeEntryId { get; set; }
    public string Description { get; set; } = string.Empty;
    public string Quantity { get; set; } = "1";
    public string UnitPrice { get; set; } = "0,00";
    public string VatRate { get; set; } = "21";
    public string NetAmount => Money.Format(CalculateNet());
    /// <summary>
    /// VAT is taken from the already rounded net, and the gross below repeats this exact VAT
    /// expression, so gross always equals the shown net plus the shown VAT.
    /// </summary>
    public string VatAmount => Money.Format(Money.Round(CalculateNet() * Parse(VatRate) / 100m));
    public string GrossAmount => Money.Format(Money.Round(CalculateNet() + Money.Round(CalculateNet() * Parse(VatRate) / 100m)));

    /// <summary>
    /// "0.##" drops trailing zeros, so a rate of 9m becomes "9" and 5.5m becomes "5,5".
    /// </summary>
    public static InvoiceLineEditRow CreateDefault(decimal vatRate) => new()
    {
        Quantity = "1",
        UnitPrice = "0,00",
        VatRate = vatRate.ToString("0.##", Culture)
    };

    public static InvoiceLineEditRow From(InvoiceLine line) => new()
    {
        Id = line.Id,
        TimeEntryId = line.TimeEntryId,
        Description = line.Description,
        Quantity = line.Quantity.ToString("0.##", Culture),
        UnitPrice = line.UnitPrice.ToString("0.00", Culture),
        VatRate = line.VatRate.ToString("0.##", Culture)
    };

    /// <summary>
    /// Example: Quantity "2" and UnitPrice "12,50" parse to 2 and 12.5, giving a net of 25.
    /// </summary>
    private decimal CalculateNet() => Money.Round(Parse(Quantity) * Parse(UnitPrice));

    /// <summary>
    /// A dot is turned into a comma first, so "1.5" is read as 1,5; text that still fails to parse
    /// counts as 0 rather than throwing.
    /// </summary>
    private static decimal Parse(string value) =>
        decimal.TryParse(value.Replace(".", ","), NumberStyles.Number, Culture, out var amount) ? amount : 0;
}

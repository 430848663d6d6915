/*
 * Converts an invoice line into display strings, one per column; quantity and VAT rate use Dutch
 * number formatting, and amounts use Money.Format.
 */
using System.Globalization;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public sealed record InvoiceLineRow(
    string Description,
    string Quantity,
    string UnitPrice,
    string VatRate,
    string NetAmount,
    string VatAmount,
    string GrossAmount)
{
    public static InvoiceLineRow From(InvoiceLine line)
    {
        // "0.##" with nl-NL keeps at most two decimals and a comma separator, so 2.5 shows as
        // "2,5" and 21 as "21".
        return new InvoiceLineRow(
            Description: line.Description,
            Quantity: line.Quantity.ToString("0.##", CultureInfo.GetCultureInfo("nl-NL")),
            UnitPrice: Money.Format(line.UnitPrice),
            VatRate: line.VatRate.ToString("0.##", CultureInfo.GetCultureInfo("nl-NL")),
            NetAmount: Money.Format(line.NetAmount),
            VatAmount: Money.Format(line.VatAmount),
            GrossAmount: Money.Format(line.GrossAmount));
    }
}

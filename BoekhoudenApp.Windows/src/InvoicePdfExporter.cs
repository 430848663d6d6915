/*
 * Draws one invoice into a SimplePdfDocument and saves it to the given path. Export sets the order
 * of the parts: the page header, the customer and invoice detail boxes, the line table, the totals
 * box, an optional VAT note, the payment box and an optional remark. A running y moves down the
 * page as each part is drawn, and a new page with a shorter continuation header starts when the
 * next part would not fit. Company details, payment text and footer come from the settings
 * dictionary through Setting, which treats blank values as missing. All running text is broken
 * into lines by Wrap.
 */
using System.Globalization;
using System.Text;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

/// <summary>
/// Lays out an invoice as PDF pages using fixed point coordinates on a 595-wide
/// page, where y counts upward from the bottom, so moving down the page means subtracting from y.
/// </summary>
public static class InvoicePdfExporter
{
    /// <summary>
    /// Each part is placed from the y left by the part before it, so adding or resizing a block
    /// means adjusting every y step that follows it.
    /// </summary>
    public static void Export(
        string path,
        Invoice invoice,
        IReadOnlyList<InvoiceLine> lines,
        BusinessRelation? relation,
        IReadOnlyDictionary<string, string> settings,
        CultureInfo culture)
    {
        var pdf = new SimplePdfDocument();
        AddInvoiceHeader(pdf, invoice, settings, culture);
        // Starts 30 points below the header band, whose lower edge is at 714; the customer box
        // drawn next spans y 568 to 688.
        var y = 684m;

        // The customer box (x 50 to 332) and the detail box (x 352 to 545) share the same
        // 120-point height, so their tops and bottoms line up.
        pdf.AddFilledRectangle(50, y - 116, 282, 120, 0.98m, 0.99m, 1);
        pdf.AddRectangle(50, y - 116, 282, 120, 0.84m, 0.89m, 0.96m);
        pdf.AddText(66, y - 18, "Factuur aan", 9, true, 0.09m, 0.22m, 0.38m);
        AddBlock(pdf, 66, y - 38, CustomerLines(invoice, relation), 8.8m, 12.5m);

        pdf.AddFilledRectangle(352, y - 116, 193, 120, 0.94m, 0.97m, 1m);
        pdf.AddRectangle(352, y - 116, 193, 120, 0.75m, 0.84m, 0.95m);
        // Details sit 27 points apart and each draws its value 12 points under its label, so the
        // fourth value lands at y - 111, just inside the box bottom at y - 116.
        AddInvoiceDetail(pdf, 368, y - 18, "Factuurnummer", invoice.InvoiceNumber);
        AddInvoiceDetail(
            pdf,
            368,
            y - 45,
            "Factuurdatum",
            invoice.InvoiceDate.ToString("dd-MM-yyyy", culture));
        AddInvoiceDetail(
            pdf,
            368,
            y - 72,
            "Vervaldatum",
            invoice.DueDate?.ToString("dd-MM-yyyy", culture) ?? "-");
        AddInvoiceDetail(pdf, 368, y - 99, "Status", invoice.Status);

        // Leaves 32 points between the boxes and the table: y becomes 536, the header bar covers
        // 514 to 541, and the first row starts at 506.
        y -= 148;
        AddTableHeader(pdf, y);
        y -= 30;
        var rowIndex = 0;
        // With no lines, a single row built from the invoice itself is shown, so the table is
        // never empty.
        foreach (var line in lines.DefaultIfEmpty(InvoiceLine.FromInvoice(
                     invoice.Id,
                     invoice)))
        {
            // The check runs before a row is drawn and tests only y < 180, not the row's own
            // height; a new page restarts the table at 742 under the continuation header, with the
            // column header repeated.
            if (y < 180)
            {
                pdf.NewPage();
                AddContinuationHeader(pdf, invoice);
                y = 742;
                AddTableHeader(pdf, y);
                y -= 30;
            }

            // Row height grows with the wrapped line count: 0 lines give 28, 1 gives 29 and 3 give
            // 53.
            var descriptionLines = Wrap(line.Description, 48).ToList();
            var rowHeight = Math.Max(
                28m,
                17m + descriptionLines.Count * 12m);
            // Even rows (0, 2, ...) get a light band that reaches from 7 points above y down to
            // the row's separator line.
            if (rowIndex % 2 == 0)
            {
                pdf.AddFilledRectangle(
                    50,
                    y - rowHeight + 7,
                    495,
                    rowHeight,
                    0.985m,
                    0.99m,
                    1m);
            }

            // Only the first description line is bold, on the row baseline y - 9; up to three more
            // follow 11 points apart in grey, so at most four lines are printed.
            pdf.AddText(
                62,
                y - 9,
                descriptionLines.FirstOrDefault() ?? string.Empty,
                8.7m,
                true);
            var continuationY = y - 22;
            foreach (var part in descriptionLines.Skip(1).Take(3))
            {
                pdf.AddText(
                    62,
                    continuationY,
                    part,
                    8.2m,
                    false,
                    0.32m,
                    0.39m,
                    0.49m);
                continuationY -= 11;
            }
            // The numeric columns use the same x positions as AddTableHeader, so a column moved
            // there has to move here too.
            pdf.AddText(
                292,
                y - 9,
                line.Quantity.ToString("0.##", culture),
                8.7m);
            pdf.AddText(
                346,
                y - 9,
                ShortAmount(line.UnitPrice, culture),
                8.7m);
            // Interpolation formats the rate with the thread's current culture rather than the
            // culture parameter; 21m prints as 21%.
            pdf.AddText(407, y - 9, $"{line.VatRate:0.##}%", 8.7m);
            pdf.AddText(
                449,
                y - 9,
                ShortAmount(line.NetAmount, culture),
                8.7m);
            pdf.AddText(
                505,
                y - 9,
                ShortAmount(line.GrossAmount, culture),
                8.7m,
                true);
            // The separator sits at the row's bottom edge, which is also where the next row's band
            // (next y + 7) begins.
            pdf.AddLine(50, y - rowHeight + 7, 545, y - rowHeight + 7, 0.9m, 0.94m, 0.98m);
            y -= rowHeight;
            rowIndex++;
        }

        // The totals box needs 88 points below y, so below 230 it moves to a new page at 720; for
        // example, rows ending at y 240 give 222 after the gap and force the break.
        y -= 18;
        if (y < 230)
        {
            pdf.NewPage();
            AddContinuationHeader(pdf, invoice);
            y = 720;
        }
        // The box spans y - 88 to y + 8 at x 336 to 545, right-aligned with the table. Its rows
        // sit 20 points apart, with a rule between the VAT row and the total.
        pdf.AddFilledRectangle(336, y - 88, 209, 96, 0.94m, 0.97m, 1m);
        pdf.AddRectangle(336, y - 88, 209, 96, 0.75m, 0.84m, 0.95m);
        AddTotalLine(pdf, y - 18, "Excl. BTW", invoice.NetAmount, culture, false);
        AddTotalLine(pdf, y - 38, "BTW", invoice.VatAmount, culture, false);
        pdf.AddLine(354, y - 52, 527, y - 52, 0.71m, 0.8m, 0.91m);
        AddTotalLine(pdf, y - 70, "Totaal", invoice.GrossAmount, culture, true);

        // Later blocks are placed relative to y, so the VAT note follows the totals box on the same
        // page; the payment box and the footer each move to a fresh page when they would reach below
        // y 32, where the payment box ends when no VAT note comes before it.
        y -= 126;
        // An empty text skips the note; otherwise it uses 14 points for the heading, 12 per
        // wrapped line and 10 after, so a two-line note takes 48.
        string regimeText = InvoiceRegimeText(settings, invoice);
        if (!string.IsNullOrWhiteSpace(regimeText))
        {
            pdf.AddText(50, y, "BTW", 9, true, 0.09m, 0.22m, 0.38m);
            y -= 14;
            foreach (var part in Wrap(regimeText, 85))
            {
                pdf.AddText(50, y, part, 8.5m, false, 0.32m, 0.39m, 0.49m);
                y -= 12;
            }
            y -= 10;
        }
        // Falls back to a fixed sentence when the setting is missing or blank.
        var paymentText = Setting(
            settings,
            "Factuur betaaltekst",
            "Vermeld bij betaling het factuurnummer.");
        // The payment box is a fixed 80 points tall (y - 72 to y + 8), whatever the length of the
        // payment text and the IBAN line.
        if (y < 104)
        {
            pdf.NewPage();
            AddContinuationHeader(pdf, invoice);
            y = 720;
        }
        pdf.AddFilledRectangle(50, y - 72, 495, 80, 0.985m, 0.99m, 1m);
        pdf.AddRectangle(50, y - 72, 495, 80, 0.84m, 0.89m, 0.96m);
        pdf.AddText(66, y - 16, "Betaling", 9, true, 0.09m, 0.22m, 0.38m);
        var paymentY = y - 32;
        // Placeholders are filled before wrapping, so the 85-character width counts the inserted
        // invoice number, date and amount.
        foreach (var part in Wrap(ApplyInvoiceTemplate(paymentText, invoice), 85))
        {
            pdf.AddText(66, paymentY, part, 8.5m);
            paymentY -= 12;
        }
        var iban = Setting(settings, "IBAN", string.Empty);
        if (!string.IsNullOrWhiteSpace(iban))
        {
            // Drawn 2 points below where the next payment line would go; it is left out when the
            // setting is blank.
            pdf.AddText(66, paymentY - 2, "IBAN: " + iban, 8.5m, true);
        }

        var footer = Setting(settings, "Factuur voettekst", string.Empty);
        if (!string.IsNullOrWhiteSpace(footer))
        {
            // The remark starts 96 points below the payment box's reference y, which is 24 points
            // under the box's bottom edge.
            y -= 96;
            var footerLines = Wrap(ApplyInvoiceTemplate(footer, invoice), 85).ToList();
            // Tests the last line's baseline: heading at y, first line at y - 14, then 12 points
            // per line. With four lines, y 100 ends at 50 and fits, while y 60 ends at 10 and
            // moves to a new page.
            if (y - 14 - 12 * (footerLines.Count - 1) < 32)
            {
                pdf.NewPage();
                AddContinuationHeader(pdf, invoice);
                y = 720;
            }
            pdf.AddText(50, y, "Opmerking", 8.5m, true, 0.32m, 0.39m, 0.49m);
            y -= 14;
            foreach (var part in footerLines)
            {
                pdf.AddText(50, y, part, 8.2m, false, 0.32m, 0.39m, 0.49m);
                y -= 12;
            }
        }

        pdf.Save(path);
    }

    private static IEnumerable<string> CompanyLines(
        IReadOnlyDictionary<string, string> settings)
    {
        yield return Setting(settings, "Bedrijf", "Bedrijf");
        yield return Setting(settings, "Adres", "");
        yield return (Setting(settings, "Postcode", "") + " "
            + Setting(settings, "Plaats", "")).Trim();
        yield return Setting(settings, "Land", string.Empty);
        yield return "KvK: " + Setting(settings, "KvK", "-");
        yield return "BTW: " + Setting(settings, "BTW", "-");
        var phone = Setting(settings, "Telefoon", string.Empty);
        if (!string.IsNullOrWhiteSpace(phone))
        {
            yield return "Tel: " + phone;
        }
        var email = Setting(settings, "E-mail", string.Empty);
        if (!string.IsNullOrWhiteSpace(email))
        {
            yield return email;
        }
        var website = Setting(settings, "Website", string.Empty);
        if (!string.IsNullOrWhiteSpace(website))
        {
            yield return website;
        }
    }

    private static IEnumerable<string> CustomerLines(
        Invoice invoice,
        BusinessRelation? relation)
    {
        // The relation's display name comes before the name stored on the invoice; "-" appears
        // only when both are null.
        yield return relation?.DisplayName ?? invoice.RelationName ?? "-";
        if (!string.IsNullOrWhiteSpace(relation?.Address))
        {
            yield return relation.Address;
        }
        // With no relation, or an empty postal code and city, the concatenation is just a space,
        // which Trim turns empty so no blank line is yielded.
        var place = (relation?.PostalCode + " " + relation?.City).Trim();
        if (!string.IsNullOrWhiteSpace(place))
        {
            yield return place;
        }
        if (!string.IsNullOrWhiteSpace(relation?.VatNumber))
        {
            yield return "BTW: " + relation.VatNumber;
        }
    }

    private static void AddInvoiceHeader(
        SimplePdfDocument pdf,
        Invoice invoice,
        IReadOnlyDictionary<string, string> settings,
        CultureInfo culture)
    {
        // The band covers y 714 to 842 across the full 595 width, with a 5-point accent strip
        // along its lower edge.
        pdf.AddFilledRectangle(
            0,
            714,
            595,
            128,
            0.93m,
            0.97m,
            1);
        pdf.AddFilledRectangle(
            0,
            714,
            595,
            5,
            0.09m,
            0.35m,
            0.74m);
        // A 34-point square badge that holds the company initials in white.
        pdf.AddFilledRectangle(
            50,
            779,
            34,
            34,
            0.09m,
            0.35m,
            0.74m);
        pdf.AddText(
            58,
            790,
            CompanyInitials(settings),
            12,
            true,
            1,
            1,
            1);
        pdf.AddText(
            98,
            802,
            Setting(settings, "Bedrijf", "Bedrijf"),
            17,
            true,
            0.06m,
            0.13m,
            0.22m);
        AddHeaderCompanyLine(pdf, 98, 783, settings);
        AddHeaderContactLine(pdf, 98, 768, settings);
        pdf.AddText(416, 803, "FACTUUR", 24, true, 0.06m, 0.13m, 0.22m);
        pdf.AddText(418, 781, invoice.InvoiceNumber, 12, true, 0.09m, 0.35m, 0.74m);
        // This long date spells out the month name in the given culture, unlike the numeric dates
        // in the detail box.
        pdf.AddText(
            418,
            766,
            invoice.InvoiceDate.ToString("dd MMMM yyyy", culture),
            8.5m,
            false,
            0.32m,
            0.39m,
            0.49m);
    }

    private static void AddHeaderCompanyLine(
        SimplePdfDocument pdf,
        decimal x,
        decimal y,
        IReadOnlyDictionary<string, string> settings)
    {
        // Parts are joined as "Adres, Postcode Plaats" and stripped of outer commas and spaces, so
        // an empty address gives "Postcode Plaats" without a leading comma.
        var address = ($"{Setting(settings, "Adres", "")}, "
            + $"{Setting(settings, "Postcode", "")} {Setting(settings, "Plaats", "")}").Trim(',', ' ');
        var registrations = "KvK " + Setting(settings, "KvK", "-")
            + " | BTW " + Setting(settings, "BTW", "-");
        pdf.AddText(
            x,
            y,
            PdfLayout.Trim(address + " | " + registrations, 70),
            8.2m,
            false,
            0.32m,
            0.39m,
            0.49m);
    }

    private static void AddHeaderContactLine(
        SimplePdfDocument pdf,
        decimal x,
        decimal y,
        IReadOnlyDictionary<string, string> settings)
    {
        // Only non-blank values are joined, so a missing phone number or website leaves no empty
        // separator; with none set, an empty line is drawn.
        var contact = string.Join(" | ", new[]
        {
            Setting(settings, "Telefoon", string.Empty),
            Setting(settings, "E-mail", string.Empty),
            Setting(settings, "Website", string.Empty),
        }.Where(value => !string.IsNullOrWhiteSpace(value)));
        pdf.AddText(
            x,
            y,
            PdfLayout.Trim(contact, 70),
            8.2m,
            false,
            0.32m,
            0.39m,
            0.49m);
    }

    private static void AddInvoiceDetail(
        SimplePdfDocument pdf,
        decimal x,
        decimal y,
        string label,
        string value)
    {
        // The value sits 12 points under its label in a larger, darker font.
        pdf.AddText(x, y, label, 7.8m, true, 0.32m, 0.39m, 0.49m);
        pdf.AddText(x, y - 12, value, 9.2m, true, 0.06m, 0.13m, 0.22m);
    }

    private static void AddContinuationHeader(
        SimplePdfDocument pdf,
        Invoice invoice)
    {
        // Continuation pages get a shorter band, from 780 to 842, so content can start at 742 for
        // the table and at 720 elsewhere.
        pdf.AddFilledRectangle(
            0,
            780,
            595,
            62,
            0.93m,
            0.97m,
            1);
        pdf.AddFilledRectangle(
            0,
            780,
            595,
            4,
            0.09m,
            0.35m,
            0.74m);
        pdf.AddText(50, 806, "FACTUUR", 16, true, 0.06m, 0.13m, 0.22m);
        pdf.AddText(
            420,
            806,
            invoice.InvoiceNumber,
            11,
            true,
            0.09m,
            0.35m,
            0.74m);
        pdf.AddText(420, 790, "vervolg", 8.5m, false, 0.32m, 0.39m, 0.49m);
    }

    private static void AddTableHeader(SimplePdfDocument pdf, decimal y)
    {
        // The bar spans y - 22 to y + 5. Callers step 30 points below y before the first row, so
        // that row's band top (y - 23) starts just under the bar.
        pdf.AddFilledRectangle(50, y - 22, 495, 27, 0.09m, 0.35m, 0.74m);
        pdf.AddText(62, y - 12, "Omschrijving", 8.5m, true, 1, 1, 1);
        pdf.AddText(292, y - 12, "Aantal", 8.5m, true, 1, 1, 1);
        pdf.AddText(346, y - 12, "Prijs", 8.5m, true, 1, 1, 1);
        pdf.AddText(407, y - 12, "BTW", 8.5m, true, 1, 1, 1);
        pdf.AddText(449, y - 12, "Excl.", 8.5m, true, 1, 1, 1);
        pdf.AddText(505, y - 12, "Totaal", 8.5m, true, 1, 1, 1);
    }

    private static void AddTotalLine(
        SimplePdfDocument pdf,
        decimal y,
        string label,
        decimal amount,
        CultureInfo culture,
        bool bold)
    {
        // Bold switches to 11 points; label and amount sit at x 354 and 452 inside the totals box.
        pdf.AddText(
            354,
            y,
            label,
            bold ? 11m : 9m,
            bold,
            0.06m,
            0.13m,
            0.22m);
        pdf.AddText(
            452,
            y,
            FormatAmount(amount, culture),
            bold ? 11m : 9m,
            bold,
            0.06m,
            0.13m,
            0.22m);
    }

    private static void AddBlock(
        SimplePdfDocument pdf,
        decimal x,
        decimal y,
        IEnumerable<string> lines,
        decimal size,
        decimal lineHeight = 14m)
    {
        // Blank lines are skipped without moving y, so missing address parts leave no gaps; y is a
        // local copy, so the caller's position does not move.
        foreach (var line in lines.Where(line => !string.IsNullOrWhiteSpace(line)))
        {
            pdf.AddText(x, y, line, size);
            y -= lineHeight;
        }
    }

    private static string Setting(
        IReadOnlyDictionary<string, string> settings,
        string key,
        string fallback)
    {
        // A key that is present but blank counts as missing: "KvK" set to "  " gives the fallback
        // "-".
        return settings.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value)
            ? value
            : fallback;
    }

    private static string InvoiceRegimeText(
        IReadOnlyDictionary<string, string> settings,
        Invoice invoice)
    {
        // Regime names match case-insensitively. KOR and Vrijgesteld print their note whatever the
        // VAT amount. Any other value, including the default Normaal, prints the 0% note only when
        // VatAmount is exactly zero; otherwise it returns empty, and Export then draws no VAT
        // section.
        var regime = Setting(settings, "BTW-regime", "Normaal");
        if (string.Equals(regime, "KOR", StringComparison.OrdinalIgnoreCase))
        {
            return "Kleineondernemersregeling (KOR): er is geen BTW in rekening gebracht.";
        }
        if (string.Equals(regime, "Vrijgesteld", StringComparison.OrdinalIgnoreCase))
        {
            return "Vrijgesteld van BTW: er is geen BTW in rekening gebracht.";
        }

        return invoice.VatAmount == 0m
            ? "BTW 0%: er is geen BTW in rekening gebracht."
            : string.Empty;
    }

    private static string ApplyInvoiceTemplate(string template, Invoice invoice)
    {
        // Placeholders match case-insensitively, so {Factuurnummer} is filled too. The due date
        // uses the current culture rather than the export culture and becomes "-" when absent.
        return template
            .Replace("{factuurnummer}", invoice.InvoiceNumber, StringComparison.OrdinalIgnoreCase)
            .Replace(
                "{vervaldatum}",
                invoice.DueDate?.ToString("dd-MM-yyyy") ?? "-",
                StringComparison.OrdinalIgnoreCase)
            .Replace(
                "{bedrag}",
                Money.Format(invoice.GrossAmount),
                StringComparison.OrdinalIgnoreCase);
    }

    private static string FormatAmount(
        decimal amount,
        CultureInfo culture)
    {
        // With nl-NL, 1234.5 becomes "EUR 1.234,50"; ShortAmount gives the same number without the
        // prefix for the table columns.
        return "EUR " + amount.ToString("N2", culture);
    }

    private static string ShortAmount(
        decimal amount,
        CultureInfo culture)
    {
        return amount.ToString("N2", culture);
    }

    private static string CompanyInitials(
        IReadOnlyDictionary<string, string> settings)
    {
        var name = Setting(
            settings,
            "Bedrijf",
            "Bedrijf");
        // Takes the first character of up to two words that start with a letter or digit, so
        // "Alpha & Beta Design" gives "AB". "ZZP" appears only when no word qualifies, because an
        // unset name already falls back to "Bedrijf".
        var initials = string.Concat(name
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Where(word => char.IsLetterOrDigit(word[0]))
            .Take(2)
            .Select(word => char.ToUpperInvariant(word[0])));
        return string.IsNullOrWhiteSpace(initials) ? "ZZP" : initials;
    }

    private static IEnumerable<string> Wrap(string text, int maxLength)
    {
        // Words are never split, so a word longer than maxLength gets a line of its own; blank
        // text yields no lines.
        var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var line = new StringBuilder();
        foreach (var word in words)
        {
            // The +1 counts the joining space: with maxLength 48, a 3-character line takes a
            // 44-character word (3 + 44 + 1 = 48) but not a 45-character one.
            if (line.Length + word.Length + 1 > maxLength)
            {
                yield return line.ToString();
                line.Clear();
            }
            if (line.Length > 0)
            {
                line.Append(' ');
            }
            line.Append(word);
        }
        if (line.Length > 0)
        {
            yield return line.ToString();
        }
    }
}

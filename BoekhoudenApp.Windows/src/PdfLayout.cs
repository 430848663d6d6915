/*
 * Draws a PDF page header and supplies text and amount helpers on a SimplePdfDocument, using a
 * grid where y starts at 800 and falls down the page. AddHeader returns the next free y; callers
 * then pass that y by ref to EnsureSpace, which starts a new page and resets y to 800 when too
 * little room remains.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BoekhoudenApp.Windows;

public static class PdfLayout
{
    public static decimal AddHeader(SimplePdfDocument pdf, string title, string reference, IReadOnlyDictionary<string, string> settings)
    {
        var top = 800m;
        pdf.AddText(50, top, CompanyInitials(settings), 18, true);
        pdf.AddText(95, top + 3, Setting(settings, "Bedrijf", "Bedrijf"), 15, true);
        pdf.AddText(380, top + 2, title, 20, true);
        top -= 20;
        pdf.AddText(95, top, Setting(settings, "Website", string.Empty), 9);
        pdf.AddText(380, top, reference, 12, true);
        top -= 16;
        pdf.AddLine(50, top, 545, top);
        // With top at 800, the rule lands at 764 and the method returns 736, leaving a 28-point
        // gap before the body.
        return top - 28;
    }

    public static string Setting(IReadOnlyDictionary<string, string> settings, string key, string fallback) =>
        settings.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value) ? value : fallback;

    public static string FormatAmount(decimal amount, CultureInfo culture) => "EUR " + amount.ToString("N2", culture);

    public static void EnsureSpace(SimplePdfDocument pdf, ref decimal y, decimal needed = 32m)
    {
        // With the default needed of 32, a y of 92 or more keeps the page, while 91 starts a new
        // one.
        if (y >= needed + 60m)
        {
            return;
        }

        pdf.NewPage();
        y = 800m;
    }

    /// <summary>
    /// Keeps the result at maxLength characters including the dot, so Trim("Amsterdam", 5) gives
    /// "Amst.".
    /// </summary>
    public static string Trim(string value, int maxLength) => value.Length <= maxLength ? value : value[..Math.Max(0, maxLength - 1)] + ".";

    private static string CompanyInitials(IReadOnlyDictionary<string, string> settings)
    {
        var initials = new string(Setting(settings, "Bedrijf", "Bedrijf")
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Where(word => char.IsLetterOrDigit(word[0]))
            .Take(2)
            .Select(word => char.ToUpperInvariant(word[0]))
            .ToArray());
        // A name whose words all start with symbols, such as "- &", yields no initials and takes
        // this fallback.
        return string.IsNullOrWhiteSpace(initials) ? "ZZP" : initials;
    }
}

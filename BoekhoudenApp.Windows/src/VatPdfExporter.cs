/*
 * Writes a VAT return to a PDF as two tables, rubric lines and checks, below a header from
 * PdfLayout. The y position starts where the header leaves it and is passed by reference. Each row
 * helper moves it down 15 points, and EnsureSpace receives it before every data row.
 */
using System.Globalization;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public static class VatPdfExporter
{
    /// <summary>
    /// The VAT return of one quarter: its rubric lines, then its checks, continuing onto new pages.
    /// </summary>
    public static void Export(string path, VatReturn vatReturn, IReadOnlyDictionary<string, string> settings, CultureInfo culture)
    {
        var pdf = new SimplePdfDocument();
        var y = PdfLayout.AddHeader(pdf, "BTW-AANGIFTE", $"{vatReturn.Year} kwartaal {vatReturn.Quarter}", settings);

        ReportPdfExporter.AddSection(pdf, ref y, "Rubrieken");
        AddLineRow(pdf, ref y, "Rubriek", "Omschrijving", "Omzet", "BTW", true);
        foreach (var line in vatReturn.Lines)
        {
            PdfLayout.EnsureSpace(pdf, ref y);
            AddLineRow(pdf, ref y, line.Code, line.Description,
                line.Turnover.HasValue ? PdfLayout.FormatAmount(line.Turnover.Value, culture) : string.Empty,
                PdfLayout.FormatAmount(line.VatAmount, culture));
        }

        // An extra 14-point gap separates the rubrics from the checks.
        y -= 14;
        ReportPdfExporter.AddSection(pdf, ref y, "Controles");
        AddCheckRow(pdf, ref y, "Ernst", "Bron", "Melding", true);
        foreach (var check in vatReturn.Checks)
        {
            PdfLayout.EnsureSpace(pdf, ref y);
            // A check tied to a transaction shows its source followed by "#" and the id, for
            // example "Source #12".
            AddCheckRow(pdf, ref y, check.Severity, check.TransactionId is null ? check.Source : $"{check.Source} #{check.TransactionId}", check.Message);
        }

        pdf.Save(path);
    }

    private static void AddLineRow(SimplePdfDocument pdf, ref decimal y, string code, string description, string turnover, string vat, bool bold = false)
    {
        // The columns sit at x 50, 95, 350 and 455, and the description is cut by PdfLayout.Trim
        // to 55.
        pdf.AddText(50, y, code, 9, bold);
        pdf.AddText(95, y, PdfLayout.Trim(description, 55), 9, bold);
        pdf.AddText(350, y, turnover, 9, bold);
        pdf.AddText(455, y, vat, 9, bold);
        y -= 15;
    }

    private static void AddCheckRow(SimplePdfDocument pdf, ref decimal y, string severity, string source, string message, bool bold = false)
    {
        pdf.AddText(50, y, severity, 9, bold);
        pdf.AddText(130, y, PdfLayout.Trim(source, 22), 9, bold);
        pdf.AddText(245, y, PdfLayout.Trim(message, 60), 9, bold);
        y -= 15;
    }
}

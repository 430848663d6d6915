/*
 * Renders a yearly report as a PDF: summary figures computed from the rows, then profit and loss,
 * balance and open debtor sections. Each section has a title, a bold column header and one
 * three-column row per entry. A single y position is passed by reference through AddSection and
 * AddTextRow, which move it down. PdfLayout supplies the page header, the space checks, amount
 * formatting and trimming.
 */
using System.Globalization;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public static class ReportPdfExporter
{
    public static void Export(
        string path,
        int year,
        IReadOnlyList<ProfitLossReportRow> profitLoss,
        IReadOnlyList<BalanceReportRow> balance,
        IReadOnlyList<DebtorAgingReportRow> aging,
        IReadOnlyDictionary<string, string> settings,
        CultureInfo culture)
    {
        var pdf = new SimplePdfDocument();
        // Categories must equal "Omzet" or "Kosten" exactly; rows with any other category are
        // still listed but left out of the figures. For example, 50,000 revenue and 20,000 costs
        // give a result of 30,000.
        var revenue = profitLoss.Where(row => row.Category == "Omzet").Sum(row => row.Amount);
        var costs = profitLoss.Where(row => row.Category == "Kosten").Sum(row => row.Amount);
        var result = revenue - costs;
        // Adds all four age buckets of every aging row, the same sum each row shows in the debtor
        // section.
        var outstandingDebtors = aging.Sum(row => row.NotDue + row.Days1To30 + row.Days31To60 + row.Days61Plus);
        var y = PdfLayout.AddHeader(pdf, "RAPPORTAGES", year.ToString(culture), settings);

        // The four figures sit 130 points apart, each a label with its amount 18 points below; y
        // then drops 58 points to clear them.
        AddMetric(pdf, 50, y, "Resultaat", result, culture);
        AddMetric(pdf, 180, y, "Omzet", revenue, culture);
        AddMetric(pdf, 310, y, "Kosten", costs, culture);
        AddMetric(pdf, 440, y, "Open debiteuren", outstandingDebtors, culture);
        y -= 58;

        AddSection(pdf, ref y, "Winst en verlies");
        AddTextRow(pdf, ref y, ["Soort", "Grootboek", "Bedrag"], true);
        foreach (var row in profitLoss)
        {
            PdfLayout.EnsureSpace(pdf, ref y, 32);
            AddTextRow(pdf, ref y, [row.Category, $"{row.LedgerNumber} {row.LedgerName}", PdfLayout.FormatAmount(row.Amount, culture)]);
        }

        y -= 14;
        AddSection(pdf, ref y, "Balans");
        AddTextRow(pdf, ref y, ["Grootboek", "Debet", "Credit"], true);
        foreach (var row in balance)
        {
            PdfLayout.EnsureSpace(pdf, ref y, 32);
            AddTextRow(pdf, ref y, [
                $"{row.LedgerNumber} {row.LedgerName}",
                PdfLayout.FormatAmount(row.DebitBalance, culture),
                PdfLayout.FormatAmount(row.CreditBalance, culture),
            ]);
        }

        y -= 14;
        AddSection(pdf, ref y, "Openstaande debiteuren");
        AddTextRow(pdf, ref y, ["Klant", "Factuur", "Openstaand"], true);
        foreach (var row in aging)
        {
            PdfLayout.EnsureSpace(pdf, ref y, 32);
            var open = row.NotDue + row.Days1To30 + row.Days31To60 + row.Days61Plus;
            AddTextRow(pdf, ref y, [row.RelationName, row.InvoiceNumber, PdfLayout.FormatAmount(open, culture)]);
        }

        pdf.Save(path);
    }

    private static void AddMetric(
        SimplePdfDocument pdf,
        decimal x,
        decimal y,
        string label,
        decimal value,
        CultureInfo culture)
    {
        pdf.AddText(x, y, label, 9, true);
        pdf.AddText(x, y - 18, PdfLayout.FormatAmount(value, culture), 13, true);
    }

    internal static void AddSection(SimplePdfDocument pdf, ref decimal y, string title)
    {
        // Reserves 65 points, more than the 49 that the title, the rule and the following column
        // header row use together (16 + 18 + 15).
        PdfLayout.EnsureSpace(pdf, ref y, 65);
        pdf.AddText(50, y, title, 12, true);
        y -= 16;
        pdf.AddLine(50, y, 545, y);
        y -= 18;
    }

    private static void AddTextRow(
        SimplePdfDocument pdf,
        ref decimal y,
        string[] values,
        bool bold = false)
    {
        // Missing values print as empty text; the third column, at x 455, is limited to 18
        // characters instead of the 32 allowed in the first two.
        pdf.AddText(50, y, PdfLayout.Trim(values.ElementAtOrDefault(0) ?? string.Empty, 32), 9, bold);
        pdf.AddText(245, y, PdfLayout.Trim(values.ElementAtOrDefault(1) ?? string.Empty, 32), 9, bold);
        pdf.AddText(455, y, PdfLayout.Trim(values.ElementAtOrDefault(2) ?? string.Empty, 18), 9, bold);
        y -= 15;
    }
}

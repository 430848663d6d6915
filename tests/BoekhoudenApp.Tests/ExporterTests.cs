/*
 * Exports one stored invoice to PDF and UBL XML and checks the output files. Each test gets its
 * own TestDatabase. AddInvoice stores the invoice and reads it back, Settings supplies the stored
 * settings as a dictionary, and AssertPdfShows searches the raw PDF text. The PDF checks expect
 * amounts in the nl-NL format, while the UBL values use a point and two decimals.
 */
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using BoekhoudenApp.Core;
using BoekhoudenApp.Windows;
using Xunit;

namespace BoekhoudenApp.Tests;

/// <summary>
/// The exporters write from an invoice stored with two lines: 10 x 100 and 2.5 x 100 at 21%, so
/// 1250 net, 262.50 VAT and 1512.50 in total. PDF content streams are uncompressed, so the file
/// read as Latin1 text holds every shown string as "(text) Tj".
/// </summary>
public sealed class ExporterTests : IDisposable
{
    /// <summary>
    /// In Dutch formatting 1250 becomes "1.250,00".
    /// </summary>
    private static readonly CultureInfo Nl = CultureInfo.GetCultureInfo("nl-NL");
    private readonly TestDatabase _database = new();

    public void Dispose() => _database.Dispose();

    [Fact]
    public void InvoicePdfHoldsNumberCustomerLinesAndTotals()
    {
        var invoice = AddInvoice();
        var path = Path.Combine(_database.Folder, "factuur.pdf");

        InvoicePdfExporter.Export(path, invoice, _database.Repository.GetInvoiceLines(invoice.Id), null, Settings(), Nl);

        // 1.000,00 is the first line's amount, 10 x 100.
        AssertPdfShows(path, "F2024-001", "Café de Hoek", "01-03-2024", "Advieswerk", "1.000,00",
            "EUR 1.250,00", "EUR 262,50", "EUR 1.512,50");

        // Eight rows end the table just above the totals' page break; the KOR note, payment box and
        // footer that follow must still stand on a page.
        var settings = Settings();
        (settings["BTW-regime"], settings["Factuur voettekst"]) = ("KOR", "Dank voor uw opdracht.");
        var lines = _database.Repository.GetInvoiceLines(invoice.Id);
        InvoicePdfExporter.Export(path, invoice, Enumerable.Repeat(lines[0], 8).ToList(), null, settings, Nl);
        AssertPdfShows(path, "Betaling", "Dank voor uw opdracht.");
        var text = File.ReadAllText(path, Encoding.Latin1);
        // The number before Td is the y position, so this checks that no text starts below 30
        // points from the page bottom; "50 42 Td" passes with 42. The number is parsed
        // invariantly, as SimplePdfDocument writes it.
        Assert.All(System.Text.RegularExpressions.Regex.Matches(text, @" (-?[\d.]+) Td "),
            match => Assert.True(decimal.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) >= 30, match.Value));
    }

    [Fact]
    public void ReportPdfHoldsRevenueBalanceAndOpenInvoice()
    {
        AddInvoice();
        var repository = _database.Repository;
        // The journal is rebuilt before the reports are read, and the expected 1.250,00 revenue
        // comes from the stored invoice.
        repository.RebuildAutomaticJournal();
        var path = Path.Combine(_database.Folder, "rapportage.pdf");

        ReportPdfExporter.Export(
            path,
            2024,
            repository.GetProfitLossReport(2024),
            repository.GetBalanceReport(2024),
            repository.GetDebtorAgingReport(new DateTime(2024, 3, 10)),
            Settings(),
            Nl);

        // F2024-001 shows in the debtor aging part as an unpaid invoice.
        AssertPdfShows(path, "RAPPORTAGES", "2024", "EUR 1.250,00", "EUR 262,50", "EUR 1.512,50", "F2024-001");
    }

    [Fact]
    public void UblHoldsNumberLinesAndTotals()
    {
        var invoice = AddInvoice();
        var path = Path.Combine(_database.Folder, "factuur.xml");

        InvoiceUblExporter.Export(path, invoice, _database.Repository.GetInvoiceLines(invoice.Id), null, Settings());

        XNamespace cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        XNamespace cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        var root = XDocument.Load(path).Root!;
        Assert.Equal("F2024-001", root.Element(cbc + "ID")?.Value);
        Assert.Equal("2024-03-01", root.Element(cbc + "IssueDate")?.Value);
        // UBL amounts use a point and two decimals, so 262.5 is written "262.50".
        Assert.Equal("262.50", root.Element(cac + "TaxTotal")?.Element(cbc + "TaxAmount")?.Value);
        var totals = root.Element(cac + "LegalMonetaryTotal")!;
        Assert.Equal("1250.00", totals.Element(cbc + "TaxExclusiveAmount")?.Value);
        Assert.Equal("1512.50", totals.Element(cbc + "PayableAmount")?.Value);
        Assert.Equal(
            ["1000.00", "250.00"],
            root.Elements(cac + "InvoiceLine").Select(line => line.Element(cbc + "LineExtensionAmount")?.Value));

        // A bare file name is saved in the current folder.
        var bareName = $"factuur-{Guid.NewGuid():N}.xml";
        // A random name keeps the file unique, and finally deletes it even when the assertion
        // fails.
        try
        {
            InvoiceUblExporter.Export(bareName, invoice, _database.Repository.GetInvoiceLines(invoice.Id), null, Settings());
            Assert.True(File.Exists(bareName));
        }
        finally
        {
            File.Delete(bareName);
        }
    }

    private Invoice AddInvoice()
    {
        _database.Repository.AddInvoice(
            new Invoice(0, "F2024-001", new DateTime(2024, 3, 1), new DateTime(2024, 3, 15), null, null,
                "Café de Hoek", "Advies maart", "Verzonden", 21m, 1250m, 262.50m, 1512.50m),
            [
                new InvoiceLine(0, 0, "Advieswerk", 10m, 100m, 21m, 0m, 0m, 0m, null),
                new InvoiceLine(0, 0, "Reiskosten", 2.5m, 100m, 21m, 0m, 0m, 0m, null),
            ]);
        return _database.Repository.GetInvoices().Single();
    }

    private static void AssertPdfShows(string path, params string[] shown)
    {
        // Latin1 maps each byte to one character, and é has the same byte in Windows-1252, so
        // "Café de Hoek" is found as written.
        var text = File.ReadAllText(path, Encoding.Latin1);
        Assert.StartsWith("%PDF-", text);
        // None of the expected values hold parentheses or backslashes, which the PDF writer would
        // escape.
        Assert.All(shown, value => Assert.Contains($"({value}) Tj", text));
    }

    private Dictionary<string, string> Settings() =>
        _database.Repository.GetSettings().ToDictionary(setting => setting.Key, setting => setting.Value);
}

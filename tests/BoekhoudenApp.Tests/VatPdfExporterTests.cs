/*
 * Exports a first-quarter VAT return to a PDF and reads the file back as text. The test checks the
 * PDF header and that Tj text operators show the title, the period, the rubric and amounts in
 * nl-NL format.
 */
using System.Globalization;
using System.Text;
using BoekhoudenApp.Windows;
using Xunit;

namespace BoekhoudenApp.Tests;

public sealed class VatPdfExporterTests
{
    /// <summary>
    /// An invoice of 1000 net at 21% in February lands in rubric 1a of the first quarter.
    /// </summary>
    [Fact]
    public void VatPdfHoldsRubricAndAmountsOfTheReturn()
    {
        using var database = new TestDatabase();
        database.Repository.StoreInvoice("F2024-001", new DateTime(2024, 2, 1), 1000m);
        var path = Path.Combine(database.Folder, "btw.pdf");

        // The nl-NL culture produces "1.000,00"; the dictionary passed is empty.
        VatPdfExporter.Export(path, database.Repository.GetVatReturn(2024, 1), new Dictionary<string, string>(), CultureInfo.GetCultureInfo("nl-NL"));

        // Latin1 maps each byte to one character, so the raw PDF content can be searched as a
        // string.
        var text = File.ReadAllText(path, Encoding.Latin1);
        Assert.StartsWith("%PDF-", text);
        Assert.All(new[] { "BTW-AANGIFTE", "2024 kwartaal 1", "1a", "EUR 1.000,00", "EUR 210,00" }, value => Assert.Contains($"({value}) Tj", text));
    }
}

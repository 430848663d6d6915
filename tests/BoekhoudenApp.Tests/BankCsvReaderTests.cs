/*
 * Checks a bank CSV import end to end: reading a file with quoted, semicolon-separated fields,
 * storing its mutations, then importing the same file again.
 */
using BoekhoudenApp.Windows;
using Xunit;

namespace BoekhoudenApp.Tests;

public class BankCsvReaderTests
{
    [Fact]
    public void ImportKeepsEqualLinesSkipsARepeatedFileAndNamesUnreadableLines()
    {
        using var db = new TestDatabase();
        var path = Path.Combine(db.Folder, "bank.csv");
        // The file holds a header, two identical lines and one with an unreadable date; the name
        // holds a semicolon inside quotes.
        File.WriteAllLines(path,
        [
            "\"Datum\";\"Naam / Omschrijving\";\"Rekening\";\"Tegenrekening\";\"Code\";\"Af Bij\";\"Bedrag (EUR)\";\"Mededelingen\"",
            "\"20240105\";\"Klant; BV\";\"NL01INGB0001234567\";\"NL02RABO0007654321\";\"OV\";\"Bij\";\"121,00\";\"Factuur 2024-001\"",
            "\"20240105\";\"Klant; BV\";\"NL01INGB0001234567\";\"NL02RABO0007654321\";\"OV\";\"Bij\";\"121,00\";\"Factuur 2024-001\"",
            "\"geen datum\";\"Winkel\";\"NL01INGB0001234567\";\"\";\"BA\";\"Af\";\"12,50\";\"Bon\""
        ]);

        var read = BankCsvReader.Read(path);
        var first = db.Repository.AddBankMutations(read.Mutations);
        var second = db.Repository.AddBankMutations(BankCsvReader.Read(path).Mutations);

        // Both identical lines are stored, while the bad line is left out and reported by its file
        // line number, counting the header.
        Assert.Equal((2, 0), (first.ImportedCount, first.SkippedCount));
        Assert.Contains("Regel 4", read.WarningText);
        // The second read of the same file skips both stored lines.
        Assert.Equal((0, 2), (second.ImportedCount, second.SkippedCount));
        Assert.All(db.Repository.GetBankMutations(), mutation =>
            Assert.Equal(("Klant; BV", 121m, new DateTime(2024, 1, 5)), (mutation.Name, mutation.Credit, mutation.Date)));
        // The balance is 2 x 121 = 242.
        Assert.Equal(242m, db.Repository.GetBankBalance());
    }
}

using System.Globalization;
using System.IO;
using System.Text;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

/// <summary>
/// Reads the usual Dutch bank export: a header row naming the columns, then one mutation a line.
/// </summary>
public static class BankCsvReader
{
    private static readonly CultureInfo NlCulture = CultureInfo.GetCultureInfo("nl-NL");
    private static readonly string[] DateFormats = ["yyyyMMdd", "dd-MM-yyyy"];

    /// <summary>
    /// Columns are found by their header name; ';' separates when the header holds one, else ','.
    /// The import key joins a line's own fields and, from the second equal line of the file on, its
    /// occurrence among them, so equal payments on one day are each imported, and the same file read
    /// again gets the same keys and AddBankMutations skips them. A line that cannot be read is left
    /// out and named in WarningText.
    /// </summary>
    public static BankCsvImportResult Read(string path)
    {
        var lines = File.ReadAllLines(path);
        if (lines.Length == 0)
        {
            return new BankCsvImportResult([], string.Empty);
        }

        var separator = lines[0].Contains(';') ? ';' : ',';
        var header = SplitLine(lines[0], separator);
        int Column(string name) => header.FindIndex(field => string.Equals(field.Trim(), name, StringComparison.OrdinalIgnoreCase));
        var (date, name, account, counterAccount, code, direction, amount, notes) = (Column("Datum"), Column("Naam / Omschrijving"),
            Column("Rekening"), Column("Tegenrekening"), Column("Code"), Column("Af Bij"), Column("Bedrag (EUR)"), Column("Mededelingen"));
        var mutations = new List<BankMutation>();
        var warnings = new List<string>();
        var occurrences = new Dictionary<string, int>();

        for (var index = 1; index < lines.Length; index++)
        {
            if (string.IsNullOrWhiteSpace(lines[index]))
            {
                continue;
            }

            var fields = SplitLine(lines[index], separator);
            string Field(int column) => column >= 0 && column < fields.Count ? fields[column].Trim() : string.Empty;
            if (!DateTime.TryParseExact(Field(date), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)
                || !decimal.TryParse(Field(amount), NumberStyles.Number, NlCulture, out var value)
                || Field(direction) is not ("Af" or "Bij"))
            {
                warnings.Add($"Regel {index + 1} niet gelezen: {lines[index]}");
                continue;
            }

            var debit = Field(direction) == "Af" ? value : 0m;
            var credit = Field(direction) == "Bij" ? value : 0m;
            var importKey = string.Join("|", day.ToString("yyyyMMdd", CultureInfo.InvariantCulture), Field(name), Field(account),
                Field(counterAccount), Field(code), Field(direction), value.ToString(CultureInfo.InvariantCulture), Field(notes));
            var occurrence = occurrences[importKey] = occurrences.GetValueOrDefault(importKey) + 1;
            importKey += occurrence > 1 ? $"|{occurrence}" : string.Empty;
            mutations.Add(new BankMutation(0, day, Field(counterAccount), Field(name), Field(notes), Field(account), Field(code), debit, credit, importKey));
        }

        return new BankCsvImportResult(mutations, string.Join(Environment.NewLine, warnings));
    }

    /// <summary>
    /// Splits one line; a quoted field may hold the separator, and "" inside quotes is one quote.
    /// </summary>
    private static List<string> SplitLine(string line, char separator)
    {
        var fields = new List<string>();
        var field = new StringBuilder();
        var quoted = false;
        for (var index = 0; index < line.Length; index++)
        {
            var character = line[index];
            if (character == '"' && quoted && index + 1 < line.Length && line[index + 1] == '"')
            {
                field.Append('"');
                index++;
            }
            else if (character == '"')
            {
                quoted = !quoted;
            }
            else if (character == separator && !quoted)
            {
                fields.Add(field.ToString());
                field.Clear();
            }
            else
            {
                field.Append(character);
            }
        }

        fields.Add(field.ToString());
        return fields;
    }
}

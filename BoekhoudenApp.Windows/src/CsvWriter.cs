using System.Text;

namespace BoekhoudenApp.Windows;

/// <summary>
/// The one way the program writes CSV: fields separated by ';' as a Dutch spreadsheet expects,
/// quoted only when they hold a ';', a quote or a line break, in UTF-8 with a byte order mark so
/// the spreadsheet reads the accents and the euro sign. Amounts come in already formatted (nl-NL).
/// </summary>
public static class CsvWriter
{
    public static void Write(string path, IEnumerable<IReadOnlyList<string>> rows) =>
        File.WriteAllLines(path, rows.Select(row => string.Join(";", row.Select(Quote))), new UTF8Encoding(true));

    /// <summary>
    /// A null field (the Core records may carry one) is written empty.
    /// </summary>
    private static string Quote(string? value)
    {
        var text = value ?? string.Empty;
        return text.IndexOfAny([';', '"', '\r', '\n']) < 0 ? text : $"\"{text.Replace("\"", "\"\"")}\"";
    }
}

using System.Globalization;
using System.Text;

namespace BoekhoudenApp.Windows;

/// <summary>
/// Writes a plain PDF of A4 pages (595 x 842 points, y counts upward from the bottom) with text in
/// Helvetica or Helvetica-Bold, lines and rectangles; colour parts run from 0 to 1. Text is written
/// in Windows-1252 (WinAnsiEncoding), so characters such as é and € show.
/// </summary>
public sealed class SimplePdfDocument
{
    private static readonly Encoding WinAnsi = CreateWinAnsi();
    private readonly List<StringBuilder> _pages = [new StringBuilder()];

    public void NewPage() => _pages.Add(new StringBuilder());

    public void AddText(decimal x, decimal y, string text, decimal size, bool bold = false, decimal r = 0, decimal g = 0, decimal b = 0) =>
        Append($"BT {Color(r, g, b)} rg /{(bold ? "F2" : "F1")} {Number(size)} Tf {Number(x)} {Number(y)} Td ({Escape(text)}) Tj ET");

    public void AddLine(decimal x1, decimal y1, decimal x2, decimal y2, decimal r = 0, decimal g = 0, decimal b = 0) =>
        Append($"{Color(r, g, b)} RG {Number(x1)} {Number(y1)} m {Number(x2)} {Number(y2)} l S");

    public void AddRectangle(decimal x, decimal y, decimal width, decimal height, decimal r, decimal g, decimal b) =>
        Append($"{Color(r, g, b)} RG {Number(x)} {Number(y)} {Number(width)} {Number(height)} re S");

    public void AddFilledRectangle(decimal x, decimal y, decimal width, decimal height, decimal r, decimal g, decimal b) =>
        Append($"{Color(r, g, b)} rg {Number(x)} {Number(y)} {Number(width)} {Number(height)} re f");

    /// <summary>
    /// Objects 1 to 4 are the catalog, the page tree and the two fonts; each page then takes two
    /// objects, the page and its uncompressed content stream.
    /// </summary>
    public void Save(string path)
    {
        var kids = string.Join(" ", _pages.Select((_, index) => $"{5 + 2 * index} 0 R"));
        var objects = new List<byte[]>
        {
            WinAnsi.GetBytes("<< /Type /Catalog /Pages 2 0 R >>"),
            WinAnsi.GetBytes($"<< /Type /Pages /Kids [{kids}] /Count {_pages.Count} >>"),
            WinAnsi.GetBytes(Font("Helvetica")),
            WinAnsi.GetBytes(Font("Helvetica-Bold")),
        };
        for (var index = 0; index < _pages.Count; index++)
        {
            var content = WinAnsi.GetBytes(_pages[index].ToString());
            objects.Add(WinAnsi.GetBytes(
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] " +
                $"/Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents {6 + 2 * index} 0 R >>"));
            objects.Add([.. WinAnsi.GetBytes($"<< /Length {content.Length} >>\nstream\n"), .. content, .. WinAnsi.GetBytes("\nendstream")]);
        }

        using var output = new MemoryStream();
        Write(output, "%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
        var offsets = new List<long>();
        for (var index = 0; index < objects.Count; index++)
        {
            offsets.Add(output.Position);
            Write(output, $"{index + 1} 0 obj\n");
            output.Write(objects[index]);
            Write(output, "\nendobj\n");
        }

        var xrefOffset = output.Position;
        // Each cross-reference entry is 20 bytes long, as the format requires ("nnnnnnnnnn ggggg n \n").
        Write(output, $"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
        {
            Write(output, $"{offset.ToString("D10", CultureInfo.InvariantCulture)} 00000 n \n");
        }
        Write(output, $"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xrefOffset.ToString(CultureInfo.InvariantCulture)}\n%%EOF\n");
        File.WriteAllBytes(path, output.ToArray());
    }

    private void Append(string operators) => _pages[^1].Append(operators).Append('\n');

    private static string Font(string name) =>
        $"<< /Type /Font /Subtype /Type1 /BaseFont /{name} /Encoding /WinAnsiEncoding >>";

    private static string Color(decimal r, decimal g, decimal b) => $"{Number(r)} {Number(g)} {Number(b)}";

    private static string Number(decimal value) => value.ToString("0.###", CultureInfo.InvariantCulture);

    private static string Escape(string text) => text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");

    private static void Write(Stream output, string text) => output.Write(WinAnsi.GetBytes(text));

    private static Encoding CreateWinAnsi()
    {
        // .NET itself knows only Latin1, which has no €; the code page provider ships with the framework.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        return Encoding.GetEncoding(1252);
    }
}

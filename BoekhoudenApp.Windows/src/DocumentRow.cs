/*
 * Builds a display row for a stored document, joining its link fields and checking on disk whether
 * the stored file exists.
 */
using BoekhoudenApp.Core;
using System.IO;

namespace BoekhoudenApp.Windows;

public sealed record DocumentRow(
    int Id,
    string Date,
    string Title,
    string Link,
    string Status,
    string FileName,
    string Notes)
{
    public static DocumentRow From(BookDocument document)
    {
        // Without a LinkedId only the type shows; type X with id 12 gives "X #12".
        var link = document.LinkedId is null ? document.LinkedType : $"{document.LinkedType} #{document.LinkedId}";
        // This is checked each time a row is built.
        var status = File.Exists(document.StoredPath) ? "OK" : "Ontbreekt";
        return new DocumentRow(document.Id, document.DocumentDate.ToString("dd-MM-yyyy"), document.Title, link, status, Path.GetFileName(document.StoredPath), document.Notes);
    }
}

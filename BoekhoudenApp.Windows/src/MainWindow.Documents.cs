/*
 * Runs the documents tab: a filtered list of stored documents, a form to add or change one, and
 * links between documents and invoices, incomes, expenses and bank mutations. Selecting a row
 * fills the form and keeps its id in _documentFormId; saving copies a newly chosen file into the
 * repository's document folder and then stores the record. Other tabs come here through
 * PrepareDocumentForLink, and OpenLinkedRecord goes the other way, switching to a linked record's
 * tab and selecting its row. Repository work runs inside RunAction, and LoadData plus an emptied
 * form follow only its success.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    /// <summary>
    /// The id of the document in the form; null while the form holds a new one.
    /// </summary>
    private int? _documentFormId;

    /// <summary>
    /// Gives the full record for the selected row by id; null when no row is selected or the id is
    /// not loaded.
    /// </summary>
    private BookDocument? SelectedDocument() =>
        DocumentGrid.SelectedItem is DocumentRow row ? _documents.FirstOrDefault(document => document.Id == row.Id) : null;

    /// <summary>
    /// Null while _documentFormId is null, because no loaded document's id equals null.
    /// </summary>
    private BookDocument? FormDocument() => _documents.FirstOrDefault(document => document.Id == _documentFormId);

    /// <summary>
    /// Shows the documents that pass DocumentFilter: one link type, the unlinked ones ("Geen"), those
    /// whose stored file is missing, or all.
    /// </summary>
    private void FillDocumentGrid()
    {
        // With nothing selected the first entry of DocumentFilters is used.
        var filter = DocumentFilter.SelectedItem as string ?? DocumentFilters[0];
        // Any filter other than the three fixed texts is taken as a link type, e.g. "Factuur"
        // keeps documents linked to invoices; "Niet gekoppeld" matches the link type "Geen".
        IEnumerable<BookDocument> documents = filter switch
        {
            "Alle documenten" => _documents,
            "Niet gekoppeld" => _documents.Where(document => document.LinkedType == "Geen"),
            "Bestand ontbreekt" => DocumentsWithoutFile(),
            _ => _documents.Where(document => document.LinkedType == filter)
        };
        DocumentGrid.ItemsSource = documents.Select(DocumentRow.From).ToList();
    }

    private void DocumentFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        FillDocumentGrid();
        // Refilling replaces the list, so the search text is applied again to the new one.
        ApplySearch(DocumentSearch, DocumentGrid);
    }

    /// <summary>
    /// Fills the form with a document to change, or empties it and the list's selection (null).
    /// </summary>
    private void ShowDocumentForm(BookDocument? document)
    {
        _documentFormId = document?.Id;
        if (document is null)
        {
            DocumentGrid.SelectedItem = null;
        }

        DocumentDate.SelectedDate = document?.DocumentDate ?? DateTime.Today;
        DocumentTitle.Text = document?.Title ?? string.Empty;
        // "Geen" stands for no link, the same value the filter and SaveDocument use.
        DocumentLinkedType.SelectedItem = document?.LinkedType ?? "Geen";
        // Written in invariant culture so SaveDocument's invariant parse reads it back.
        DocumentLinkedId.Text = document?.LinkedId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        DocumentFilePath.Text = document?.StoredPath ?? string.Empty;
        DocumentNotes.Text = document?.Notes ?? string.Empty;
        DocumentFormTitle.Text = document is null ? "Nieuw document" : "Document wijzigen";
        DocumentSaveButton.Content = document is null ? "Toevoegen" : "Opslaan";
    }

    private void ChooseDocumentFile_Click(object sender, RoutedEventArgs e)
    {
        if (AskOpenPath("Alle bestanden (*.*)|*.*") is not { } path)
        {
            return;
        }

        DocumentFilePath.Text = path;
        if (DocumentTitle.Text.Trim().Length == 0)
        {
            // The file name fills the title only when the title is empty, so a typed title is
            // kept.
            DocumentTitle.Text = Path.GetFileNameWithoutExtension(path);
        }
    }

    /// <summary>
    /// A file other than the stored one is copied into the document folder under a name no other
    /// file has, and keeps its original name in the record.
    /// </summary>
    private void SaveDocument_Click(object sender, RoutedEventArgs e)
    {
        var path = DocumentFilePath.Text.Trim();
        var title = DocumentTitle.Text.Trim();
        var linkedType = DocumentLinkedType.SelectedItem as string ?? "Geen";
        // NumberStyles.None accepts digits only, so a sign, group separator or letter gives null
        // instead of an id.
        int? linkedId = int.TryParse(DocumentLinkedId.Text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var id) ? id : null;
        if (path.Length == 0 || title.Length == 0)
        {
            DocumentResultText.Text = "Kies een bestand en vul een titel in.";
            return;
        }

        // A link type other than "Geen" needs a number; the save stops here without one.
        if (linkedType != "Geen" && linkedId is null)
        {
            DocumentResultText.Text = $"Vul het nummer van de gekoppelde {linkedType.ToLowerInvariant()} in.";
            return;
        }

        var selected = FormDocument();
        if (RunAction(DocumentResultText, () =>
            {
                var storedPath = selected?.StoredPath ?? string.Empty;
                var originalName = selected?.OriginalFileName ?? string.Empty;
                // An unchanged path keeps the stored copy; any other path, including one typed by
                // hand, is copied in. A new document has no stored path, so its file is always
                // copied.
                if (path != storedPath)
                {
                    originalName = Path.GetFileName(path);
                    storedPath = Path.Combine(_repository.DocumentStoragePath, originalName);
                    // E.g. with "bon.pdf" present it tries "bon (2).pdf", then "bon (3).pdf",
                    // until no file has the name.
                    for (var number = 2; File.Exists(storedPath); number++)
                    {
                        storedPath = Path.Combine(_repository.DocumentStoragePath, $"{Path.GetFileNameWithoutExtension(path)} ({number}){Path.GetExtension(path)}");
                    }

                    // The copy is made before the record is written, so the record's StoredPath
                    // names a file that exists at that moment.
                    File.Copy(path, storedPath);
                }

                var document = new BookDocument(selected?.Id ?? 0, DocumentDate.SelectedDate ?? DateTime.Today, title, linkedType,
                    linkedType == "Geen" ? null : linkedId, originalName, storedPath, DocumentNotes.Text.Trim());
                if (selected is null)
                {
                    _repository.AddDocument(document);
                }
                else
                {
                    _repository.UpdateDocument(document);
                }
            },
            selected is null ? "Document toegevoegd." : "Document opgeslagen."))
        {
            LoadData();
            ShowDocumentForm(null);
        }
    }

    private void NewDocument_Click(object sender, RoutedEventArgs e)
    {
        ShowDocumentForm(null);
    }

    private void DeleteDocument_Click(object sender, RoutedEventArgs e)
    {
        // Acts on the document held in the form, not the grid selection, and only after
        // confirmation.
        if (FormDocument() is { } document
            && Confirm($"Document '{document.Title}' verwijderen?")
            && RunAction(DocumentResultText, () => _repository.DeleteDocument(document.Id), "Document verwijderd."))
        {
            LoadData();
            ShowDocumentForm(null);
        }
    }

    private void DocumentGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (SelectedDocument() is { } document)
        {
            ShowDocumentForm(document);
        }
    }

    private void CheckDocument_Click(object sender, RoutedEventArgs e)
    {
        if (SelectedDocument() is { } document)
        {
            // Checks only whether the stored path exists right now.
            DocumentStatusText.Text = File.Exists(document.StoredPath)
                ? $"Bestand aanwezig: {document.StoredPath}"
                : $"Bestand ontbreekt: {document.StoredPath}";
        }
    }

    private void OpenDocument_Click(object sender, RoutedEventArgs e)
    {
        OpenSelectedDocument();
    }

    private void DocumentGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        OpenSelectedDocument();
    }

    /// <summary>
    /// Opens the stored file with the program the system has for it.
    /// </summary>
    private void OpenSelectedDocument()
    {
        if (SelectedDocument() is { } document)
        {
            // UseShellExecute lets the system choose the program by file type; the returned
            // Process, null when none is started, is disposed at once, which does not close the
            // program.
            RunAction(DocumentResultText, () => Process.Start(new ProcessStartInfo(document.StoredPath) { UseShellExecute = true })?.Dispose());
        }
    }

    private void OpenDocumentLink_Click(object sender, RoutedEventArgs e)
    {
        // The message shows when the document has no linked id or its type has no tab here; with
        // no row selected nothing happens.
        if (SelectedDocument() is { } document && !(document.LinkedId is int id && OpenLinkedRecord(document.LinkedType, id)))
        {
            DocumentResultText.Text = "Dit document is niet gekoppeld.";
        }
    }

    /// <summary>
    /// Opens Documenten with a new document linked to the record, ready for its file.
    /// </summary>
    private void PrepareDocumentForLink(string linkedType, int id)
    {
        SelectTabByHeader("Documenten");
        // The form is emptied first, so the link type and id set next are not overwritten.
        NewDocument_Click(this, new RoutedEventArgs());
        DocumentLinkedType.SelectedItem = linkedType;
        DocumentLinkedId.Text = id.ToString(CultureInfo.InvariantCulture);
        DocumentResultText.Text = $"Kies het bestand voor {linkedType} #{id} en sla het document op.";
    }

    /// <summary>
    /// Opens the tab of a linked record and selects its row; false for a type that has no tab here.
    /// </summary>
    private bool OpenLinkedRecord(string linkedType, int id)
    {
        // The cases are the link type texts the other tabs pass to PrepareDocumentForLink.
        switch (linkedType)
        {
            case "Factuur":
                // The search box is emptied before the row is selected, so earlier search text
                // does not stay on the list where the row is sought.
                InvoiceSearch.Text = string.Empty;
                SelectTabByHeader("Facturen");
                SelectGridRow(InvoiceGrid, (InvoiceRow row) => row.Id == id);
                return true;
            case "Uitgave":
                ExpenseSearch.Text = string.Empty;
                SelectTabByHeader("Uitgaven");
                SelectGridRow(ExpenseGrid, (TransactionRow row) => row.Id == id);
                return true;
            case "Inkomst":
                IncomeSearch.Text = string.Empty;
                SelectTabByHeader("Inkomsten");
                SelectGridRow(IncomeGrid, (TransactionRow row) => row.Id == id);
                return true;
            case "Bankmutatie":
                BankSearch.Text = string.Empty;
                SelectTabByHeader("Bankmutaties");
                SelectGridRow(BankGrid, (BankRow row) => row.Id == id);
                return true;
            // Any other type, such as "Geen", gives false, and the callers then show their
            // not-linked message.
            default:
                return false;
        }
    }
}

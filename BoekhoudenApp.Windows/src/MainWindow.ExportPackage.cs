using System.IO.Compression;
using System.Windows;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    /// <summary>
    /// What the package for ExportYear and ExportPeriod holds: the invoices that are booked (not
    /// Concept or Vervallen) by invoice date, and the documents by document date.
    /// </summary>
    private (int year, string label, List<Invoice> invoices, List<BookDocument> documents) ExportPackageContents()
    {
        var year = ParseYear(ExportYear.Text);
        // With no period selected, the whole year is used.
        var (startDate, endDate, label) = ExportPeriodRange(year, ExportPeriod.SelectedItem?.ToString() ?? "Hele jaar");
        var invoices = _invoices
            .Where(invoice => invoice.Status is not ("Concept" or "Vervallen"))
            .Where(invoice => invoice.InvoiceDate.Date >= startDate && invoice.InvoiceDate.Date <= endDate)
            .ToList();
        var documents = _documents
            .Where(document => document.DocumentDate.Date >= startDate && document.DocumentDate.Date <= endDate)
            .ToList();
        return (year, label, invoices, documents);
    }

    private void FillExportPackageInfo()
    {
        var (year, label, invoices, documents) = ExportPackageContents();
        ExportPackageInfoText.Text = $"Exportpakket {year} {label}: {invoices.Count} facturen als PDF en UBL en {documents.Count} documenten met hun bestand.";
    }

    private void CreateExportPackage_Click(object sender, RoutedEventArgs e)
    {
        var (year, label, invoices, documents) = ExportPackageContents();
        // Documents whose file is gone are left out and counted for the summary. This happens
        // before the save dialog.
        var missing = documents.RemoveAll(document => !File.Exists(document.StoredPath));
        var path = AskSavePath($"Exportpakket {year} {label}.zip", "Zip-bestand (*.zip)|*.zip");
        if (path is null)
        {
            return;
        }

        var created = RunAction(ExportPackageStatusText, () =>
        {
            var result = WriteExportPackage(path, invoices, documents);
            var summary = $"Exportpakket {year} {label}: {result.InvoiceCount} facturen en {result.DocumentCount} documenten"
                + (missing == 0 ? string.Empty : $" ({missing} documenten zonder bestand weggelaten)");
            _repository.AddAuditLog("Export", "Pakket gemaakt", "Exportpakket", null, $"{summary} naar {path}.");
            ExportPackageStatusText.Text = $"{summary} opgeslagen in {path}.";
        });
        if (created)
        {
            LoadData();
        }
    }

    /// <summary>
    /// Writes each invoice as PDF and UBL into a temporary folder and from there into the zip
    /// (Facturen/), and adds each document's stored file (Documenten/, prefixed with its id).
    /// </summary>
    private ExportPackageResult WriteExportPackage(string path, IReadOnlyList<Invoice> invoices, IReadOnlyList<BookDocument> documents)
    {
        // The temporary folder is deleted in finally, even when writing fails.
        var temp = Directory.CreateTempSubdirectory("BoekhoudenApp");
        try
        {
            // The zip is disposed at the end of the try block, before the finally deletes the
            // files it was built from.
            using var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create);
            foreach (var invoice in invoices)
            {
                var pdf = Path.Combine(temp.FullName, $"{invoice.InvoiceNumber}.pdf");
                var ubl = Path.Combine(temp.FullName, $"{invoice.InvoiceNumber}.xml");
                WriteInvoicePdf(invoice, pdf);
                WriteInvoiceUbl(invoice, ubl);
                zip.CreateEntryFromFile(pdf, $"Facturen/{Path.GetFileName(pdf)}");
                zip.CreateEntryFromFile(ubl, $"Facturen/{Path.GetFileName(ubl)}");
            }

            foreach (var document in documents)
            {
                // The id prefix ties each entry in the zip to its document record.
                zip.CreateEntryFromFile(document.StoredPath, $"Documenten/{document.Id}-{Path.GetFileName(document.StoredPath)}");
            }

            return new ExportPackageResult(invoices.Count, documents.Count);
        }
        finally
        {
            temp.Delete(true);
        }
    }
}

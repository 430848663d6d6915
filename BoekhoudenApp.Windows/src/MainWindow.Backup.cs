/*
 * Makes and restores backup zips of the database file plus every file under the document folder.
 * Both actions run inside RunAction with BackupStatusText, and LoadData runs only when that
 * reports success. Entry names come from BackupEntryName, which is what lets a restore put each
 * file back in place.
 */
using System.IO.Compression;
using System.Windows;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    /// <summary>
    /// A backup zip holds the database file and the document folder under their paths relative to
    /// the folder of the database ("boekhouding.db", "Documenten/..."), so a restore extracts it
    /// into that folder.
    /// </summary>
    private string BackupEntryName(string file) =>
        Path.GetRelativePath(Path.GetDirectoryName(_repository.DatabasePath)!, file).Replace('\\', '/');

    private void CreateBackup_Click(object sender, RoutedEventArgs e)
    {
        // The suggested file name carries today's date as yyyy-MM-dd.
        var path = AskSavePath($"BoekhoudenApp back-up {DateTime.Now:yyyy-MM-dd}.zip", "Zip-bestand (*.zip)|*.zip");
        if (path is null)
        {
            return;
        }

        var created = RunAction(BackupStatusText, () =>
        {
            var documents = Directory.GetFiles(_repository.DocumentStoragePath, "*", SearchOption.AllDirectories);
            // The using block closes the zip, which finishes writing it, before the audit entry
            // and the status text say the backup was made.
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                foreach (var file in documents.Prepend(_repository.DatabasePath))
                {
                    zip.CreateEntryFromFile(file, BackupEntryName(file));
                }
            }

            // This audit entry goes into the database after the database was zipped, so the backup
            // itself does not contain it.
            _repository.AddAuditLog("Back-up", "Gemaakt", "Back-up", null, $"Database en {documents.Length} bestanden uit de documentmap naar {path}.");
            BackupStatusText.Text = $"Back-up gemaakt: {path} (database en {documents.Length} bestanden uit de documentmap).";
        });
        if (created)
        {
            LoadData();
        }
    }

    private void RestoreBackup_Click(object sender, RoutedEventArgs e)
    {
        var path = AskOpenPath("Zip-bestand (*.zip)|*.zip");
        if (path is null || !Confirm("De huidige database en alle documenten worden vervangen door deze back-up. Doorgaan?"))
        {
            return;
        }

        var restored = RunAction(BackupStatusText, () =>
        {
            using (var zip = ZipFile.OpenRead(path))
            {
                // Only the database entry is checked; a zip without it is refused before anything
                // is deleted.
                if (zip.GetEntry(BackupEntryName(_repository.DatabasePath)) is null)
                {
                    throw new InvalidDataException("Dit bestand is geen back-up van BoekhoudenApp.");
                }

                // The document folder is deleted first so documents added since the backup do not
                // remain; extraction with overwrite on then replaces the database file and writes
                // the backed-up documents back.
                Directory.Delete(_repository.DocumentStoragePath, true);
                zip.ExtractToDirectory(Path.GetDirectoryName(_repository.DatabasePath)!, true);
            }

            _repository.Initialize();
        }, $"Back-up teruggezet uit {path}.");
        if (restored)
        {
            LoadData();
        }
    }
}

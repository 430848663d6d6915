/*
 * Builds the getting-started checklist and opens the place each step points to. FillSetupCheck
 * turns the company settings and the loaded debtors, invoices, bank mutations, documents and
 * backup state into six rows. It binds them to SetupGrid and writes the summary texts from how
 * many rows are "Klaar". The next-step button reads the first unfinished row back from the grid
 * and hands it to OpenSetupTarget, which either switches tab or opens Instellingen on one setting.
 * The three shortcut handlers start a new invoice, a bank import or a receipt and show the
 * matching tab.
 */
using System.Windows;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    /// <summary>
    /// One row per first step. The company step points at the first company setting still to fill
    /// in: "Bedrijf" while it holds the seeded "Voorbeeldbedrijf", then an empty "IBAN".
    /// </summary>
    private void FillSetupCheck()
    {
        var settings = SettingsDictionary();
        var company = settings.GetValueOrDefault("Bedrijf", string.Empty);
        // Example: Bedrijf "Acme" with an empty IBAN gives "IBAN". Bedrijf "Voorbeeldbedrijf"
        // gives "Bedrijf" whatever the IBAN holds. Both filled gives null, which marks the step
        // done.
        var companyKey = string.IsNullOrWhiteSpace(company) || company == "Voorbeeldbedrijf" ? "Bedrijf"
            : string.IsNullOrWhiteSpace(settings.GetValueOrDefault("IBAN", string.Empty)) ? "IBAN"
            : null;
        // When companyKey is null the action text reads "Vul '' in", but SetupRow replaces it for
        // a finished step, and the target key falls back to "Bedrijf".
        var rows = new List<SetupCheckRow>
        {
            SetupRow(companyKey is null, "Bedrijfsgegevens", "Bedrijfsnaam en IBAN staan in de instellingen.", $"Vul '{companyKey}' in bij Instellingen.", "Instelling", companyKey ?? "Bedrijf"),
            SetupRow(_debtors.Count > 0, "Debiteuren", "Er is minstens een debiteur.", "Voeg je eerste klant toe.", "Tab", "Debiteuren"),
            SetupRow(_invoices.Count > 0, "Facturen", "Er is een eerste factuur.", "Maak je eerste factuur.", "Tab", "Facturen"),
            SetupRow(_bankMutations.Count > 0, "Bank", "Er zijn bankmutaties ingelezen.", "Importeer een CSV-bestand van de bank.", "Tab", "Bankmutaties"),
            SetupRow(_documents.Any(document => document.LinkedType == "Uitgave"), "Bonnen", "Er is een bon aan een uitgave gekoppeld.", "Sla je eerste bon op bij een uitgave.", "Tab", "Documenten"),
            SetupRow(HasBackup(), "Back-up", "Er is een volledige back-up gemaakt.", "Maak een back-up.", "Tab", "Back-up")
        };

        var done = rows.Count(row => row.Status == "Klaar");
        var next = rows.FirstOrDefault(row => row.Status != "Klaar");
        SetupGrid.ItemsSource = rows;
        // Example: with debtors and a backup but nothing else, done is 2 and the summary says 4
        // steps remain.
        SetupSummaryText.Text = next is null ? "De administratie is klaar voor gebruik." : $"Nog {rows.Count - done} stap(pen) voordat de administratie klaar is.";
        SetupIntroText.Text = "Loop deze stappen door om te beginnen. Dubbelklik een stap om hem te openen.";
        SetupWizardProgressText.Text = $"{done} van {rows.Count} stappen klaar";
        SetupWizardNextText.Text = next is null ? "Alle stappen zijn klaar." : $"Volgende stap: {next.Action}";
    }

    /// <summary>
    /// The status strings "Klaar" and "Te doen" are what the counting and the next-step button
    /// compare against.
    /// </summary>
    private static SetupCheckRow SetupRow(bool done, string area, string check, string action, string targetType, string targetKey) =>
        new(done ? "Klaar" : "Te doen", area, check, done ? "Geen actie nodig." : action, targetType, targetKey);

    /// <summary>
    /// A "Tab" step opens the tab named by its key; an "Instelling" step opens the settings with that
    /// key selected.
    /// </summary>
    private void OpenSetupTarget(SetupCheckRow row)
    {
        if (row.TargetType != "Instelling")
        {
            SelectTabByHeader(row.TargetKey);
            return;
        }

        SettingsSearch.Text = string.Empty;
        SelectTabByHeader("Instellingen");
        SelectGridRow(SettingsGrid, (Setting item) => item.Key == row.TargetKey);
    }

    private void SetupNextStep_Click(object sender, RoutedEventArgs e)
    {
        // Takes the first unfinished row from the bound items, so it follows the last
        // FillSetupCheck; when every row is "Klaar" nothing opens.
        if (SetupGrid.Items.OfType<SetupCheckRow>().FirstOrDefault(row => row.Status != "Klaar") is { } row)
        {
            OpenSetupTarget(row);
        }
    }

    private void SetupFirstInvoice_Click(object sender, RoutedEventArgs e)
    {
        NewInvoice_Click(sender, e);
        SelectTabByHeader("Facturen");
    }

    private void SetupBankImport_Click(object sender, RoutedEventArgs e)
    {
        SelectTabByHeader("Bankmutaties");
        ImportBankCsv_Click(sender, e);
    }

    private void SetupFirstReceipt_Click(object sender, RoutedEventArgs e)
    {
        NewDocument_Click(sender, e);
        // Uitgave is chosen after the new document starts; it is the link type the Bonnen step
        // counts.
        DocumentLinkedType.SelectedItem = "Uitgave";
        SelectTabByHeader("Documenten");
    }
}

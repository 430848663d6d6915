/*
 * Fills the dashboard with money figures for the bookkeeping year and counts of open work. The
 * figures and the VAT grid come from repository queries for the year in the "Boekjaar" setting,
 * while the counts and the next action are read from lists and controls that LoadData has already
 * filled.
 */
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    /// <summary>
    /// Runs last in LoadData: the figures are of the "Boekjaar" setting's year, the counts come from
    /// the lists filled before it (control, payments, closing, setup, backup).
    /// </summary>
    private void FillDashboard()
    {
        // A missing setting passes an empty string to ParseYear.
        var year = ParseYear(SettingsDictionary().GetValueOrDefault("Boekjaar", string.Empty));
        var overview = _repository.GetYearOverview(year);
        var reminders = _repository.GetReminderSummary(DateTime.Today);
        // Only one log entry is requested; FirstOrDefault gives null when the log is empty.
        var lastLog = _repository.GetAuditLogs(1).FirstOrDefault();
        // Only rows of severity "Fout", "Waarschuwing" or "Actie" count; the first of them becomes
        // the next action below.
        var controlActions = _controlRows.Where(row => row.Severity is "Fout" or "Waarschuwing" or "Actie").ToList();

        DashboardTodayText.Text = $"Vandaag: {DateTime.Today.ToString("dddd dd-MM-yyyy", NlCulture)}";
        ResultText.Text = $"Resultaat {year}: {Money.Format(overview.ResultNet)}";
        OutstandingInvoicesText.Text = $"Openstaande facturen: {Money.Format(_repository.GetOutstandingInvoiceTotal())}";
        VatPayableText.Text = $"BTW te betalen {year}: {Money.Format(overview.VatPayable)}";
        IncomeNetText.Text = $"Omzet excl. BTW: {Money.Format(overview.IncomeNet)}";
        ExpenseNetText.Text = $"Kosten excl. BTW: {Money.Format(overview.ExpenseNet)}";
        ReminderInvoicesText.Text = $"Te herinneren facturen: {reminders.Count} ({Money.Format(reminders.Amount)})";
        DashboardVatGrid.ItemsSource = _repository.GetVatOverview(year).Select(VatRow.From).ToList();
        // Copies the backup tab's text, so it is only as current as that label.
        DashboardBackupText.Text = BackupLastText.Text;
        DashboardLastLogText.Text = lastLog is null
            ? "Nog geen logregels."
            : $"Laatste logregel: {lastLog.CreatedAt:dd-MM-yyyy HH:mm} {lastLog.Area} - {lastLog.Action}: {lastLog.Description}";
        // While any setup row is not "Klaar", the setup wizard's next step is shown; otherwise the
        // first control action, and with none a message that everything is up to date.
        DashboardNextActionText.Text = SetupGrid.Items.OfType<SetupCheckRow>().Any(row => row.Status != "Klaar")
            ? SetupWizardNextText.Text
            : controlActions.FirstOrDefault() is { } next
                ? $"Volgende actie: {next.SuggestedAction} ({next.Message})"
                : "Volgende actie: geen, alles is bijgewerkt.";
        DashboardControlActionsText.Text = $"{controlActions.Count} controlepunt(en)";
        DashboardPaymentActionsText.Text = $"{_paymentRows.Count} open betaling(en)";
        DashboardOpenBankText.Text = $"{_bankMutations.Count(mutation => mutation.Status == "Open")} open bankmutatie(s)";
        // Counts closing rows whose status is "Actie" or "Fout", read from the grid's items.
        DashboardClosingActionsText.Text = $"{ClosingGrid.Items.OfType<ClosingCheckRow>().Count(row => row.Status is "Actie" or "Fout")} afsluitactie(s)";
        DashboardMissingReceiptsText.Text = $"{ExpensesWithoutReceipt().Count()} uitgave(n) zonder bon";
    }
}

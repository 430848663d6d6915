/*
 * Builds two lists of findings, one for the Controle grid and one for the Opschonen grid, and sums
 * each up as counts per severity. FillControlCheck turns the chosen year and quarter into a date
 * range, and BuildQualityControlRows collects findings for that range. It draws on the loaded bank
 * mutations, expenses, incomes, documents and invoices, and on the repository's VAT checks,
 * journal totals and fiscal year status. FillCleanupCheck ignores periods and scans the whole
 * administration. Both lists share ExpensesWithoutReceipt and DocumentsWithoutFile. The control
 * rows stay in _controlRows after the grid is filled.
 */
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    /// <summary>
    /// The order here fixes the order of the summary counts, and any severity not in this list,
    /// such as "OK", is not counted. For example, severities Actie, Actie, Info give "0 Fout | 0
    /// Waarschuwing | 2 Actie | 1 Info".
    /// </summary>
    private static readonly string[] Severities = ["Fout", "Waarschuwing", "Actie", "Info"];

    /// <summary>
    /// The control rows of ControlYear/ControlQuarter; the dashboard counts them.
    /// </summary>
    private IReadOnlyList<ControlCheckRow> _controlRows = [];

    /// <summary>
    /// The control list of a period. A year still open after it ended and a missing backup are
    /// "Info", so the closing check does not count them as blockers: closing the year and the
    /// backup are its own last steps. Invoices to remind follow GetReminderSummary's rule: open (not
    /// Concept, Betaald or Vervallen), past the due date (or the invoice date without one) and not
    /// reminded in the last 14 days.
    /// </summary>
    private IReadOnlyList<ControlCheckRow> BuildQualityControlRows(int year, DateTime start, DateTime end)
    {
        // Both sides are cut to their date, so the range includes the whole end day whatever time
        // part the values carry.
        bool InRange(DateTime date) => date.Date >= start.Date && date.Date <= end.Date;
        var rows = new List<ControlCheckRow>();

        foreach (var mutation in _bankMutations.Where(mutation => mutation.Status == "Open" && InRange(mutation.Date)))
        {
            // The amount is credit minus debit, so money going out shows as negative.
            rows.Add(new ControlCheckRow("Actie", "Bank", $"{mutation.Date:dd-MM-yyyy} {mutation.Name}", "Bankmutatie is nog niet verwerkt.",
                Money.Format(mutation.Credit - mutation.Debit), "Bankmutatie", mutation.Id));
        }

        foreach (var expense in ExpensesWithoutReceipt().Where(expense => InRange(expense.InvoiceDate)))
        {
            rows.Add(new ControlCheckRow("Actie", "Uitgaven", $"{expense.InvoiceDate:dd-MM-yyyy} {expense.RelationName}", "Uitgave heeft geen gekoppelde bon.",
                Money.Format(expense.GrossAmount), "Uitgave", expense.Id));
        }

        foreach (var income in _incomes.Where(income => InRange(income.InvoiceDate)))
        {
            // The two checks are independent, so an income with neither number nor customer yields
            // two rows.
            if (string.IsNullOrWhiteSpace(income.InvoiceNumber))
            {
                rows.Add(new ControlCheckRow("Waarschuwing", "Inkomsten", $"{income.InvoiceDate:dd-MM-yyyy} {income.RelationName}", "Inkomst zonder factuurnummer.",
                    Money.Format(income.GrossAmount), "Inkomst", income.Id));
            }

            if (string.IsNullOrWhiteSpace(income.RelationName))
            {
                rows.Add(new ControlCheckRow("Waarschuwing", "Inkomsten", $"{income.InvoiceDate:dd-MM-yyyy} {income.InvoiceNumber}", "Inkomst zonder klant.",
                    Money.Format(income.GrossAmount), "Inkomst", income.Id));
            }
        }

        foreach (var document in DocumentsWithoutFile().Where(document => InRange(document.DocumentDate)))
        {
            rows.Add(new ControlCheckRow("Waarschuwing", "Documenten", document.Title, "Het bestand van dit document ontbreekt.", string.Empty, "Document", document.Id));
        }

        var today = DateTime.Today;
        // Worked example with today 20-05: the cutoff is 06-05, so an invoice due 01-05 and last
        // reminded on 06-05 is listed, but one reminded on 07-05 is not. An invoice due today is
        // not yet overdue.
        foreach (var invoice in _invoices.Where(invoice => InRange(invoice.InvoiceDate)
                     && invoice.Status is not ("Betaald" or "Vervallen" or "Concept")
                     && (invoice.DueDate ?? invoice.InvoiceDate).Date < today
                     && (invoice.LastReminderDate is null || invoice.LastReminderDate.Value.Date <= today.AddDays(-14))))
        {
            rows.Add(new ControlCheckRow("Actie", "Facturen", $"{invoice.InvoiceNumber} {invoice.RelationName}", "Betaaltermijn verstreken: factuur kan worden herinnerd.",
                Money.Format(invoice.GrossAmount), "Factuur", invoice.Id));
        }

        // An income without number or customer has its own row above, and an invoice is checked once
        // per line; each finding is listed once.
        for (var quarter = (start.Month + 2) / 3; quarter <= (end.Month + 2) / 3; quarter++)
        {
            // Months map to quarters as (month + 2) / 3, so a range from April to December runs
            // quarters 2 to 4. Distinct drops repeated checks by their default equality, and every
            // severity except "Fout" is shown as "Waarschuwing".
            foreach (var check in _repository.GetVatReturn(year, quarter).Checks.Distinct().Where(check => check.Severity != "OK"
                         && !(check.Source == "Inkomsten" && check.Message is "Verkoop zonder factuurnummer." or "Verkoop zonder klant.")))
            {
                // The transaction id only appears in the reference text. The row gets no TargetId,
                // so it points at the VAT screen rather than at a booking.
                rows.Add(new ControlCheckRow(check.Severity == "Fout" ? "Fout" : "Waarschuwing", "BTW",
                    check.TransactionId is null ? $"Kwartaal {quarter} {check.Source}" : $"Kwartaal {quarter} {check.Source} #{check.TransactionId}",
                    check.Message, string.Empty, "BTW"));
            }
        }

        var journalTotals = _repository.GetJournalTotals(year);
        // The journal is checked for the whole year, even when a single quarter is chosen.
        if (!journalTotals.IsBalanced)
        {
            rows.Add(new ControlCheckRow("Fout", "Journaal", $"Journaal {year}", "Debet en credit zijn niet gelijk.", Money.Format(journalTotals.Difference), "Journaal"));
        }

        // Only years before the current one are flagged, so the running year never shows here.
        if (year < today.Year && _repository.GetFiscalYearStatus(year) != "Afgesloten")
        {
            rows.Add(new ControlCheckRow("Info", "Boekjaar", $"Boekjaar {year}", "Het boekjaar is voorbij maar nog niet afgesloten.", string.Empty, "Boekjaar"));
        }

        if (!HasBackup())
        {
            rows.Add(new ControlCheckRow("Info", "Back-up", "Back-up", "Er is nog geen volledige back-up gemaakt.", string.Empty, "Back-up"));
        }

        return rows;
    }

    private void FillControlCheck()
    {
        var year = ParseYear(ControlYear.Text);
        // With nothing selected, the quarter falls back to 1.
        var quarter = ControlQuarter.SelectedItem as int? ?? 1;
        var (start, end, label) = ExportPeriodRange(year, PeriodNames[quarter]);
        // The rows are stored before binding, so the dashboard counts the same list the grid
        // shows.
        _controlRows = BuildQualityControlRows(year, start, end);
        ControlGrid.ItemsSource = _controlRows;
        ControlSummaryText.Text = $"Controle {year} {label}: {SeverityCounts(_controlRows.Select(row => row.Severity).ToList())}";
    }

    /// <summary>
    /// The cleanup list covers the whole administration. A ledger account counts as unused as
    /// GetLedgerUsageCount counts it: no income or expense on it, so accounts that only the
    /// automatic journal books on (bank, debtors, VAT) are listed too.
    /// </summary>
    private void FillCleanupCheck()
    {
        var rows = new List<CleanupCheckRow>();
        rows.AddRange(DocumentsWithoutFile().Select(document => new CleanupCheckRow(
            "Waarschuwing", "Documenten", document.Title, "Bestand ontbreekt.", "Document verwijderen of opnieuw opslaan", "Document", document.Id)));
        // This tests the expense's number field only; whether a document is linked is the next
        // check.
        rows.AddRange(_expenses.Where(expense => string.IsNullOrWhiteSpace(expense.InvoiceNumber)).Select(expense => new CleanupCheckRow(
            "Waarschuwing", "Uitgaven", $"{expense.InvoiceDate:dd-MM-yyyy} {expense.RelationName}", "Uitgave zonder bonnummer.", "Bonnummer invullen", "Uitgave", expense.Id)));
        rows.AddRange(ExpensesWithoutReceipt().Select(expense => new CleanupCheckRow(
            "Actie", "Uitgaven", $"{expense.InvoiceDate:dd-MM-yyyy} {expense.RelationName}", "Uitgave zonder gekoppelde bon.", "Bon koppelen", "Uitgave", expense.Id)));
        // Only concepts dated before today count, so a concept made today is not listed.
        rows.AddRange(_invoices.Where(invoice => invoice.Status == "Concept" && invoice.InvoiceDate.Date < DateTime.Today).Select(invoice => new CleanupCheckRow(
            "Actie", "Facturen", $"{invoice.InvoiceNumber} {invoice.RelationName}", "Conceptfactuur is nog niet verzonden.", "Als verzonden markeren", "Factuur", invoice.Id)));
        rows.AddRange(_bankMutations.Where(mutation => mutation.Status == "Open").Select(mutation => new CleanupCheckRow(
            "Actie", "Bank", $"{mutation.Date:dd-MM-yyyy} {mutation.Name}", "Bankmutatie is nog niet verwerkt.", "Als verwerkt markeren", "Bankmutatie", mutation.Id)));
        // The set holds every ledger number used by any income or expense, of any year.
        var usedLedgers = _incomes.Concat(_expenses).Select(transaction => transaction.LedgerNumber).ToHashSet();
        // An account is listed when its number is not in that set. Bookings made only by the
        // journal do not count as use.
        rows.AddRange(_repository.GetLedgerAccounts(true).Where(account => !usedLedgers.Contains(account.Number)).Select(account => new CleanupCheckRow(
            "Info", "Grootboek", account.DisplayName, "Actieve rekening zonder boekingen.", "Inactief maken of verwijderen", "Grootboek", account.Number)));
        // A relation missing either its address or its e-mail is listed once. Its type picks the
        // area label and the target type.
        rows.AddRange(_debtors.Concat(_creditors)
            .Where(relation => string.IsNullOrWhiteSpace(relation.Address) || string.IsNullOrWhiteSpace(relation.Email))
            .Select(relation => new CleanupCheckRow(
                "Waarschuwing", relation.Type == RelationType.Debtor ? "Debiteuren" : "Crediteuren", relation.DisplayName,
                "Adres of e-mailadres ontbreekt.", "Gegevens aanvullen", relation.Type.ToDbValue(), relation.Id)));
        CleanupGrid.ItemsSource = rows;
        CleanupSummaryText.Text = $"Opschonen: {SeverityCounts(rows.Select(row => row.Status).ToList())}";
    }

    /// <summary>
    /// Matching is exact and case-sensitive, and each severity is counted with a separate pass over
    /// the list.
    /// </summary>
    private static string SeverityCounts(IReadOnlyList<string> severities) =>
        string.Join(" | ", Severities.Select(severity => $"{severities.Count(value => value == severity)} {severity}"));

    /// <summary>
    /// An expense lacks a receipt when no document has LinkedType "Uitgave" and its id. This scans
    /// every document for each expense.
    /// </summary>
    private IEnumerable<BookTransaction> ExpensesWithoutReceipt() =>
        _expenses.Where(expense => !_documents.Any(document => document.LinkedType == "Uitgave" && document.LinkedId == expense.Id));

    /// <summary>
    /// File.Exists also returns false for an empty path, or one the process cannot read, so such
    /// documents are listed too.
    /// </summary>
    private IEnumerable<BookDocument> DocumentsWithoutFile() => _documents.Where(document => !File.Exists(document.StoredPath));

    /// <summary>
    /// Looks in the latest 1000 log entries, as the closing check does; FillBackupInfo read them
    /// earlier in LoadData.
    /// </summary>
    private bool HasBackup() => _lastBackup is not null;
}

/*
 * Builds the year-end closing checklist and routes selections in the control, closing and cleanup
 * grids to the matching tab or to a repository action. FillClosingCheck reads the in-memory row
 * lists (_bankRows, _expenseRows, _invoiceRows, _documents) and the repository, and adds one
 * ClosingCheckRow per check with status OK, Info, Actie or Fout. The Open methods only navigate:
 * they clear the target tab's search text, switch tab and select the row whose key equals
 * TargetId. The Run methods make a change through _repository and then call LoadData. When no
 * specific action applies, they fall back to the matching Open method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Checks are added in a fixed order, and the last row's blocker count depends on the rows
        /// added before it. Each row carries a TargetType and an optional TargetId, which
        /// ClosingGrid_MouseDoubleClick uses for navigation.
        /// </summary>
        private void FillClosingCheck()
        {
            var year = ParseYear(ClosingYear.Text);
            // With nothing selected the period counts as the whole year, which also turns on the
            // year-closing row further down.
            var period = ClosingPeriod.SelectedItem?.ToString() ?? "Hele jaar";
            // The returned label is reused in the export check, where it must appear in the audit
            // log description.
            var (startDate, endDate, label) = ExportPeriodRange(year, period);
            var rows = new List<ClosingCheckRow>();

            // Only mutations with status "Open" inside the period count. They are sorted by date
            // so the earliest one becomes the double-click target.
            var openBankMutations = _bankRows
                .Where(row => IsInPeriod(row.Date, startDate, endDate))
                .Where(row => row.Status == "Open")
                .OrderBy(row => row.Date)
                .ToList();
            rows.Add(new ClosingCheckRow(
                openBankMutations.Count == 0 ? "OK" : "Actie",
                "Bank",
                "Alle bankmutaties zijn verwerkt.",
                openBankMutations.Count == 0 ? "Geen open bankmutaties." : $"{openBankMutations.Count} open bankmutaties.",
                openBankMutations.Count == 0 ? "Geen actie nodig." : "Verwerk of koppel open bankmutaties.",
                "Bankmutatie",
                openBankMutations.FirstOrDefault()?.Id));

            // An expense counts as missing a receipt when no document has LinkedType "Uitgave" and
            // a LinkedId equal to the expense Id. Each expense scans the whole document list.
            var expensesWithoutReceipt = _expenseRows
                .Where(row => IsInPeriod(row.InvoiceDate, startDate, endDate))
                .Where(row => !_documents.Any(document => document.LinkedType == "Uitgave" && document.LinkedId == row.Id))
                .OrderBy(row => row.InvoiceDate)
                .ToList();
            rows.Add(new ClosingCheckRow(
                expensesWithoutReceipt.Count == 0 ? "OK" : "Actie",
                "Bonnen",
                "Alle uitgaven hebben een gekoppelde bon.",
                expensesWithoutReceipt.Count == 0 ? "Alle bonnen aanwezig." : $"{expensesWithoutReceipt.Count} uitgaven zonder bon.",
                expensesWithoutReceipt.Count == 0 ? "Geen actie nodig." : "Koppel ontbrekende bonnen.",
                "Uitgave",
                expensesWithoutReceipt.FirstOrDefault()?.Id));

            // Loads the VAT return of each quarter that ExportVatQuarters yields for the period.
            // Every check whose Severity is not "OK" is kept, paired with its quarter so the first
            // one can be used as the target.
            var vatChecks = ExportVatQuarters(period)
                .SelectMany(quarter => _repository.GetVatReturn(year, quarter).Checks.Where(check => check.Severity != "OK").Select(check => (quarter, check)))
                .ToList();
            // On an empty list FirstOrDefault returns the default tuple, whose quarter is 0, and
            // that is mapped to a null target. Otherwise the first quarter with an issue becomes
            // TargetId, and the closing double-click uses it to preselect the VAT quarter.
            rows.Add(new ClosingCheckRow(
                vatChecks.Count == 0 ? "OK" : "Actie",
                "BTW",
                "BTW-controles zijn opgelost.",
                vatChecks.Count == 0 ? "Geen BTW-aandachtspunten." : $"{vatChecks.Count} BTW-controles vragen aandacht.",
                vatChecks.Count == 0 ? "Geen actie nodig." : "Controleer de BTW-aangifte.",
                "BTW",
                vatChecks.FirstOrDefault().quarter == 0 ? null : vatChecks.FirstOrDefault().quarter));

            // Journal totals are taken for the whole year whatever period is chosen. An imbalance
            // is a "Fout" with no target id.
            var journalTotals = _repository.GetJournalTotals(year);
            rows.Add(new ClosingCheckRow(
                journalTotals.IsBalanced ? "OK" : "Fout",
                "Journaal",
                "Journaal is in balans.",
                journalTotals.IsBalanced ? "Debet en credit zijn gelijk." : $"Verschil: {Money.Format(journalTotals.Difference)}.",
                journalTotals.IsBalanced ? "Geen actie nodig." : "Controleer het journaal.",
                "Journaal"));

            // Concept invoices only give "Info", so they never count as a blocker for closing the
            // year.
            var draftInvoices = _invoiceRows
                .Where(row => row.Status == "Concept" && IsInPeriod(row.InvoiceDate, startDate, endDate))
                .OrderBy(row => row.InvoiceDate)
                .ToList();
            rows.Add(new ClosingCheckRow(
                draftInvoices.Count == 0 ? "OK" : "Info",
                "Facturen",
                "Conceptfacturen zijn gecontroleerd.",
                draftInvoices.Count == 0 ? "Geen conceptfacturen in deze periode." : $"{draftInvoices.Count} conceptfacturen in deze periode.",
                draftInvoices.Count == 0 ? "Geen actie nodig." : "Controleer of concepten verzonden of verwijderd moeten worden.",
                "Factuur",
                draftInvoices.FirstOrDefault()?.Id));

            // Warnings are kept together with errors and actions. The row becomes "Fout" if any
            // issue is an error and "Actie" otherwise, so a warning alone yields "Actie". The
            // fallback target type "Controle" has no case in the closing double-click, so such a
            // row does not navigate.
            var qualityIssues = BuildQualityControlRows(year, startDate, endDate)
                .Where(row => row.Severity is "Fout" or "Waarschuwing" or "Actie")
                .ToList();
            rows.Add(new ClosingCheckRow(
                qualityIssues.Count == 0 ? "OK" : qualityIssues.Any(row => row.Severity == "Fout") ? "Fout" : "Actie",
                "Controle",
                "Boekhoudkundige controles zijn opgelost.",
                qualityIssues.Count == 0 ? "Geen extra aandachtspunten." : $"{qualityIssues.Count} extra controlepunt(en).",
                qualityIssues.Count == 0 ? "Geen actie nodig." : "Open het controlescherm en los de punten op.",
                qualityIssues.FirstOrDefault()?.TargetType ?? "Controle",
                qualityIssues.FirstOrDefault()?.TargetId));

            // The audit log is fetched once with argument 1000 and shared by the export, back-up
            // and log checks.
            var logs = _repository.GetAuditLogs(1000);
            // An export counts only if its description contains the year, a space and the period
            // label, compared case-insensitively. An export made for a different period or year
            // does not satisfy this period.
            var hasExport = logs.Any(row => row.Area == "Export" && row.Action == "Pakket gemaakt" && row.Description.Contains($"{year} {label}", StringComparison.OrdinalIgnoreCase));
            rows.Add(new ClosingCheckRow(
                hasExport ? "OK" : "Actie",
                "Export",
                "Exportpakket is gemaakt.",
                hasExport ? "Exportpakket gevonden in logboek." : "Nog geen exportpakket voor deze periode gevonden.",
                hasExport ? "Geen actie nodig." : "Maak het exportpakket voor deze periode.",
                "Exportpakket"));

            // The back-up check is not tied to the year or the period. Any "Gemaakt" back-up entry
            // among the fetched logs counts.
            var hasBackup = logs.Any(row => row.Area == "Back-up" && row.Action == "Gemaakt");
            rows.Add(new ClosingCheckRow(
                hasBackup ? "OK" : "Actie",
                "Back-up",
                "Volledige back-up is gemaakt.",
                hasBackup ? "Back-up gevonden in logboek." : "Nog geen volledige back-up gevonden.",
                hasBackup ? "Geen actie nodig." : "Maak een volledige back-up.",
                "Back-up"));

            // An empty log only yields "Info", so it never blocks and never adds to the action
            // count.
            rows.Add(new ClosingCheckRow(
                logs.Count > 0 ? "OK" : "Info",
                "Logboek",
                "Logboek is beschikbaar.",
                logs.Count > 0 ? $"{logs.Count} logregels beschikbaar." : "Nog geen logregels.",
                "Bekijk het logboek indien nodig.",
                "Logboek"));

            // The year-closing row appears only when the whole year is checked.
            if (period == "Hele jaar")
            {
                var status = _repository.GetFiscalYearStatus(year);
                // Blockers are rows with status "Actie" or "Fout", excluding the Export and
                // Back-up steps; the pattern binds as (Actie or Fout) AND (not Export and not
                // Back-up). This row is not yet in the list, so it is not counted. Example: bank
                // "Actie", export "Actie", journal "OK" gives a blockerCount of 1.
                var blockerCount = rows.Count(row => row.Status is "Actie" or "Fout" && row.Step is not "Export" and not "Back-up");
                // An already closed year is "OK". Otherwise the row is "Info" when there are no
                // blockers and "Actie" when there are.
                rows.Add(new ClosingCheckRow(
                    status == "Afgesloten" ? "OK" : blockerCount == 0 ? "Info" : "Actie",
                    "Jaarafsluiting",
                    "Boekjaar kan worden afgesloten.",
                    status == "Afgesloten" ? "Boekjaar is al afgesloten." : blockerCount == 0 ? "Er zijn geen inhoudelijke blokkades." : $"{blockerCount} blokkades eerst oplossen.",
                    status == "Afgesloten" ? "Geen actie nodig." : "Sluit het boekjaar na export en back-up.",
                    "Boekjaar"));
            }

            // Info rows do not stop the "Klaar voor afsluiting" summary. Example: one Fout, two
            // Actie and one Info gives "1 fouten | 2 acties | 1 info".
            ClosingGrid.ItemsSource = rows;
            var errorCount = rows.Count(row => row.Status == "Fout");
            var actionCount = rows.Count(row => row.Status == "Actie");
            var infoCount = rows.Count(row => row.Status == "Info");
            ClosingSummaryText.Text = errorCount == 0 && actionCount == 0
                ? $"Klaar voor afsluiting | {infoCount} info"
                : $"{errorCount} fouten | {actionCount} acties | {infoCount} info";
        }

        /// <summary>
        /// Double-clicking a control row does the same as the open button.
        /// </summary>
        private void ControlGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenSelectedControlAction();
        }

        private void OpenControlAction_Click(object sender, RoutedEventArgs e)
        {
            OpenSelectedControlAction();
        }

        /// <summary>
        /// The run button applies the row's action where one exists and otherwise navigates.
        /// </summary>
        private void RunControlAction_Click(object sender, RoutedEventArgs e)
        {
            RunSelectedControlAction();
        }

        /// <summary>
        /// Returns silently when nothing, or a row of another type, is selected. Unknown target
        /// types do nothing.
        /// </summary>
        private void OpenSelectedControlAction()
        {
            if (ControlGrid.SelectedItem is not ControlCheckRow row)
            {
                return;
            }

            switch (row.TargetType)
            {
                case "Bankmutatie":
                    BankSearch.Text = string.Empty;
                    SelectTabByHeader("Bankmutaties");
                    SelectGridRow(BankGrid, (BankRow item) => item.Id == row.TargetId);
                    break;
                case "Uitgave":
                    ExpenseSearch.Text = string.Empty;
                    SelectTabByHeader("Uitgaven");
                    SelectGridRow(ExpenseGrid, (TransactionRow item) => item.Id == row.TargetId);
                    break;
                case "Inkomst":
                    IncomeSearch.Text = string.Empty;
                    SelectTabByHeader("Inkomsten");
                    SelectGridRow(IncomeGrid, (TransactionRow item) => item.Id == row.TargetId);
                    break;
                case "Factuur":
                    InvoiceSearch.Text = string.Empty;
                    SelectTabByHeader("Facturen");
                    SelectGridRow(InvoiceGrid, (InvoiceRow item) => item.Id == row.TargetId);
                    break;
                case "Document":
                    DocumentSearch.Text = string.Empty;
                    SelectTabByHeader("Documenten");
                    SelectGridRow(DocumentGrid, (DocumentRow item) => item.Id == row.TargetId);
                    break;
                // Copies the control screen's year and quarter to the VAT tab before LoadData
                // runs, so the reload uses them, and then shows the tab.
                case "BTW":
                    VatYear.Text = ControlYear.Text;
                    VatQuarter.SelectedItem = ControlQuarter.SelectedItem;
                    LoadData();
                    SelectTabByHeader("BTW");
                    break;
                case "Journaal":
                    JournalYear.Text = ControlYear.Text;
                    LoadData();
                    SelectTabByHeader("Journaal");
                    break;
                case "Boekjaar":
                    FiscalYear.Text = ControlYear.Text;
                    LoadData();
                    SelectTabByHeader("Jaarafsluiting");
                    break;
                case "Back-up":
                    SelectTabByHeader("Back-up");
                    break;
            }
        }

        /// <summary>
        /// Each case that completes an action returns. A case without an int TargetId, or one whose
        /// condition fails, breaks out and reaches the navigation fallback at the end.
        /// </summary>
        private void RunSelectedControlAction()
        {
            if (ControlGrid.SelectedItem is not ControlCheckRow row)
            {
                return;
            }

            switch (row.TargetType)
            {
                case "Bankmutatie":
                    // Declining the confirmation returns without navigating.
                    if (row.TargetId is int bankId)
                    {
                        if (MessageBox.Show("Deze bankmutatie als verwerkt markeren?", "Bankmutatie verwerken", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            return;
                        }

                        _repository.MarkBankMutationProcessed(bankId);
                        LoadData();
                        return;
                    }

                    break;
                case "Factuur":
                    // Only rows whose message mentions "herinnerd" are marked as reminded, dated
                    // today and without confirmation. Other invoice rows just navigate.
                    if (row.TargetId is int invoiceId && row.Message.Contains("herinnerd", StringComparison.OrdinalIgnoreCase))
                    {
                        _repository.MarkInvoiceReminded(invoiceId, DateTime.Today);
                        LoadData();
                        return;
                    }

                    break;
                case "Uitgave":
                    if (row.TargetId is int expenseId)
                    {
                        // Hands the expense id to PrepareDocumentForLink instead of navigating to
                        // the expense.
                        PrepareDocumentForLink("Uitgave", expenseId);
                        return;
                    }

                    break;
                case "Document":
                    if (row.TargetId is int documentId)
                    {
                        DocumentSearch.Text = string.Empty;
                        SelectTabByHeader("Documenten");
                        SelectGridRow(DocumentGrid, (DocumentRow item) => item.Id == documentId);
                        return;
                    }

                    break;
            }

            // Reached for target types with no run action, such as "BTW", "Journaal" or
            // "Boekjaar", and for rows without an id.
            OpenSelectedControlAction();
        }

        /// <summary>
        /// Mirrors OpenSelectedControlAction for closing rows, but takes the year from ClosingYear
        /// and adds the "Exportpakket" and "Logboek" targets.
        /// </summary>
        private void ClosingGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ClosingGrid.SelectedItem is not ClosingCheckRow row)
            {
                return;
            }

            switch (row.TargetType)
            {
                case "Bankmutatie":
                    BankSearch.Text = string.Empty;
                    SelectTabByHeader("Bankmutaties");
                    SelectGridRow(BankGrid, (BankRow item) => item.Id == row.TargetId);
                    break;
                case "Uitgave":
                    ExpenseSearch.Text = string.Empty;
                    SelectTabByHeader("Uitgaven");
                    SelectGridRow(ExpenseGrid, (TransactionRow item) => item.Id == row.TargetId);
                    break;
                case "Inkomst":
                    IncomeSearch.Text = string.Empty;
                    SelectTabByHeader("Inkomsten");
                    SelectGridRow(IncomeGrid, (TransactionRow item) => item.Id == row.TargetId);
                    break;
                case "Factuur":
                    InvoiceSearch.Text = string.Empty;
                    SelectTabByHeader("Facturen");
                    SelectGridRow(InvoiceGrid, (InvoiceRow item) => item.Id == row.TargetId);
                    break;
                case "Document":
                    DocumentSearch.Text = string.Empty;
                    SelectTabByHeader("Documenten");
                    SelectGridRow(DocumentGrid, (DocumentRow item) => item.Id == row.TargetId);
                    break;
                case "BTW":
                    VatYear.Text = ClosingYear.Text;
                    // For VAT rows the TargetId is the first quarter with open checks, set in
                    // FillClosingCheck. Without it the quarter selection stays unchanged.
                    if (row.TargetId.HasValue)
                    {
                        VatQuarter.SelectedItem = row.TargetId.Value;
                    }

                    LoadData();
                    SelectTabByHeader("BTW");
                    break;
                case "Journaal":
                    JournalYear.Text = ClosingYear.Text;
                    LoadData();
                    SelectTabByHeader("Journaal");
                    break;
                // Carries the closing year and period over to the export tab so the package is
                // made for the period being checked, which the export check then finds by label.
                case "Exportpakket":
                    ExportYear.Text = ClosingYear.Text;
                    ExportPeriod.SelectedItem = ClosingPeriod.SelectedItem;
                    SelectTabByHeader("Exportpakket");
                    break;
                case "Back-up":
                    SelectTabByHeader("Back-up");
                    break;
                case "Logboek":
                    SelectTabByHeader("Logboek");
                    break;
                case "Boekjaar":
                    FiscalYear.Text = ClosingYear.Text;
                    LoadData();
                    SelectTabByHeader("Jaarafsluiting");
                    break;
            }
        }

        /// <summary>
        /// Double-clicking a cleanup row does the same as the open button.
        /// </summary>
        private void CleanupGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenSelectedCleanupAction();
        }

        private void OpenCleanupAction_Click(object sender, RoutedEventArgs e)
        {
            OpenSelectedCleanupAction();
        }

        /// <summary>
        /// The run button applies the cleanup action where one exists and otherwise navigates.
        /// </summary>
        private void RunCleanupAction_Click(object sender, RoutedEventArgs e)
        {
            RunSelectedCleanupAction();
        }

        /// <summary>
        /// Debtor and creditor targets switch tab without clearing a search field.
        /// </summary>
        private void OpenSelectedCleanupAction()
        {
            if (CleanupGrid.SelectedItem is not CleanupCheckRow row)
            {
                return;
            }

            switch (row.TargetType)
            {
                case "Document":
                    DocumentSearch.Text = string.Empty;
                    SelectTabByHeader("Documenten");
                    SelectGridRow(DocumentGrid, (DocumentRow item) => item.Id == row.TargetId);
                    break;
                case "Factuur":
                    InvoiceSearch.Text = string.Empty;
                    SelectTabByHeader("Facturen");
                    SelectGridRow(InvoiceGrid, (InvoiceRow item) => item.Id == row.TargetId);
                    break;
                case "Inkomst":
                    IncomeSearch.Text = string.Empty;
                    SelectTabByHeader("Inkomsten");
                    SelectGridRow(IncomeGrid, (TransactionRow item) => item.Id == row.TargetId);
                    break;
                case "Uitgave":
                    ExpenseSearch.Text = string.Empty;
                    SelectTabByHeader("Uitgaven");
                    SelectGridRow(ExpenseGrid, (TransactionRow item) => item.Id == row.TargetId);
                    break;
                case "Bankmutatie":
                    BankSearch.Text = string.Empty;
                    SelectTabByHeader("Bankmutaties");
                    SelectGridRow(BankGrid, (BankRow item) => item.Id == row.TargetId);
                    break;
                case "Debiteur":
                    SelectTabByHeader("Debiteuren");
                    SelectGridRow(DebtorGrid, (RelationRow item) => item.Id == row.TargetId);
                    break;
                case "Crediteur":
                    SelectTabByHeader("Crediteuren");
                    SelectGridRow(CreditorGrid, (RelationRow item) => item.Id == row.TargetId);
                    break;
                case "Grootboek":
                    LedgerSearch.Text = string.Empty;
                    SelectTabByHeader("Grootboek");
                    // Ledger rows are matched on the account Number rather than an Id, so for
                    // these rows TargetId holds the account number.
                    SelectGridRow(LedgerGrid, (BoekhoudenApp.Core.LedgerAccount item) => item.Number == row.TargetId);
                    break;
            }
        }

        /// <summary>
        /// As in RunSelectedControlAction, completed actions return and anything else falls through
        /// to OpenSelectedCleanupAction at the end.
        /// </summary>
        private void RunSelectedCleanupAction()
        {
            if (CleanupGrid.SelectedItem is not CleanupCheckRow row)
            {
                return;
            }

            switch (row.TargetType)
            {
                case "Document":
                    if (row.TargetId is int documentId)
                    {
                        // Deletion asks for confirmation with a warning icon, and declining leaves
                        // everything as it was.
                        if (MessageBox.Show("Dit document uit de administratie verwijderen?", "Document verwijderen", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                        {
                            return;
                        }

                        _repository.DeleteDocument(documentId);
                        LoadData();
                        return;
                    }

                    break;
                case "Uitgave":
                    // When the check text mentions "bonnummer", the expense is selected and focus
                    // moves to the invoice number field for editing. Other expense rows go to
                    // document linking.
                    if (row.TargetId is int expenseId && row.Check.Contains("bonnummer", StringComparison.OrdinalIgnoreCase))
                    {
                        ExpenseSearch.Text = string.Empty;
                        SelectTabByHeader("Uitgaven");
                        SelectGridRow(ExpenseGrid, (TransactionRow item) => item.Id == expenseId);
                        ExpenseInvoiceNumber.Focus();
                        return;
                    }

                    if (row.TargetId is int expenseToLinkId)
                    {
                        PrepareDocumentForLink("Uitgave", expenseToLinkId);
                        return;
                    }

                    break;
                case "Factuur":
                    // Only checks mentioning "Conceptfactuur" offer to mark the invoice as sent.
                    if (row.TargetId is int invoiceId && row.Check.Contains("Conceptfactuur", StringComparison.OrdinalIgnoreCase))
                    {
                        if (MessageBox.Show("Deze conceptfactuur als verzonden markeren?", "Factuur verzenden", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            // Unlike the other confirmations, declining here still opens the
                            // invoice.
                            OpenSelectedCleanupAction();
                            return;
                        }

                        _repository.MarkInvoiceSent(invoiceId);
                        LoadData();
                        return;
                    }

                    break;
                case "Bankmutatie":
                    if (row.TargetId is int bankId)
                    {
                        if (MessageBox.Show("Deze bankmutatie als verwerkt markeren?", "Bankmutatie verwerken", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            return;
                        }

                        _repository.MarkBankMutationProcessed(bankId);
                        LoadData();
                        return;
                    }

                    break;
                case "Grootboek":
                    if (row.TargetId is int accountNumber)
                    {
                        // Whether the account is deleted or deactivated is decided by
                        // DeleteOrDeactivateLedgerAccount, which this method does not inspect.
                        if (MessageBox.Show("Deze grootboekrekening inactief maken of verwijderen als hij ongebruikt is?", "Grootboek opschonen", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            return;
                        }

                        _repository.DeleteOrDeactivateLedgerAccount(accountNumber);
                        LoadData();
                        return;
                    }

                    break;
            }

            OpenSelectedCleanupAction();
        }

        /// <summary>
        /// Payment rows delegate to OpenSelectedPaymentSource.
        /// </summary>
        private void PaymentsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenSelectedPaymentSource();
        }

        /// <summary>
        /// Only a selected SetupCheckRow is passed on to OpenSetupTarget. Any other selection is
        /// ignored.
        /// </summary>
        private void SetupGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SetupGrid.SelectedItem is not SetupCheckRow row)
            {
                return;
            }

            OpenSetupTarget(row);
        }
    }
}

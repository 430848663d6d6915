/*
 * Builds the main window and keeps every tab in step with the repository. The constructor opens
 * the database file under local application data, fills the fixed choices, loads the data and
 * resets the invoice, time and ledger forms. LoadData is the central refresh: it rebuilds the
 * journal and reloads the cached record lists the other partial files read. It then rebinds the
 * grids, calls each Fill method and reapplies the search boxes. The rest are shared helpers: year
 * and amount parsing, period ranges, RunAction for error reporting, confirmation and file dialogs.
 */
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BoekhoudenApp.Core;
using Microsoft.Win32;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    /// <summary>
    /// Amounts typed, parsed and handed to the PDF exporters all use this Dutch culture, with comma
    /// decimals and dot thousands.
    /// </summary>
    private static readonly CultureInfo NlCulture = CultureInfo.GetCultureInfo("nl-NL");

    /// <summary>
    /// The periods of ClosingPeriod and ExportPeriod: the whole year, the four quarters, then the
    /// twelve months. ExportPeriodRange and ExportVatQuarters read them by position.
    /// </summary>
    private static readonly string[] PeriodNames =
    [
        "Hele jaar", "Kwartaal 1", "Kwartaal 2", "Kwartaal 3", "Kwartaal 4",
        "Januari", "Februari", "Maart", "April", "Mei", "Juni",
        "Juli", "Augustus", "September", "Oktober", "November", "December"
    ];

    /// <summary>
    /// "Geen" is stored for a document without a link.
    /// </summary>
    private static readonly string[] DocumentLinkTypes = ["Geen", "Uitgave", "Inkomst", "Factuur", "Bankmutatie"];

    private static readonly string[] DocumentFilters =
        ["Alle documenten", "Uitgave", "Inkomst", "Factuur", "Bankmutatie", "Niet gekoppeld", "Bestand ontbreekt"];

    private readonly BookkeepingRepository _repository;
    /// <summary>
    /// The row lists are what the grids show; the record lists below are kept alongside so handlers
    /// can find the full record by id, as InvoiceGrid_SelectionChanged does with _invoices.
    /// </summary>
    private List<BankRow> _bankRows = [];
    private List<TransactionRow> _incomeRows = [];
    private List<TransactionRow> _expenseRows = [];
    private List<InvoiceRow> _invoiceRows = [];
    private IReadOnlyList<BookDocument> _documents = [];
    private IReadOnlyList<BankMutation> _bankMutations = [];
    private IReadOnlyList<BookTransaction> _incomes = [];
    private IReadOnlyList<BookTransaction> _expenses = [];
    private IReadOnlyList<Invoice> _invoices = [];
    private IReadOnlyList<TimeEntry> _timeEntries = [];
    private IReadOnlyList<BusinessRelation> _debtors = [];
    private IReadOnlyList<BusinessRelation> _creditors = [];

    /// <summary>
    /// The newest "Back-up / Gemaakt" entry among the latest 1000 log entries, read once per LoadData.
    /// </summary>
    private AuditLogEntry? _lastBackup;

    public MainWindow()
    {
        InitializeComponent();
        // The database lives under LocalApplicationData in a BoekhoudenApp folder, as
        // boekhouding.db.
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BoekhoudenApp");
        _repository = new BookkeepingRepository(Path.Combine(folder, "boekhouding.db"));
        // Initialize runs before any read, because FillComboBoxes already reads settings from the
        // repository.
        _repository.Initialize();
        DatabasePathText.Text = $"Database: {_repository.DatabasePath}";
        // The combo boxes are filled before LoadData, since FillVat reads the quarter choice and
        // the Fill methods read the year boxes set here.
        FillComboBoxes();
        LoadData();
        // The new-invoice form runs after LoadData, because InvoiceTermsFor looks the typed
        // relation up in _debtors and NextInvoiceNumber reads settings.
        NewInvoice_Click(this, new RoutedEventArgs());
        NewTimeEntry_Click(this, new RoutedEventArgs());
        ShowLedgerForm(null);
    }

    /// <summary>
    /// Fills the fixed choices once; the year boxes start at the "Boekjaar" setting.
    /// </summary>
    private void FillComboBoxes()
    {
        // The current quarter from the month: August gives (8 - 1) / 3 + 1 = 3.
        var quarter = (DateTime.Today.Month - 1) / 3 + 1;
        foreach (var box in new[] { VatQuarter, ControlQuarter })
        {
            // The items are ints, so SelectedItem as int? in FillVat and SelectedVatReturn finds
            // them.
            box.ItemsSource = new[] { 1, 2, 3, 4 };
            box.SelectedItem = quarter;
        }

        foreach (var box in new[] { ClosingPeriod, ExportPeriod })
        {
            box.ItemsSource = PeriodNames;
            box.SelectedIndex = 0;
        }

        foreach (var box in new[] { IncomeVatRate, ExpenseVatRate, InvoiceVatRate })
        {
            // The rates are decimals, so the invoice code's SelectedItem as decimal? matches them.
            // Index 0 preselects 21.
            box.ItemsSource = new[] { 21m, 9m, 0m };
            box.SelectedIndex = 0;
        }

        foreach (var box in new[] { IncomeRelation, ExpenseRelation, InvoiceRelation, TimeRelation })
        {
            // Editable boxes let a relation be typed that is not yet in the list; FillLookups
            // keeps such text.
            box.IsEditable = true;
        }

        foreach (var box in new[] { IncomeLedger, ExpenseLedger, OpeningBalanceLedger })
        {
            box.DisplayMemberPath = nameof(LedgerAccount.DisplayName);
        }

        VatRegime.ItemsSource = new[] { "Normaal", "KOR", "Vrijgesteld" };
        InvoiceStatus.ItemsSource = new[] { "Concept", "Verzonden", "Herinnerd", "Betaald", "Vervallen" };
        InvoiceStatus.SelectedIndex = 0;
        DocumentLinkedType.ItemsSource = DocumentLinkTypes;
        DocumentLinkedType.SelectedIndex = 0;
        DocumentFilter.ItemsSource = DocumentFilters;
        DocumentFilter.SelectedIndex = 0;

        // A missing or non-year "Boekjaar" setting falls back to the current year through
        // ParseYear. The text is written without culture grouping, so 2024 stays "2024".
        var year = ParseYear(SettingsDictionary().GetValueOrDefault("Boekjaar", string.Empty)).ToString(CultureInfo.InvariantCulture);
        foreach (var box in new[] { VatYear, ControlYear, ClosingYear, ReportYear, ExportYear, YearOverviewYear, JournalYear, FiscalYear })
        {
            box.Text = year;
        }
    }

    /// <summary>
    /// Reloads every tab from the repository. The automatic journal is rebuilt first, because the
    /// reports, the year figures and the closing check read it; an error there is shown, not thrown.
    /// </summary>
    private void LoadData()
    {
        try
        {
            // The journal is rebuilt before the lists are read. A failure is caught here, so the
            // rest of the reload still runs and the error shows on the journal tab.
            _repository.RebuildAutomaticJournal();
            JournalResultText.Text = $"Journaal bijgewerkt om {DateTime.Now:HH:mm:ss}.";
        }
        catch (Exception ex)
        {
            JournalResultText.Text = $"Journaal niet opgebouwd: {ex.Message}";
        }

        _incomes = _repository.GetTransactions(TransactionType.Income);
        _expenses = _repository.GetTransactions(TransactionType.Expense);
        _invoices = _repository.GetInvoices();
        _bankMutations = _repository.GetBankMutations();
        _timeEntries = _repository.GetTimeEntries();
        _debtors = _repository.GetRelations(RelationType.Debtor);
        _creditors = _repository.GetRelations(RelationType.Creditor);
        _documents = _repository.GetDocuments();
        // The row lists are rebuilt from the freshly read records, so grids and record lists
        // always come from the same load.
        _incomeRows = _incomes.Select(TransactionRow.From).ToList();
        _expenseRows = _expenses.Select(TransactionRow.From).ToList();
        _invoiceRows = _invoices.Select(InvoiceRow.From).ToList();
        _bankRows = _bankMutations.Select(BankRow.From).ToList();

        IncomeGrid.ItemsSource = _incomeRows;
        ExpenseGrid.ItemsSource = _expenseRows;
        InvoiceGrid.ItemsSource = _invoiceRows;
        BankGrid.ItemsSource = _bankRows;
        TimeGrid.ItemsSource = _timeEntries.Select(TimeEntryRow.From).ToList();
        // The relation rows take the invoices and expenses, so each relation row can show figures
        // taken from them.
        DebtorGrid.ItemsSource = _debtors.Select(relation => RelationRow.FromDebtor(relation, _invoices)).ToList();
        CreditorGrid.ItemsSource = _creditors.Select(relation => RelationRow.FromCreditor(relation, _expenses)).ToList();
        LedgerGrid.ItemsSource = _repository.GetLedgerAccounts();
        SettingsGrid.ItemsSource = _repository.GetSettings();

        // Open hours are the billable entries not yet invoiced. With "0.##", 7.5 hours shows as
        // "7,5" and 8 as "8".
        var openHours = _timeEntries.Where(entry => entry.IsBillable && !entry.IsInvoiced).ToList();
        TimeSummaryText.Text = $"Open factureerbare uren: {openHours.Sum(entry => entry.Hours).ToString("0.##", NlCulture)} | {Money.Format(openHours.Sum(entry => entry.Amount))}";
        BankBalanceText.Text = $"Banksaldo: {Money.Format(_repository.GetBankBalance())}";
        DocumentStorageText.Text = $"Documentmap: {_repository.DocumentStoragePath}";

        FillLookups();
        FillAuditLog();
        FillJournal();
        FillYearOverview();
        FillVat();
        FillReports();
        FillFiscalYear();
        FillBackupInfo();
        FillDocumentGrid();
        FillPayments();
        FillExportPackageInfo();
        FillControlCheck();
        FillCleanupCheck();
        FillClosingCheck();
        FillSetupCheck();
        FillDashboard();
        // Each grid got a new ItemsSource above, whose default view has no filter yet, so every
        // search box is applied again to keep the typed filters in force.
        foreach (var (box, grid) in SearchBoxes())
        {
            ApplySearch(box, grid);
        }
    }

    /// <summary>
    /// The relation and ledger choices of the forms follow the relations and accounts; typed text
    /// in an editable box is kept.
    /// </summary>
    private void FillLookups()
    {
        var debtorNames = _debtors.Select(relation => relation.DisplayName).ToList();
        foreach (var box in new[] { IncomeRelation, InvoiceRelation, TimeRelation })
        {
            // The text is saved and put back around the new ItemsSource, so a typed relation
            // survives the reload.
            var text = box.Text;
            box.ItemsSource = debtorNames;
            box.Text = text;
        }

        var creditorText = ExpenseRelation.Text;
        ExpenseRelation.ItemsSource = _creditors.Select(relation => relation.DisplayName).ToList();
        ExpenseRelation.Text = creditorText;

        var accounts = _repository.GetLedgerAccounts(true);
        foreach (var box in new[] { IncomeLedger, ExpenseLedger, OpeningBalanceLedger })
        {
            // The new account list holds new objects, so the earlier choice is found again by
            // number. When it is gone the selection is cleared.
            var number = (box.SelectedItem as LedgerAccount)?.Number;
            box.ItemsSource = accounts;
            box.SelectedItem = accounts.FirstOrDefault(account => account.Number == number);
        }
    }

    private void FillAuditLog()
    {
        var logs = _repository.GetAuditLogs();
        AuditLogGrid.ItemsSource = logs.Select(AuditLogRow.From).ToList();
        AuditLogSummaryText.Text = $"{logs.Count} logregels (nieuwste eerst, hoogstens 500).";
    }

    private void FillJournal()
    {
        var year = ParseYear(JournalYear.Text);
        JournalGrid.ItemsSource = _repository.GetJournalRows(year).Select(JournalRowView.From).ToList();
        var totals = _repository.GetJournalTotals(year);
        // The status line shows both totals and, when they differ, the difference instead of "in
        // balans".
        JournalStatusText.Text = $"Journaal {year}: debet {Money.Format(totals.Debit)} | credit {Money.Format(totals.Credit)} | "
            + (totals.IsBalanced ? "in balans" : $"niet in balans, verschil {Money.Format(totals.Difference)}");
    }

    private void FillYearOverview()
    {
        var overview = _repository.GetYearOverview(ParseYear(YearOverviewYear.Text));
        YearIncomeNet.Text = $"Omzet excl. BTW: {Money.Format(overview.IncomeNet)}";
        YearIncomeVat.Text = $"BTW omzet: {Money.Format(overview.IncomeVat)}";
        YearIncomeGross.Text = $"Omzet incl. BTW: {Money.Format(overview.IncomeGross)}";
        YearExpenseNet.Text = $"Kosten excl. BTW: {Money.Format(overview.ExpenseNet)}";
        YearExpenseVat.Text = $"BTW kosten: {Money.Format(overview.ExpenseVat)}";
        YearExpenseGross.Text = $"Kosten incl. BTW: {Money.Format(overview.ExpenseGross)}";
        YearResultNet.Text = $"Resultaat: {Money.Format(overview.ResultNet)}";
        YearVatPayable.Text = $"BTW te betalen: {Money.Format(overview.VatPayable)}";
    }

    private void FillVat()
    {
        var year = ParseYear(VatYear.Text);
        var quarter = VatQuarter.SelectedItem as int? ?? 1;
        var regime = SettingsDictionary().GetValueOrDefault("BTW-regime", "Normaal");
        var vatReturn = _repository.GetVatReturn(year, quarter);
        VatRegime.SelectedItem = regime;
        VatGrid.ItemsSource = vatReturn.Lines.Select(VatReturnLineRow.From).ToList();
        VatDetailGrid.ItemsSource = vatReturn.Details.Select(VatReturnDetailRow.From).ToList();
        VatChecksGrid.ItemsSource = vatReturn.Checks;
        VatRubric1aText.Text = RubricText(vatReturn, "1a");
        VatRubric1bText.Text = RubricText(vatReturn, "1b");
        VatRubric5bText.Text = RubricText(vatReturn, "5b");
        VatRubric5eText.Text = RubricText(vatReturn, "5e");
        // Every check whose severity is not "OK" counts as a point of attention.
        var checkCount = vatReturn.Checks.Count(check => check.Severity != "OK");
        VatSummaryText.Text = $"BTW-aangifte {year} kwartaal {quarter} | regime {regime} | {checkCount} aandachtspunt(en)";
    }

    private static string RubricText(VatReturn vatReturn, string code)
    {
        // First expects every requested code (1a, 1b, 5b, 5e) to be among the return's lines.
        var line = vatReturn.Lines.First(row => row.Code == code);
        // A rubric with a turnover shows turnover and VAT; one without shows only the VAT amount.
        return line.Turnover.HasValue
            ? $"{line.Code} {line.Description}: omzet {Money.Format(line.Turnover.Value)}, BTW {Money.Format(line.VatAmount)}"
            : $"{line.Code} {line.Description}: {Money.Format(line.VatAmount)}";
    }

    private void FillReports()
    {
        var year = ParseYear(ReportYear.Text);
        var profitLoss = _repository.GetProfitLossReport(year);
        var aging = _repository.GetDebtorAgingReport(DateTime.Today);
        ProfitLossGrid.ItemsSource = profitLoss.Select(ProfitLossReportRowView.From).ToList();
        BalanceReportGrid.ItemsSource = _repository.GetBalanceReport(year).Select(BalanceReportRowView.From).ToList();
        DebtorAgingGrid.ItemsSource = aging.Select(DebtorAgingReportRowView.From).ToList();
        // The result is revenue minus costs from the profit and loss rows: 50.000 revenue and
        // 12.000 costs give 38.000.
        var revenue = profitLoss.Where(row => row.Category == "Omzet").Sum(row => row.Amount);
        var costs = profitLoss.Where(row => row.Category == "Kosten").Sum(row => row.Amount);
        ReportSummaryText.Text = $"Rapportages {year} uit het journaal";
        ReportResultText.Text = $"Resultaat: {Money.Format(revenue - costs)}";
        ReportRevenueText.Text = $"Omzet: {Money.Format(revenue)}";
        ReportCostsText.Text = $"Kosten: {Money.Format(costs)}";
        // Open debtors sum all four aging buckets over every invoice row, due or not.
        ReportOpenDebtorsText.Text = $"Open debiteuren: {Money.Format(aging.Sum(row => row.NotDue + row.Days1To30 + row.Days31To60 + row.Days61Plus))}";
    }

    private void FillFiscalYear()
    {
        var year = ParseYear(FiscalYear.Text);
        FiscalYearStatusText.Text = $"Boekjaar {year}: {_repository.GetFiscalYearStatus(year)}";
        OpeningBalanceGrid.ItemsSource = _repository.GetOpeningBalances(year).Select(OpeningBalanceRowView.From).ToList();
    }

    private void FillBackupInfo()
    {
        BackupDatabasePath.Text = _repository.DatabasePath;
        BackupDocumentPath.Text = _repository.DocumentStoragePath;
        // Only the fetched 1000 entries are searched, so a backup logged before them reports as no
        // backup made.
        _lastBackup = _repository.GetAuditLogs(1000).FirstOrDefault(row => row.Area == "Back-up" && row.Action == "Gemaakt");
        BackupLastText.Text = _lastBackup is null
            ? "Nog geen back-up gemaakt."
            : $"Laatste back-up: {_lastBackup.CreatedAt:dd-MM-yyyy HH:mm} ({_lastBackup.Description})";
    }

    private void Refresh_Click(object sender, RoutedEventArgs e)
    {
        LoadData();
    }

    private void RebuildJournal_Click(object sender, RoutedEventArgs e)
    {
        // LoadData rebuilds the journal and reports the outcome in JournalResultText.
        LoadData();
    }

    private void SaveVatRegime_Click(object sender, RoutedEventArgs e)
    {
        // No success message is given, since LoadData refreshes VatSummaryText, which also shows
        // the regime.
        if (VatRegime.SelectedItem is string regime && RunAction(VatSummaryText, () => _repository.SaveSetting(new Setting("BTW-regime", regime))))
        {
            LoadData();
        }
    }

    private void MenuNavigate_Click(object sender, RoutedEventArgs e)
    {
        // A menu item's header text must equal a tab header for the navigation to land.
        SelectTabByHeader((string)((MenuItem)sender).Header);
    }

    private void DashboardNavigate_Click(object sender, RoutedEventArgs e)
    {
        // A dashboard button names its tab in Tag instead of its header.
        SelectTabByHeader((string)((Button)sender).Tag);
    }

    private void About_Click(object sender, RoutedEventArgs e)
    {
        // Without a "Versie" setting the dialog shows "1.0".
        var version = SettingsDictionary().GetValueOrDefault("Versie", "1.0");
        MessageBox.Show(
            $"BoekhoudenApp {version}\nBoekhouding voor de eenmanszaak.\n\nDatabase: {_repository.DatabasePath}",
            "Over BoekhoudenApp",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }

    /// <summary>
    /// Each search box and the grid it narrows.
    /// </summary>
    private (TextBox Box, DataGrid Grid)[] SearchBoxes() =>
    [
        (IncomeSearch, IncomeGrid), (InvoiceSearch, InvoiceGrid), (TimeSearch, TimeGrid), (ExpenseSearch, ExpenseGrid),
        (BankSearch, BankGrid), (DocumentSearch, DocumentGrid), (DebtorSearch, DebtorGrid), (CreditorSearch, CreditorGrid),
        (AuditLogSearch, AuditLogGrid), (JournalSearch, JournalGrid), (LedgerSearch, LedgerGrid), (SettingsSearch, SettingsGrid)
    ];

    private void SearchTextChanged(object sender, TextChangedEventArgs e)
    {
        // Only the pair whose box raised the event is filtered again.
        foreach (var (box, grid) in SearchBoxes().Where(pair => pair.Box == sender))
        {
            ApplySearch(box, grid);
        }
    }

    /// <summary>
    /// Keeps the rows in which any shown value contains the search text, ignoring case.
    /// </summary>
    private static void ApplySearch(TextBox box, DataGrid grid)
    {
        // A grid without items yet has nothing to filter.
        if (grid.ItemsSource is not IEnumerable rows)
        {
            return;
        }

        var text = box.Text.Trim();
        // A blank search removes the filter. Otherwise every public property of the row is read by
        // reflection and compared as text, so "jan" keeps a row with "Jansen" or "januari".
        CollectionViewSource.GetDefaultView(rows).Filter = text.Length == 0
            ? null
            : item => item.GetType().GetProperties()
                .Any(property => property.GetValue(item)?.ToString()?.Contains(text, StringComparison.OrdinalIgnoreCase) == true);
    }

    private void SelectTabByHeader(string header)
    {
        // When no header matches, the tab selection becomes null.
        MainTabs.SelectedItem = MainTabs.Items.OfType<TabItem>().FirstOrDefault(tab => (string)tab.Header == header);
    }

    private static void SelectGridRow<T>(DataGrid grid, Func<T, bool> predicate)
    {
        // OfType skips items of another type, such as the grid's placeholder row. No match clears
        // the selection, and only a found row is scrolled into view.
        var row = grid.Items.OfType<T>().FirstOrDefault(predicate);
        grid.SelectedItem = row;
        if (row is not null)
        {
            grid.ScrollIntoView(row);
        }
    }

    /// <summary>
    /// Text that is not a year gives the current year.
    /// </summary>
    private static int ParseYear(string text) =>
        int.TryParse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var year) && year is >= 1900 and <= 9999
            ? year
            : DateTime.Today.Year;

    /// <summary>
    /// The first and last day of a period of PeriodNames; the label is the period's name, so the
    /// export log reads e.g. "2024 Hele jaar". An unknown period covers the whole year.
    /// </summary>
    private static (DateTime startDate, DateTime endDate, string label) ExportPeriodRange(int year, string period)
    {
        // IndexOf gives -1 for an unknown name and 0 for "Hele jaar", both handled by the last
        // arm.
        var index = Array.IndexOf(PeriodNames, period);
        // Quarters start at month index * 3 - 2: "Kwartaal 2" (index 2) runs 1 April to 30 June.
        // Months start at index - 4: "Maart" (index 7) runs 1 to 31 March.
        return index switch
        {
            >= 1 and <= 4 => (new DateTime(year, index * 3 - 2, 1), new DateTime(year, index * 3 - 2, 1).AddMonths(3).AddDays(-1), period),
            >= 5 => (new DateTime(year, index - 4, 1), new DateTime(year, index - 4, 1).AddMonths(1).AddDays(-1), period),
            _ => (new DateTime(year, 1, 1), new DateTime(year, 12, 31), PeriodNames[0])
        };
    }

    /// <summary>
    /// The VAT quarters a period touches: all four for the whole year, else the one it lies in.
    /// </summary>
    private static IReadOnlyList<int> ExportVatQuarters(string period)
    {
        // Months map to (index - 5) / 3 + 1: "Januari" (5) gives quarter 1 and "Mei" (9) gives (9
        // - 5) / 3 + 1 = 2.
        var index = Array.IndexOf(PeriodNames, period);
        return index switch
        {
            >= 1 and <= 4 => [index],
            >= 5 => [(index - 5) / 3 + 1],
            _ => [1, 2, 3, 4]
        };
    }

    /// <summary>
    /// Reads a row date shown as dd-MM-yyyy; an empty or other text is in no period.
    /// </summary>
    private static bool IsInPeriod(string date, DateTime startDate, DateTime endDate) =>
        DateTime.TryParseExact(date, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var value)
        && value >= startDate.Date
        && value <= endDate.Date;

    /// <summary>
    /// Runs a repository action for a tab. An error is shown in the tab's result text and never
    /// thrown on; on success the optional message is shown there.
    /// </summary>
    private static bool RunAction(TextBlock resultText, Action action, string? success = null)
    {
        // Every exception from the action is caught, so the callers only branch on the returned
        // flag.
        try
        {
            action();
            if (success is not null)
            {
                resultText.Text = success;
            }

            return true;
        }
        catch (Exception ex)
        {
            // Only the exception's message is shown; the previous text of the result line is
            // replaced.
            resultText.Text = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Only a Yes answer returns true.
    /// </summary>
    private static bool Confirm(string question) =>
        MessageBox.Show(question, "Bevestigen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

    /// <summary>
    /// Reads an amount as nl-NL does; a dot counts as the decimal sign too, as InvoiceLineEditRow reads it.
    /// </summary>
    private static bool TryParseAmount(string text, out decimal amount) =>
        decimal.TryParse(text.Trim().Replace(".", ","), NumberStyles.Number, NlCulture, out amount);

    /// <summary>
    /// The dictionary is rebuilt from the repository on each call, so it sees settings saved since
    /// the last reload. ToDictionary expects the setting keys to be unique.
    /// </summary>
    private Dictionary<string, string> SettingsDictionary() =>
        _repository.GetSettings().ToDictionary(setting => setting.Key, setting => setting.Value);

    /// <summary>
    /// The debtor is matched by display name to the invoice's relation text. The first match wins,
    /// and no match gives null.
    /// </summary>
    private BusinessRelation? DebtorFor(Invoice invoice) =>
        _debtors.FirstOrDefault(relation => relation.DisplayName == invoice.RelationName);

    /// <summary>
    /// The lines are read from the repository at export time, not from the form's unsaved lines.
    /// </summary>
    private void WriteInvoicePdf(Invoice invoice, string path) =>
        InvoicePdfExporter.Export(path, invoice, _repository.GetInvoiceLines(invoice.Id), DebtorFor(invoice), SettingsDictionary(), NlCulture);

    private void WriteInvoiceUbl(Invoice invoice, string path) =>
        InvoiceUblExporter.Export(path, invoice, _repository.GetInvoiceLines(invoice.Id), DebtorFor(invoice), SettingsDictionary());

    /// <summary>
    /// Asks where to save; null when the user cancels.
    /// </summary>
    private static string? AskSavePath(string fileName, string filter)
    {
        var dialog = new SaveFileDialog { FileName = fileName, Filter = filter };
        // ShowDialog returns a nullable bool; only true counts as a chosen path.
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    /// <summary>
    /// Asks which file to open; null when the user cancels.
    /// </summary>
    private static string? AskOpenPath(string filter)
    {
        var dialog = new OpenFileDialog { Filter = filter };
        // As with saving, only a confirmed dialog yields a path.
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }
}

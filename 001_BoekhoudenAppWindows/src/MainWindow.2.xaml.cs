using System.Windows;
using System.Windows.Controls;

namespace BoekhoudenApp.Windows;

public partial class MainWindow : Window
{
    /// <summary>
    /// Docked at the top under the menu, above the scrolling tab area, so it stays in view when the
    /// tabs scroll.
    /// </summary>
    internal TextBlock DatabasePathText = new();
    /// <summary>
    /// Wraps the whole TabControl, so a tab's height is not limited by the window; the page scrolls
    /// instead of the tab.
    /// </summary>
    internal ScrollViewer MainContentScroll = new();
    /// <summary>
    /// Filled only by AddSection; its item order follows the call order in InitializeComponent.
    /// </summary>
    internal TabControl MainTabs = new();

    /// <summary>
    /// The dashboard controls are passed to AddSection mixed with action buttons. Their argument
    /// order is the order shown on screen.
    /// </summary>
    internal TextBlock DashboardTodayText = new();
    internal TextBlock ResultText = new();
    internal TextBlock OutstandingInvoicesText = new();
    internal TextBlock VatPayableText = new();
    internal TextBlock IncomeNetText = new();
    internal TextBlock ExpenseNetText = new();
    internal TextBlock ReminderInvoicesText = new();
    internal DataGrid DashboardVatGrid = new();
    internal TextBlock DashboardBackupText = new();
    internal TextBlock DashboardLastLogText = new();
    internal TextBlock DashboardNextActionText = new();
    internal TextBlock DashboardControlActionsText = new();
    internal TextBlock DashboardPaymentActionsText = new();
    internal TextBlock DashboardOpenBankText = new();
    internal TextBlock DashboardClosingActionsText = new();
    internal TextBlock DashboardMissingReceiptsText = new();

    /// <summary>
    /// The setup controls show in argument order in the setup tab, after the summary text and its
    /// refresh button.
    /// </summary>
    internal TextBlock SetupSummaryText = new();
    internal TextBlock SetupIntroText = new();
    internal TextBlock SetupWizardProgressText = new();
    internal TextBlock SetupWizardNextText = new();
    internal DataGrid SetupGrid = new();

    internal TextBlock IncomeFormTitle = new();
    internal DatePicker IncomeInvoiceDate = new();
    internal DatePicker IncomePaymentDate = new();
    internal TextBox IncomeInvoiceNumber = new();
    internal ComboBox IncomeRelation = new();
    internal TextBox IncomeDescription = new();
    internal ComboBox IncomeLedger = new();
    internal ComboBox IncomeVatRate = new();
    internal TextBox IncomeGross = new();
    internal TextBox IncomeStatement = new();
    internal Button IncomeSaveButton = new();
    internal TextBlock IncomeResultText = new();
    internal TextBox IncomeSearch = new();
    internal DataGrid IncomeGrid = new();

    internal TextBlock InvoiceFormTitle = new();
    internal TextBox InvoiceNumber = new();
    internal DatePicker InvoiceDate = new();
    internal DatePicker InvoiceDueDate = new();
    internal DatePicker InvoicePaidDate = new();
    internal ComboBox InvoiceRelation = new();
    internal TextBox InvoiceDescription = new();
    internal ComboBox InvoiceStatus = new();
    internal ComboBox InvoiceVatRate = new();
    internal TextBox InvoiceNet = new();
    internal TextBox InvoiceVat = new();
    internal TextBox InvoiceGross = new();
    internal Button InvoiceSaveButton = new();
    internal TextBlock InvoiceResultText = new();
    internal TextBox InvoiceSearch = new();
    internal DataGrid InvoiceGrid = new();
    /// <summary>
    /// Editing a cell here raises InvoiceLineGrid_CellEditEnding, which fires before the edit is
    /// committed to the row.
    /// </summary>
    internal DataGrid InvoiceLineGrid = new();

    internal TextBlock PaymentsStatusText = new();
    internal TextBlock PaymentsReceivableText = new();
    internal TextBlock PaymentsOverdueText = new();
    internal TextBlock PaymentsPayableText = new();
    internal TextBlock PaymentsOpenBankText = new();
    internal DataGrid PaymentsGrid = new();

    internal TextBlock TimeSummaryText = new();
    internal TextBlock TimeFormTitle = new();
    internal DatePicker TimeDate = new();
    internal TextBox TimeProject = new();
    internal ComboBox TimeRelation = new();
    internal TextBox TimeDescription = new();
    internal TextBox TimeHours = new();
    internal TextBox TimeHourlyRate = new();
    internal CheckBox TimeIsBillable = new();
    internal CheckBox TimeIsInvoiced = new();
    internal Button TimeSaveButton = new();
    internal TextBlock TimeResultText = new();
    internal TextBox TimeSearch = new();
    internal DataGrid TimeGrid = new();

    internal TextBlock ExpenseFormTitle = new();
    internal DatePicker ExpenseInvoiceDate = new();
    internal DatePicker ExpensePaymentDate = new();
    internal TextBox ExpenseInvoiceNumber = new();
    internal ComboBox ExpenseRelation = new();
    internal TextBox ExpenseDescription = new();
    internal ComboBox ExpenseLedger = new();
    internal ComboBox ExpenseVatRate = new();
    internal TextBox ExpenseGross = new();
    internal TextBox ExpenseStatement = new();
    internal Button ExpenseSaveButton = new();
    internal TextBlock ExpenseResultText = new();
    internal TextBox ExpenseSearch = new();
    internal DataGrid ExpenseGrid = new();

    internal TextBlock BankBalanceText = new();
    internal TextBlock BankFormTitle = new();
    internal DatePicker BankDate = new();
    internal TextBox BankCode = new();
    internal TextBox BankCounterAccount = new();
    internal TextBox BankName = new();
    internal TextBox BankDescription = new();
    internal TextBox BankIban = new();
    internal TextBox BankDebit = new();
    internal TextBox BankCredit = new();
    internal Button BankSaveButton = new();
    internal TextBlock BankImportStatusText = new();
    internal TextBlock BankResultText = new();
    internal TextBox BankSearch = new();
    internal DataGrid BankGrid = new();
    internal DataGrid BankSuggestionGrid = new();

    /// <summary>
    /// Kept in a field, unlike the other tabs, which are created inline and cannot be reached
    /// through a field afterwards.
    /// </summary>
    internal TabItem DocumentsTab = new();
    internal TextBlock DocumentStorageText = new();
    internal TextBlock DocumentFormTitle = new();
    internal TextBlock DocumentStatusText = new();
    internal DatePicker DocumentDate = new();
    internal TextBox DocumentTitle = new();
    internal ComboBox DocumentLinkedType = new();
    internal TextBox DocumentLinkedId = new();
    internal TextBox DocumentFilePath = new();
    internal TextBox DocumentNotes = new();
    internal Button DocumentSaveButton = new();
    internal TextBlock DocumentResultText = new();
    /// <summary>
    /// Its SelectionChanged has its own handler, separate from the shared SearchTextChanged used by
    /// DocumentSearch.
    /// </summary>
    internal ComboBox DocumentFilter = new();
    internal TextBox DocumentSearch = new();
    internal DataGrid DocumentGrid = new();

    internal TextBlock DebtorFormTitle = new();
    internal TextBox DebtorCompany = new();
    internal TextBox DebtorFirstName = new();
    internal TextBox DebtorLastName = new();
    internal TextBox DebtorAddress = new();
    internal TextBox DebtorPostalCode = new();
    internal TextBox DebtorCity = new();
    internal TextBox DebtorCountry = new();
    internal TextBox DebtorPhone = new();
    internal TextBox DebtorEmail = new();
    internal TextBox DebtorVatNumber = new();
    internal TextBox DebtorChamberOfCommerce = new();
    internal TextBox DebtorPaymentTermDays = new();
    internal TextBox DebtorDefaultVatRate = new();
    internal TextBox DebtorIban = new();
    internal Button DebtorSaveButton = new();
    internal TextBlock DebtorResultText = new();
    internal TextBox DebtorSearch = new();
    internal DataGrid DebtorGrid = new();

    internal TextBlock CreditorFormTitle = new();
    internal TextBox CreditorCompany = new();
    internal TextBox CreditorFirstName = new();
    internal TextBox CreditorLastName = new();
    internal TextBox CreditorAddress = new();
    internal TextBox CreditorPostalCode = new();
    internal TextBox CreditorCity = new();
    internal TextBox CreditorCountry = new();
    internal TextBox CreditorPhone = new();
    internal TextBox CreditorEmail = new();
    internal TextBox CreditorVatNumber = new();
    internal TextBox CreditorChamberOfCommerce = new();
    internal TextBox CreditorPaymentTermDays = new();
    internal TextBox CreditorDefaultVatRate = new();
    internal TextBox CreditorIban = new();
    internal Button CreditorSaveButton = new();
    internal TextBlock CreditorResultText = new();
    internal TextBox CreditorSearch = new();
    internal DataGrid CreditorGrid = new();

    /// <summary>
    /// The VAT controls are added after the four VAT buttons, so the year and quarter inputs show
    /// below those buttons.
    /// </summary>
    internal TextBlock VatSummaryText = new();
    internal TextBox VatYear = new();
    internal ComboBox VatQuarter = new();
    internal ComboBox VatRegime = new();
    internal TextBlock VatRubric1aText = new();
    internal TextBlock VatRubric1bText = new();
    internal TextBlock VatRubric5bText = new();
    internal TextBlock VatRubric5eText = new();
    internal DataGrid VatGrid = new();
    internal DataGrid VatDetailGrid = new();
    internal DataGrid VatChecksGrid = new();

    internal TextBlock ControlSummaryText = new();
    internal TextBox ControlYear = new();
    internal ComboBox ControlQuarter = new();
    internal DataGrid ControlGrid = new();

    internal TextBlock CleanupSummaryText = new();
    internal DataGrid CleanupGrid = new();

    internal TextBlock ClosingSummaryText = new();
    internal TextBox ClosingYear = new();
    internal ComboBox ClosingPeriod = new();
    internal DataGrid ClosingGrid = new();

    internal TextBlock AuditLogSummaryText = new();
    internal TextBlock AuditLogResultText = new();
    internal TextBox AuditLogSearch = new();
    internal DataGrid AuditLogGrid = new();

    internal TextBlock ReportSummaryText = new();
    internal TextBox ReportYear = new();
    internal TextBlock ReportResultText = new();
    internal TextBlock ReportRevenueText = new();
    internal TextBlock ReportCostsText = new();
    internal TextBlock ReportOpenDebtorsText = new();
    internal DataGrid ProfitLossGrid = new();
    internal DataGrid BalanceReportGrid = new();
    internal DataGrid DebtorAgingGrid = new();

    internal TextBlock ExportPackageStatusText = new();
    internal TextBox ExportYear = new();
    internal ComboBox ExportPeriod = new();
    internal TextBlock ExportPackageInfoText = new();

    internal TextBox YearOverviewYear = new();
    internal TextBlock YearIncomeNet = new();
    internal TextBlock YearIncomeVat = new();
    internal TextBlock YearIncomeGross = new();
    internal TextBlock YearExpenseNet = new();
    internal TextBlock YearExpenseVat = new();
    internal TextBlock YearExpenseGross = new();
    internal TextBlock YearResultNet = new();
    internal TextBlock YearVatPayable = new();

    internal TextBlock JournalStatusText = new();
    internal TextBox JournalYear = new();
    internal TextBlock JournalResultText = new();
    internal TextBox JournalSearch = new();
    internal DataGrid JournalGrid = new();

    internal TextBlock LedgerUsageText = new();
    internal TextBlock LedgerFormTitle = new();
    internal TextBox LedgerNumber = new();
    internal TextBox LedgerAccountType = new();
    internal TextBox LedgerName = new();
    internal TextBox LedgerVatCode = new();
    internal TextBox LedgerGblCode = new();
    internal TextBox LedgerSoleProprietorCode = new();
    internal CheckBox LedgerIsActive = new();
    internal Button LedgerSaveButton = new();
    internal TextBlock LedgerResultText = new();
    internal TextBox LedgerSearch = new();
    internal DataGrid LedgerGrid = new();

    internal TextBlock FiscalYearStatusText = new();
    internal TextBox FiscalYear = new();
    /// <summary>
    /// Opening balances and private transactions share this tab with the fiscal year close and
    /// reopen buttons, in argument order.
    /// </summary>
    internal ComboBox OpeningBalanceLedger = new();
    internal TextBox OpeningBalanceAmount = new();
    internal DatePicker PrivateTransactionDate = new();
    internal TextBox PrivateTransactionAmount = new();
    internal TextBox PrivateTransactionDescription = new();
    internal TextBlock OpeningBalanceResultText = new();
    internal DataGrid OpeningBalanceGrid = new();

    internal TextBlock BackupStatusText = new();
    /// <summary>
    /// This path and the document path are shown on the backup tab above the backup and restore
    /// buttons.
    /// </summary>
    internal TextBox BackupDatabasePath = new();
    internal TextBox BackupDocumentPath = new();
    internal TextBlock BackupLastText = new();

    internal TextBlock SettingFormTitle = new();
    internal TextBox SettingKey = new();
    internal TextBox SettingValue = new();
    internal Button SettingSaveButton = new();
    internal TextBlock SettingsResultText = new();
    internal TextBox SettingsSearch = new();
    internal DataGrid SettingsGrid = new();

    /// <summary>
    /// Builds the whole window in code, so every field above must already hold its control; the
    /// inline initialisers guarantee that before this runs. The order of the AddSection calls fixes
    /// the tab order: the dashboard is tab 0 and the settings tab is last, 23 tabs in all. The menu
    /// gets 27 items: 17 navigation items, the refresh item at position 17, 8 more navigation
    /// items, then About. Inserting a tab or menu item shifts every later position, so any code
    /// that picks a tab or menu item by index must move with it. Many search boxes share
    /// SearchTextChanged and many buttons share DashboardNavigate_Click or Refresh_Click, so those
    /// handlers can only tell their sources apart through the sender.
    /// </summary>
    public void InitializeComponent()
    {
        var menu = new Menu();
        for (var index = 0; index < 17; index++)
            menu.Items.Add(NavigationItem(MenuNavigate_Click));
        menu.Items.Add(NavigationItem(Refresh_Click));
        for (var index = 0; index < 8; index++)
            menu.Items.Add(NavigationItem(MenuNavigate_Click));
        menu.Items.Add(NavigationItem(About_Click));

        SetupGrid.MouseDoubleClick += SetupGrid_MouseDoubleClick;

        IncomeSaveButton.Click += AddIncome_Click;
        IncomeSearch.TextChanged += SearchTextChanged;
        IncomeGrid.SelectionChanged += IncomeGrid_SelectionChanged;

        InvoiceSaveButton.Click += SaveInvoice_Click;
        InvoiceSearch.TextChanged += SearchTextChanged;
        InvoiceGrid.SelectionChanged += InvoiceGrid_SelectionChanged;
        InvoiceLineGrid.CellEditEnding += InvoiceLineGrid_CellEditEnding;

        PaymentsGrid.MouseDoubleClick += PaymentsGrid_MouseDoubleClick;

        TimeSaveButton.Click += SaveTimeEntry_Click;
        TimeSearch.TextChanged += SearchTextChanged;
        TimeGrid.SelectionChanged += TimeGrid_SelectionChanged;

        ExpenseSaveButton.Click += AddExpense_Click;
        ExpenseSearch.TextChanged += SearchTextChanged;
        ExpenseGrid.SelectionChanged += ExpenseGrid_SelectionChanged;

        BankSaveButton.Click += AddBank_Click;
        BankSearch.TextChanged += SearchTextChanged;
        BankGrid.SelectionChanged += BankGrid_SelectionChanged;

        DocumentSaveButton.Click += SaveDocument_Click;
        DocumentFilter.SelectionChanged += DocumentFilter_SelectionChanged;
        DocumentSearch.TextChanged += SearchTextChanged;
        DocumentGrid.SelectionChanged += DocumentGrid_SelectionChanged;
        DocumentGrid.MouseDoubleClick += DocumentGrid_MouseDoubleClick;

        DebtorSaveButton.Click += SaveDebtor_Click;
        DebtorSearch.TextChanged += SearchTextChanged;
        DebtorGrid.SelectionChanged += DebtorGrid_SelectionChanged;

        CreditorSaveButton.Click += SaveCreditor_Click;
        CreditorSearch.TextChanged += SearchTextChanged;
        CreditorGrid.SelectionChanged += CreditorGrid_SelectionChanged;

        ControlGrid.MouseDoubleClick += ControlGrid_MouseDoubleClick;
        CleanupGrid.MouseDoubleClick += CleanupGrid_MouseDoubleClick;
        ClosingGrid.MouseDoubleClick += ClosingGrid_MouseDoubleClick;

        AuditLogSearch.TextChanged += SearchTextChanged;
        JournalSearch.TextChanged += SearchTextChanged;

        LedgerSaveButton.Click += SaveLedger_Click;
        LedgerSearch.TextChanged += SearchTextChanged;
        LedgerGrid.SelectionChanged += LedgerGrid_SelectionChanged;

        OpeningBalanceGrid.SelectionChanged += OpeningBalanceGrid_SelectionChanged;

        SettingSaveButton.Click += SaveSetting_Click;
        SettingsSearch.TextChanged += SearchTextChanged;
        SettingsGrid.SelectionChanged += SettingsGrid_SelectionChanged;

        AddSection(new TabItem(),
            DashboardTodayText, ResultText, OutstandingInvoicesText, VatPayableText, IncomeNetText, ExpenseNetText,
            ReminderInvoicesText, DashboardVatGrid, DashboardBackupText, DashboardLastLogText,
            ActionButton(DashboardNavigate_Click), ActionButton(DashboardNavigate_Click), ActionButton(DashboardNavigate_Click),
            DashboardNextActionText, DashboardControlActionsText, ActionButton(DashboardNavigate_Click),
            DashboardPaymentActionsText, ActionButton(DashboardNavigate_Click),
            DashboardOpenBankText, ActionButton(DashboardNavigate_Click),
            DashboardClosingActionsText, ActionButton(DashboardNavigate_Click),
            DashboardMissingReceiptsText, ActionButton(DashboardNavigate_Click));

        AddSection(new TabItem(),
            SetupSummaryText, ActionButton(Refresh_Click), SetupIntroText, SetupWizardProgressText, SetupWizardNextText,
            ActionButton(SetupNextStep_Click), ActionButton(DashboardNavigate_Click), ActionButton(DashboardNavigate_Click),
            ActionButton(SetupFirstInvoice_Click), ActionButton(SetupBankImport_Click), ActionButton(SetupFirstReceipt_Click),
            ActionButton(DashboardNavigate_Click), ActionButton(DashboardNavigate_Click), ActionButton(DashboardNavigate_Click),
            SetupGrid);

        AddSection(new TabItem(),
            IncomeFormTitle, IncomeInvoiceDate, IncomePaymentDate, IncomeInvoiceNumber, IncomeRelation, IncomeDescription,
            IncomeLedger, IncomeVatRate, IncomeGross, IncomeStatement, IncomeSaveButton,
            ActionButton(NewIncome_Click), ActionButton(DeleteIncome_Click),
            IncomeResultText, IncomeSearch, IncomeGrid);

        AddSection(new TabItem(),
            InvoiceFormTitle, InvoiceNumber, InvoiceDate, InvoiceDueDate, InvoicePaidDate, InvoiceRelation, InvoiceDescription,
            InvoiceStatus, InvoiceVatRate, InvoiceNet, InvoiceVat, InvoiceGross, InvoiceSaveButton,
            ActionButton(NewInvoice_Click), ActionButton(DuplicateInvoice_Click), ActionButton(CreateCreditInvoice_Click),
            ActionButton(ExportInvoicePdf_Click), ActionButton(ExportInvoiceUbl_Click), ActionButton(MarkInvoiceSent_Click),
            ActionButton(MarkInvoiceReminded_Click), ActionButton(MarkInvoicePaid_Click), ActionButton(LinkInvoiceDocument_Click),
            ActionButton(DeleteInvoice_Click),
            InvoiceResultText, InvoiceSearch, InvoiceGrid,
            ActionButton(AddInvoiceLine_Click), ActionButton(DeleteInvoiceLine_Click), InvoiceLineGrid);

        AddSection(new TabItem(),
            PaymentsStatusText, PaymentsReceivableText, PaymentsOverdueText, PaymentsPayableText, PaymentsOpenBankText,
            ActionButton(OpenPaymentSource_Click), ActionButton(MarkPaymentInvoicePaid_Click),
            ActionButton(MarkPaymentInvoiceReminded_Click), ActionButton(MarkPaymentExpensePaid_Click),
            ActionButton(MarkPaymentBankProcessed_Click),
            PaymentsGrid);

        AddSection(new TabItem(),
            TimeSummaryText, TimeFormTitle, TimeDate, TimeProject, TimeRelation, TimeDescription, TimeHours, TimeHourlyRate,
            TimeIsBillable, TimeIsInvoiced, TimeSaveButton,
            ActionButton(NewTimeEntry_Click), ActionButton(CreateInvoiceFromTime_Click), ActionButton(DeleteTimeEntry_Click),
            TimeResultText, TimeSearch, TimeGrid);

        AddSection(new TabItem(),
            ExpenseFormTitle, ExpenseInvoiceDate, ExpensePaymentDate, ExpenseInvoiceNumber, ExpenseRelation, ExpenseDescription,
            ExpenseLedger, ExpenseVatRate, ExpenseGross, ExpenseStatement, ExpenseSaveButton,
            ActionButton(NewExpense_Click), ActionButton(LinkExpenseDocument_Click), ActionButton(DeleteExpense_Click),
            ExpenseResultText, ExpenseSearch, ExpenseGrid);

        AddSection(new TabItem(),
            BankBalanceText, BankFormTitle, BankDate, BankCode, BankCounterAccount, BankName, BankDescription, BankIban,
            BankDebit, BankCredit, BankSaveButton,
            ActionButton(NewBank_Click), ActionButton(DeleteBank_Click), ActionButton(ImportBankCsv_Click),
            ActionButton(AutoMatchBank_Click), ActionButton(MarkBankProcessed_Click), ActionButton(SuggestBankMatch_Click),
            ActionButton(LinkBankMatch_Click), ActionButton(OpenBankLink_Click), ActionButton(ClearBankLink_Click),
            ActionButton(LinkBankDocument_Click),
            BankImportStatusText, BankResultText, BankSearch, BankGrid, BankSuggestionGrid);

        AddSection(DocumentsTab,
            DocumentStorageText, DocumentFormTitle, DocumentStatusText, DocumentDate, DocumentTitle, DocumentLinkedType,
            DocumentLinkedId, DocumentFilePath, DocumentNotes, DocumentSaveButton,
            ActionButton(NewDocument_Click), ActionButton(CheckDocument_Click), ActionButton(ChooseDocumentFile_Click),
            ActionButton(OpenDocument_Click), ActionButton(OpenDocumentLink_Click), ActionButton(DeleteDocument_Click),
            DocumentResultText, DocumentFilter, DocumentSearch, DocumentGrid);

        AddSection(new TabItem(),
            DebtorFormTitle, DebtorCompany, DebtorFirstName, DebtorLastName, DebtorAddress, DebtorPostalCode, DebtorCity,
            DebtorCountry, DebtorPhone, DebtorEmail, DebtorVatNumber, DebtorChamberOfCommerce, DebtorPaymentTermDays,
            DebtorDefaultVatRate, DebtorIban, DebtorSaveButton,
            ActionButton(NewDebtor_Click), ActionButton(DeleteDebtor_Click),
            DebtorResultText, DebtorSearch, DebtorGrid);

        AddSection(new TabItem(),
            CreditorFormTitle, CreditorCompany, CreditorFirstName, CreditorLastName, CreditorAddress, CreditorPostalCode,
            CreditorCity, CreditorCountry, CreditorPhone, CreditorEmail, CreditorVatNumber, CreditorChamberOfCommerce,
            CreditorPaymentTermDays, CreditorDefaultVatRate, CreditorIban, CreditorSaveButton,
            ActionButton(NewCreditor_Click), ActionButton(DeleteCreditor_Click),
            CreditorResultText, CreditorSearch, CreditorGrid);

        AddSection(new TabItem(),
            VatSummaryText, ActionButton(SaveVatRegime_Click), ActionButton(Refresh_Click),
            ActionButton(ExportVatPdf_Click), ActionButton(ExportVatCsv_Click),
            VatYear, VatQuarter, VatRegime, VatRubric1aText, VatRubric1bText, VatRubric5bText, VatRubric5eText,
            VatGrid, VatDetailGrid, VatChecksGrid);

        AddSection(new TabItem(),
            ControlSummaryText, ActionButton(Refresh_Click), ActionButton(OpenControlAction_Click),
            ActionButton(RunControlAction_Click), ControlYear, ControlQuarter, ControlGrid);

        AddSection(new TabItem(),
            CleanupSummaryText, ActionButton(Refresh_Click), ActionButton(OpenCleanupAction_Click),
            ActionButton(RunCleanupAction_Click), CleanupGrid);

        AddSection(new TabItem(),
            ClosingSummaryText, ActionButton(Refresh_Click), ClosingYear, ClosingPeriod, ClosingGrid);

        AddSection(new TabItem(),
            AuditLogSummaryText, ActionButton(ExportAuditLogCsv_Click), ActionButton(Refresh_Click),
            AuditLogResultText, AuditLogSearch, AuditLogGrid);

        AddSection(new TabItem(),
            ReportSummaryText, ActionButton(Refresh_Click), ActionButton(ExportReportsPdf_Click),
            ActionButton(ExportReportsCsv_Click), ReportYear, ReportResultText, ReportRevenueText, ReportCostsText,
            ReportOpenDebtorsText, ProfitLossGrid, BalanceReportGrid, DebtorAgingGrid);

        AddSection(new TabItem(),
            ExportPackageStatusText, ActionButton(CreateExportPackage_Click), ExportYear, ExportPeriod, ExportPackageInfoText);

        AddSection(new TabItem(),
            ActionButton(Refresh_Click), YearOverviewYear, YearIncomeNet, YearIncomeVat, YearIncomeGross,
            YearExpenseNet, YearExpenseVat, YearExpenseGross, YearResultNet, YearVatPayable);

        AddSection(new TabItem(),
            JournalStatusText, ActionButton(Refresh_Click), ActionButton(RebuildJournal_Click),
            JournalYear, JournalResultText, JournalSearch, JournalGrid);

        AddSection(new TabItem(),
            LedgerUsageText, LedgerFormTitle, LedgerNumber, LedgerAccountType, LedgerName, LedgerVatCode, LedgerGblCode,
            LedgerSoleProprietorCode, LedgerIsActive, LedgerSaveButton,
            ActionButton(NewLedger_Click), ActionButton(DeleteLedger_Click),
            LedgerResultText, LedgerSearch, LedgerGrid);

        AddSection(new TabItem(),
            FiscalYearStatusText, ActionButton(CloseFiscalYear_Click), ActionButton(ReopenFiscalYear_Click),
            FiscalYear, OpeningBalanceLedger, OpeningBalanceAmount,
            ActionButton(SaveOpeningBalance_Click), ActionButton(DeleteOpeningBalance_Click),
            PrivateTransactionDate, PrivateTransactionAmount, PrivateTransactionDescription,
            ActionButton(AddPrivateWithdrawal_Click), ActionButton(AddPrivateDeposit_Click),
            OpeningBalanceResultText, OpeningBalanceGrid);

        AddSection(new TabItem(),
            BackupStatusText, BackupDatabasePath, BackupDocumentPath, BackupLastText,
            ActionButton(CreateBackup_Click), ActionButton(RestoreBackup_Click));

        AddSection(new TabItem(),
            SettingFormTitle, SettingKey, SettingValue, SettingSaveButton,
            ActionButton(NewSetting_Click), ActionButton(DeleteSetting_Click),
            SettingsResultText, SettingsSearch, SettingsGrid);

        MainContentScroll.Content = MainTabs;

        var root = new DockPanel();
        DockPanel.SetDock(menu, Dock.Top);
        DockPanel.SetDock(DatabasePathText, Dock.Top);
        root.Children.Add(menu);
        root.Children.Add(DatabasePathText);
        root.Children.Add(MainContentScroll);
        Content = root;
    }

    /// <summary>
    /// Puts the children in one vertical StackPanel, in argument order, and appends the tab to
    /// MainTabs. A WPF element can have only one logical parent, so passing a control that is
    /// already in another section throws InvalidOperationException. That is why each call to
    /// ActionButton makes a fresh button instead of reusing one.
    /// </summary>
    private void AddSection(TabItem tab, params UIElement[] children)
    {
        var panel = new StackPanel();
        foreach (var child in children)
            panel.Children.Add(child);

        // The tab is only filled here, so a tab passed in keeps its own reference, as DocumentsTab
        // does, and can still be found later.
        tab.Content = panel;
        // Appending gives each tab the next index, so the call order in InitializeComponent sets
        // the tab positions.
        MainTabs.Items.Add(tab);
    }

    /// <summary>
    /// Returns a new button with only its Click handler attached. Several buttons may share one
    /// handler; the handler has to use the sender to tell which button was pressed.
    /// </summary>
    private static Button ActionButton(RoutedEventHandler handler)
    {
        var button = new Button();
        // The handler is attached once per button, so each click runs it exactly once.
        button.Click += handler;
        return button;
    }

    /// <summary>
    /// Same pattern as ActionButton, for the top menu. The item's position in the menu is set only
    /// by the order of the Add calls.
    /// </summary>
    private static MenuItem NavigationItem(RoutedEventHandler handler)
    {
        var item = new MenuItem();
        item.Click += handler;
        return item;
    }
}

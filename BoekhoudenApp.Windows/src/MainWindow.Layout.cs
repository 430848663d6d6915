/*
 * Builds the main window's whole interface in code, with no markup. Each control is a field
 * created by its own initialiser. InitializeComponent then attaches handlers, fills 24 tab pages
 * through AddSection, and puts a menu, a path line and a scrolling tab control into a DockPanel.
 * AddSection names each tab from the next entry of TabHeaders, so its calls and that array must
 * stay in the same order. ActionButton and NavigationItem return controls with a handler already
 * attached, and shared handlers tell their sources apart by the sender's Header or Tag.
 */
using System.Windows;
using System.Windows.Controls;

namespace BoekhoudenApp.Windows;

public partial class MainWindow : Window
{
    /// <summary>
    /// Docked at the top just below the menu as the root's second child, so it stays visible
    /// whichever tab is selected.
    /// </summary>
    internal TextBlock DatabasePathText = new();
    /// <summary>
    /// As the last child of the root DockPanel it fills the remaining space (LastChildFill defaults
    /// to true). It wraps the entire TabControl, so the tab headers scroll away together with the
    /// page content.
    /// </summary>
    internal ScrollViewer MainContentScroll = new();
    /// <summary>
    /// Its item count is what AddSection reads to choose each new tab's header. Tabs therefore have
    /// to be added only through AddSection and in TabHeaders order, or headers end up on the wrong
    /// pages.
    /// </summary>
    internal TabControl MainTabs = new();

    /// <summary>
    /// The dashboard controls appear on tab 0 in the order they are passed to AddSection, with
    /// navigation buttons placed between them, not in this declaration order.
    /// </summary>
    internal TextBlock DashboardTodayText = new();
    internal TextBlock ResultText = new();
    internal TextBlock OutstandingInvoicesText = new();
    internal TextBlock VatPayableText = new();
    internal TextBlock IncomeNetText = new();
    internal TextBlock ExpenseNetText = new();
    internal TextBlock ReminderInvoicesText = new();
    /// <summary>
    /// Every DataGrid here starts editable. AddSection makes each grid passed to it read-only,
    /// except InvoiceLineGrid.
    /// </summary>
    internal DataGrid DashboardVatGrid = new();
    internal TextBlock DashboardBackupText = new();
    internal TextBlock DashboardLastLogText = new();
    internal TextBlock DashboardNextActionText = new();
    internal TextBlock DashboardControlActionsText = new();
    internal TextBlock DashboardPaymentActionsText = new();
    internal TextBlock DashboardOpenBankText = new();
    internal TextBlock DashboardClosingActionsText = new();
    internal TextBlock DashboardMissingReceiptsText = new();

    internal TextBlock SetupSummaryText = new();
    internal TextBlock SetupIntroText = new();
    internal TextBlock SetupWizardProgressText = new();
    internal TextBlock SetupWizardNextText = new();
    internal DataGrid SetupGrid = new();

    /// <summary>
    /// Form titles get their starting text here because AddSection only places controls and never
    /// sets any text on them.
    /// </summary>
    internal TextBlock IncomeFormTitle = new() { Text = "Nieuwe inkomst" };
    internal DatePicker IncomeInvoiceDate = new();
    internal DatePicker IncomePaymentDate = new();
    internal TextBox IncomeInvoiceNumber = new();
    internal ComboBox IncomeRelation = new();
    internal TextBox IncomeDescription = new();
    internal ComboBox IncomeLedger = new();
    internal ComboBox IncomeVatRate = new();
    internal TextBox IncomeGross = new();
    internal TextBox IncomeStatement = new();
    /// <summary>
    /// Save buttons are fields rather than ActionButton results, so they get only their caption
    /// here. Their Click handler is attached separately in InitializeComponent.
    /// </summary>
    internal Button IncomeSaveButton = new() { Content = "Toevoegen" };
    internal TextBlock IncomeResultText = new();
    internal TextBox IncomeSearch = new();
    internal DataGrid IncomeGrid = new();

    internal TextBlock InvoiceFormTitle = new() { Text = "Nieuwe factuur" };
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
    internal Button InvoiceSaveButton = new() { Content = "Toevoegen" };
    internal TextBlock InvoiceResultText = new();
    internal TextBox InvoiceSearch = new();
    internal DataGrid InvoiceGrid = new();
    /// <summary>
    /// The one grid AddSection leaves editable. Cell edits reach InvoiceLineGrid_CellEditEnding,
    /// which InitializeComponent attaches.
    /// </summary>
    internal DataGrid InvoiceLineGrid = new();

    internal TextBlock PaymentsStatusText = new();
    internal TextBlock PaymentsReceivableText = new();
    internal TextBlock PaymentsOverdueText = new();
    internal TextBlock PaymentsPayableText = new();
    internal TextBlock PaymentsOpenBankText = new();
    internal DataGrid PaymentsGrid = new();

    internal TextBlock TimeSummaryText = new();
    internal TextBlock TimeFormTitle = new() { Text = "Nieuwe urenregel" };
    internal DatePicker TimeDate = new();
    internal TextBox TimeProject = new();
    internal ComboBox TimeRelation = new();
    internal TextBox TimeDescription = new();
    internal TextBox TimeHours = new();
    internal TextBox TimeHourlyRate = new();
    /// <summary>
    /// These check boxes carry their own label, so no Caption is placed before them in the time
    /// tab. The same holds for LedgerIsActive.
    /// </summary>
    internal CheckBox TimeIsBillable = new() { Content = "Factureerbaar" };
    internal CheckBox TimeIsInvoiced = new() { Content = "Gefactureerd" };
    internal Button TimeSaveButton = new() { Content = "Toevoegen" };
    internal TextBlock TimeResultText = new();
    internal TextBox TimeSearch = new();
    internal DataGrid TimeGrid = new();

    internal TextBlock ExpenseFormTitle = new() { Text = "Nieuwe uitgave" };
    internal DatePicker ExpenseInvoiceDate = new();
    internal DatePicker ExpensePaymentDate = new();
    internal TextBox ExpenseInvoiceNumber = new();
    internal ComboBox ExpenseRelation = new();
    internal TextBox ExpenseDescription = new();
    internal ComboBox ExpenseLedger = new();
    internal ComboBox ExpenseVatRate = new();
    internal TextBox ExpenseGross = new();
    internal TextBox ExpenseStatement = new();
    internal Button ExpenseSaveButton = new() { Content = "Toevoegen" };
    internal TextBlock ExpenseResultText = new();
    internal TextBox ExpenseSearch = new();
    internal DataGrid ExpenseGrid = new();

    internal TextBlock BankBalanceText = new();
    internal TextBlock BankFormTitle = new() { Text = "Nieuwe bankmutatie" };
    internal DatePicker BankDate = new();
    internal TextBox BankCode = new();
    internal TextBox BankCounterAccount = new();
    internal TextBox BankName = new();
    internal TextBox BankDescription = new();
    internal TextBox BankIban = new();
    internal TextBox BankDebit = new();
    internal TextBox BankCredit = new();
    internal Button BankSaveButton = new() { Content = "Toevoegen" };
    internal TextBlock BankImportStatusText = new();
    internal TextBlock BankResultText = new();
    internal TextBox BankSearch = new();
    internal DataGrid BankGrid = new();
    internal DataGrid BankSuggestionGrid = new();

    /// <summary>
    /// The only TabItem kept in a field; every other tab is created inline and can be reached only
    /// through MainTabs.Items. It still passes through AddSection, which gives it its header and
    /// content.
    /// </summary>
    internal TabItem DocumentsTab = new();
    internal TextBlock DocumentStorageText = new();
    internal TextBlock DocumentFormTitle = new() { Text = "Nieuw document" };
    internal TextBlock DocumentStatusText = new();
    internal DatePicker DocumentDate = new();
    internal TextBox DocumentTitle = new();
    internal ComboBox DocumentLinkedType = new();
    internal TextBox DocumentLinkedId = new();
    internal TextBox DocumentFilePath = new();
    internal TextBox DocumentNotes = new();
    internal Button DocumentSaveButton = new() { Content = "Toevoegen" };
    internal TextBlock DocumentResultText = new();
    internal ComboBox DocumentFilter = new();
    internal TextBox DocumentSearch = new();
    internal DataGrid DocumentGrid = new();

    internal TextBlock DebtorFormTitle = new() { Text = "Nieuwe debiteur" };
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
    internal Button DebtorSaveButton = new() { Content = "Toevoegen" };
    internal TextBlock DebtorResultText = new();
    internal TextBox DebtorSearch = new();
    internal DataGrid DebtorGrid = new();

    internal TextBlock CreditorFormTitle = new() { Text = "Nieuwe crediteur" };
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
    internal Button CreditorSaveButton = new() { Content = "Toevoegen" };
    internal TextBlock CreditorResultText = new();
    internal TextBox CreditorSearch = new();
    internal DataGrid CreditorGrid = new();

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
    internal TextBlock LedgerFormTitle = new() { Text = "Nieuwe grootboekrekening" };
    internal TextBox LedgerNumber = new();
    internal TextBox LedgerAccountType = new();
    internal TextBox LedgerName = new();
    internal TextBox LedgerVatCode = new();
    internal TextBox LedgerGblCode = new();
    internal TextBox LedgerSoleProprietorCode = new();
    internal CheckBox LedgerIsActive = new() { Content = "Actief" };
    internal Button LedgerSaveButton = new() { Content = "Toevoegen" };
    internal TextBlock LedgerResultText = new();
    internal TextBox LedgerSearch = new();
    internal DataGrid LedgerGrid = new();

    internal TextBlock FiscalYearStatusText = new();
    internal TextBox FiscalYear = new();
    internal ComboBox OpeningBalanceLedger = new();
    internal TextBox OpeningBalanceAmount = new();
    internal DatePicker PrivateTransactionDate = new();
    internal TextBox PrivateTransactionAmount = new();
    internal TextBox PrivateTransactionDescription = new();
    internal TextBlock OpeningBalanceResultText = new();
    internal DataGrid OpeningBalanceGrid = new();

    internal TextBlock BackupStatusText = new();
    internal TextBox BackupDatabasePath = new();
    internal TextBox BackupDocumentPath = new();
    internal TextBlock BackupLastText = new();

    internal TextBlock SettingFormTitle = new() { Text = "Nieuwe instelling" };
    internal TextBox SettingKey = new();
    internal TextBox SettingValue = new();
    internal Button SettingSaveButton = new() { Content = "Toevoegen" };
    internal TextBlock SettingsResultText = new();
    internal TextBox SettingsSearch = new();
    internal DataGrid SettingsGrid = new();

    /// <summary>
    /// Builds the whole window in code, so every field above must already hold its control; the
    /// inline initialisers guarantee that before this runs. The order of the AddSection calls fixes
    /// the tab order: the dashboard is tab 0 and the settings tab is last, 24 tabs in all. The menu
    /// gets 26 items: 17 navigation items, the refresh item at position 17, 7 more navigation
    /// items, then About; navigation item n opens tab n. Inserting a tab or menu item shifts every later position, so any code
    /// that picks a tab or menu item by index must move with it. Many search boxes share
    /// SearchTextChanged and many buttons share DashboardNavigate_Click or Refresh_Click, so those
    /// handlers can only tell their sources apart through the sender.
    /// </summary>
    public void InitializeComponent()
    {
        Title = "BoekhoudenApp";
        var menu = new Menu();
        for (var index = 0; index < 17; index++)
            menu.Items.Add(NavigationItem(MenuNavigate_Click, TabHeaders[index]));
        menu.Items.Add(NavigationItem(Refresh_Click, "Vernieuwen"));
        for (var index = 17; index < TabHeaders.Length; index++)
            menu.Items.Add(NavigationItem(MenuNavigate_Click, TabHeaders[index]));
        menu.Items.Add(NavigationItem(About_Click, "Over"));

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
            ActionButton(DashboardNavigate_Click, "BTW openen", "BTW"), ActionButton(DashboardNavigate_Click, "Back-up openen", "Back-up"),
            ActionButton(DashboardNavigate_Click, "Logboek openen", "Logboek"),
            DashboardNextActionText, DashboardControlActionsText, ActionButton(DashboardNavigate_Click, "Controle openen", "Controle"),
            DashboardPaymentActionsText, ActionButton(DashboardNavigate_Click, "Betalingen openen", "Betalingen"),
            DashboardOpenBankText, ActionButton(DashboardNavigate_Click, "Bankmutaties openen", "Bankmutaties"),
            DashboardClosingActionsText, ActionButton(DashboardNavigate_Click, "Afsluitcontrole openen", "Afsluitcontrole"),
            DashboardMissingReceiptsText, ActionButton(DashboardNavigate_Click, "Uitgaven openen", "Uitgaven"));

        AddSection(new TabItem(),
            SetupSummaryText, ActionButton(Refresh_Click, "Vernieuwen"), SetupIntroText, SetupWizardProgressText, SetupWizardNextText,
            ActionButton(SetupNextStep_Click, "Volgende stap"), ActionButton(DashboardNavigate_Click, "Bedrijfsgegevens invullen", "Instellingen"),
            ActionButton(DashboardNavigate_Click, "Eerste klant toevoegen", "Debiteuren"),
            ActionButton(SetupFirstInvoice_Click, "Eerste factuur maken"), ActionButton(SetupBankImport_Click, "Bankafschrift importeren"),
            ActionButton(SetupFirstReceipt_Click, "Eerste bon toevoegen"),
            ActionButton(DashboardNavigate_Click, "BTW-regime kiezen", "BTW"), ActionButton(DashboardNavigate_Click, "Back-up maken", "Back-up"),
            ActionButton(DashboardNavigate_Click, "Naar het dashboard", "Dashboard"),
            SetupGrid);

        AddSection(new TabItem(),
            IncomeFormTitle, Caption("Factuurdatum"), IncomeInvoiceDate, Caption("Betaaldatum"), IncomePaymentDate,
            Caption("Factuurnummer"), IncomeInvoiceNumber, Caption("Klant"), IncomeRelation, Caption("Omschrijving"), IncomeDescription,
            Caption("Grootboekrekening"), IncomeLedger, Caption("BTW-tarief"), IncomeVatRate, Caption("Bedrag incl. BTW"), IncomeGross,
            Caption("Bankafschriftnummer"), IncomeStatement, IncomeSaveButton,
            ActionButton(NewIncome_Click, "Nieuw"), ActionButton(DeleteIncome_Click, "Verwijderen"),
            IncomeResultText, Caption("Zoeken"), IncomeSearch, IncomeGrid);

        AddSection(new TabItem(),
            InvoiceFormTitle, Caption("Factuurnummer"), InvoiceNumber, Caption("Factuurdatum"), InvoiceDate,
            Caption("Vervaldatum"), InvoiceDueDate, Caption("Betaaldatum"), InvoicePaidDate, Caption("Klant"), InvoiceRelation,
            Caption("Omschrijving"), InvoiceDescription, Caption("Status"), InvoiceStatus, Caption("BTW-tarief"), InvoiceVatRate,
            Caption("Bedrag excl. BTW"), InvoiceNet, Caption("BTW"), InvoiceVat, Caption("Bedrag incl. BTW"), InvoiceGross, InvoiceSaveButton,
            ActionButton(NewInvoice_Click, "Nieuw"), ActionButton(DuplicateInvoice_Click, "Dupliceren"),
            ActionButton(CreateCreditInvoice_Click, "Creditfactuur maken"),
            ActionButton(ExportInvoicePdf_Click, "PDF exporteren"), ActionButton(ExportInvoiceUbl_Click, "UBL exporteren"),
            ActionButton(MarkInvoiceSent_Click, "Markeren als verzonden"),
            ActionButton(MarkInvoiceReminded_Click, "Markeren als herinnerd"), ActionButton(MarkInvoicePaid_Click, "Markeren als betaald"),
            ActionButton(LinkInvoiceDocument_Click, "Document koppelen"),
            ActionButton(DeleteInvoice_Click, "Verwijderen"),
            InvoiceResultText, Caption("Zoeken"), InvoiceSearch, InvoiceGrid,
            ActionButton(AddInvoiceLine_Click, "Regel toevoegen"), ActionButton(DeleteInvoiceLine_Click, "Regel verwijderen"), InvoiceLineGrid);

        AddSection(new TabItem(),
            PaymentsStatusText, PaymentsReceivableText, PaymentsOverdueText, PaymentsPayableText, PaymentsOpenBankText,
            ActionButton(OpenPaymentSource_Click, "Bron openen"), ActionButton(MarkPaymentInvoicePaid_Click, "Factuur betaald"),
            ActionButton(MarkPaymentInvoiceReminded_Click, "Factuur herinnerd"), ActionButton(MarkPaymentExpensePaid_Click, "Uitgave betaald"),
            ActionButton(MarkPaymentBankProcessed_Click, "Bankmutatie verwerkt"),
            PaymentsGrid);

        AddSection(new TabItem(),
            TimeSummaryText, TimeFormTitle, Caption("Datum"), TimeDate, Caption("Project"), TimeProject, Caption("Klant"), TimeRelation,
            Caption("Omschrijving"), TimeDescription, Caption("Uren"), TimeHours, Caption("Uurtarief"), TimeHourlyRate,
            TimeIsBillable, TimeIsInvoiced, TimeSaveButton,
            ActionButton(NewTimeEntry_Click, "Nieuw"), ActionButton(CreateInvoiceFromTime_Click, "Factuur maken van open uren"),
            ActionButton(DeleteTimeEntry_Click, "Verwijderen"),
            TimeResultText, Caption("Zoeken"), TimeSearch, TimeGrid);

        AddSection(new TabItem(),
            ExpenseFormTitle, Caption("Factuurdatum"), ExpenseInvoiceDate, Caption("Betaaldatum"), ExpensePaymentDate,
            Caption("Bonnummer"), ExpenseInvoiceNumber, Caption("Leverancier"), ExpenseRelation, Caption("Omschrijving"), ExpenseDescription,
            Caption("Grootboekrekening"), ExpenseLedger, Caption("BTW-tarief"), ExpenseVatRate, Caption("Bedrag incl. BTW"), ExpenseGross,
            Caption("Bankafschriftnummer"), ExpenseStatement, ExpenseSaveButton,
            ActionButton(NewExpense_Click, "Nieuw"), ActionButton(LinkExpenseDocument_Click, "Bon koppelen"),
            ActionButton(DeleteExpense_Click, "Verwijderen"),
            ExpenseResultText, Caption("Zoeken"), ExpenseSearch, ExpenseGrid);

        AddSection(new TabItem(),
            BankBalanceText, BankFormTitle, Caption("Datum"), BankDate, Caption("Code"), BankCode, Caption("Tegenrekening"), BankCounterAccount,
            Caption("Naam"), BankName, Caption("Omschrijving"), BankDescription, Caption("Rekening"), BankIban,
            Caption("Af (debet)"), BankDebit, Caption("Bij (credit)"), BankCredit, BankSaveButton,
            ActionButton(NewBank_Click, "Nieuw"), ActionButton(DeleteBank_Click, "Verwijderen"), ActionButton(ImportBankCsv_Click, "CSV importeren"),
            ActionButton(AutoMatchBank_Click, "Automatisch koppelen"), ActionButton(MarkBankProcessed_Click, "Markeren als verwerkt"),
            ActionButton(SuggestBankMatch_Click, "Koppeling voorstellen"),
            ActionButton(LinkBankMatch_Click, "Voorstel koppelen"), ActionButton(OpenBankLink_Click, "Koppeling openen"),
            ActionButton(ClearBankLink_Click, "Koppeling wissen"),
            ActionButton(LinkBankDocument_Click, "Document koppelen"),
            BankImportStatusText, BankResultText, Caption("Zoeken"), BankSearch, BankGrid, Caption("Voorstellen"), BankSuggestionGrid);

        AddSection(DocumentsTab,
            DocumentStorageText, DocumentFormTitle, DocumentStatusText, Caption("Datum"), DocumentDate, Caption("Titel"), DocumentTitle,
            Caption("Gekoppeld aan"), DocumentLinkedType, Caption("Gekoppeld nummer (id)"), DocumentLinkedId,
            Caption("Bestand"), DocumentFilePath, Caption("Notities"), DocumentNotes, DocumentSaveButton,
            ActionButton(NewDocument_Click, "Nieuw"), ActionButton(CheckDocument_Click, "Bestand controleren"),
            ActionButton(ChooseDocumentFile_Click, "Bestand kiezen"),
            ActionButton(OpenDocument_Click, "Bestand openen"), ActionButton(OpenDocumentLink_Click, "Koppeling openen"),
            ActionButton(DeleteDocument_Click, "Verwijderen"),
            DocumentResultText, Caption("Filter"), DocumentFilter, Caption("Zoeken"), DocumentSearch, DocumentGrid);

        AddSection(new TabItem(),
            DebtorFormTitle, Caption("Bedrijfsnaam"), DebtorCompany, Caption("Voornaam"), DebtorFirstName, Caption("Achternaam"), DebtorLastName,
            Caption("Adres"), DebtorAddress, Caption("Postcode"), DebtorPostalCode, Caption("Plaats"), DebtorCity,
            Caption("Land"), DebtorCountry, Caption("Telefoon"), DebtorPhone, Caption("E-mail"), DebtorEmail,
            Caption("BTW-nummer"), DebtorVatNumber, Caption("KvK-nummer"), DebtorChamberOfCommerce,
            Caption("Betaaltermijn (dagen)"), DebtorPaymentTermDays,
            Caption("Standaard BTW-tarief"), DebtorDefaultVatRate, Caption("IBAN"), DebtorIban, DebtorSaveButton,
            ActionButton(NewDebtor_Click, "Nieuw"), ActionButton(DeleteDebtor_Click, "Verwijderen"),
            DebtorResultText, Caption("Zoeken"), DebtorSearch, DebtorGrid);

        AddSection(new TabItem(),
            CreditorFormTitle, Caption("Bedrijfsnaam"), CreditorCompany, Caption("Voornaam"), CreditorFirstName,
            Caption("Achternaam"), CreditorLastName, Caption("Adres"), CreditorAddress, Caption("Postcode"), CreditorPostalCode,
            Caption("Plaats"), CreditorCity, Caption("Land"), CreditorCountry, Caption("Telefoon"), CreditorPhone,
            Caption("E-mail"), CreditorEmail, Caption("BTW-nummer"), CreditorVatNumber, Caption("KvK-nummer"), CreditorChamberOfCommerce,
            Caption("Betaaltermijn (dagen)"), CreditorPaymentTermDays,
            Caption("Standaard BTW-tarief"), CreditorDefaultVatRate, Caption("IBAN"), CreditorIban, CreditorSaveButton,
            ActionButton(NewCreditor_Click, "Nieuw"), ActionButton(DeleteCreditor_Click, "Verwijderen"),
            CreditorResultText, Caption("Zoeken"), CreditorSearch, CreditorGrid);

        AddSection(new TabItem(),
            VatSummaryText, ActionButton(SaveVatRegime_Click, "BTW-regime opslaan"), ActionButton(Refresh_Click, "Vernieuwen"),
            ActionButton(ExportVatPdf_Click, "PDF exporteren"), ActionButton(ExportVatCsv_Click, "CSV exporteren"),
            Caption("Jaar"), VatYear, Caption("Kwartaal"), VatQuarter, Caption("BTW-regime"), VatRegime,
            VatRubric1aText, VatRubric1bText, VatRubric5bText, VatRubric5eText,
            VatGrid, VatDetailGrid, VatChecksGrid);

        AddSection(new TabItem(),
            ControlSummaryText, ActionButton(Refresh_Click, "Vernieuwen"), ActionButton(OpenControlAction_Click, "Openen"),
            ActionButton(RunControlAction_Click, "Actie uitvoeren"), Caption("Jaar"), ControlYear, Caption("Kwartaal"), ControlQuarter, ControlGrid);

        AddSection(new TabItem(),
            CleanupSummaryText, ActionButton(Refresh_Click, "Vernieuwen"), ActionButton(OpenCleanupAction_Click, "Openen"),
            ActionButton(RunCleanupAction_Click, "Opschonen"), CleanupGrid);

        AddSection(new TabItem(),
            ClosingSummaryText, ActionButton(Refresh_Click, "Vernieuwen"), Caption("Jaar"), ClosingYear, Caption("Periode"), ClosingPeriod,
            ClosingGrid);

        AddSection(new TabItem(),
            AuditLogSummaryText, ActionButton(ExportAuditLogCsv_Click, "CSV exporteren"), ActionButton(Refresh_Click, "Vernieuwen"),
            AuditLogResultText, Caption("Zoeken"), AuditLogSearch, AuditLogGrid);

        AddSection(new TabItem(),
            ReportSummaryText, ActionButton(Refresh_Click, "Vernieuwen"), ActionButton(ExportReportsPdf_Click, "PDF exporteren"),
            ActionButton(ExportReportsCsv_Click, "CSV exporteren"), Caption("Jaar"), ReportYear, ReportResultText, ReportRevenueText,
            ReportCostsText, ReportOpenDebtorsText, ProfitLossGrid, BalanceReportGrid, DebtorAgingGrid);

        AddSection(new TabItem(),
            ExportPackageStatusText, ActionButton(CreateExportPackage_Click, "Exportpakket maken"), Caption("Jaar"), ExportYear,
            Caption("Periode"), ExportPeriod, ExportPackageInfoText);

        AddSection(new TabItem(),
            ActionButton(Refresh_Click, "Vernieuwen"), Caption("Jaar"), YearOverviewYear, YearIncomeNet, YearIncomeVat, YearIncomeGross,
            YearExpenseNet, YearExpenseVat, YearExpenseGross, YearResultNet, YearVatPayable);

        AddSection(new TabItem(),
            JournalStatusText, ActionButton(Refresh_Click, "Vernieuwen"), ActionButton(RebuildJournal_Click, "Journaal opnieuw opbouwen"),
            Caption("Jaar"), JournalYear, JournalResultText, Caption("Zoeken"), JournalSearch, JournalGrid);

        AddSection(new TabItem(),
            LedgerUsageText, LedgerFormTitle, Caption("Nummer"), LedgerNumber, Caption("Soort"), LedgerAccountType, Caption("Naam"), LedgerName,
            Caption("BTW-code"), LedgerVatCode, Caption("GBL-code"), LedgerGblCode, Caption("Code eenmanszaak"), LedgerSoleProprietorCode,
            LedgerIsActive, LedgerSaveButton,
            ActionButton(NewLedger_Click, "Nieuw"), ActionButton(DeleteLedger_Click, "Verwijderen of inactief maken"),
            LedgerResultText, Caption("Zoeken"), LedgerSearch, LedgerGrid);

        AddSection(new TabItem(),
            FiscalYearStatusText, ActionButton(CloseFiscalYear_Click, "Boekjaar afsluiten"),
            ActionButton(ReopenFiscalYear_Click, "Boekjaar heropenen"),
            Caption("Boekjaar"), FiscalYear, Caption("Grootboekrekening"), OpeningBalanceLedger, Caption("Beginbalans"), OpeningBalanceAmount,
            ActionButton(SaveOpeningBalance_Click, "Beginbalans opslaan"), ActionButton(DeleteOpeningBalance_Click, "Beginbalans verwijderen"),
            Caption("Datum privé-boeking"), PrivateTransactionDate, Caption("Bedrag"), PrivateTransactionAmount,
            Caption("Omschrijving"), PrivateTransactionDescription,
            ActionButton(AddPrivateWithdrawal_Click, "Privé-opname boeken"), ActionButton(AddPrivateDeposit_Click, "Privé-storting boeken"),
            OpeningBalanceResultText, OpeningBalanceGrid);

        AddSection(new TabItem(),
            BackupStatusText, Caption("Database"), BackupDatabasePath, Caption("Documentmap"), BackupDocumentPath, BackupLastText,
            ActionButton(CreateBackup_Click, "Back-up maken"), ActionButton(RestoreBackup_Click, "Back-up terugzetten"));

        AddSection(new TabItem(),
            SettingFormTitle, Caption("Naam"), SettingKey, Caption("Waarde"), SettingValue, SettingSaveButton,
            ActionButton(NewSetting_Click, "Nieuw"), ActionButton(DeleteSetting_Click, "Verwijderen"),
            SettingsResultText, Caption("Zoeken"), SettingsSearch, SettingsGrid);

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
    /// The tab headers in tab order; the code selects tabs by these names.
    /// </summary>
    private static readonly string[] TabHeaders =
    [
        "Dashboard", "Eerste stappen", "Inkomsten", "Facturen", "Betalingen", "Uren", "Uitgaven", "Bankmutaties",
        "Documenten", "Debiteuren", "Crediteuren", "BTW", "Controle", "Opschonen", "Afsluitcontrole", "Logboek",
        "Rapportages", "Exportpakket", "Jaaroverzicht", "Journaal", "Grootboek", "Jaarafsluiting", "Back-up", "Instellingen"
    ];

    /// <summary>
    /// The caption shown above an input.
    /// </summary>
    private static TextBlock Caption(string text) => new() { Text = text };

    /// <summary>
    /// Appends one tab page. Its header is the TabHeaders entry at the current tab count, and its
    /// content is a vertical StackPanel holding the children in the order given. Because the header
    /// is chosen by count, a 25th call would index past the 24-entry array and throw
    /// IndexOutOfRangeException.
    /// </summary>
    private void AddSection(TabItem tab, params UIElement[] children)
    {
        // Example: on the first call the count is 0, giving "Dashboard". When DocumentsTab is
        // passed, eight tabs already exist, giving TabHeaders[8], "Documenten".
        tab.Header = TabHeaders[MainTabs.Items.Count];
        var panel = new StackPanel();
        // Grids are identified by runtime type as they go past, so the read-only rule reaches
        // every grid on every tab without each one being named.
        foreach (var child in children)
        {
            // Lists are read-only; only the invoice lines are typed in their grid.
            if (child is DataGrid grid && grid != InvoiceLineGrid)
                grid.IsReadOnly = true;
            // Children stack top to bottom in argument order, which is why each Caption is passed
            // directly before the input it labels.
            panel.Children.Add(child);
        }

        // The panel becomes the tab's content before the tab is added. Adding the tab raises
        // MainTabs.Items.Count, which gives the next AddSection call the next header.
        tab.Content = panel;
        MainTabs.Items.Add(tab);
    }

    /// <summary>
    /// Returns a new button with its caption and Click handler attached. Several buttons may share
    /// one handler; the handler has to use the sender to tell which button was pressed, e.g. the
    /// tab header that DashboardNavigate_Click reads from the tag.
    /// </summary>
    private static Button ActionButton(RoutedEventHandler handler, string caption, string? tag = null)
    {
        // Tag stays null unless one is given. For DashboardNavigate_Click buttons it holds a tab
        // header such as "BTW" or "Back-up", spelled exactly as in TabHeaders, so the handler can
        // find the tab from the tag.
        var button = new Button { Content = caption, Tag = tag };
        // Each call attaches the handler to a new button, so the same handler can serve many
        // buttons without any extra wiring.
        button.Click += handler;
        return button;
    }

    /// <summary>
    /// Builds a menu item whose Header is also its visible text. For navigation items that text is
    /// a TabHeaders entry, so a handler can take the tab name from the sender's Header; the refresh
    /// and About items use their own labels instead.
    /// </summary>
    private static MenuItem NavigationItem(RoutedEventHandler handler, string header)
    {
        // No Tag is set, unlike ActionButton, so the Header is the only value a shared handler can
        // use to tell menu items apart.
        var item = new MenuItem { Header = header };
        item.Click += handler;
        return item;
    }
}

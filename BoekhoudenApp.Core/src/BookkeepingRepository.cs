/*
 * Stores a small bookkeeping administration in one SQLite file and reports on it. The data covers
 * invoices with their lines, time entries, income and expense bookings, bank mutations, relations,
 * documents, ledger accounts, settings, fiscal years, opening balances and an audit log. Database
 * work runs on short-lived connections from Open, and each multi-step write runs inside one
 * transaction that rolls back when an exception is thrown. Initialize must run before anything
 * else: it creates the schema, adds columns that older files lack, and seeds the settings and the
 * chart of accounts. Journal entries are derived data: RebuildAutomaticJournal regenerates them
 * from invoices and bookings, private and opening-balance entries are written directly, and the
 * reports read either the journal or the source tables.
 */
using System.Data.SQLite;
using System.Globalization;

namespace BoekhoudenApp.Core;

/// <summary>
/// Keeps no connection between calls; its only state is the database path, so each call sees the
/// file as it is at that moment.
/// </summary>
public sealed class BookkeepingRepository
{
    /// <summary>
    /// Allow-list for SumTransactions, which puts the column name straight into its SQL text. Any
    /// other name throws there before a connection is opened.
    /// </summary>
    private static readonly HashSet<string> AllowedSumColumns = new()
    {
        "gross_amount",
        "vat_amount",
        "net_amount"
    };

    /// <summary>
    /// Built-in chart of accounts that SeedLedger uses when the CSV file is absent or yields no
    /// valid rows. Numbers below 3000 are balance accounts, 3000–4999 fall in the range
    /// GetProfitLossReport reads, and 9999 is also kept on the balance report.
    /// </summary>
    private static readonly LedgerAccount[] DefaultLedgerAccounts =
    [
        new(1000, "Kas"),
        new(1020, "Bankrekening"),
        new(1030, "PayPal"),
        new(1040, "Spaarrekening"),
        new(1100, "Debiteuren"),
        new(1200, "Inventaris"),
        new(1250, "Voorraad"),
        new(1300, "Gereedschappen"),
        new(1310, "Kantoorartikelen"),
        new(1320, "Kantoormeubilair"),
        new(1330, "Hardware"),
        new(1340, "Software"),
        new(1350, "Auto"),
        new(1360, "Onroerend goed"),
        new(2000, "Crediteuren"),
        new(2010, "BTW af te dragen hoog"),
        new(2020, "BTW af te dragen laag"),
        new(2030, "BTW af te dragen overig"),
        new(2040, "BTW verlegd"),
        new(2050, "Verschuldigde BTW"),
        new(2060, "Voorbelasting"),
        new(2100, "Banklening korte termijn"),
        new(2120, "Beginkapitaal"),
        new(2130, "Prive-opnamen"),
        new(2140, "Prive-stortingen"),
        new(2200, "Reserves"),
        new(3000, "Inkoop goederen voor wederverkoop"),
        new(3100, "Salarissen"),
        new(3110, "Sociale bijdragen"),
        new(3120, "Pensioenfonds"),
        new(3130, "Aansprakelijkheidsverzekering"),
        new(3140, "Ziektekostenverzekering"),
        new(3190, "Administratiekosten"),
        new(3200, "Huur"),
        new(3210, "Kilometervergoeding"),
        new(3220, "Auto-uitgaven"),
        new(3230, "Andere verzekeringen"),
        new(3240, "Kosten"),
        new(3250, "Elektriciteit"),
        new(3260, "Kantoorbenodigdheden"),
        new(3270, "Telefoon"),
        new(3280, "Verzendkosten"),
        new(3290, "Reclame en promotie"),
        new(3300, "Zakendiners"),
        new(3305, "Rente op banklening"),
        new(3310, "Bankkosten"),
        new(3320, "Afschrijving bedrijfsuitrusting"),
        new(3330, "Afschrijving onroerend goed"),
        new(3340, "Belastingen"),
        new(3350, "Website"),
        new(3360, "Verpakkingsmateriaal"),
        new(3370, "Lidmaatschappen en inschrijvingen"),
        new(4000, "Inkomsten uit diensten"),
        new(4100, "Inkomsten uit verkoop"),
        new(4200, "Andere inkomsten"),
        new(4300, "Verschillen"),
        new(9999, "Kruispost")
    ];

    /// <summary>
    /// Path of the SQLite file. Open builds every connection string from it, and its folder also
    /// holds the Documenten folder.
    /// </summary>
    private readonly string _databasePath;
    /// <summary>
    /// Fixed ledger numbers used when journal entries are built. The reports join journal lines to
    /// ledger_accounts by number, so an account that is missing from the chart shows up with an
    /// empty name.
    /// </summary>
    private const int BankLedgerNumber = 1020;
    private const int DebtorsLedgerNumber = 1100;
    /// <summary>
    /// VatPayableLedgerNumber picks one of these three ledgers by VAT rate.
    /// </summary>
    private const int VatPayableHighLedgerNumber = 2010;
    private const int VatPayableLowLedgerNumber = 2020;
    private const int VatPayableOtherLedgerNumber = 2030;
    private const int InputVatLedgerNumber = 2060;
    /// <summary>
    /// Counter-account for every line that RebuildOpeningBalanceJournal writes.
    /// </summary>
    private const int OpeningCapitalLedgerNumber = 2120;
    private const int PrivateWithdrawalLedgerNumber = 2130;
    private const int PrivateDepositLedgerNumber = 2140;
    /// <summary>
    /// Revenue account for booked invoices. It is also the lower bound at which GetProfitLossReport
    /// labels a ledger as Omzet instead of Kosten.
    /// </summary>
    private const int DefaultSalesLedgerNumber = 4000;

    /// <summary>
    /// Only stores the path. Nothing touches the disk until Initialize or another call opens a
    /// connection.
    /// </summary>
    public BookkeepingRepository(string databasePath)
    {
        _databasePath = databasePath;
    }

    public string DatabasePath => _databasePath;

    /// <summary>
    /// Worked out from the database folder each time it is read. Example: a database at
    /// C:\Data\boek.db gives C:\Data\Documenten.
    /// </summary>
    public string DocumentStoragePath => Path.Combine(Path.GetDirectoryName(_databasePath)!, "Documenten");

    /// <summary>
    /// Repeated calls leave existing rows in place. The exceptions are the fields that SeedSettings
    /// and SeedLedger deliberately overwrite.
    /// </summary>
    public void Initialize()
    {
        // The folder is created first because opening a connection creates the database file but
        // not missing folders.
        Directory.CreateDirectory(Path.GetDirectoryName(_databasePath)!);
        Directory.CreateDirectory(DocumentStoragePath);

        using var connection = Open();
        // Dates are stored as yyyy-MM-dd text and created_at as UTC round-trip text. Amounts live
        // in REAL columns and are read back with GetDecimal. Foreign keys are declared here but
        // not enforced, because Open turns them off.
        Execute(connection, """
            CREATE TABLE IF NOT EXISTS settings (
                key TEXT PRIMARY KEY,
                value TEXT NOT NULL
            );

            CREATE TABLE IF NOT EXISTS ledger_accounts (
                number INTEGER PRIMARY KEY,
                name TEXT NOT NULL,
                is_active INTEGER NOT NULL DEFAULT 1,
                account_type TEXT NULL,
                vat_code TEXT NULL,
                gbl_code TEXT NULL,
                sole_proprietor_code TEXT NULL
            );

            CREATE TABLE IF NOT EXISTS transactions (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                type TEXT NOT NULL,
                invoice_date TEXT NOT NULL,
                payment_date TEXT NULL,
                invoice_number TEXT NULL,
                relation_name TEXT NULL,
                description TEXT NOT NULL,
                ledger_number INTEGER NOT NULL,
                vat_rate REAL NOT NULL,
                gross_amount REAL NOT NULL,
                vat_amount REAL NOT NULL,
                net_amount REAL NOT NULL,
                bank_statement_number TEXT NULL,
                created_at TEXT NOT NULL,
                FOREIGN KEY (ledger_number) REFERENCES ledger_accounts(number)
            );

            CREATE TABLE IF NOT EXISTS bank_mutations (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                date TEXT NOT NULL,
                counter_account TEXT NULL,
                name TEXT NULL,
                description TEXT NOT NULL,
                iban TEXT NULL,
                code TEXT NULL,
                debit REAL NOT NULL,
                credit REAL NOT NULL,
                import_key TEXT NULL,
                status TEXT NOT NULL DEFAULT 'Open',
                linked_type TEXT NULL,
                linked_id INTEGER NULL,
                created_at TEXT NOT NULL
            );

            CREATE TABLE IF NOT EXISTS relations (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                type TEXT NOT NULL,
                company_name TEXT NULL,
                first_name TEXT NULL,
                last_name TEXT NULL,
                address TEXT NULL,
                postal_code TEXT NULL,
                city TEXT NULL,
                country TEXT NULL,
                phone TEXT NULL,
                email TEXT NULL,
                vat_number TEXT NULL,
                chamber_of_commerce TEXT NULL,
                iban TEXT NULL,
                payment_term_days INTEGER NULL,
                default_vat_rate REAL NULL,
                created_at TEXT NOT NULL
            );

            CREATE TABLE IF NOT EXISTS invoices (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                invoice_number TEXT NOT NULL,
                invoice_date TEXT NOT NULL,
                due_date TEXT NULL,
                paid_date TEXT NULL,
                last_reminder_date TEXT NULL,
                relation_name TEXT NULL,
                description TEXT NOT NULL,
                status TEXT NOT NULL,
                vat_rate REAL NOT NULL,
                net_amount REAL NOT NULL,
                vat_amount REAL NOT NULL,
                gross_amount REAL NOT NULL,
                created_at TEXT NOT NULL
            );

            CREATE TABLE IF NOT EXISTS invoice_lines (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                invoice_id INTEGER NOT NULL,
                description TEXT NOT NULL,
                quantity REAL NOT NULL,
                unit_price REAL NOT NULL,
                vat_rate REAL NOT NULL,
                net_amount REAL NOT NULL,
                vat_amount REAL NOT NULL,
                gross_amount REAL NOT NULL,
                time_entry_id INTEGER NULL,
                FOREIGN KEY (invoice_id) REFERENCES invoices(id) ON DELETE CASCADE,
                FOREIGN KEY (time_entry_id) REFERENCES time_entries(id)
            );

            CREATE TABLE IF NOT EXISTS time_entries (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                date TEXT NOT NULL,
                relation_name TEXT NULL,
                project TEXT NULL,
                description TEXT NOT NULL,
                hours REAL NOT NULL,
                hourly_rate REAL NOT NULL,
                is_billable INTEGER NOT NULL,
                is_invoiced INTEGER NOT NULL,
                invoice_id INTEGER NULL,
                created_at TEXT NOT NULL
            );

            CREATE TABLE IF NOT EXISTS journal_entries (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                date TEXT NOT NULL,
                source_type TEXT NOT NULL,
                source_id INTEGER NULL,
                description TEXT NOT NULL,
                created_at TEXT NOT NULL
            );

            CREATE TABLE IF NOT EXISTS journal_lines (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                journal_entry_id INTEGER NOT NULL,
                ledger_number INTEGER NOT NULL,
                debit REAL NOT NULL,
                credit REAL NOT NULL,
                description TEXT NULL,
                FOREIGN KEY (journal_entry_id) REFERENCES journal_entries(id) ON DELETE CASCADE,
                FOREIGN KEY (ledger_number) REFERENCES ledger_accounts(number)
            );

            CREATE TABLE IF NOT EXISTS documents (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                document_date TEXT NOT NULL,
                title TEXT NOT NULL,
                linked_type TEXT NOT NULL,
                linked_id INTEGER NULL,
                original_file_name TEXT NOT NULL,
                stored_path TEXT NOT NULL,
                notes TEXT NULL,
                created_at TEXT NOT NULL
            );

            CREATE TABLE IF NOT EXISTS fiscal_years (
                year INTEGER PRIMARY KEY,
                status TEXT NOT NULL,
                closed_at TEXT NULL
            );

            CREATE TABLE IF NOT EXISTS opening_balances (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                year INTEGER NOT NULL,
                ledger_number INTEGER NOT NULL,
                amount REAL NOT NULL,
                created_at TEXT NOT NULL,
                UNIQUE(year, ledger_number),
                FOREIGN KEY (ledger_number) REFERENCES ledger_accounts(number)
            );

            CREATE TABLE IF NOT EXISTS audit_logs (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                created_at TEXT NOT NULL,
                area TEXT NOT NULL,
                action TEXT NOT NULL,
                target_type TEXT NULL,
                target_id INTEGER NULL,
                description TEXT NOT NULL
            );
            """);

        // CREATE TABLE IF NOT EXISTS does not alter existing tables, so older databases gain new
        // columns here. Each NOT NULL column carries a default, which SQLite requires when adding
        // such a column.
        EnsureColumn(connection, "ledger_accounts", "is_active", "INTEGER NOT NULL DEFAULT 1");
        EnsureColumn(connection, "ledger_accounts", "account_type", "TEXT NULL");
        EnsureColumn(connection, "ledger_accounts", "vat_code", "TEXT NULL");
        EnsureColumn(connection, "ledger_accounts", "gbl_code", "TEXT NULL");
        EnsureColumn(connection, "ledger_accounts", "sole_proprietor_code", "TEXT NULL");
        EnsureColumn(connection, "bank_mutations", "import_key", "TEXT NULL");
        EnsureColumn(connection, "bank_mutations", "status", "TEXT NOT NULL DEFAULT 'Open'");
        EnsureColumn(connection, "bank_mutations", "linked_type", "TEXT NULL");
        EnsureColumn(connection, "bank_mutations", "linked_id", "INTEGER NULL");
        EnsureColumn(connection, "relations", "chamber_of_commerce", "TEXT NULL");
        EnsureColumn(connection, "relations", "iban", "TEXT NULL");
        EnsureColumn(connection, "relations", "payment_term_days", "INTEGER NULL");
        EnsureColumn(connection, "relations", "default_vat_rate", "REAL NULL");
        EnsureColumn(connection, "invoices", "paid_date", "TEXT NULL");
        EnsureColumn(connection, "invoices", "last_reminder_date", "TEXT NULL");
        EnsureColumn(connection, "time_entries", "invoice_id", "INTEGER NULL");
        // Seeding runs on this connection without a transaction, so each INSERT and UPDATE commits
        // on its own.
        SeedSettings(connection);
        SeedLedger(connection);
    }

    /// <summary>
    /// FromInvoice builds the single line with invoice id 0. NormalizeInvoiceLines then stamps the
    /// real id on it and recomputes its amounts from quantity and unit price, while the header
    /// keeps the totals that were passed in.
    /// </summary>
    public void AddInvoice(Invoice invoice)
    {
        // A header-only invoice is stored as a single line built from the header.
        AddInvoice(invoice, [InvoiceLine.FromInvoice(0, invoice)]);
    }

    /// <summary>
    /// The header insert yields the new id, which NormalizeInvoiceLines puts on every line. Header
    /// totals are stored as given and are not recomputed from the lines, so the caller keeps the
    /// two consistent.
    /// </summary>
    public void AddInvoice(Invoice invoice, IReadOnlyList<InvoiceLine> lines)
    {
        using var connection = Open();
        using var transaction = connection.BeginTransaction();

        try
        {
            // InsertInvoice reads last_insert_rowid in the same command, so the id belongs to this
            // insert.
            var invoiceId = InsertInvoice(connection, transaction, invoice);
            foreach (var line in NormalizeInvoiceLines(invoiceId, lines))
            {
                InsertInvoiceLine(connection, transaction, line);
            }

            // The audit row is written after Commit through a separate connection. While this
            // transaction still held its write lock, that second connection could not have written
            // to the file.
            transaction.Commit();
            AddAuditLog("Facturen", "Aangemaakt", "Factuur", invoiceId, $"{invoice.InvoiceNumber} - {invoice.RelationName} - {Money.Format(invoice.GrossAmount)}");
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Uses the same single-line path as the header-only AddInvoice. Any lines the invoice already
    /// had are replaced by this one line.
    /// </summary>
    public void UpdateInvoice(Invoice invoice)
    {
        UpdateInvoice(invoice, [InvoiceLine.FromInvoice(invoice.Id, invoice)]);
    }

    /// <summary>
    /// Ids of zero or below are rejected before a connection is opened. The header update, line
    /// delete and line reinsert then share one transaction, so a failure at any step leaves the old
    /// invoice as it was.
    /// </summary>
    public void UpdateInvoice(Invoice invoice, IReadOnlyList<InvoiceLine> lines)
    {
        if (invoice.Id <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(invoice), "Een bestaande factuur heeft een geldig id nodig.");
        }

        using var connection = Open();
        using var transaction = connection.BeginTransaction();

        try
        {
            UpdateInvoiceHeader(connection, transaction, invoice);
            // Lines are deleted and reinserted, so line ids change on every save. Time-entry links
            // travel with each line.
            Execute(connection, transaction,
                "DELETE FROM invoice_lines WHERE invoice_id = @invoiceId;",
                ("@invoiceId", invoice.Id));

            // Lines are normalized against invoice.Id, the same id that the DELETE above used.
            foreach (var line in NormalizeInvoiceLines(invoice.Id, lines))
            {
                InsertInvoiceLine(connection, transaction, line);
            }

            transaction.Commit();
            AddAuditLog("Facturen", "Gewijzigd", "Factuur", invoice.Id, $"{invoice.InvoiceNumber} - {invoice.RelationName} - {Money.Format(invoice.GrossAmount)}");
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Releasing the hours, deleting the lines and deleting the header share one transaction.
    /// Journal entries built from this invoice remain until RebuildAutomaticJournal runs again.
    /// </summary>
    public void DeleteInvoice(int id)
    {
        using var connection = Open();
        using var transaction = connection.BeginTransaction();

        try
        {
            // Time entries are released first so they become billable again once the invoice is
            // gone.
            Execute(connection, transaction, "UPDATE time_entries SET is_invoiced = 0, invoice_id = NULL WHERE invoice_id = @id;",
                ("@id", id));
            // The lines are deleted explicitly because ON DELETE CASCADE on invoice_lines does not
            // fire while Open turns foreign keys off.
            Execute(connection, transaction, "DELETE FROM invoice_lines WHERE invoice_id = @id;",
                ("@id", id));
            Execute(connection, transaction, "DELETE FROM invoices WHERE id = @id;",
                ("@id", id));
            transaction.Commit();
            // The audit text names only the id, because the invoice row is already gone.
            AddAuditLog("Facturen", "Verwijderd", "Factuur", id, $"Factuur #{id} verwijderd.");
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// The WHERE clause leaves Betaald invoices as they are. The audit row is added either way,
    /// since the number of updated rows is not read.
    /// </summary>
    public void MarkInvoiceSent(int id)
    {
        using var connection = Open();
        Execute(connection,
            "UPDATE invoices SET status = 'Verzonden' WHERE id = @id AND status <> 'Betaald';",
            ("@id", id));
        AddAuditLog("Facturen", "Verzonden", "Factuur", id, $"Factuur #{id} gemarkeerd als verzonden.");
    }

    /// <summary>
    /// Sets both the status and the date that ShouldRemindInvoice uses for its 14-day spacing.
    /// Betaald invoices are left unchanged.
    /// </summary>
    public void MarkInvoiceReminded(int id, DateTime reminderDate)
    {
        using var connection = Open();
        Execute(connection,
            """
            UPDATE invoices
            SET status = 'Herinnerd',
                last_reminder_date = @reminderDate
            WHERE id = @id AND status <> 'Betaald';
            """,
            ("@id", id),
            ("@reminderDate", ToDbDate(reminderDate)));
        AddAuditLog("Facturen", "Herinnerd", "Factuur", id, $"Factuur #{id} herinnerd op {reminderDate:dd-MM-yyyy}.");
    }

    /// <summary>
    /// Unlike the sent and reminded updates, this statement has no status guard. It also applies to
    /// Concept and Vervallen invoices and overwrites an earlier paid date.
    /// </summary>
    public void MarkInvoicePaid(int id, DateTime paidDate)
    {
        using var connection = Open();
        Execute(connection,
            "UPDATE invoices SET status = 'Betaald', paid_date = @paidDate WHERE id = @id;",
            ("@id", id),
            ("@paidDate", ToDbDate(paidDate)));
        AddAuditLog("Facturen", "Betaald", "Factuur", id, $"Factuur #{id} betaald op {paidDate:dd-MM-yyyy}.");
    }

    /// <summary>
    /// SQLite compares TEXT with binary collation by default, so the match is exact and
    /// case-sensitive. Example: F-017 and f-017 count as different numbers.
    /// </summary>
    public bool InvoiceNumberExists(string invoiceNumber, int? exceptInvoiceId = null)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT COUNT(*)
            FROM invoices
            WHERE invoice_number = @invoiceNumber
              AND (@exceptInvoiceId IS NULL OR id <> @exceptInvoiceId);
            """;
        command.Parameters.AddWithValue("@invoiceNumber", invoiceNumber.Trim());
        // DBNull makes the IS NULL branch true, so no row is excluded. With an id, that one
        // invoice is skipped.
        command.Parameters.AddWithValue("@exceptInvoiceId", exceptInvoiceId is null ? DBNull.Value : exceptInvoiceId.Value);
        // Pass the invoice's own id when editing so it does not count as a duplicate. The number
        // is trimmed before comparing.
        return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
    }

    /// <summary>
    /// Returns the lines in insertion order. An unknown invoice id gives an empty list rather than
    /// an error.
    /// </summary>
    public IReadOnlyList<InvoiceLine> GetInvoiceLines(int invoiceId)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT id, invoice_id, description, quantity, unit_price, vat_rate,
                   net_amount, vat_amount, gross_amount, time_entry_id
            FROM invoice_lines
            WHERE invoice_id = @invoiceId
            ORDER BY id;
            """;
        command.Parameters.AddWithValue("@invoiceId", invoiceId);
        using var reader = command.ExecuteReader();
        var lines = new List<InvoiceLine>();
        while (reader.Read())
        {
            lines.Add(ReadInvoiceLine(reader));
        }

        return lines;
    }

    /// <summary>
    /// Turns all open billable hours of one relation into a new Concept invoice, one line per
    /// entry, and marks those entries invoiced. Everything happens in one transaction, and the new
    /// invoice id is returned. The invoice number is stored as passed in.
    /// </summary>
    public int CreateInvoiceFromTimeEntries(string relationName, string invoiceNumber, DateTime invoiceDate, DateTime? dueDate, decimal vatRate)
    {
        // The name is trimmed before the check, so a name made only of spaces is rejected. The
        // trimmed name is used for both the lookup and the invoice header.
        var relation = relationName.Trim();
        if (string.IsNullOrWhiteSpace(relation))
        {
            throw new ArgumentException("Kies eerst een klant.", nameof(relationName));
        }

        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            // The open hours are read inside the same transaction that later marks them invoiced.
            var entries = GetOpenBillableTimeEntries(connection, transaction, relation);
            if (entries.Count == 0)
            {
                throw new InvalidOperationException("Geen open factureerbare uren gevonden voor deze klant.");
            }

            // The lines are built in memory first, so the header totals can be summed before
            // anything is inserted.
            var lines = entries.Select(entry =>
            {
                // The description takes the form dd-MM-yyyy - description, with the project and a
                // colon placed before the description when a project is set.
                var description = string.IsNullOrWhiteSpace(entry.Project)
                    ? $"{entry.Date:dd-MM-yyyy} - {entry.Description}"
                    : $"{entry.Date:dd-MM-yyyy} - {entry.Project}: {entry.Description}";
                // The net amount comes from entry.Amount, while quantity and unit price come from
                // Hours and HourlyRate. The net is not recomputed from those two here.
                var net = entry.Amount;
                // VAT is rounded per line. The header totals are sums of the rounded lines, so
                // they can differ by cents from the rate applied to the total.
                var vat = Money.Round(net * vatRate / 100m);
                // Example: net 200 at 21% gives VAT 42 and gross 242. The last argument puts the
                // source entry's id on the line as TimeEntryId.
                return new InvoiceLine(0, 0, description, entry.Hours, entry.HourlyRate, vatRate, net, vat, Money.Round(net + vat), entry.Id);
            }).ToList();

            // Both sums add up values that were already rounded per line, so only the gross needs
            // one more rounding.
            var totalNet = lines.Sum(line => line.NetAmount);
            var totalVat = lines.Sum(line => line.VatAmount);
            // The header gets id 0 for the insert, no paid or reminder date, and status Concept.
            // Its rate is the same rate used on every line, and its description spans the earliest
            // and latest entry dates.
            var invoice = new Invoice(
                0,
                invoiceNumber,
                invoiceDate,
                dueDate,
                null,
                null,
                relation,
                $"Uren {entries.Min(entry => entry.Date):dd-MM-yyyy} t/m {entries.Max(entry => entry.Date):dd-MM-yyyy}",
                "Concept",
                vatRate,
                totalNet,
                totalVat,
                Money.Round(totalNet + totalVat));
            var invoiceId = InsertInvoice(connection, transaction, invoice);

            foreach (var line in lines)
            {
                // The lines are inserted directly, without NormalizeInvoiceLines, so their amounts
                // stay as built above. Only the new invoice id is filled in.
                InsertInvoiceLine(connection, transaction, line with { InvoiceId = invoiceId });
            }

            // There is one parameter per entry. Only the placeholder names are joined into the SQL
            // text.
            var parameters = new List<(string, object?)> { ("@invoiceId", invoiceId) };
            // Example: three entries give @id0, @id1 and @id2, and the clause becomes IN
            // (@id0,@id1,@id2). The zero-count check above guarantees the list is never empty.
            parameters.AddRange(entries.Select((entry, index) => ($"@id{index}", (object?)entry.Id)));

            Execute(
                connection,
                transaction,
                "UPDATE time_entries SET is_invoiced = 1, invoice_id = @invoiceId WHERE id IN (" + string.Join(",", entries.Select((_, index) => $"@id{index}")) + ");",
                parameters.ToArray());

            transaction.Commit();
            return invoiceId;
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Sorted by newest invoice date first, and by higher id first within one day. Every row is
    /// loaded; the bank suggestions, the reminder summary and the journal rebuild filter them in
    /// memory.
    /// </summary>
    public IReadOnlyList<Invoice> GetInvoices()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT id, invoice_number, invoice_date, due_date, paid_date, last_reminder_date, relation_name, description, status,
                   vat_rate, net_amount, vat_amount, gross_amount
            FROM invoices
            ORDER BY invoice_date DESC, id DESC;
            """;
        using var reader = command.ExecuteReader();
        var invoices = new List<Invoice>();
        while (reader.Read())
        {
            // The ordinals must follow the SELECT column order. Nullable dates are parsed only
            // when present, and any stored date not in yyyy-MM-dd form throws in FromDbDate.
            invoices.Add(new Invoice(
                reader.GetInt32(0),
                reader.GetString(1),
                FromDbDate(reader.GetString(2)),
                reader.IsDBNull(3) ? null : FromDbDate(reader.GetString(3)),
                reader.IsDBNull(4) ? null : FromDbDate(reader.GetString(4)),
                reader.IsDBNull(5) ? null : FromDbDate(reader.GetString(5)),
                GetNullableString(reader, 6),
                reader.GetString(7),
                reader.GetString(8),
                reader.GetDecimal(9),
                reader.GetDecimal(10),
                reader.GetDecimal(11),
                reader.GetDecimal(12)));
        }

        return invoices;
    }

    /// <summary>
    /// Stores the entry exactly as given, including its invoiced flag and invoice id. No audit row
    /// is written for time entries.
    /// </summary>
    public void AddTimeEntry(TimeEntry entry)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO time_entries (
                date, relation_name, project, description, hours, hourly_rate,
                is_billable, is_invoiced, invoice_id, created_at
            )
            VALUES (
                @date, @relationName, @project, @description, @hours, @hourlyRate,
                @isBillable, @isInvoiced, @invoiceId, @createdAt
            );
            """;
        AddTimeEntryParameters(command, entry);
        // created_at is UTC in round-trip format, the same form GetAuditLogs parses for its own
        // table.
        command.Parameters.AddWithValue("@createdAt", DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Every column comes from the passed entry, including is_invoiced and invoice_id. The caller
    /// must pass the current link values to keep the entry attached to its invoice.
    /// </summary>
    public void UpdateTimeEntry(TimeEntry entry)
    {
        if (entry.Id <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(entry), "Een bestaande urenregel heeft een geldig id nodig.");
        }

        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            UPDATE time_entries
            SET date = @date,
                relation_name = @relationName,
                project = @project,
                description = @description,
                hours = @hours,
                hourly_rate = @hourlyRate,
                is_billable = @isBillable,
                is_invoiced = @isInvoiced,
                invoice_id = @invoiceId
            WHERE id = @id;
            """;
        command.Parameters.AddWithValue("@id", entry.Id);
        AddTimeEntryParameters(command, entry);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Deletes only the entry. An invoice line that points to it keeps its time_entry_id.
    /// </summary>
    public void DeleteTimeEntry(int id)
    {
        using var connection = Open();
        Execute(connection, "DELETE FROM time_entries WHERE id = @id;",
            ("@id", id));
    }

    /// <summary>
    /// Sorted by newest date first. The flags are read as 1 meaning true, so any other stored value
    /// reads as false.
    /// </summary>
    public IReadOnlyList<TimeEntry> GetTimeEntries()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT id, date, relation_name, project, description, hours, hourly_rate, is_billable, is_invoiced, invoice_id
            FROM time_entries
            ORDER BY date DESC, id DESC;
            """;
        using var reader = command.ExecuteReader();
        var entries = new List<TimeEntry>();
        while (reader.Read())
        {
            entries.Add(new TimeEntry(
                reader.GetInt32(0),
                FromDbDate(reader.GetString(1)),
                GetNullableString(reader, 2),
                GetNullableString(reader, 3),
                reader.GetString(4),
                reader.GetDecimal(5),
                reader.GetDecimal(6),
                reader.GetInt32(7) == 1,
                reader.GetInt32(8) == 1,
                reader.IsDBNull(9) ? null : reader.GetInt32(9)));
        }

        return entries;
    }

    /// <summary>
    /// Dates in a closed fiscal year are refused before a connection is opened. The journal is not
    /// touched here; RebuildAutomaticJournal picks up the booking later.
    /// </summary>
    public void AddTransaction(BookTransaction transaction)
    {
        EnsureYearIsOpen(transaction.InvoiceDate);
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO transactions (
                type, invoice_date, payment_date, invoice_number, relation_name, description,
                ledger_number, vat_rate, gross_amount, vat_amount, net_amount, bank_statement_number, created_at
            )
            VALUES (
                @type, @invoiceDate, @paymentDate, @invoiceNumber, @relationName, @description,
                @ledgerNumber, @vatRate, @grossAmount, @vatAmount, @netAmount, @bankStatementNumber, @createdAt
            );
            """;

        // The type is stored as its database text. GetTransactions filters on it, and the audit
        // row uses it as the target type.
        command.Parameters.AddWithValue("@type", transaction.Type.ToDbValue());
        command.Parameters.AddWithValue("@invoiceDate", ToDbDate(transaction.InvoiceDate));
        // A missing payment date becomes NULL. The journal rebuild then dates the entry by the
        // invoice date instead.
        command.Parameters.AddWithValue("@paymentDate", transaction.PaymentDate.HasValue ? ToDbDate(transaction.PaymentDate.Value) : DBNull.Value);
        command.Parameters.AddWithValue("@invoiceNumber", NullIfEmpty(transaction.InvoiceNumber));
        command.Parameters.AddWithValue("@relationName", NullIfEmpty(transaction.RelationName));
        command.Parameters.AddWithValue("@description", transaction.Description);
        command.Parameters.AddWithValue("@ledgerNumber", transaction.LedgerNumber);
        command.Parameters.AddWithValue("@vatRate", transaction.VatRate);
        command.Parameters.AddWithValue("@grossAmount", transaction.GrossAmount);
        command.Parameters.AddWithValue("@vatAmount", transaction.VatAmount);
        command.Parameters.AddWithValue("@netAmount", transaction.NetAmount);
        command.Parameters.AddWithValue("@bankStatementNumber", NullIfEmpty(transaction.BankStatementNumber));
        command.Parameters.AddWithValue("@createdAt", DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
        command.ExecuteNonQuery();
        // LastInsertRowId is read on the same connection right after the insert, so it is this
        // booking's id.
        var id = Convert.ToInt32(connection.LastInsertRowId, CultureInfo.InvariantCulture);
        AddAuditLog("Boekingen", "Aangemaakt", transaction.Type.ToDbValue(), id, $"{transaction.InvoiceNumber} - {transaction.RelationName} - {Money.Format(transaction.GrossAmount)}");
    }

    /// <summary>
    /// The closed-year check uses the date being saved. The WHERE clause also requires the stored
    /// type to match, so an update with a different type changes no row.
    /// </summary>
    public void UpdateTransaction(BookTransaction transaction)
    {
        if (transaction.Id <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(transaction), "Een bestaande boeking heeft een geldig id nodig.");
        }

        EnsureYearIsOpen(transaction.InvoiceDate);
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            UPDATE transactions
            SET invoice_date = @invoiceDate,
                payment_date = @paymentDate,
                invoice_number = @invoiceNumber,
                relation_name = @relationName,
                description = @description,
                ledger_number = @ledgerNumber,
                vat_rate = @vatRate,
                gross_amount = @grossAmount,
                vat_amount = @vatAmount,
                net_amount = @netAmount,
                bank_statement_number = @bankStatementNumber
            WHERE id = @id AND type = @type;
            """;

        // @type appears only in the WHERE clause, so this update cannot change a booking's type.
        command.Parameters.AddWithValue("@id", transaction.Id);
        command.Parameters.AddWithValue("@type", transaction.Type.ToDbValue());
        command.Parameters.AddWithValue("@invoiceDate", ToDbDate(transaction.InvoiceDate));
        command.Parameters.AddWithValue("@paymentDate", transaction.PaymentDate.HasValue ? ToDbDate(transaction.PaymentDate.Value) : DBNull.Value);
        command.Parameters.AddWithValue("@invoiceNumber", NullIfEmpty(transaction.InvoiceNumber));
        command.Parameters.AddWithValue("@relationName", NullIfEmpty(transaction.RelationName));
        command.Parameters.AddWithValue("@description", transaction.Description);
        command.Parameters.AddWithValue("@ledgerNumber", transaction.LedgerNumber);
        command.Parameters.AddWithValue("@vatRate", transaction.VatRate);
        command.Parameters.AddWithValue("@grossAmount", transaction.GrossAmount);
        command.Parameters.AddWithValue("@vatAmount", transaction.VatAmount);
        command.Parameters.AddWithValue("@netAmount", transaction.NetAmount);
        command.Parameters.AddWithValue("@bankStatementNumber", NullIfEmpty(transaction.BankStatementNumber));
        command.ExecuteNonQuery();
        AddAuditLog("Boekingen", "Gewijzigd", transaction.Type.ToDbValue(), transaction.Id, $"{transaction.InvoiceNumber} - {transaction.RelationName} - {Money.Format(transaction.GrossAmount)}");
    }

    /// <summary>
    /// The stored invoice date is read first, so a booking in a closed year cannot be deleted. An
    /// unknown id has no date, skips the check, and the DELETE then removes nothing.
    /// </summary>
    public void DeleteTransaction(int id)
    {
        using var connection = Open();
        if (GetTransactionDate(connection, id) is DateTime date)
        {
            EnsureYearIsOpen(date);
        }

        Execute(connection, "DELETE FROM transactions WHERE id = @id;",
            ("@id", id));
        AddAuditLog("Boekingen", "Verwijderd", "Boeking", id, $"Boeking #{id} verwijderd.");
    }

    /// <summary>
    /// The import-key check exists only in AddBankMutations. This single insert stores the key as
    /// given.
    /// </summary>
    public void AddBankMutation(BankMutation mutation)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO bank_mutations (date, counter_account, name, description, iban, code, debit, credit, import_key, status, linked_type, linked_id, created_at)
            VALUES (@date, @counterAccount, @name, @description, @iban, @code, @debit, @credit, @importKey, @status, @linkedType, @linkedId, @createdAt);
            """;
        AddBankMutationParameters(command, mutation);
        command.Parameters.AddWithValue("@createdAt", DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
        command.ExecuteNonQuery();
        var id = Convert.ToInt32(connection.LastInsertRowId, CultureInfo.InvariantCulture);
        // The audit amount is credit minus debit, so money in shows as positive and money out as
        // negative.
        AddAuditLog("Bank", "Aangemaakt", "Bankmutatie", id, $"{mutation.Date:dd-MM-yyyy} - {mutation.Name} - {Money.Format(mutation.Credit - mutation.Debit)}");
    }

    /// <summary>
    /// Imports a batch in one transaction and returns how many rows were inserted and how many were
    /// skipped by key. If any insert fails, the whole batch rolls back, including rows already
    /// counted as imported.
    /// </summary>
    public BankImportResult AddBankMutations(IReadOnlyList<BankMutation> mutations)
    {
        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        var imported = 0;
        var skipped = 0;

        try
        {
            foreach (var mutation in mutations)
            {
                // The import-key check runs inside the transaction, so a key inserted earlier in
                // the same batch also causes a skip. Mutations without a key are always inserted.
                if (!string.IsNullOrWhiteSpace(mutation.ImportKey) && BankImportKeyExists(connection, transaction, mutation.ImportKey))
                {
                    skipped++;
                    continue;
                }

                // Each insert gets its own command, bound to the batch transaction and disposed at
                // the end of the loop pass.
                using var command = connection.CreateCommand();
                command.Transaction = transaction;
                command.CommandText = """
                    INSERT INTO bank_mutations (date, counter_account, name, description, iban, code, debit, credit, import_key, status, linked_type, linked_id, created_at)
                    VALUES (@date, @counterAccount, @name, @description, @iban, @code, @debit, @credit, @importKey, @status, @linkedType, @linkedId, @createdAt);
                    """;
                AddBankMutationParameters(command, mutation);
                command.Parameters.AddWithValue("@createdAt", DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
                command.ExecuteNonQuery();
                imported++;
            }

            transaction.Commit();
            // The audit row is written after the commit and only when something was imported.
            if (imported > 0)
            {
                AddAuditLog("Bank", "Geimporteerd", "Bankmutatie", null, $"{imported} bankmutaties geimporteerd. Overgeslagen: {skipped}.");
            }

            return new BankImportResult(imported, skipped);
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// NullIfEmpty turns empty text fields into NULL. The audit row uses the relation's display
    /// name as its description.
    /// </summary>
    public void AddRelation(BusinessRelation relation)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO relations (
                type, company_name, first_name, last_name, address, postal_code, city, country,
                phone, email, vat_number, chamber_of_commerce, iban, payment_term_days, default_vat_rate, created_at
            )
            VALUES (
                @type, @companyName, @firstName, @lastName, @address, @postalCode, @city, @country,
                @phone, @email, @vatNumber, @chamberOfCommerce, @iban, @paymentTermDays, @defaultVatRate, @createdAt
            );
            """;

        AddRelationParameters(command, relation);
        command.Parameters.AddWithValue("@createdAt", DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
        command.ExecuteNonQuery();
        var id = Convert.ToInt32(connection.LastInsertRowId, CultureInfo.InvariantCulture);
        AddAuditLog("Relaties", "Aangemaakt", relation.Type.ToDbValue(), id, relation.DisplayName);
    }

    public void UpdateRelation(BusinessRelation relation)
    {
        if (relation.Id <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(relation), "Een bestaande relatie heeft een geldig id nodig.");
        }

        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            UPDATE relations
            SET type = @type,
                company_name = @companyName,
                first_name = @firstName,
                last_name = @lastName,
                address = @address,
                postal_code = @postalCode,
                city = @city,
                country = @country,
                phone = @phone,
                email = @email,
                vat_number = @vatNumber,
                chamber_of_commerce = @chamberOfCommerce,
                iban = @iban,
                payment_term_days = @paymentTermDays,
                default_vat_rate = @defaultVatRate
            WHERE id = @id;
            """;
        command.Parameters.AddWithValue("@id", relation.Id);
        AddRelationParameters(command, relation);
        command.ExecuteNonQuery();
        AddAuditLog("Relaties", "Gewijzigd", relation.Type.ToDbValue(), relation.Id, relation.DisplayName);
    }

    /// <summary>
    /// Invoices, bookings and time entries store the relation name as text and not this id, so they
    /// are not affected by this delete.
    /// </summary>
    public void DeleteRelation(int id)
    {
        using var connection = Open();
        Execute(connection, "DELETE FROM relations WHERE id = @id;",
            ("@id", id));
        AddAuditLog("Relaties", "Verwijderd", "Relatie", id, $"Relatie #{id} verwijderd.");
    }

    /// <summary>
    /// Every column comes from the passed mutation, including status and link. An empty status is
    /// saved as Open through AddBankMutationParameters.
    /// </summary>
    public void UpdateBankMutation(BankMutation mutation)
    {
        if (mutation.Id <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(mutation), "Een bestaande bankmutatie heeft een geldig id nodig.");
        }

        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            UPDATE bank_mutations
            SET date = @date,
                counter_account = @counterAccount,
                name = @name,
                description = @description,
                iban = @iban,
                code = @code,
                debit = @debit,
                credit = @credit,
                import_key = @importKey,
                status = @status,
                linked_type = @linkedType,
                linked_id = @linkedId
            WHERE id = @id;
            """;
        command.Parameters.AddWithValue("@id", mutation.Id);
        AddBankMutationParameters(command, mutation);
        command.ExecuteNonQuery();
        AddAuditLog("Bank", "Gewijzigd", "Bankmutatie", mutation.Id, $"{mutation.Date:dd-MM-yyyy} - {mutation.Name} - {Money.Format(mutation.Credit - mutation.Debit)}");
    }

    /// <summary>
    /// An invoice that was marked Betaald through a link to this mutation keeps that status and
    /// paid date.
    /// </summary>
    public void DeleteBankMutation(int id)
    {
        using var connection = Open();
        Execute(connection, "DELETE FROM bank_mutations WHERE id = @id;",
            ("@id", id));
        AddAuditLog("Bank", "Verwijderd", "Bankmutatie", id, $"Bankmutatie #{id} verwijderd.");
    }

    /// <summary>
    /// Marks the mutation Verwerkt with the given link and, in the same transaction, pays a linked
    /// invoice. linkedType is stored as given, and only the exact text Factuur triggers the invoice
    /// update.
    /// </summary>
    public void LinkBankMutation(int id, string linkedType, int? linkedId)
    {
        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            Execute(connection, transaction,
                """
                UPDATE bank_mutations
                SET status = 'Verwerkt',
                    linked_type = @linkedType,
                    linked_id = @linkedId
                WHERE id = @id;
                """,
                ("@id", id),
                ("@linkedType", linkedType),
                ("@linkedId", linkedId));

            // Linking to an invoice also marks that invoice paid, using the bank date. Other link
            // types only change the mutation.
            if (linkedType == "Factuur" && linkedId.HasValue)
            {
                // The date is read inside the transaction, so the invoice gets this mutation's own
                // booking date as its paid date.
                var paidDate = GetBankMutationDate(connection, transaction, id);
                // This update has no status guard, so a Concept or Vervallen invoice also becomes
                // Betaald.
                Execute(connection, transaction,
                    "UPDATE invoices SET status = 'Betaald', paid_date = @paidDate WHERE id = @invoiceId;",
                    ("@invoiceId", linkedId.Value),
                    ("@paidDate", ToDbDate(paidDate)));
            }

            transaction.Commit();
            AddAuditLog("Bank", "Gekoppeld", "Bankmutatie", id, $"Bankmutatie #{id} gekoppeld aan {linkedType} #{linkedId}.");
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Keeps any linked_id that is already set; only the status changes, plus the type when it is
    /// empty.
    /// </summary>
    public void MarkBankMutationProcessed(int id)
    {
        using var connection = Open();
        // An existing link type is kept; only an empty one becomes Handmatig (manual).
        Execute(connection,
            """
            UPDATE bank_mutations
            SET status = 'Verwerkt',
                linked_type = COALESCE(linked_type, 'Handmatig')
            WHERE id = @id;
            """,
            ("@id", id));
        AddAuditLog("Bank", "Verwerkt", "Bankmutatie", id, $"Bankmutatie #{id} handmatig verwerkt.");
    }

    /// <summary>
    /// Sets the mutation back to Open. An invoice that an earlier link marked Betaald keeps that
    /// status and paid date.
    /// </summary>
    public void ClearBankMutationLink(int id)
    {
        using var connection = Open();
        Execute(connection,
            """
            UPDATE bank_mutations
            SET status = 'Open',
                linked_type = NULL,
                linked_id = NULL
            WHERE id = @id;
            """,
            ("@id", id));
        AddAuditLog("Bank", "Koppeling gewist", "Bankmutatie", id, $"Koppeling van bankmutatie #{id} gewist.");
    }

    /// <summary>
    /// Builds ranked candidates for one mutation: unpaid invoices for money in, expense bookings
    /// for money out. ScoreBankMatch and ExplainBankMatch receive the same inputs, so each
    /// candidate's score and reason text describe the same tests.
    /// </summary>
    public IReadOnlyList<BankMatchSuggestion> GetBankMatchSuggestions(int bankMutationId)
    {
        // This reads all mutations to find one. An unknown id gives an empty list.
        var mutation = GetBankMutations().FirstOrDefault(row => row.Id == bankMutationId);
        if (mutation is null)
        {
            return [];
        }

        // A credit (money in) uses the credit amount and a debit uses the debit amount, so the
        // comparison is always against a positive number.
        var amount = mutation.Credit > 0 ? mutation.Credit : mutation.Debit;
        // Name and description are joined with a space. A null name leaves a leading space, which
        // Trim removes.
        var bankText = $"{mutation.Name} {mutation.Description}".Trim();
        var suggestions = new List<BankMatchSuggestion>();

        // A mutation with both credit and debit at zero matches neither branch and returns an
        // empty list.
        if (mutation.Credit > 0)
        {
            // Money in is matched only against invoices that are neither Betaald nor Vervallen.
            // Money out is matched against every expense, whatever its link state.
            suggestions.AddRange(GetInvoices()
                .Where(invoice => invoice.Status != "Betaald" && invoice.Status != "Vervallen")
                .Select(invoice => new BankMatchSuggestion(
                    "Factuur",
                    invoice.Id,
                    invoice.InvoiceNumber,
                    invoice.RelationName,
                    invoice.GrossAmount,
                    ScoreBankMatch(amount, bankText, invoice.GrossAmount, invoice.InvoiceNumber, invoice.RelationName, invoice.Description),
                    ExplainBankMatch(amount, bankText, invoice.GrossAmount, invoice.InvoiceNumber, invoice.RelationName, invoice.Description))));
        }
        else if (mutation.Debit > 0)
        {
            // Candidates include expense bookings of every year, because GetTransactions does not
            // filter by date.
            suggestions.AddRange(GetTransactions(TransactionType.Expense)
                .Select(expense => new BankMatchSuggestion(
                    "Uitgave",
                    expense.Id,
                    expense.InvoiceNumber,
                    expense.RelationName,
                    expense.GrossAmount,
                    ScoreBankMatch(amount, bankText, expense.GrossAmount, expense.InvoiceNumber, expense.RelationName, expense.Description),
                    ExplainBankMatch(amount, bankText, expense.GrossAmount, expense.InvoiceNumber, expense.RelationName, expense.Description))));
        }

        // Candidates scoring 0 are dropped. Ties are ordered by the smallest amount difference,
        // and at most 10 are returned.
        return suggestions
            .Where(suggestion => suggestion.Score > 0)
            .OrderByDescending(suggestion => suggestion.Score)
            .ThenBy(suggestion => Math.Abs(suggestion.Amount - amount))
            .Take(10)
            .ToList();
    }

    /// <summary>
    /// This only considers mutations still marked Open. Each link goes through LinkBankMutation, so
    /// a linked invoice is also set to Betaald.
    /// </summary>
    public BankAutoMatchResult LinkCertainBankMatches(int minimumScore = 80)
    {
        // Each Open mutation that is handled without an exception adds to exactly one of these two
        // counters.
        var linked = 0;
        var skipped = 0;
        // The list of mutations is read once, before any link is made. GetBankMatchSuggestions
        // reads invoices afresh on each call, so an invoice that gets linked and set to Betaald
        // drops out as a candidate for later mutations.
        foreach (var mutation in GetBankMutations().Where(row => row.Status == "Open"))
        {
            // With the default threshold of 80, an exact amount (70) is not enough on its own. It
            // also needs the reference (+20) or the relation name (+10). Example: exact amount
            // plus relation is 70 + 10 = 80, which passes.
            var suggestion = GetBankMatchSuggestions(mutation.Id).FirstOrDefault();
            if (suggestion is null || suggestion.Score < minimumScore)
            {
                skipped++;
                continue;
            }

            // This recomputes the suggestions and drops the top candidate. If any other candidate
            // scores within 15 points of it, the line counts as ambiguous and is skipped. Example:
            // top 95 and runner-up 85 differ by 10, so it is not linked.
            var runnersUp = GetBankMatchSuggestions(mutation.Id).Where(row => row.LinkedType != suggestion.LinkedType || row.LinkedId != suggestion.LinkedId).ToList();
            if (runnersUp.Any(row => suggestion.Score - row.Score < 15))
            {
                skipped++;
                continue;
            }

            // Each link runs in its own transaction, so links made before a later failure stay
            // committed.
            LinkBankMutation(mutation.Id, suggestion.LinkedType, suggestion.LinkedId);
            linked++;
        }

        return new BankAutoMatchResult(linked, skipped);
    }

    /// <summary>
    /// Returns all years of one type, newest first. ReadTransaction depends on this exact column
    /// order.
    /// </summary>
    public IReadOnlyList<BookTransaction> GetTransactions(TransactionType type)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT id, type, invoice_date, payment_date, invoice_number, relation_name, description,
                   ledger_number, vat_rate, gross_amount, vat_amount, net_amount, bank_statement_number
            FROM transactions
            WHERE type = @type
            ORDER BY invoice_date DESC, id DESC;
            """;
        command.Parameters.AddWithValue("@type", type.ToDbValue());
        using var reader = command.ExecuteReader();
        var transactions = new List<BookTransaction>();
        while (reader.Read())
        {
            transactions.Add(ReadTransaction(reader));
        }

        return transactions;
    }

    /// <summary>
    /// Reads every mutation. GetBankMatchSuggestions and LinkCertainBankMatches also use it when
    /// they need a single row.
    /// </summary>
    public IReadOnlyList<BankMutation> GetBankMutations()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT id, date, counter_account, name, description, iban, code, debit, credit, import_key, status, linked_type, linked_id
            FROM bank_mutations
            ORDER BY date DESC, id DESC;
            """;
        using var reader = command.ExecuteReader();
        var mutations = new List<BankMutation>();
        while (reader.Read())
        {
            // The ordinals must follow the SELECT column order. The amounts are read as decimals
            // from REAL columns.
            mutations.Add(new BankMutation(
                reader.GetInt32(0),
                FromDbDate(reader.GetString(1)),
                GetNullableString(reader, 2),
                GetNullableString(reader, 3),
                reader.GetString(4),
                GetNullableString(reader, 5),
                GetNullableString(reader, 6),
                reader.GetDecimal(7),
                reader.GetDecimal(8),
                GetNullableString(reader, 9),
                reader.GetString(10),
                GetNullableString(reader, 11),
                reader.IsDBNull(12) ? null : reader.GetInt32(12)));
        }

        return mutations;
    }

    /// <summary>
    /// No file is copied or checked here; stored_path is saved as given. The new id comes from
    /// last_insert_rowid in the same command.
    /// </summary>
    public int AddDocument(BookDocument document)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO documents (
                document_date, title, linked_type, linked_id, original_file_name, stored_path, notes, created_at
            )
            VALUES (
                @documentDate, @title, @linkedType, @linkedId, @originalFileName, @storedPath, @notes, @createdAt
            );
            SELECT last_insert_rowid();
            """;
        AddDocumentParameters(command, document);
        command.Parameters.AddWithValue("@createdAt", DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
        return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// All columns except created_at are overwritten from the passed document. No audit row is
    /// written for documents.
    /// </summary>
    public void UpdateDocument(BookDocument document)
    {
        if (document.Id <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(document), "Een bestaand document heeft een geldig id nodig.");
        }

        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            UPDATE documents
            SET document_date = @documentDate,
                title = @title,
                linked_type = @linkedType,
                linked_id = @linkedId,
                original_file_name = @originalFileName,
                stored_path = @storedPath,
                notes = @notes
            WHERE id = @id;
            """;
        command.Parameters.AddWithValue("@id", document.Id);
        AddDocumentParameters(command, document);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Removes only the database row. The file at stored_path stays on disk.
    /// </summary>
    public void DeleteDocument(int id)
    {
        using var connection = Open();
        Execute(connection, "DELETE FROM documents WHERE id = @id;",
            ("@id", id));
    }

    /// <summary>
    /// Sorted by newest document date first, and by higher id first within one date.
    /// </summary>
    public IReadOnlyList<BookDocument> GetDocuments()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT id, document_date, title, linked_type, linked_id, original_file_name, stored_path, notes
            FROM documents
            ORDER BY document_date DESC, id DESC;
            """;
        using var reader = command.ExecuteReader();
        var documents = new List<BookDocument>();
        while (reader.Read())
        {
            documents.Add(new BookDocument(
                reader.GetInt32(0),
                FromDbDate(reader.GetString(1)),
                reader.GetString(2),
                reader.GetString(3),
                reader.IsDBNull(4) ? null : reader.GetInt32(4),
                reader.GetString(5),
                reader.GetString(6),
                GetNullableString(reader, 7)));
        }

        return documents;
    }

    /// <summary>
    /// Regenerates every journal entry that comes from invoices, income and expense bookings, all
    /// in one write transaction. An unbalanced entry throws in InsertJournalEntry, which rolls back
    /// the whole rebuild and leaves the previous journal in place. Fiscal-year status is not
    /// checked, so closed years are rebuilt as well.
    /// </summary>
    public void RebuildAutomaticJournal()
    {
        // Source rows are read up front through their own connections, before the write
        // transaction begins.
        var invoices = GetInvoices();
        var incomeTransactions = GetTransactions(TransactionType.Income);
        var expenseTransactions = GetTransactions(TransactionType.Expense);

        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            // Only the four automatic source types are cleared and rebuilt. Entries of type
            // private and opening_balance survive a rebuild. Lines are deleted explicitly before
            // their entries because the connection string does not turn on SQLite foreign key
            // enforcement, so ON DELETE CASCADE is not relied on.
            Execute(connection, transaction, """
                DELETE FROM journal_lines
                WHERE journal_entry_id IN (
                    SELECT id FROM journal_entries
                    WHERE source_type IN ('invoice', 'invoice_payment', 'income', 'expense')
                );
                """);
            // Entries are deleted after their lines. Both deletes belong to the transaction, so a
            // later failure brings them back.
            Execute(connection, transaction, """
                DELETE FROM journal_entries
                WHERE source_type IN ('invoice', 'invoice_payment', 'income', 'expense');
                """);

            // Concept and Vervallen invoices are never booked, compared without regard to case.
            foreach (var invoice in invoices.Where(ShouldBookInvoice))
            {
                // The invoice header totals are booked, not the line totals. All revenue goes to
                // 4000, and VAT goes to the payable ledger chosen by the header rate.
                InsertJournalEntry(connection, transaction, invoice.InvoiceDate, "invoice", invoice.Id, $"Factuur {invoice.InvoiceNumber} - {invoice.Description}",
                [
                    new JournalLineDraft(DebtorsLedgerNumber, invoice.GrossAmount, 0m, invoice.RelationName),
                    new JournalLineDraft(DefaultSalesLedgerNumber, 0m, invoice.NetAmount, invoice.Description),
                    new JournalLineDraft(VatPayableLedgerNumber(invoice.VatRate), 0m, invoice.VatAmount, "BTW verkoop")
                ]);

                // A payment entry is written when the status is Betaald or a paid date exists. Its
                // date falls back to the invoice date.
                if (invoice.Status == "Betaald" || invoice.PaidDate is not null)
                {
                    // Together with the invoice entry, this payment brings debtors to zero.
                    // Example: 200 net plus 42 VAT gives debtors debit 242, 4000 credit 200 and
                    // 2010 credit 42, followed by bank debit 242 and debtors credit 242.
                    InsertJournalEntry(connection, transaction, invoice.PaidDate ?? invoice.InvoiceDate, "invoice_payment", invoice.Id, $"Betaling factuur {invoice.InvoiceNumber}",
                    [
                        new JournalLineDraft(BankLedgerNumber, invoice.GrossAmount, 0m, invoice.RelationName),
                        new JournalLineDraft(DebtorsLedgerNumber, 0m, invoice.GrossAmount, invoice.RelationName)
                    ]);
                }
            }

            // Example: income of 121 gross at 21% gives bank debit 121, a credit of 100 on the
            // booking's ledger and 2010 credit 21. If the rounded gross differs from net plus VAT,
            // the entry is out of balance and the whole rebuild fails.
            foreach (var income in incomeTransactions)
            {
                // Income and expenses are dated by payment date when present, otherwise by invoice
                // date. They book straight against the bank ledger, not against debtors or
                // creditors.
                InsertJournalEntry(connection, transaction, income.PaymentDate ?? income.InvoiceDate, "income", income.Id, $"Inkomst - {income.Description}",
                [
                    new JournalLineDraft(BankLedgerNumber, income.GrossAmount, 0m, income.RelationName),
                    new JournalLineDraft(income.LedgerNumber, 0m, income.NetAmount, income.Description),
                    new JournalLineDraft(VatPayableLedgerNumber(income.VatRate), 0m, income.VatAmount, "BTW verkoop")
                ]);
            }

            // Mirrors income: the cost ledger and 2060 on the debit side, the bank credited for
            // the gross. Example: 60.50 gross, 50 net and 10.50 VAT. Expense VAT always goes to
            // 2060, whatever the rate.
            foreach (var expense in expenseTransactions)
            {
                InsertJournalEntry(connection, transaction, expense.PaymentDate ?? expense.InvoiceDate, "expense", expense.Id, $"Uitgave - {expense.Description}",
                [
                    new JournalLineDraft(expense.LedgerNumber, expense.NetAmount, 0m, expense.Description),
                    new JournalLineDraft(InputVatLedgerNumber, expense.VatAmount, 0m, "Voorbelasting"),
                    new JournalLineDraft(BankLedgerNumber, 0m, expense.GrossAmount, expense.RelationName)
                ]);
            }

            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// The year filter compares the first four characters of the stored date text, which depends on
    /// yyyy-MM-dd storage. Within an entry, lines keep their insertion order.
    /// </summary>
    public IReadOnlyList<JournalRow> GetJournalRows(int year)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT e.date, e.source_type, e.description, l.ledger_number, a.name, l.debit, l.credit
            FROM journal_entries e
            JOIN journal_lines l ON l.journal_entry_id = e.id
            LEFT JOIN ledger_accounts a ON a.number = l.ledger_number
            WHERE substr(e.date, 1, 4) = @year
            ORDER BY e.date DESC, e.id DESC, l.id;
            """;
        command.Parameters.AddWithValue("@year", year.ToString(CultureInfo.InvariantCulture));
        using var reader = command.ExecuteReader();
        var rows = new List<JournalRow>();
        while (reader.Read())
        {
            // SourceLabel translates the four automatic source types. Private and opening-balance
            // entries come through with their stored type text.
            rows.Add(new JournalRow(
                FromDbDate(reader.GetString(0)),
                SourceLabel(reader.GetString(1)),
                reader.GetString(2),
                reader.GetInt32(3),
                GetNullableString(reader, 4) ?? string.Empty,
                reader.GetDecimal(5),
                reader.GetDecimal(6)));
        }

        return rows;
    }

    /// <summary>
    /// COALESCE makes a year without lines return zeros, so the aggregate always yields one row.
    /// Entries written through InsertJournalEntry balance after rounding, so the two totals match
    /// up to the same rounding.
    /// </summary>
    public JournalTotals GetJournalTotals(int year)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT COALESCE(SUM(l.debit), 0), COALESCE(SUM(l.credit), 0)
            FROM journal_entries e
            JOIN journal_lines l ON l.journal_entry_id = e.id
            WHERE substr(e.date, 1, 4) = @year;
            """;
        command.Parameters.AddWithValue("@year", year.ToString(CultureInfo.InvariantCulture));
        using var reader = command.ExecuteReader();
        if (!reader.Read())
        {
            return new JournalTotals(0m, 0m);
        }

        return new JournalTotals(reader.GetDecimal(0), reader.GetDecimal(1));
    }

    /// <summary>
    /// SQLite sorts NULLs first in ascending order, so relations without a company name come before
    /// named companies. After that, rows are ordered by last name, first name and id.
    /// </summary>
    public IReadOnlyList<BusinessRelation> GetRelations(RelationType type)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT id, type, company_name, first_name, last_name, address, postal_code, city, country,
                   phone, email, vat_number, chamber_of_commerce, iban, payment_term_days, default_vat_rate
            FROM relations
            WHERE type = @type
            ORDER BY company_name, last_name, first_name, id;
            """;
        command.Parameters.AddWithValue("@type", type.ToDbValue());
        using var reader = command.ExecuteReader();
        var relations = new List<BusinessRelation>();
        while (reader.Read())
        {
            relations.Add(ReadRelation(reader));
        }

        return relations;
    }

    /// <summary>
    /// A number that is already in use breaks the primary key, and the insert throws.
    /// </summary>
    public void AddLedgerAccount(LedgerAccount account)
    {
        using var connection = Open();
        Execute(connection, """
            INSERT INTO ledger_accounts (number, name, is_active, account_type, vat_code, gbl_code, sole_proprietor_code)
            VALUES (@number, @name, @isActive, @accountType, @vatCode, @gblCode, @soleProprietorCode);
            """,
            ("@number", account.Number),
            ("@name", account.Name),
            ("@isActive", account.IsActive ? 1 : 0),
            ("@accountType", account.AccountType),
            ("@vatCode", account.VatCode),
            ("@gblCode", account.GblCode),
            ("@soleProprietorCode", account.SoleProprietorCode));
    }

    /// <summary>
    /// When the number changes, the account row and every transaction, opening balance and journal
    /// line that uses it move to the new number in one transaction. If the new number already
    /// exists, the primary key fails and nothing changes.
    /// </summary>
    public void UpdateLedgerAccount(int originalNumber, LedgerAccount account)
    {
        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            if (originalNumber != account.Number)
            {
                Execute(connection, transaction,
                    """
                    UPDATE ledger_accounts
                    SET number = @newNumber,
                        name = @name,
                        is_active = @isActive,
                        account_type = @accountType,
                        vat_code = @vatCode,
                        gbl_code = @gblCode,
                        sole_proprietor_code = @soleProprietorCode
                    WHERE number = @oldNumber;
                    """,
                    ("@newNumber", account.Number),
                    ("@name", account.Name),
                    ("@isActive", account.IsActive ? 1 : 0),
                    ("@accountType", account.AccountType),
                    ("@vatCode", account.VatCode),
                    ("@gblCode", account.GblCode),
                    ("@soleProprietorCode", account.SoleProprietorCode),
                    ("@oldNumber", originalNumber));
                // Renumbering also moves transactions, opening balances and journal lines to the new number.
                Execute(connection, transaction,
                    "UPDATE transactions SET ledger_number = @newNumber WHERE ledger_number = @oldNumber;",
                    ("@newNumber", account.Number),
                    ("@oldNumber", originalNumber));
                // Two statements share one command text and its parameters. The provider runs them
                // one after the other.
                Execute(connection, transaction,
                    """
                    UPDATE opening_balances SET ledger_number = @newNumber WHERE ledger_number = @oldNumber;
                    UPDATE journal_lines SET ledger_number = @newNumber WHERE ledger_number = @oldNumber;
                    """,
                    ("@newNumber", account.Number),
                    ("@oldNumber", originalNumber));
            }
            else
            {
                // When the number stays the same, only the descriptive fields and the active flag
                // change.
                Execute(connection, transaction,
                    """
                    UPDATE ledger_accounts
                    SET name = @name,
                        is_active = @isActive,
                        account_type = @accountType,
                        vat_code = @vatCode,
                        gbl_code = @gblCode,
                        sole_proprietor_code = @soleProprietorCode
                    WHERE number = @number;
                    """,
                    ("@number", account.Number),
                    ("@name", account.Name),
                    ("@isActive", account.IsActive ? 1 : 0),
                    ("@accountType", account.AccountType),
                    ("@vatCode", account.VatCode),
                    ("@gblCode", account.GblCode),
                    ("@soleProprietorCode", account.SoleProprietorCode));
            }

            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    public void DeleteOrDeactivateLedgerAccount(int number)
    {
        using var connection = Open();
        // The usage count holds only transactions; opening balances and journal lines also keep an
        // account in use. A used account is deactivated rather than deleted.
        if (GetLedgerUsageCount(connection, number) > 0 || IsLedgerInOpeningBalancesOrJournal(connection, number))
        {
            Execute(connection, "UPDATE ledger_accounts SET is_active = 0 WHERE number = @number;",
                ("@number", number));
            return;
        }

        Execute(connection, "DELETE FROM ledger_accounts WHERE number = @number;",
            ("@number", number));
    }

    /// <summary>
    /// Counts transactions only. Opening balances and journal lines are not included in this
    /// number.
    /// </summary>
    public int GetLedgerUsageCount(int number)
    {
        using var connection = Open();
        return GetLedgerUsageCount(connection, number);
    }

    /// <summary>
    /// Sorted by account number. With activeOnly, deactivated accounts are left out.
    /// </summary>
    public IReadOnlyList<LedgerAccount> GetLedgerAccounts(bool activeOnly = false)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = activeOnly
            ? "SELECT number, name, is_active, account_type, vat_code, gbl_code, sole_proprietor_code FROM ledger_accounts WHERE is_active = 1 ORDER BY number;"
            : "SELECT number, name, is_active, account_type, vat_code, gbl_code, sole_proprietor_code FROM ledger_accounts ORDER BY number;";
        using var reader = command.ExecuteReader();
        var accounts = new List<LedgerAccount>();
        while (reader.Read())
        {
            accounts.Add(new LedgerAccount(
                reader.GetInt32(0),
                reader.GetString(1),
                reader.GetInt32(2) == 1,
                GetNullableString(reader, 3),
                GetNullableString(reader, 4),
                GetNullableString(reader, 5),
                GetNullableString(reader, 6)));
        }

        return accounts;
    }

    /// <summary>
    /// Returns every key, sorted by key text.
    /// </summary>
    public IReadOnlyList<Setting> GetSettings()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT key, value FROM settings ORDER BY key;";
        using var reader = command.ExecuteReader();
        var settings = new List<Setting>();
        while (reader.Read())
        {
            settings.Add(new Setting(reader.GetString(0), reader.GetString(1)));
        }

        return settings;
    }

    /// <summary>
    /// Any status text other than Afgesloten passes EnsureYearIsOpen.
    /// </summary>
    public string GetFiscalYearStatus(int year)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT status FROM fiscal_years WHERE year = @year;";
        command.Parameters.AddWithValue("@year", year);
        // A year without a row counts as Open.
        return command.ExecuteScalar()?.ToString() ?? "Open";
    }

    /// <summary>
    /// Works as an upsert: a year without a row is created already closed, and closing it again
    /// refreshes closed_at. The year's bookings are not checked.
    /// </summary>
    public void CloseFiscalYear(int year)
    {
        using var connection = Open();
        Execute(connection,
            """
            INSERT INTO fiscal_years (year, status, closed_at)
            VALUES (@year, 'Afgesloten', @closedAt)
            ON CONFLICT(year) DO UPDATE SET status = 'Afgesloten', closed_at = excluded.closed_at;
            """,
            ("@year", year),
            ("@closedAt", DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture)));
        AddAuditLog("Boekjaar", "Afgesloten", "Boekjaar", year, $"Boekjaar {year} afgesloten.");
    }

    /// <summary>
    /// Also creates a row for a year that had none, with status Open and no closing time.
    /// </summary>
    public void ReopenFiscalYear(int year)
    {
        using var connection = Open();
        Execute(connection,
            """
            INSERT INTO fiscal_years (year, status, closed_at)
            VALUES (@year, 'Open', NULL)
            ON CONFLICT(year) DO UPDATE SET status = 'Open', closed_at = NULL;
            """,
            ("@year", year));
        AddAuditLog("Boekjaar", "Heropend", "Boekjaar", year, $"Boekjaar {year} heropend.");
    }

    /// <summary>
    /// Sorted by ledger number. An account missing from the chart shows with an empty name.
    /// </summary>
    public IReadOnlyList<OpeningBalanceRow> GetOpeningBalances(int year)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT b.id, b.year, b.ledger_number, COALESCE(a.name, ''), b.amount
            FROM opening_balances b
            LEFT JOIN ledger_accounts a ON a.number = b.ledger_number
            WHERE b.year = @year
            ORDER BY b.ledger_number;
            """;
        command.Parameters.AddWithValue("@year", year);
        using var reader = command.ExecuteReader();
        var rows = new List<OpeningBalanceRow>();
        while (reader.Read())
        {
            rows.Add(new OpeningBalanceRow(
                reader.GetInt32(0),
                reader.GetInt32(1),
                reader.GetInt32(2),
                reader.GetString(3),
                reader.GetDecimal(4)));
        }

        return rows;
    }

    /// <summary>
    /// The amount is rounded before storage. Saving the same year and ledger again replaces only
    /// the amount, so the first created_at is kept.
    /// </summary>
    public void SaveOpeningBalance(int year, int ledgerNumber, decimal amount)
    {
        // Opening balances are checked against 1 January of the year.
        EnsureYearIsOpen(new DateTime(year, 1, 1));
        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            Execute(connection, transaction,
                """
                INSERT INTO opening_balances (year, ledger_number, amount, created_at)
                VALUES (@year, @ledgerNumber, @amount, @createdAt)
                ON CONFLICT(year, ledger_number) DO UPDATE SET amount = excluded.amount;
                """,
                ("@year", year),
                ("@ledgerNumber", ledgerNumber),
                ("@amount", Money.Round(amount)),
                ("@createdAt", DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture)));
            // The year's opening entry is rebuilt inside the same transaction, so after the commit
            // the stored balances and their journal entry agree.
            RebuildOpeningBalanceJournal(connection, transaction, year);
            transaction.Commit();
            AddAuditLog("Boekjaar", "Beginbalans opgeslagen", "Boekjaar", year, $"Beginbalans {year}, grootboek {ledgerNumber}: {Money.Format(amount)}.");
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// The year is read inside the transaction before the delete. An unknown id skips both the
    /// closed-year check and the rebuild, and the DELETE removes nothing.
    /// </summary>
    public void DeleteOpeningBalance(int id)
    {
        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            var year = GetOpeningBalanceYear(connection, transaction, id);
            if (year is not null)
            {
                EnsureYearIsOpen(new DateTime(year.Value, 1, 1));
            }

            Execute(connection, transaction, "DELETE FROM opening_balances WHERE id = @id;",
                ("@id", id));
            if (year is not null)
            {
                RebuildOpeningBalanceJournal(connection, transaction, year.Value);
            }

            transaction.Commit();
            AddAuditLog("Boekjaar", "Beginbalans verwijderd", "Beginbalans", id, $"Beginbalansregel #{id} verwijderd.");
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Writes a two-line journal entry with no source row, so RebuildAutomaticJournal keeps it and
    /// never regenerates it. Example: a withdrawal of -50 gives 2130 debit 50 and 1020 credit 50.
    /// </summary>
    public void AddPrivateTransaction(DateTime date, decimal amount, bool isWithdrawal, string description)
    {
        EnsureYearIsOpen(date);
        // The sign of the amount is ignored. The direction comes only from isWithdrawal.
        var value = Money.Round(Math.Abs(amount));
        // The check runs after rounding, so an amount that rounds to zero is refused.
        if (value == 0)
        {
            throw new InvalidOperationException("Bedrag moet groter zijn dan nul.");
        }

        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            InsertJournalEntry(connection, transaction, date, "private", null, description,
            isWithdrawal
                ? [new JournalLineDraft(PrivateWithdrawalLedgerNumber, value, 0m, description), new JournalLineDraft(BankLedgerNumber, 0m, value, description)]
                : [new JournalLineDraft(BankLedgerNumber, value, 0m, description), new JournalLineDraft(PrivateDepositLedgerNumber, 0m, value, description)]);
            transaction.Commit();
            AddAuditLog("Boekingen", isWithdrawal ? "Prive-opname" : "Prive-storting", "Prive", null, $"{description} - {Money.Format(value)}.");
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Works as an upsert on the key. The key is trimmed, while the value is stored as given.
    /// </summary>
    public void SaveSetting(Setting setting)
    {
        if (string.IsNullOrWhiteSpace(setting.Key))
        {
            throw new ArgumentException("Instellingnaam is verplicht.", nameof(setting));
        }

        using var connection = Open();
        Execute(connection,
            """
            INSERT INTO settings (key, value)
            VALUES (@key, @value)
            ON CONFLICT(key) DO UPDATE SET value = excluded.value;
            """,
            ("@key", setting.Key.Trim()),
            ("@value", setting.Value));
        AddAuditLog("Instellingen", "Opgeslagen", "Instelling", null, $"Instelling '{setting.Key.Trim()}' opgeslagen.");
    }

    /// <summary>
    /// The old key is matched untrimmed and the new key is trimmed. Renaming a key to itself
    /// deletes it and inserts it again with the new value.
    /// </summary>
    public void RenameSetting(string originalKey, Setting setting)
    {
        if (string.IsNullOrWhiteSpace(originalKey))
        {
            throw new ArgumentException("Originele instellingnaam is verplicht.", nameof(originalKey));
        }

        if (string.IsNullOrWhiteSpace(setting.Key))
        {
            throw new ArgumentException("Instellingnaam is verplicht.", nameof(setting));
        }

        using var connection = Open();
        using var transaction = connection.BeginTransaction();
        try
        {
            // Rename deletes the old key and then upserts the new one. If the new key already
            // exists, its value is overwritten.
            Execute(connection, transaction,
                "DELETE FROM settings WHERE key = @key;",
                ("@key", originalKey));
            Execute(connection, transaction,
                """
                INSERT INTO settings (key, value)
                VALUES (@key, @value)
                ON CONFLICT(key) DO UPDATE SET value = excluded.value;
                """,
                ("@key", setting.Key.Trim()),
                ("@value", setting.Value));
            transaction.Commit();
            AddAuditLog("Instellingen", "Hernoemd", "Instelling", null, $"Instelling '{originalKey}' hernoemd naar '{setting.Key.Trim()}'.");
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// An unknown key deletes nothing but still adds an audit row. Deleting BTW-regime makes the
    /// VAT reports fall back to Normaal.
    /// </summary>
    public void DeleteSetting(string key)
    {
        using var connection = Open();
        Execute(connection, "DELETE FROM settings WHERE key = @key;",
            ("@key", key));
        AddAuditLog("Instellingen", "Verwijderd", "Instelling", null, $"Instelling '{key}' verwijderd.");
    }

    /// <summary>
    /// Each call opens its own connection and commits at once, separately from any transaction the
    /// caller holds.
    /// </summary>
    public void AddAuditLog(string area, string action, string targetType, int? targetId, string description)
    {
        using var connection = Open();
        Execute(connection, """
            INSERT INTO audit_logs (created_at, area, action, target_type, target_id, description)
            VALUES (@createdAt, @area, @action, @targetType, @targetId, @description);
            """,
            ("@createdAt", DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture)),
            ("@area", area),
            ("@action", action),
            ("@targetType", targetType),
            ("@targetId", targetId),
            ("@description", description));
    }

    /// <summary>
    /// Newest first by id, which follows insertion order whatever the stored clock times are.
    /// </summary>
    public IReadOnlyList<AuditLogEntry> GetAuditLogs(int limit = 500)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT id, created_at, area, action, target_type, target_id, description
            FROM audit_logs
            ORDER BY id DESC
            LIMIT @limit;
            """;
        // The limit is at least 1.
        command.Parameters.AddWithValue("@limit", Math.Max(1, limit));
        using var reader = command.ExecuteReader();
        var entries = new List<AuditLogEntry>();
        while (reader.Read())
        {
            DateTime createdAt;
            // created_at is stored as UTC round-trip text and shown in local time. Unreadable text
            // falls back to now.
            if (!DateTime.TryParse(reader.GetString(1), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out createdAt))
            {
                createdAt = DateTime.Now;
            }
            else
            {
                createdAt = createdAt.ToLocalTime();
            }

            entries.Add(new AuditLogEntry(
                reader.GetInt32(0),
                createdAt,
                reader.GetString(2),
                reader.GetString(3),
                GetNullableString(reader, 4),
                reader.IsDBNull(5) ? null : reader.GetInt32(5),
                reader.GetString(6)));
        }

        return entries;
    }

    /// <summary>
    /// The key must match exactly. A missing row gives the fallback.
    /// </summary>
    private string GetSettingValue(string key, string fallback)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT value FROM settings WHERE key = @key;";
        command.Parameters.AddWithValue("@key", key);
        return command.ExecuteScalar()?.ToString() ?? fallback;
    }

    /// <summary>
    /// Computes collected minus paid VAT for each of the four quarters. Sales come from booked
    /// invoice lines plus income bookings; paid VAT is summed from expense bookings by invoice
    /// date. Example: a quarter with 420 collected and 150 paid gives 270.
    /// </summary>
    public IReadOnlyList<VatQuarter> GetVatOverview(int year)
    {
        var vatRegime = GetSettingValue("BTW-regime", "Normaal");
        var quarters = new List<VatQuarter>();
        for (var quarter = 1; quarter <= 4; quarter++)
        {
            var sales = GetVatSalesForPeriod(year, quarter);
            var vatCollected = vatRegime == "Normaal"
                ? sales.Sum(row => row.VatAmount)
                : 0m;
            var vatPaid = vatRegime == "Normaal"
                ? SumTransactions(TransactionType.Expense, year, quarter, "vat_amount")
                : 0m;
            quarters.Add(new VatQuarter(quarter, vatCollected, vatPaid, vatCollected - vatPaid));
        }

        return quarters;
    }

    /// <summary>
    /// Builds the return for one quarter: the rubric lines, a date-sorted detail list and the
    /// result of BuildVatChecks. Sales and expenses are grouped by invoice date, the same rule
    /// GetVatOverview uses.
    /// </summary>
    public VatReturn GetVatReturn(int year, int quarter)
    {
        var vatRegime = GetSettingValue("BTW-regime", "Normaal");
        var sales = GetVatSalesForPeriod(year, quarter);
        var expenses = GetTransactionsForPeriod(TransactionType.Expense, year, quarter);
        // The rates are compared exactly. A stored 21.0 matches, but 20.99 lands in the overig
        // (other) group.
        var hoogSales = sales.Where(row => row.VatRate == 21m).ToList();
        var laagSales = sales.Where(row => row.VatRate == 9m).ToList();
        var overigSales = sales.Where(row => row.VatRate is not 0m and not 9m and not 21m).ToList();
        var nulSales = sales.Where(row => row.VatRate == 0m).ToList();

        // Outside the Normaal regime, VAT totals are reported as zero. BuildVatChecks still flags
        // amounts that carry VAT.
        var vatCollected = vatRegime == "Normaal"
            ? sales.Sum(row => row.VatAmount)
            : 0m;
        var vatPaid = vatRegime == "Normaal"
            ? expenses.Sum(row => row.VatAmount)
            : 0m;
        var subtotal = vatCollected - vatPaid;
        // Example: hoog sales of 1000 net with 210 VAT and expenses with 50 VAT give 1a 1000/210,
        // 5a 210, 5b 50, and 160 in both 5c and 5e. Rubric 1e always reports zero VAT.
        var lines = new List<VatReturnLine>
        {
            new("1a", "Leveringen/diensten belast met hoog tarief", hoogSales.Sum(row => row.NetAmount), vatRegime == "Normaal" ? hoogSales.Sum(row => row.VatAmount) : 0m),
            new("1b", "Leveringen/diensten belast met laag tarief", laagSales.Sum(row => row.NetAmount), vatRegime == "Normaal" ? laagSales.Sum(row => row.VatAmount) : 0m),
            new("1c", "Leveringen/diensten belast met overige tarieven", overigSales.Sum(row => row.NetAmount), vatRegime == "Normaal" ? overigSales.Sum(row => row.VatAmount) : 0m),
            new("1e", "Leveringen/diensten belast met 0% of niet bij u belast", nulSales.Sum(row => row.NetAmount), 0m),
            new("5a", "Verschuldigde omzetbelasting", null, vatCollected),
            new("5b", "Voorbelasting", null, vatPaid),
            new("5c", "Subtotaal", null, subtotal),
            new("5e", "Totaal te betalen / terug te vragen", null, subtotal)
        };

        // Sales and expense details are merged and sorted by date, then id. Ids come from
        // different tables, so two rows can share an id.
        var details = sales.Select(row => row.ToVatReturnDetail())
            .Concat(expenses.Select(row => VatReturnDetail.From(row, "Uitgaven")))
            .OrderBy(row => row.Date)
            .ThenBy(row => row.Id)
            .ToList();

        var checks = BuildVatChecks(sales, expenses, vatRegime);

        return new VatReturn(year, quarter, lines, details, checks);
    }

    public YearOverview GetYearOverview(int year)
    {
        // The yearly sales total is built from the four quarterly sets, so it uses the same status
        // and rate rules as the VAT return.
        var sales = Enumerable.Range(1, 4).SelectMany(quarter => GetVatSalesForPeriod(year, quarter)).ToList();
        var income = sales.Sum(row => row.GrossAmount);
        var incomeVat = sales.Sum(row => row.VatAmount);
        var incomeWithoutVat = sales.Sum(row => row.NetAmount);
        // Expenses for the whole year are summed in SQL by invoice date, in three separate
        // queries. Unlike the VAT reports, these totals ignore the BTW-regime setting.
        var expenses = SumTransactions(TransactionType.Expense, year, null, "gross_amount");
        var expensesVat = SumTransactions(TransactionType.Expense, year, null, "vat_amount");
        var expensesWithoutVat = SumTransactions(TransactionType.Expense, year, null, "net_amount");

        return new YearOverview(
            IncomeNet: incomeWithoutVat,
            IncomeVat: incomeVat,
            IncomeGross: income,
            ExpenseNet: expensesWithoutVat,
            ExpenseVat: expensesVat,
            ExpenseGross: expenses);
    }

    /// <summary>
    /// Reads from the journal, so it reflects only what the last rebuild and the directly written
    /// entries put there. Ledgers outside 3000–4999 are left out.
    /// </summary>
    public IReadOnlyList<ProfitLossReportRow> GetProfitLossReport(int year)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT l.ledger_number, COALESCE(a.name, ''), SUM(l.debit), SUM(l.credit)
            FROM journal_entries e
            JOIN journal_lines l ON l.journal_entry_id = e.id
            LEFT JOIN ledger_accounts a ON a.number = l.ledger_number
            WHERE substr(e.date, 1, 4) = @year
              AND l.ledger_number BETWEEN 3000 AND 4999
            GROUP BY l.ledger_number, a.name
            ORDER BY l.ledger_number;
            """;
        command.Parameters.AddWithValue("@year", year.ToString(CultureInfo.InvariantCulture));
        using var reader = command.ExecuteReader();
        var rows = new List<ProfitLossReportRow>();
        while (reader.Read())
        {
            var ledgerNumber = reader.GetInt32(0);
            var debit = reader.GetDecimal(2);
            var credit = reader.GetDecimal(3);
            // In the 3000–4999 range, 4000 and up is reported as revenue (credit minus debit) and
            // the rest as costs (debit minus credit).
            var isIncome = ledgerNumber >= DefaultSalesLedgerNumber;
            // Example: 4000 with credit 1000 and debit 0 gives Omzet 1000. 3200 with debit 600
            // gives Kosten 600.
            var amount = isIncome ? Money.Round(credit - debit) : Money.Round(debit - credit);
            rows.Add(new ProfitLossReportRow(isIncome ? "Omzet" : "Kosten", ledgerNumber, reader.GetString(1), amount));
        }

        return rows;
    }

    /// <summary>
    /// Balances are cumulative up to the last day of the year, not just that year's movements. The
    /// report covers accounts below 3000 plus 9999, and leaves out accounts whose rounded balance
    /// is zero.
    /// </summary>
    public IReadOnlyList<BalanceReportRow> GetBalanceReport(int year)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT l.ledger_number, COALESCE(a.name, ''), SUM(l.debit), SUM(l.credit)
            FROM journal_entries e
            JOIN journal_lines l ON l.journal_entry_id = e.id
            LEFT JOIN ledger_accounts a ON a.number = l.ledger_number
            WHERE e.date <= @endDate
              AND (l.ledger_number < 3000 OR l.ledger_number = 9999)
            GROUP BY l.ledger_number, a.name
            HAVING ROUND(SUM(l.debit) - SUM(l.credit), 2) <> 0
            ORDER BY l.ledger_number;
            """;
        // Dates are stored as yyyy-MM-dd text, so a plain string comparison orders them by date.
        command.Parameters.AddWithValue("@endDate", ToDbDate(new DateTime(year, 12, 31)));
        using var reader = command.ExecuteReader();
        var rows = new List<BalanceReportRow>();
        while (reader.Read())
        {
            var debit = reader.GetDecimal(2);
            var credit = reader.GetDecimal(3);
            // Example: debit 1500 and credit 400 give 1100 in the debit column. The reverse gives
            // 1100 in the credit column.
            var balance = Money.Round(debit - credit);
            rows.Add(new BalanceReportRow(
                reader.GetInt32(0),
                reader.GetString(1),
                balance > 0 ? balance : 0m,
                balance < 0 ? Math.Abs(balance) : 0m));
        }

        return rows;
    }

    /// <summary>
    /// Lists invoices that are neither Betaald nor Vervallen, Concept included, ordered by due date
    /// or, without one, invoice date. Each gross amount lands in exactly one column, chosen by days
    /// overdue.
    /// </summary>
    public IReadOnlyList<DebtorAgingReportRow> GetDebtorAgingReport(DateTime atDate)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT COALESCE(relation_name, ''), invoice_number, invoice_date, due_date, gross_amount
            FROM invoices
            WHERE status NOT IN ('Betaald', 'Vervallen')
            ORDER BY COALESCE(due_date, invoice_date), invoice_number;
            """;
        using var reader = command.ExecuteReader();
        var rows = new List<DebtorAgingReportRow>();
        while (reader.Read())
        {
            // Without a due date, the invoice date counts as the due date.
            var dueDate = reader.IsDBNull(3) ? FromDbDate(reader.GetString(2)) : FromDbDate(reader.GetString(3));
            // Days overdue never go below 0. Example: due 1 March and checked on 15 April gives 45
            // days, which falls in the 31–60 column.
            var days = Math.Max(0, (atDate.Date - dueDate.Date).Days);
            var amount = reader.GetDecimal(4);
            rows.Add(new DebtorAgingReportRow(
                reader.GetString(0),
                reader.GetString(1),
                dueDate,
                days,
                dueDate.Date >= atDate.Date ? amount : 0m,
                days >= 1 && days <= 30 ? amount : 0m,
                days is >= 31 and <= 60 ? amount : 0m,
                days >= 61 ? amount : 0m));
        }

        return rows;
    }

    /// <summary>
    /// No date filter is applied, and the link status of the mutations does not affect the result.
    /// </summary>
    public decimal GetBankBalance()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // This is the sum over all mutations ever stored, credit minus debit.
        command.CommandText = "SELECT COALESCE(SUM(credit), 0) - COALESCE(SUM(debit), 0) FROM bank_mutations;";
        return Convert.ToDecimal(command.ExecuteScalar(), CultureInfo.InvariantCulture);
    }

    public decimal GetOutstandingInvoiceTotal()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // Every status except Betaald counts, including Concept and Vervallen.
        command.CommandText = """
            SELECT COALESCE(SUM(gross_amount), 0)
            FROM invoices
            WHERE status <> 'Betaald';
            """;
        return Convert.ToDecimal(command.ExecuteScalar(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Counts and totals the invoices that ShouldRemindInvoice selects for the given date.
    /// </summary>
    public ReminderSummary GetReminderSummary(DateTime atDate)
    {
        var due = GetInvoices().Where(invoice => ShouldRemindInvoice(invoice, atDate)).ToList();
        return new ReminderSummary(due.Count, due.Sum(invoice => invoice.GrossAmount));
    }

    /// <summary>
    /// A null quarter means the whole year. The quarter is (month - 1) / 3 + 1 with integer
    /// division; month 5 gives 4 / 3 + 1 = 2.
    /// </summary>
    private decimal SumTransactions(TransactionType type, int year, int? quarter, string column)
    {
        if (!AllowedSumColumns.Contains(column))
        {
            throw new ArgumentOutOfRangeException(nameof(column), column, "Onbekende kolom.");
        }

        using var connection = Open();
        using var command = connection.CreateCommand();
        // The column name is placed in the SQL text directly. The allow-list check above is what
        // keeps it to the three amount columns.
        command.CommandText = $"""
            SELECT COALESCE(SUM({column}), 0)
            FROM transactions
            WHERE type = @type
              AND CAST(strftime('%Y', invoice_date) AS INTEGER) = @year
              AND (@quarter IS NULL OR ((CAST(strftime('%m', invoice_date) AS INTEGER) - 1) / 3 + 1) = @quarter);
            """;
        command.Parameters.AddWithValue("@type", type.ToDbValue());
        command.Parameters.AddWithValue("@year", year);
        command.Parameters.AddWithValue("@quarter", quarter is null ? DBNull.Value : quarter.Value);
        return Convert.ToDecimal(command.ExecuteScalar(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Uses the same quarter formula as SumTransactions, but the quarter is required. Rows come
    /// oldest first.
    /// </summary>
    private IReadOnlyList<BookTransaction> GetTransactionsForPeriod(TransactionType type, int year, int quarter)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT id, type, invoice_date, payment_date, invoice_number, relation_name, description,
                   ledger_number, vat_rate, gross_amount, vat_amount, net_amount, bank_statement_number
            FROM transactions
            WHERE type = @type
              AND CAST(strftime('%Y', invoice_date) AS INTEGER) = @year
              AND ((CAST(strftime('%m', invoice_date) AS INTEGER) - 1) / 3 + 1) = @quarter
            ORDER BY invoice_date, id;
            """;
        command.Parameters.AddWithValue("@type", type.ToDbValue());
        command.Parameters.AddWithValue("@year", year);
        command.Parameters.AddWithValue("@quarter", quarter);
        using var reader = command.ExecuteReader();
        var transactions = new List<BookTransaction>();
        while (reader.Read())
        {
            transactions.Add(ReadTransaction(reader));
        }

        return transactions;
    }

    /// <summary>
    /// Invoices contribute one item per line, so one invoice can give several items with different
    /// rates. Income bookings contribute one item each.
    /// </summary>
    private IReadOnlyList<VatSalesItem> GetVatSalesForPeriod(int year, int quarter)
    {
        var sales = new List<VatSalesItem>();
        sales.AddRange(GetInvoiceVatSalesForPeriod(year, quarter));
        sales.AddRange(GetTransactionsForPeriod(TransactionType.Income, year, quarter).Select(VatSalesItem.From));
        return sales;
    }

    /// <summary>
    /// Uses line amounts and rates rather than the header totals that the journal books. The status
    /// filter here is an exact SQL comparison, while ShouldBookInvoice ignores case.
    /// </summary>
    private IReadOnlyList<VatSalesItem> GetInvoiceVatSalesForPeriod(int year, int quarter)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT i.id, i.invoice_number, i.invoice_date, i.relation_name, l.description,
                   l.vat_rate, l.net_amount, l.vat_amount, l.gross_amount
            FROM invoices i
            JOIN invoice_lines l ON l.invoice_id = i.id
            WHERE i.status NOT IN ('Concept', 'Vervallen')
              AND CAST(strftime('%Y', i.invoice_date) AS INTEGER) = @year
              AND ((CAST(strftime('%m', i.invoice_date) AS INTEGER) - 1) / 3 + 1) = @quarter
            ORDER BY i.invoice_date, i.id, l.id;
            """;
        command.Parameters.AddWithValue("@year", year);
        command.Parameters.AddWithValue("@quarter", quarter);
        using var reader = command.ExecuteReader();
        var sales = new List<VatSalesItem>();
        while (reader.Read())
        {
            // Each item carries the invoice's id, number, date and relation together with the
            // line's description, rate and amounts.
            sales.Add(new VatSalesItem(
                reader.GetInt32(0),
                "Facturen",
                reader.GetString(1),
                FromDbDate(reader.GetString(2)),
                GetNullableString(reader, 3),
                reader.GetString(4),
                reader.GetDecimal(5),
                reader.GetDecimal(6),
                reader.GetDecimal(7),
                reader.GetDecimal(8)));
        }

        return sales;
    }

    /// <summary>
    /// Runs on the caller's connection and transaction, so this read and the later UPDATE see the
    /// same rows.
    /// </summary>
    private static IReadOnlyList<TimeEntry> GetOpenBillableTimeEntries(SQLiteConnection connection, SQLiteTransaction transaction, string relationName)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = """
            SELECT id, date, relation_name, project, description, hours, hourly_rate, is_billable, is_invoiced, invoice_id
            FROM time_entries
            WHERE is_billable = 1
              AND is_invoiced = 0
              AND COALESCE(relation_name, '') = @relationName
            ORDER BY date, id;
            """;
        // The relation name passed in is already trimmed. A NULL relation name in the table
        // compares as an empty string.
        command.Parameters.AddWithValue("@relationName", relationName);
        using var reader = command.ExecuteReader();
        var entries = new List<TimeEntry>();
        while (reader.Read())
        {
            entries.Add(new TimeEntry(
                reader.GetInt32(0),
                FromDbDate(reader.GetString(1)),
                GetNullableString(reader, 2),
                GetNullableString(reader, 3),
                reader.GetString(4),
                reader.GetDecimal(5),
                reader.GetDecimal(6),
                reader.GetInt32(7) == 1,
                reader.GetInt32(8) == 1,
                reader.IsDBNull(9) ? null : reader.GetInt32(9)));
        }

        return entries;
    }

    /// <summary>
    /// Builds row-level notes for one quarter's sales and expenses. It never throws and changes no
    /// data; the levels used are Controle, Waarschuwing, Fout and OK.
    /// </summary>
    private static IReadOnlyList<VatCheck> BuildVatChecks(
        IReadOnlyList<VatSalesItem> sales,
        IReadOnlyList<BookTransaction> expenses,
        string vatRegime)
    {
        var checks = new List<VatCheck>();
        // In a non-Normaal regime, any VAT on sales or expenses adds a check row.
        if (vatRegime != "Normaal" && (sales.Sum(row => row.VatAmount) + expenses.Sum(row => row.VatAmount)) != 0)
        {
            checks.Add(new VatCheck("Controle", "BTW-regime", null, $"Regime is {vatRegime}, maar er staan boekingen met BTW-bedragen. Controleer facturen en uitgaven."));
        }

        foreach (var sale in sales)
        {
            if (string.IsNullOrWhiteSpace(sale.InvoiceNumber))
            {
                checks.Add(new VatCheck("Waarschuwing", sale.Source, sale.Id, "Verkoop zonder factuurnummer."));
            }

            if (string.IsNullOrWhiteSpace(sale.RelationName))
            {
                checks.Add(new VatCheck("Waarschuwing", sale.Source, sale.Id, "Verkoop zonder klant."));
            }

            // The pattern tests exact decimal values, so 21.00 passes while 20.5 is flagged.
            if (sale.VatRate is not (0m or 9m or 21m))
            {
                checks.Add(new VatCheck("Controle", sale.Source, sale.Id, $"Ongebruikelijk BTW-percentage: {sale.VatRate:0.##}%."));
            }

            if (sale.GrossAmount < 0 || sale.VatAmount < 0 || sale.NetAmount < 0)
            {
                checks.Add(new VatCheck("Controle", sale.Source, sale.Id, "Negatief bedrag gevonden."));
            }

            if (sale.VatRate == 0m && sale.VatAmount != 0m)
            {
                checks.Add(new VatCheck("Fout", sale.Source, sale.Id, "0%-regel heeft toch een BTW-bedrag."));
            }
        }

        // This reports an invoice number that appears in both Facturen and Inkomsten. Repeats
        // within a single source are not reported here.
        foreach (var duplicate in sales.Where(row => !string.IsNullOrWhiteSpace(row.InvoiceNumber))
                     .GroupBy(row => row.InvoiceNumber, StringComparer.OrdinalIgnoreCase)
                     .Where(group => group.Select(row => row.Source).Distinct(StringComparer.OrdinalIgnoreCase).Count() > 1)
                     .ToList())
        {
            checks.Add(new VatCheck("Controle", "Facturen/Inkomsten", null, $"Factuurnummer {duplicate.Key} komt in meerdere verkoopbronnen voor. Controleer op dubbele omzet."));
        }

        foreach (var expense in expenses)
        {
            const string source = "Uitgaven";
            if (string.IsNullOrWhiteSpace(expense.RelationName))
            {
                checks.Add(new VatCheck("Waarschuwing", source, expense.Id, "Uitgave zonder crediteur."));
            }

            if (expense.VatRate is not (0m or 9m or 21m))
            {
                checks.Add(new VatCheck("Controle", source, expense.Id, $"Ongebruikelijk BTW-percentage: {expense.VatRate:0.##}%."));
            }

            if (expense.GrossAmount < 0 || expense.VatAmount < 0 || expense.NetAmount < 0)
            {
                checks.Add(new VatCheck("Controle", source, expense.Id, "Negatief bedrag gevonden."));
            }

            if (expense.VatRate == 0m && expense.VatAmount != 0m)
            {
                checks.Add(new VatCheck("Fout", source, expense.Id, "0%-boeking heeft toch een BTW-bedrag."));
            }

            // Example: gross 100 with VAT 121 is flagged as Fout.
            if (expense.VatAmount > expense.GrossAmount)
            {
                checks.Add(new VatCheck("Fout", source, expense.Id, "BTW-bedrag is hoger dan het totaalbedrag."));
            }
        }

        // The OK row appears only when no other check was added.
        if (checks.Count == 0)
        {
            checks.Add(new VatCheck("OK", "-", null, "Geen directe aandachtspunten gevonden."));
        }

        return checks;
    }

    /// <summary>
    /// Adds the default settings that are missing. Values already stored for these keys are kept,
    /// except Versie.
    /// </summary>
    private void SeedSettings(SQLiteConnection connection)
    {
        // BTW-regime is read by the VAT reports; deleting it makes them fall back to Normaal.
        var defaults = new[]
        {
            new Setting("Versie", "1.0"),
            new Setting("Bedrijf", "Voorbeeldbedrijf"),
            new Setting("Adres", "Dorpstraat 1"),
            new Setting("Postcode", "2425AB"),
            new Setting("Plaats", "Amsterdam"),
            new Setting("Land", "Nederland"),
            new Setting("Telefoon", "01012345678"),
            new Setting("E-mail", "info@bedrijf.nl"),
            new Setting("Website", "bedrijf.nl"),
            new Setting("Contact", "Jan Jansen"),
            new Setting("KvK", "123456"),
            new Setting("BTW", "122212123B01"),
            new Setting("IBAN", ""),
            new Setting("Logo pad", ""),
            new Setting("BTW-regime", "Normaal"),
            new Setting("Boekjaar", "2024"),
            new Setting("Beginsaldo", "0"),
            new Setting("Bewaartermijn administratie jaren", "7"),
            new Setting("Factuurnummer prefix", "F"),
            new Setting("Creditfactuur prefix", "C"),
            new Setting("Standaard betaaltermijn", "14"),
            new Setting("Factuur betaaltekst", "Maak het totaalbedrag over onder vermelding van het factuurnummer."),
            new Setting("Factuur voettekst", "Bedankt voor de opdracht."),
            new Setting("Factuur e-mailtekst", "Beste klant,\n\nBijgaand ontvang je onze factuur.\n\nMet vriendelijke groet,"),
            new Setting("Herinnering e-mailtekst", "Beste klant,\n\nVolgens onze administratie staat onderstaande factuur nog open. Wil je deze alsnog voldoen?\n\nMet vriendelijke groet,")
        };

        foreach (var setting in defaults)
        {
            // INSERT OR IGNORE keeps values the user already changed.
            Execute(connection,
                "INSERT OR IGNORE INTO settings (key, value) VALUES (@key, @value);",
                ("@key", setting.Key),
                ("@value", setting.Value));
        }

        // Versie is always reset, even if it was edited.
        Execute(connection, "UPDATE settings SET value = '1.0' WHERE key = 'Versie';");
    }

    private void SeedLedger(SQLiteConnection connection)
    {
        // Below 300 accounts the default names and codes overwrite those already stored for the
        // same numbers on every Initialize. Only is_active is left untouched. From 300 rows
        // upward, existing accounts are left alone and only missing numbers are inserted.
        var replaceDefaults = GetLedgerAccountCount(connection) < 300;
        // The CSV is used when it yields at least one account; otherwise the built-in array is
        // used.
        var accounts = LoadDefaultLedgerAccounts();
        foreach (var account in accounts)
        {
            // The insert runs first, so every number exists before the optional overwrite. CSV
            // rows always arrive with IsActive true.
            Execute(connection,
                """
                INSERT OR IGNORE INTO ledger_accounts
                    (number, name, is_active, account_type, vat_code, gbl_code, sole_proprietor_code)
                VALUES
                    (@number, @name, @isActive, @accountType, @vatCode, @gblCode, @soleProprietorCode);
                """,
                ("@number", account.Number),
                ("@name", account.Name),
                ("@isActive", account.IsActive ? 1 : 0),
                ("@accountType", account.AccountType),
                ("@vatCode", account.VatCode),
                ("@gblCode", account.GblCode),
                ("@soleProprietorCode", account.SoleProprietorCode));

            if (replaceDefaults)
            {
                Execute(connection,
                    """
                    UPDATE ledger_accounts
                    SET name = @name,
                        account_type = @accountType,
                        vat_code = @vatCode,
                        gbl_code = @gblCode,
                        sole_proprietor_code = @soleProprietorCode
                    WHERE number = @number;
                    """,
                    ("@number", account.Number),
                    ("@name", account.Name),
                    ("@accountType", account.AccountType),
                    ("@vatCode", account.VatCode),
                    ("@gblCode", account.GblCode),
                    ("@soleProprietorCode", account.SoleProprietorCode));
            }
        }
    }

    private static int GetLedgerAccountCount(SQLiteConnection connection)
    {
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM ledger_accounts;";
        return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads Data/grootboekrekeningencodes.csv under the application folder. The first two columns
    /// give number and name; up to four more fill AccountType, VatCode, GblCode and
    /// SoleProprietorCode in that order.
    /// </summary>
    private static IReadOnlyList<LedgerAccount> LoadDefaultLedgerAccounts()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "Data", "grootboekrekeningencodes.csv");
        if (!File.Exists(path))
        {
            return DefaultLedgerAccounts;
        }

        var accounts = new List<LedgerAccount>();
        // The first row is treated as a header.
        foreach (var row in ReadCsv(path).Skip(1))
        {
            // Rows with fewer than two fields, or a first field that is not an integer, are
            // skipped without notice. Example: the row "1020","Bankrekening" gives number 1020.
            if (row.Count < 2 || !int.TryParse(CleanCsvValue(row[0]), out var number))
            {
                continue;
            }

            var name = CleanCsvValue(row[1]);
            if (string.IsNullOrWhiteSpace(name))
            {
                continue;
            }

            accounts.Add(new LedgerAccount(
                number,
                name,
                true,
                row.Count > 2 ? CleanCsvValue(row[2]) : null,
                row.Count > 3 ? CleanCsvValue(row[3]) : null,
                row.Count > 4 ? CleanCsvValue(row[4]) : null,
                row.Count > 5 ? CleanCsvValue(row[5]) : null));
        }

        // An empty or unreadable file falls back to the built-in chart.
        return accounts.Count > 0 ? accounts : DefaultLedgerAccounts;
    }

    /// <summary>
    /// Doubled quotes inside a quoted field become one quote. A field spanning several lines is not
    /// supported.
    /// </summary>
    private static IEnumerable<List<string>> ReadCsv(string path)
    {
        // Splits each line on commas outside quotes. Quote characters switch the quoted state and
        // are not kept. Example: a,"b,c","d""e" gives the fields a, b,c and d"e. Lines are read
        // lazily while the caller enumerates.
        foreach (var line in File.ReadLines(path))
        {
            var values = new List<string>();
            var current = new System.Text.StringBuilder();
            var inQuotes = false;
            for (var i = 0; i < line.Length; i++)
            {
                var c = line[i];
                if (c == '"')
                {
                    if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        current.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = !inQuotes;
                    }
                }
                else if (c == ',' && !inQuotes)
                {
                    values.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }

            // The last field has no trailing comma, so it is added after the loop. An empty line
            // gives a list with one empty field.
            values.Add(current.ToString());
            yield return values;
        }
    }

    /// <summary>
    /// Whitespace-only input gives null, which makes the name check in LoadDefaultLedgerAccounts
    /// skip the row.
    /// </summary>
    private static string? CleanCsvValue(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // Bold and line-break tags are stripped from cell text.
        return value
            .Replace("<b>", string.Empty, StringComparison.OrdinalIgnoreCase)
            .Replace("</b>", string.Empty, StringComparison.OrdinalIgnoreCase)
            .Replace("<br/>", string.Empty, StringComparison.OrdinalIgnoreCase)
            .Trim();
    }

    private static void EnsureColumn(SQLiteConnection connection, string tableName, string columnName, string definition)
    {
        using var command = connection.CreateCommand();
        command.CommandText = $"PRAGMA table_info({tableName});";
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            if (string.Equals(reader.GetString(1), columnName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
        }

        // ADD COLUMN fills existing rows with the default, so older bank mutations get status
        // Open.
        Execute(connection, $"ALTER TABLE {tableName} ADD COLUMN {columnName} {definition};");
    }

    /// <summary>
    /// Counts only rows in transactions; DeleteOrDeactivateLedgerAccount adds the other tables
    /// through a separate query.
    /// </summary>
    private static int GetLedgerUsageCount(SQLiteConnection connection, int number)
    {
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM transactions WHERE ledger_number = @number;";
        command.Parameters.AddWithValue("@number", number);
        return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
    }

    private static bool IsLedgerInOpeningBalancesOrJournal(SQLiteConnection connection, int number)
    {
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT EXISTS (SELECT 1 FROM opening_balances WHERE ledger_number = @number)
                OR EXISTS (SELECT 1 FROM journal_lines WHERE ledger_number = @number);
            """;
        command.Parameters.AddWithValue("@number", number);
        return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
    }

    /// <summary>
    /// Only the exact status Afgesloten blocks. A year without a row counts as open.
    /// </summary>
    private void EnsureYearIsOpen(DateTime date)
    {
        if (GetFiscalYearStatus(date.Year) == "Afgesloten")
        {
            throw new InvalidOperationException($"Boekjaar {date.Year} is afgesloten. Heropen het boekjaar om hierin te boeken.");
        }
    }

    /// <summary>
    /// ExecuteScalar gives null when no row matches, so an unknown id returns null.
    /// </summary>
    private static int? GetOpeningBalanceYear(SQLiteConnection connection, SQLiteTransaction transaction, int id)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "SELECT year FROM opening_balances WHERE id = @id;";
        command.Parameters.AddWithValue("@id", id);
        var value = command.ExecuteScalar();
        return value is null ? null : Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Rebuilds one year's opening-balance entry on the caller's transaction. If the rebuild fails,
    /// the caller rolls back the stored balance change too.
    /// </summary>
    private static void RebuildOpeningBalanceJournal(SQLiteConnection connection, SQLiteTransaction transaction, int year)
    {
        // For opening-balance entries, source_id holds the year, so only that year's entry is
        // replaced. Lines go first, then the entry.
        Execute(connection, transaction, """
            DELETE FROM journal_lines
            WHERE journal_entry_id IN (
                SELECT id FROM journal_entries WHERE source_type = 'opening_balance' AND source_id = @year
            );
            """,
            ("@year", year));
        Execute(connection, transaction,
            "DELETE FROM journal_entries WHERE source_type = 'opening_balance' AND source_id = @year;",
            ("@year", year));

        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "SELECT ledger_number, amount FROM opening_balances WHERE year = @year ORDER BY ledger_number;";
        command.Parameters.AddWithValue("@year", year);
        using var reader = command.ExecuteReader();
        var lines = new List<JournalLineDraft>();
        while (reader.Read())
        {
            var ledgerNumber = reader.GetInt32(0);
            var amount = reader.GetDecimal(1);
            // A positive amount is a debit balance on that ledger, offset on 2120. Example: 500 on
            // 1020 gives 1020 debit 500 and 2120 credit 500. A negative amount does the reverse,
            // and zero adds no lines.
            if (amount > 0)
            {
                lines.Add(new JournalLineDraft(ledgerNumber, amount, 0m, "Beginbalans"));
                lines.Add(new JournalLineDraft(OpeningCapitalLedgerNumber, 0m, amount, "Beginbalans"));
            }
            else if (amount < 0)
            {
                lines.Add(new JournalLineDraft(OpeningCapitalLedgerNumber, Math.Abs(amount), 0m, "Beginbalans"));
                lines.Add(new JournalLineDraft(ledgerNumber, 0m, Math.Abs(amount), "Beginbalans"));
            }
        }

        // The reader must be closed before InsertJournalEntry runs new commands on the same
        // connection.
        reader.Close();
        if (lines.Count > 0)
        {
            // The whole opening balance for a year is one entry dated 1 January. It is not written
            // when there are no non-zero rows.
            InsertJournalEntry(connection, transaction, new DateTime(year, 1, 1), "opening_balance", year, $"Beginbalans {year}", lines);
        }
    }

    /// <summary>
    /// Runs without a transaction. DeleteTransaction uses it to find the year before deleting.
    /// </summary>
    private static DateTime? GetTransactionDate(SQLiteConnection connection, int id)
    {
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT invoice_date FROM transactions WHERE id = @id;";
        command.Parameters.AddWithValue("@id", id);
        var value = command.ExecuteScalar()?.ToString();
        return value is null ? null : FromDbDate(value);
    }

    private static DateTime GetBankMutationDate(SQLiteConnection connection, SQLiteTransaction transaction, int id)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "SELECT date FROM bank_mutations WHERE id = @id;";
        command.Parameters.AddWithValue("@id", id);
        var value = command.ExecuteScalar()?.ToString();
        // A missing date falls back to today.
        return string.IsNullOrWhiteSpace(value) ? DateTime.Today : FromDbDate(value);
    }

    /// <summary>
    /// Example: a bank text that contains F-017 and the relation name, for invoice F-017 with an
    /// exact amount, scores 70 + 20 + 10 = 100.
    /// </summary>
    private static int ScoreBankMatch(decimal bankAmount, string bankText, decimal candidateAmount, string number, string? relation, string description)
    {
        var score = 0;
        // Scores add up to at most 105. An amount within one cent adds 70, and within one euro
        // adds 25. The two amount bonuses never combine because of the else.
        if (Math.Abs(bankAmount - candidateAmount) <= 0.01m)
        {
            score += 70;
        }
        else if (Math.Abs(bankAmount - candidateAmount) <= 1m)
        {
            score += 25;
        }

        if (ContainsIgnoreCase(bankText, number))
        {
            score += 20;
        }

        if (ContainsIgnoreCase(bankText, relation))
        {
            score += 10;
        }

        // An empty or whitespace-only needle never matches, because ContainsIgnoreCase checks it
        // first.
        if (ContainsIgnoreCase(bankText, description))
        {
            score += 5;
        }

        return score;
    }

    /// <summary>
    /// Runs the same tests in the same order as ScoreBankMatch, so the two methods must be changed
    /// together.
    /// </summary>
    private static string ExplainBankMatch(decimal bankAmount, string bankText, decimal candidateAmount, string number, string? relation, string description)
    {
        var reasons = new List<string>();
        if (Math.Abs(bankAmount - candidateAmount) <= 0.01m)
        {
            reasons.Add("bedrag exact");
        }
        else if (Math.Abs(bankAmount - candidateAmount) <= 1m)
        {
            reasons.Add("bedrag bijna gelijk");
        }

        if (ContainsIgnoreCase(bankText, number))
        {
            reasons.Add("referentie gevonden");
        }

        if (ContainsIgnoreCase(bankText, relation))
        {
            reasons.Add("relatie gevonden");
        }

        if (ContainsIgnoreCase(bankText, description))
        {
            reasons.Add("omschrijving gevonden");
        }

        // A reason list is empty only when the score is 0, and those suggestions are dropped, so
        // the fallback text never reaches the returned list.
        return reasons.Count == 0 ? "zwakke tekstmatch" : string.Join(", ", reasons);
    }

    private static bool ContainsIgnoreCase(string haystack, string? needle)
    {
        return !string.IsNullOrWhiteSpace(needle) && haystack.Contains(needle, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Opens a new connection on every call and hands it to the caller, who disposes it. Foreign
    /// Keys=False means the REFERENCES and ON DELETE CASCADE clauses are not applied.
    /// </summary>
    private SQLiteConnection Open()
    {
        var connection = new SQLiteConnection($"Data Source={_databasePath};Version=3;Foreign Keys=False;");
        connection.Open();
        return connection;
    }

    /// <summary>
    /// A null parameter value becomes DBNull, so nullable ints and strings can be passed directly.
    /// </summary>
    private static void Execute(SQLiteConnection connection, string sql, params (string Name, object? Value)[] parameters)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var parameter in parameters)
        {
            command.Parameters.AddWithValue(parameter.Name, parameter.Value ?? DBNull.Value);
        }

        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Same as the overload above, but the command is bound to a transaction that the caller opened
    /// on the same connection.
    /// </summary>
    private static void Execute(SQLiteConnection connection, SQLiteTransaction transaction, string sql, params (string Name, object? Value)[] parameters)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = sql;
        foreach (var parameter in parameters)
        {
            command.Parameters.AddWithValue(parameter.Name, parameter.Value ?? DBNull.Value);
        }

        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Depends on the column order shared by GetTransactions and GetTransactionsForPeriod.
    /// </summary>
    private static BookTransaction ReadTransaction(SQLiteDataReader reader)
    {
        return new BookTransaction(
            reader.GetInt32(0),
            reader.GetString(1).ToTransactionType(),
            FromDbDate(reader.GetString(2)),
            reader.IsDBNull(3) ? null : FromDbDate(reader.GetString(3)),
            GetNullableString(reader, 4),
            GetNullableString(reader, 5),
            reader.GetString(6),
            reader.GetInt32(7),
            reader.GetDecimal(8),
            reader.GetDecimal(9),
            reader.GetDecimal(10),
            reader.GetDecimal(11),
            GetNullableString(reader, 12));
    }

    /// <summary>
    /// An unsaved journal line. InsertJournalEntry normalizes it and writes it.
    /// </summary>
    private sealed record JournalLineDraft(int LedgerNumber, decimal Debit, decimal Credit, string Description);

    /// <summary>
    /// Normalizes and rounds the lines, drops all-zero ones and checks that debit equals credit.
    /// Only then does it write the entry and its lines on the caller's transaction. The entry id
    /// comes from last_insert_rowid in the same command.
    /// </summary>
    private static void InsertJournalEntry(
        SQLiteConnection connection,
        SQLiteTransaction transaction,
        DateTime date,
        string sourceType,
        int? sourceId,
        string description,
        IReadOnlyList<JournalLineDraft> lines)
    {
        // Lines are normalized first and then all-zero lines are dropped. An entry whose lines are
        // all zero is not written at all, so a zero-amount invoice leaves no journal entry.
        var normalized = lines.Select(NormalizeJournalLine).Where(line => line.Debit != 0m || line.Credit != 0m).ToList();
        if (normalized.Count == 0)
        {
            return;
        }

        var debit = normalized.Sum(line => line.Debit);
        var credit = normalized.Sum(line => line.Credit);
        // The balance test runs on the rounded lines. A failure throws, and the caller's
        // transaction rolls back the whole batch.
        if (Money.Round(debit - credit) != 0m)
        {
            throw new InvalidOperationException($"Journaalpost '{description}' is niet in balans.");
        }

        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = """
            INSERT INTO journal_entries (date, source_type, source_id, description, created_at)
            VALUES (@date, @sourceType, @sourceId, @description, @createdAt);
            SELECT last_insert_rowid();
            """;
        command.Parameters.AddWithValue("@date", ToDbDate(date));
        command.Parameters.AddWithValue("@sourceType", sourceType);
        command.Parameters.AddWithValue("@sourceId", sourceId is null ? DBNull.Value : sourceId.Value);
        command.Parameters.AddWithValue("@description", description);
        command.Parameters.AddWithValue("@createdAt", DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
        // The new entry id ties every line written below to this entry.
        var entryId = Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);

        foreach (var line in normalized)
        {
            using var lineCommand = connection.CreateCommand();
            lineCommand.Transaction = transaction;
            lineCommand.CommandText = """
                INSERT INTO journal_lines (journal_entry_id, ledger_number, debit, credit, description)
                VALUES (@journalEntryId, @ledgerNumber, @debit, @credit, @description);
                """;
            lineCommand.Parameters.AddWithValue("@journalEntryId", entryId);
            lineCommand.Parameters.AddWithValue("@ledgerNumber", line.LedgerNumber);
            lineCommand.Parameters.AddWithValue("@debit", line.Debit);
            lineCommand.Parameters.AddWithValue("@credit", line.Credit);
            lineCommand.Parameters.AddWithValue("@description", NullIfEmpty(line.Description));
            lineCommand.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Both sides are rounded before and after the swap. Neither side can end up negative.
    /// </summary>
    private static JournalLineDraft NormalizeJournalLine(JournalLineDraft line)
    {
        // A negative side moves to the other side. Example: debit -5, credit 0 becomes debit 0,
        // credit 5. With debit -5 and credit -3, the credit first becomes 2 and the debit becomes
        // 0.
        var debit = Money.Round(line.Debit);
        var credit = Money.Round(line.Credit);
        if (debit < 0)
        {
            credit += Math.Abs(debit);
            debit = 0m;
        }

        if (credit < 0)
        {
            debit += Math.Abs(credit);
            credit = 0m;
        }

        return line with { Debit = Money.Round(debit), Credit = Money.Round(credit) };
    }

    /// <summary>
    /// The comparison ignores case, so concept is treated the same as Concept.
    /// </summary>
    private static bool ShouldBookInvoice(Invoice invoice)
    {
        return !string.Equals(invoice.Status, "Concept", StringComparison.OrdinalIgnoreCase)
               && !string.Equals(invoice.Status, "Vervallen", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The status test uses exact text. A missing due date falls back to the invoice date.
    /// </summary>
    private static bool ShouldRemindInvoice(Invoice invoice, DateTime atDate)
    {
        if (invoice.Status is "Betaald" or "Vervallen" or "Concept")
        {
            return false;
        }

        var dueDate = invoice.DueDate ?? invoice.InvoiceDate;
        // An invoice due today or later is not reminded.
        if (dueDate.Date >= atDate.Date)
        {
            return false;
        }

        // Reminders repeat at most every 14 days. Example: last reminder 1 April, checked on 15
        // April, gives 1 April <= 1 April, so it is due again.
        return invoice.LastReminderDate is null || invoice.LastReminderDate.Value.Date <= atDate.Date.AddDays(-14);
    }

    /// <summary>
    /// A 0% rate also maps to 2030, but its zero VAT amount gives a zero line that
    /// InsertJournalEntry drops.
    /// </summary>
    private static int VatPayableLedgerNumber(decimal vatRate)
    {
        if (vatRate == 21m)
        {
            return VatPayableHighLedgerNumber;
        }

        if (vatRate == 9m)
        {
            return VatPayableLowLedgerNumber;
        }

        return VatPayableOtherLedgerNumber;
    }

    /// <summary>
    /// Any other source type, such as private or opening_balance, is returned unchanged.
    /// </summary>
    private static string SourceLabel(string sourceType)
    {
        return sourceType switch
        {
            "invoice" => "Factuur",
            "invoice_payment" => "Factuurbetaling",
            "income" => "Inkomst",
            "expense" => "Uitgave",
            _ => sourceType
        };
    }

    /// <summary>
    /// Ordinals follow the SELECT column order in GetRelations.
    /// </summary>
    private static BusinessRelation ReadRelation(SQLiteDataReader reader)
    {
        return new BusinessRelation(
            reader.GetInt32(0),
            reader.GetString(1).ToRelationType(),
            GetNullableString(reader, 2),
            GetNullableString(reader, 3),
            GetNullableString(reader, 4),
            GetNullableString(reader, 5),
            GetNullableString(reader, 6),
            GetNullableString(reader, 7),
            GetNullableString(reader, 8),
            GetNullableString(reader, 9),
            GetNullableString(reader, 10),
            GetNullableString(reader, 11),
            GetNullableString(reader, 12),
            GetNullableString(reader, 13),
            reader.IsDBNull(14) ? null : reader.GetInt32(14),
            reader.IsDBNull(15) ? null : reader.GetDecimal(15));
    }

    private static void AddRelationParameters(SQLiteCommand command, BusinessRelation relation)
    {
        command.Parameters.AddWithValue("@type", relation.Type.ToDbValue());
        command.Parameters.AddWithValue("@companyName", NullIfEmpty(relation.CompanyName));
        command.Parameters.AddWithValue("@firstName", NullIfEmpty(relation.FirstName));
        command.Parameters.AddWithValue("@lastName", NullIfEmpty(relation.LastName));
        command.Parameters.AddWithValue("@address", NullIfEmpty(relation.Address));
        command.Parameters.AddWithValue("@postalCode", NullIfEmpty(relation.PostalCode));
        command.Parameters.AddWithValue("@city", NullIfEmpty(relation.City));
        command.Parameters.AddWithValue("@country", NullIfEmpty(relation.Country));
        command.Parameters.AddWithValue("@phone", NullIfEmpty(relation.Phone));
        command.Parameters.AddWithValue("@email", NullIfEmpty(relation.Email));
        command.Parameters.AddWithValue("@vatNumber", NullIfEmpty(relation.VatNumber));
        command.Parameters.AddWithValue("@chamberOfCommerce", NullIfEmpty(relation.ChamberOfCommerce));
        command.Parameters.AddWithValue("@iban", NullIfEmpty(relation.Iban));
        command.Parameters.AddWithValue("@paymentTermDays", relation.PaymentTermDays is null ? DBNull.Value : relation.PaymentTermDays.Value);
        command.Parameters.AddWithValue("@defaultVatRate", relation.DefaultVatRate is null ? DBNull.Value : relation.DefaultVatRate.Value);
    }

    /// <summary>
    /// An empty status becomes Open here, so every mutation written through this helper has a
    /// status.
    /// </summary>
    private static void AddBankMutationParameters(SQLiteCommand command, BankMutation mutation)
    {
        command.Parameters.AddWithValue("@date", ToDbDate(mutation.Date));
        command.Parameters.AddWithValue("@counterAccount", NullIfEmpty(mutation.CounterAccount));
        command.Parameters.AddWithValue("@name", NullIfEmpty(mutation.Name));
        command.Parameters.AddWithValue("@description", mutation.Description);
        command.Parameters.AddWithValue("@iban", NullIfEmpty(mutation.Iban));
        command.Parameters.AddWithValue("@code", NullIfEmpty(mutation.Code));
        command.Parameters.AddWithValue("@debit", mutation.Debit);
        command.Parameters.AddWithValue("@credit", mutation.Credit);
        command.Parameters.AddWithValue("@importKey", NullIfEmpty(mutation.ImportKey));
        command.Parameters.AddWithValue("@status", string.IsNullOrWhiteSpace(mutation.Status) ? "Open" : mutation.Status);
        command.Parameters.AddWithValue("@linkedType", NullIfEmpty(mutation.LinkedType));
        command.Parameters.AddWithValue("@linkedId", mutation.LinkedId is null ? DBNull.Value : mutation.LinkedId.Value);
    }

    /// <summary>
    /// Only the title is trimmed; the file name and stored path are saved as given.
    /// </summary>
    private static void AddDocumentParameters(SQLiteCommand command, BookDocument document)
    {
        command.Parameters.AddWithValue("@documentDate", ToDbDate(document.DocumentDate));
        command.Parameters.AddWithValue("@title", document.Title.Trim());
        command.Parameters.AddWithValue("@linkedType", document.LinkedType);
        command.Parameters.AddWithValue("@linkedId", document.LinkedId is null ? DBNull.Value : document.LinkedId.Value);
        command.Parameters.AddWithValue("@originalFileName", document.OriginalFileName);
        command.Parameters.AddWithValue("@storedPath", document.StoredPath);
        command.Parameters.AddWithValue("@notes", NullIfEmpty(document.Notes));
    }

    /// <summary>
    /// The key must match exactly, case included.
    /// </summary>
    private static bool BankImportKeyExists(SQLiteConnection connection, SQLiteTransaction transaction, string importKey)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "SELECT COUNT(*) FROM bank_mutations WHERE import_key = @importKey;";
        command.Parameters.AddWithValue("@importKey", importKey);
        return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
    }

    /// <summary>
    /// Shared by the insert and the header update. The invoice number is stored as given.
    /// </summary>
    private static void AddInvoiceParameters(SQLiteCommand command, Invoice invoice)
    {
        command.Parameters.AddWithValue("@invoiceNumber", invoice.InvoiceNumber);
        command.Parameters.AddWithValue("@invoiceDate", ToDbDate(invoice.InvoiceDate));
        command.Parameters.AddWithValue("@dueDate", invoice.DueDate.HasValue ? ToDbDate(invoice.DueDate.Value) : DBNull.Value);
        command.Parameters.AddWithValue("@paidDate", invoice.PaidDate.HasValue ? ToDbDate(invoice.PaidDate.Value) : DBNull.Value);
        command.Parameters.AddWithValue("@lastReminderDate", invoice.LastReminderDate.HasValue ? ToDbDate(invoice.LastReminderDate.Value) : DBNull.Value);
        command.Parameters.AddWithValue("@relationName", NullIfEmpty(invoice.RelationName));
        command.Parameters.AddWithValue("@description", invoice.Description);
        command.Parameters.AddWithValue("@status", invoice.Status);
        command.Parameters.AddWithValue("@vatRate", invoice.VatRate);
        command.Parameters.AddWithValue("@netAmount", invoice.NetAmount);
        command.Parameters.AddWithValue("@vatAmount", invoice.VatAmount);
        command.Parameters.AddWithValue("@grossAmount", invoice.GrossAmount);
    }

    /// <summary>
    /// The insert and the id lookup share one command, so the returned id is this row's.
    /// </summary>
    private static int InsertInvoice(SQLiteConnection connection, SQLiteTransaction transaction, Invoice invoice)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = """
            INSERT INTO invoices (
                invoice_number, invoice_date, due_date, paid_date, last_reminder_date, relation_name, description, status,
                vat_rate, net_amount, vat_amount, gross_amount, created_at
            )
            VALUES (
                @invoiceNumber, @invoiceDate, @dueDate, @paidDate, @lastReminderDate, @relationName, @description, @status,
                @vatRate, @netAmount, @vatAmount, @grossAmount, @createdAt
            );
            SELECT last_insert_rowid();
            """;
        AddInvoiceParameters(command, invoice);
        command.Parameters.AddWithValue("@createdAt", DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
        return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The statement updates every header column; created_at is not in the SET list and keeps its
    /// value.
    /// </summary>
    private static void UpdateInvoiceHeader(SQLiteConnection connection, SQLiteTransaction transaction, Invoice invoice)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = """
            UPDATE invoices
            SET invoice_number = @invoiceNumber,
                invoice_date = @invoiceDate,
                due_date = @dueDate,
                paid_date = @paidDate,
                last_reminder_date = @lastReminderDate,
                relation_name = @relationName,
                description = @description,
                status = @status,
                vat_rate = @vatRate,
                net_amount = @netAmount,
                vat_amount = @vatAmount,
                gross_amount = @grossAmount
            WHERE id = @id;
            """;
        command.Parameters.AddWithValue("@id", invoice.Id);
        AddInvoiceParameters(command, invoice);
        command.ExecuteNonQuery();
    }

    private static void InsertInvoiceLine(SQLiteConnection connection, SQLiteTransaction transaction, InvoiceLine line)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = """
            INSERT INTO invoice_lines (
                invoice_id, description, quantity, unit_price, vat_rate,
                net_amount, vat_amount, gross_amount, time_entry_id
            )
            VALUES (
                @invoiceId, @description, @quantity, @unitPrice, @vatRate,
                @netAmount, @vatAmount, @grossAmount, @timeEntryId
            );
            """;
        AddInvoiceLineParameters(command, line);
        command.ExecuteNonQuery();
    }

    private static IReadOnlyList<InvoiceLine> NormalizeInvoiceLines(int invoiceId, IReadOnlyList<InvoiceLine> lines)
    {
        // A line is kept if it has a description, a quantity or a price. The amounts are always
        // recomputed here, so stored totals passed in are ignored. Example: 2.5 × 80 = 200 net,
        // 21% VAT gives 42, gross 242.
        var normalized = lines
            .Where(line => !string.IsNullOrWhiteSpace(line.Description) || line.Quantity != 0m || line.UnitPrice != 0m)
            .Select(line =>
            {
                // Example: quantity 3 at unit price 19.99 gives 59.97 net. At 9%, VAT is 5.3973,
                // which rounds to 5.40, for a gross of 65.37.
                var net = Money.Round(line.Quantity * line.UnitPrice);
                var vat = Money.Round(net * line.VatRate / 100m);
                return line with
                {
                    Id = 0,
                    InvoiceId = invoiceId,
                    Description = string.IsNullOrWhiteSpace(line.Description) ? "Factuurregel" : line.Description.Trim(),
                    NetAmount = net,
                    VatAmount = vat,
                    GrossAmount = Money.Round(net + vat)
                };
            })
            .ToList();

        // Having no lines left throws. The caller's transaction then also undoes the invoice
        // header.
        if (normalized.Count == 0)
        {
            throw new InvalidOperationException("Voeg minstens één factuurregel toe.");
        }

        return normalized;
    }

    private static void AddInvoiceLineParameters(SQLiteCommand command, InvoiceLine line)
    {
        command.Parameters.AddWithValue("@invoiceId", line.InvoiceId);
        command.Parameters.AddWithValue("@description", line.Description);
        command.Parameters.AddWithValue("@quantity", line.Quantity);
        command.Parameters.AddWithValue("@unitPrice", line.UnitPrice);
        command.Parameters.AddWithValue("@vatRate", line.VatRate);
        command.Parameters.AddWithValue("@netAmount", line.NetAmount);
        command.Parameters.AddWithValue("@vatAmount", line.VatAmount);
        command.Parameters.AddWithValue("@grossAmount", line.GrossAmount);
        command.Parameters.AddWithValue("@timeEntryId", line.TimeEntryId is null ? DBNull.Value : line.TimeEntryId.Value);
    }

    private static void AddTimeEntryParameters(SQLiteCommand command, TimeEntry entry)
    {
        command.Parameters.AddWithValue("@date", ToDbDate(entry.Date));
        command.Parameters.AddWithValue("@relationName", NullIfEmpty(entry.RelationName));
        command.Parameters.AddWithValue("@project", NullIfEmpty(entry.Project));
        command.Parameters.AddWithValue("@description", entry.Description);
        command.Parameters.AddWithValue("@hours", entry.Hours);
        command.Parameters.AddWithValue("@hourlyRate", entry.HourlyRate);
        command.Parameters.AddWithValue("@isBillable", entry.IsBillable ? 1 : 0);
        command.Parameters.AddWithValue("@isInvoiced", entry.IsInvoiced ? 1 : 0);
        command.Parameters.AddWithValue("@invoiceId", entry.InvoiceId is null ? DBNull.Value : entry.InvoiceId.Value);
    }

    /// <summary>
    /// Ordinals follow the SELECT column order in GetInvoiceLines.
    /// </summary>
    private static InvoiceLine ReadInvoiceLine(SQLiteDataReader reader)
    {
        return new InvoiceLine(
            reader.GetInt32(0),
            reader.GetInt32(1),
            reader.GetString(2),
            reader.GetDecimal(3),
            reader.GetDecimal(4),
            reader.GetDecimal(5),
            reader.GetDecimal(6),
            reader.GetDecimal(7),
            reader.GetDecimal(8),
            reader.IsDBNull(9) ? null : reader.GetInt32(9));
    }

    /// <summary>
    /// Empty or whitespace strings are stored as NULL.
    /// </summary>
    private static object NullIfEmpty(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? DBNull.Value : value;
    }

    private static string? GetNullableString(SQLiteDataReader reader, int ordinal)
    {
        return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
    }

    /// <summary>
    /// The time of day is dropped. The yyyy-MM-dd order makes text comparison and substr(date, 1,
    /// 4) work on stored dates.
    /// </summary>
    private static string ToDbDate(DateTime date)
    {
        return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Anything not in exact yyyy-MM-dd format throws.
    /// </summary>
    private static DateTime FromDbDate(string value)
    {
        return DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// One sales row for the VAT reports, taken from either an invoice line (Source Facturen) or an
    /// income booking (Source Inkomsten).
    /// </summary>
    private sealed record VatSalesItem(
        int Id,
        string Source,
        string InvoiceNumber,
        DateTime Date,
        string? RelationName,
        string Description,
        decimal VatRate,
        decimal NetAmount,
        decimal VatAmount,
        decimal GrossAmount)
    {
        /// <summary>
        /// Uses the booking's invoice date, the same date that the period query filtered on.
        /// </summary>
        public static VatSalesItem From(BookTransaction transaction)
        {
            return new VatSalesItem(
                transaction.Id,
                "Inkomsten",
                transaction.InvoiceNumber,
                transaction.InvoiceDate,
                transaction.RelationName,
                transaction.Description,
                transaction.VatRate,
                transaction.NetAmount,
                transaction.VatAmount,
                transaction.GrossAmount);
        }

        /// <summary>
        /// The detail text puts the invoice number in front when there is one. Example: F-017 -
        /// Advies.
        /// </summary>
        public VatReturnDetail ToVatReturnDetail()
        {
            return new VatReturnDetail(
                Id,
                Source,
                Date,
                RelationName,
                string.IsNullOrWhiteSpace(InvoiceNumber) ? Description : $"{InvoiceNumber} - {Description}",
                VatRate,
                NetAmount,
                VatAmount,
                GrossAmount);
        }
    }
}

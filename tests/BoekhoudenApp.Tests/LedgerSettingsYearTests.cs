/*
 * Tests the ledger accounts, the settings, closing a fiscal year and opening balances, plus the
 * audit log, each on a fresh database. Renumbering a ledger account is expected to carry the new
 * number into transactions, opening balances and journal rows. Closing a year is expected to block
 * bookings, deletions and opening balance removals until the year is reopened.
 */
using BoekhoudenApp.Core;
using Xunit;
using static BoekhoudenApp.Tests.Samples;

namespace BoekhoudenApp.Tests;

public sealed class LedgerSettingsYearTests : IDisposable
{
    private readonly TestDatabase _database = new();

    public void Dispose() => _database.Dispose();

    private BookkeepingRepository Repository => _database.Repository;

    [Fact]
    public void LedgerAccountsAreRenumberedAndDeletedOrDeactivated()
    {
        Repository.AddLedgerAccount(new LedgerAccount(3245, "Studie"));
        Repository.AddTransaction(Booking(TransactionType.Expense, new DateTime(2024, 1, 5), 10m, ledger: 3245));
        Repository.SaveOpeningBalance(2024, 3245, 75m);

        Repository.UpdateLedgerAccount(3245, new LedgerAccount(3246, "Opleiding"));
        Assert.Equal(3246, Repository.GetTransactions(TransactionType.Expense).Single().LedgerNumber);
        Assert.DoesNotContain(Repository.GetLedgerAccounts(), account => account.Number == 3245);
        Assert.Equal((3246, "Opleiding"), Repository.GetOpeningBalances(2024).Select(row => (row.LedgerNumber, row.LedgerName)).Single());
        // The opening balance of 75 is expected to appear in the journal under the new number
        // 3246.
        Assert.Contains(Repository.GetJournalRows(2024), row => row.LedgerNumber == 3246 && row.Debit == 75m);

        // In use: deactivated. Unused: deleted.
        Repository.DeleteOrDeactivateLedgerAccount(3246);
        Repository.DeleteOrDeactivateLedgerAccount(3350);
        // GetLedgerAccounts() also lists inactive accounts, so 3246 shows with IsActive false and
        // 3350 is absent. With true, as on the next line, inactive accounts are left out.
        Assert.Equal([new LedgerAccount(3246, "Opleiding", false)], Repository.GetLedgerAccounts().Where(account => account.Number is 3246 or 3350));
        Assert.DoesNotContain(Repository.GetLedgerAccounts(true), account => account.Number == 3246);

        // An account with only an opening balance is in use too.
        Repository.SaveOpeningBalance(2024, 3360, 20m);
        Repository.DeleteOrDeactivateLedgerAccount(3360);
        Assert.False(Repository.GetLedgerAccounts().Single(account => account.Number == 3360).IsActive);
    }

    [Fact]
    public void SettingsAreSavedRenamedAndDeleted()
    {
        // Returns null when the key is missing; SingleOrDefault would throw if a key were stored
        // twice.
        string? Value(string key) => Repository.GetSettings().SingleOrDefault(setting => setting.Key == key)?.Value;
        // A fresh database is expected to hold this setting after Initialize.
        Assert.Equal("Normaal", Value("BTW-regime"));

        Repository.SaveSetting(new Setting(" Huisstijl ", "blauw"));
        // Saving under the trimmed key is expected to overwrite "blauw" rather than add a second
        // row.
        Repository.SaveSetting(new Setting("Huisstijl", "groen"));
        Assert.Equal("groen", Value("Huisstijl"));

        // Renaming replaces both the key and the value.
        Repository.RenameSetting("Huisstijl", new Setting("Kleur", "rood"));
        Assert.Equal((null, "rood"), (Value("Huisstijl"), Value("Kleur")));
        Repository.DeleteSetting("Kleur");
        Assert.Null(Value("Kleur"));
    }

    [Fact]
    public void ClosedYearRefusesBookingsUntilReopened()
    {
        var booking = Booking(TransactionType.Income, new DateTime(2023, 12, 31), 100m);
        Assert.Equal("Open", Repository.GetFiscalYearStatus(2023));

        Repository.CloseFiscalYear(2023);
        Assert.Equal("Afgesloten", Repository.GetFiscalYearStatus(2023));
        Assert.Throws<InvalidOperationException>(() => Repository.AddTransaction(booking));
        // The same booking dated in 2024 falls in an open year and is accepted.
        Repository.AddTransaction(booking with { InvoiceDate = new DateTime(2024, 1, 1) });

        Repository.ReopenFiscalYear(2023);
        Assert.Equal("Open", Repository.GetFiscalYearStatus(2023));
        Repository.AddTransaction(booking);
        // This counts the 2024 booking plus the 2023 booking added after reopening.
        Assert.Equal(2, Repository.GetTransactions(TransactionType.Income).Count);

        // Deleting from a closed year is refused as well.
        Repository.CloseFiscalYear(2023);
        var closed = Repository.GetTransactions(TransactionType.Income).Single(row => row.InvoiceDate.Year == 2023);
        Assert.Throws<InvalidOperationException>(() => Repository.DeleteTransaction(closed.Id));
        Assert.Equal(2, Repository.GetTransactions(TransactionType.Income).Count);
    }

    [Fact]
    public void OpeningBalancesBookOneEntryAgainstCapital()
    {
        Repository.SaveOpeningBalance(2024, 1020, 400m);
        // The second save for 1020 replaces the first and is rounded to 500.
        Repository.SaveOpeningBalance(2024, 1020, 500.004m);
        Repository.SaveOpeningBalance(2024, 2000, -200m);
        Repository.RebuildAutomaticJournal();

        var balances = Repository.GetOpeningBalances(2024);
        Assert.Equal([(1020, "Bankrekening", 500m), (2000, "Crediteuren", -200m)], balances.Select(row => (row.LedgerNumber, row.LedgerName, row.Amount)));
        // Each balance is booked against 2120, and a negative amount flips the sides: 2120 debit
        // 200 and 2000 credit 200. All rows fall on 1 January.
        Assert.Equal(
            [(1020, 500m, 0m), (2120, 0m, 500m), (2120, 200m, 0m), (2000, 0m, 200m)],
            Repository.GetJournalRows(2024).Select(row => (row.LedgerNumber, row.Debit, row.Credit)));
        Assert.All(Repository.GetJournalRows(2024), row => Assert.Equal(new DateTime(2024, 1, 1), row.Date));

        Repository.CloseFiscalYear(2024);
        Assert.Throws<InvalidOperationException>(() => Repository.DeleteOpeningBalance(balances[1].Id));
        Repository.ReopenFiscalYear(2024);
        Repository.DeleteOpeningBalance(balances[1].Id);
        // Only the 1020 entry of 500 against 2120 remains.
        Assert.Equal(new JournalTotals(500m, 500m), Repository.GetJournalTotals(2024));
    }

    [Fact]
    public void AuditLogListsTheNewestChangesFirst()
    {
        Repository.AddTransaction(Booking(TransactionType.Income, new DateTime(2024, 1, 5), 100m, number: "F-1"));
        Repository.AddRelation(new BusinessRelation(0, RelationType.Creditor, "Shop", "", "", "", "", "", "", "", "", ""));

        // Newest first: the relation comes before the booking. The booking is described as number,
        // relation and the formatted gross of 121.
        Assert.Equal(
            [("Relaties", "Aangemaakt", "Crediteur", "Shop"), ("Boekingen", "Aangemaakt", "Inkomst", "F-1 - Acme - € 121,00")],
            Repository.GetAuditLogs(2).Select(entry => (entry.Area, entry.Action, entry.TargetType, entry.Description)));
    }
}

/*
 * Tests the journal and the reports built on it, using one set of books per test instance. The
 * constructor stores invoices and bookings and then rebuilds the automatic journal. The tests then
 * check the journal rows and totals, the year overview, the profit and loss report, the balance
 * report and debtor aging. A 2023 expense lies outside the reported year, yet the balance report
 * still counts it.
 */
using BoekhoudenApp.Core;
using Xunit;
using static BoekhoudenApp.Tests.Samples;

namespace BoekhoudenApp.Tests;

/// <summary>
/// The books of 2024: a paid invoice of 1000 + 210, a draft invoice, an income of 100 + 9 on 4100
/// and an expense of 100 + 21 on 3240.
/// </summary>
public sealed class JournalAndReportTests : IDisposable
{
    private readonly TestDatabase _database = new();

    /// <summary>
    /// The rebuild on its last line has to come after every store, or the journal would miss those
    /// sources.
    /// </summary>
    public JournalAndReportTests()
    {
        var repository = _database.Repository;
        var paid = repository.StoreInvoice("F-1", new DateTime(2024, 2, 1), 1000m);
        repository.MarkInvoicePaid(paid, new DateTime(2024, 2, 20));
        repository.StoreInvoice("F-2", new DateTime(2024, 2, 2), 500m, status: "Concept");
        repository.AddTransaction(Booking(TransactionType.Income, new DateTime(2024, 3, 1), 100m, 9m, 4100));
        repository.AddTransaction(Booking(TransactionType.Expense, new DateTime(2024, 3, 2), 100m, 21m, 3240));
        repository.AddTransaction(Booking(TransactionType.Expense, new DateTime(2023, 12, 31), 1000m, 21m, 3240));
        repository.RebuildAutomaticJournal();
    }

    public void Dispose() => _database.Dispose();

    private BookkeepingRepository Repository => _database.Repository;

    [Fact]
    public void RebuildBooksEveryAutomaticSourceInBalance()
    {
        var rows = Repository.GetJournalRows(2024);
        Assert.Equal(
            ["Uitgave", "Inkomst", "Factuurbetaling", "Factuur"],
            rows.Select(row => row.Source).Distinct());
        // The invoice entry is debtors 1100 debit 1210 against revenue 4000 and VAT 2010 credit.
        Assert.Equal(
            [(1100, 1210m, 0m), (4000, 0m, 1000m), (2010, 0m, 210m)],
            rows.Where(row => row.Source == "Factuur").Select(row => (row.LedgerNumber, row.Debit, row.Credit)));
        // 1210 for the invoice, 1210 for its payment, 109 for the income and 121 for the expense
        // make 2650. The draft invoice and the 2023 expense add nothing.
        Assert.Equal(new JournalTotals(2650m, 2650m), Repository.GetJournalTotals(2024));
    }

    [Fact]
    public void JournalLinesAreNormalisedAndAnUnbalancedEntryUndoesTheRebuild()
    {
        // A credit note: negative amounts move to the other side, zero lines are dropped.
        Repository.AddTransaction(Booking(TransactionType.Income, new DateTime(2024, 5, 1), -100m, 0m, 4000, number: "C-1"));
        Repository.RebuildAutomaticJournal();
        // The income of -100 is expected to credit bank 1020 and debit revenue 4000, and the zero
        // VAT line is dropped.
        Assert.Equal(
            [(1020, 0m, 100m), (4000, 100m, 0m)],
            Repository.GetJournalRows(2024).Where(row => row.Date.Month == 5).Select(row => (row.LedgerNumber, row.Debit, row.Credit)));

        // A gross of 125 against a net of 100 plus 21 VAT cannot balance, so the rebuild throws.
        Repository.AddTransaction(Booking(TransactionType.Income, new DateTime(2024, 6, 1), 100m) with { GrossAmount = 125m });
        Assert.Throws<InvalidOperationException>(Repository.RebuildAutomaticJournal);
        // 2650 plus the 100 of the credit note: the journal from the previous rebuild is expected
        // to stay in place.
        Assert.Equal(new JournalTotals(2750m, 2750m), Repository.GetJournalTotals(2024));
    }

    [Fact]
    public void YearOverviewSumsSalesAndExpensesOfTheYear()
    {
        // Sales are 1000 + 100 net and 210 + 9 VAT, while expenses count only the 2024 booking of
        // 100 + 21; the draft invoice is excluded.
        Assert.Equal(new YearOverview(1100m, 219m, 1319m, 100m, 21m, 121m), Repository.GetYearOverview(2024));
    }

    [Fact]
    public void ProfitAndLossSplitsCostsAndRevenue()
    {
        // Revenue is grouped per ledger: 4000 from the paid invoice and 4100 from the income
        // booking.
        Assert.Equal(
            [("Kosten", 3240, "Kosten", 100m), ("Omzet", 4000, "Inkomsten uit diensten", 1000m), ("Omzet", 4100, "Inkomsten uit verkoop", 100m)],
            Repository.GetProfitLossReport(2024).Select(row => (row.Category, row.LedgerNumber, row.LedgerName, row.Amount)));
    }

    /// <summary>
    /// 2060 holds the input VAT of both expenses, 21 + 210 = 231 debit. The bank total of -12
    /// appears as a credit balance of 12.
    /// </summary>
    [Fact]
    public void BalanceAddsUpEverythingUntilYearEnd()
    {
        // Bank: 1210 + 109 - 121 - 1210 (the 2023 expense); debtors are settled and left out.
        Assert.Equal(
            [(1020, 0m, 12m), (2010, 0m, 210m), (2020, 0m, 9m), (2060, 231m, 0m)],
            Repository.GetBalanceReport(2024).Select(row => (row.LedgerNumber, row.DebitBalance, row.CreditBalance)));
    }

    [Fact]
    public void DebtorAgingPutsOpenInvoicesInBuckets()
    {
        // Buckets as asserted: 0 days is not due, 1–30, 31–60 and 61 or more, with the most
        // overdue rows first.
        var at = new DateTime(2024, 6, 30);
        foreach (var days in new[] { 0, 1, 30, 31, 60, 61 })
        {
            // A 0% rate keeps gross equal to the net of 100 that each bucket shows.
            Repository.StoreInvoice($"A-{days:00}", new DateTime(2024, 1, 1), 100m, 0m, dueDate: at.AddDays(-days));
        }

        var rows = Repository.GetDebtorAgingReport(at);
        Assert.Equal(
            [
                ("A-61", 61, 0m, 0m, 0m, 100m), ("A-60", 60, 0m, 0m, 100m, 0m), ("A-31", 31, 0m, 0m, 100m, 0m),
                ("A-30", 30, 0m, 100m, 0m, 0m), ("A-01", 1, 0m, 100m, 0m, 0m), ("A-00", 0, 100m, 0m, 0m, 0m)
            ],
            rows.Where(row => row.InvoiceNumber.StartsWith("A-")).Select(row => (row.InvoiceNumber, row.DaysOverdue, row.NotDue, row.Days1To30, row.Days31To60, row.Days61Plus)));
        // The paid invoice is left out; the draft without a due date counts from its invoice date.
        Assert.Equal(("F-2", 149), (rows[0].InvoiceNumber, rows[0].DaysOverdue));
        // Six A-invoices plus draft F-2, which runs 149 days from 2 February to 30 June.
        Assert.Equal(7, rows.Count);
    }
}

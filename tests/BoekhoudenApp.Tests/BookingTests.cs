/*
 * Tests storing and changing bookings, relations, documents and private transactions, each on its
 * own TestDatabase. The amounts passed to Booking are net, and the expected gross and VAT show the
 * 21% the helper applies.
 */
using BoekhoudenApp.Core;
using Xunit;
using static BoekhoudenApp.Tests.Samples;

namespace BoekhoudenApp.Tests;

public sealed class BookingTests : IDisposable
{
    private readonly TestDatabase _database = new();

    public void Dispose() => _database.Dispose();

    private BookkeepingRepository Repository => _database.Repository;

    [Fact]
    public void IncomeAndExpenseAreStoredUpdatedAndDeletedByType()
    {
        Repository.AddTransaction(Booking(TransactionType.Income, new DateTime(2024, 1, 15), 100m, number: "F-1"));
        Repository.AddTransaction(Booking(TransactionType.Expense, new DateTime(2024, 1, 16), 50m, ledger: 3240));

        var income = Repository.GetTransactions(TransactionType.Income).Single();
        // 100 net at 21% gives 21 VAT and 121 gross.
        Assert.Equal((TransactionType.Income, 121m, 21m, 100m), (income.Type, income.GrossAmount, income.VatAmount, income.NetAmount));
        var expense = Repository.GetTransactions(TransactionType.Expense).Single();
        // 50 net gives 60.50 gross.
        Assert.Equal((3240, 60.5m), (expense.LedgerNumber, expense.GrossAmount));

        // A with-expression copy changes only the description and payment date before the update.
        Repository.UpdateTransaction(expense with { Description = "Papier", PaymentDate = new DateTime(2024, 2, 1) });
        var updated = Repository.GetTransactions(TransactionType.Expense).Single();
        Assert.Equal(("Papier", new DateTime(2024, 2, 1)), (updated.Description, updated.PaymentDate));

        Repository.DeleteTransaction(income.Id);
        Assert.Empty(Repository.GetTransactions(TransactionType.Income));
        Assert.Single(Repository.GetTransactions(TransactionType.Expense));
    }

    [Fact]
    public void RelationsAreKeptPerType()
    {
        // The phone is passed as an empty string and read back as null.
        Repository.AddRelation(new BusinessRelation(0, RelationType.Debtor, "Acme", "Jan", "Smit", "Weg 1", "1234AB", "Utrecht",
            "Nederland", "", "jan@acme.nl", "NL001B01", "123", "NL91ABNA0417164300", 30, 21m));
        // The creditor leaves out the last two arguments, the payment term and the default VAT
        // rate.
        Repository.AddRelation(new BusinessRelation(0, RelationType.Creditor, "Shop", "", "", "", "", "", "", "", "", ""));

        var debtor = Repository.GetRelations(RelationType.Debtor).Single();
        Assert.Equal(("Smit", null, "NL91ABNA0417164300", 30, 21m), (debtor.LastName, debtor.Phone, debtor.Iban, debtor.PaymentTermDays, debtor.DefaultVatRate));
        Assert.Equal("Shop", Repository.GetRelations(RelationType.Creditor).Single().CompanyName);

        Repository.UpdateRelation(debtor with { City = "Breda" });
        Assert.Equal("Breda", Repository.GetRelations(RelationType.Debtor).Single().City);
        Repository.DeleteRelation(debtor.Id);
        Assert.Empty(Repository.GetRelations(RelationType.Debtor));
    }

    [Fact]
    public void DocumentsAreAddedRelinkedAndDeleted()
    {
        var id = Repository.AddDocument(new BookDocument(0, new DateTime(2024, 5, 1), " Bon ", "Geen", null, "bon.pdf",
            Path.Combine(Repository.DocumentStoragePath, "bon.pdf"), ""));

        var document = Repository.GetDocuments().Single();
        // The title comes back trimmed and the empty notes as null.
        Assert.Equal((id, "Bon", null), (document.Id, document.Title, document.Notes));

        Repository.UpdateDocument(document with { LinkedType = "Uitgave", LinkedId = 7 });
        // Whole-record equality checks that the update changed the link and nothing else.
        Assert.Equal(document with { LinkedType = "Uitgave", LinkedId = 7 }, Repository.GetDocuments().Single());
        Repository.DeleteDocument(id);
        Assert.Empty(Repository.GetDocuments());
    }

    [Fact]
    public void PrivateWithdrawalAndDepositBookAgainstTheBank()
    {
        // The withdrawal is passed as -50 with true, the deposit as 100 with false.
        Repository.AddPrivateTransaction(new DateTime(2024, 6, 1), -50m, true, "Opname");
        Repository.AddPrivateTransaction(new DateTime(2024, 6, 2), 100m, false, "Storting");
        // An amount of 0.004 is refused with InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => Repository.AddPrivateTransaction(new DateTime(2024, 6, 3), 0.004m, true, "Niets"));

        // Private entries survive a rebuild of the automatic journal.
        Repository.RebuildAutomaticJournal();
        // The deposit books bank 1020 debit against 2140 credit, and the withdrawal books 2130
        // debit against bank 1020 credit, each for the absolute amount.
        Assert.Equal(
            [(1020, 100m, 0m), (2140, 0m, 100m), (2130, 50m, 0m), (1020, 0m, 50m)],
            Repository.GetJournalRows(2024).Select(row => (row.LedgerNumber, row.Debit, row.Credit)));
    }
}

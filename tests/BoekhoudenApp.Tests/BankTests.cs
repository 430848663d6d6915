/*
 * Tests bank matching against a fresh TestDatabase per test, which xUnit disposes through
 * IDisposable. Invoices, bookings and mutations are made with the Samples helpers, on one fixed
 * day or a day or two before it. The expected scores add up per criterion: an exact amount gives
 * 70, the reference adds 20 and the relation adds 10, so all three give 100.
 */
using BoekhoudenApp.Core;
using Xunit;
using static BoekhoudenApp.Tests.Samples;

namespace BoekhoudenApp.Tests;

public sealed class BankTests : IDisposable
{
    private static readonly DateTime Day = new(2024, 3, 10);

    private readonly TestDatabase _database = new();

    public void Dispose() => _database.Dispose();

    private BookkeepingRepository Repository => _database.Repository;

    [Fact]
    public void SuggestionsAreScoredOnAmountReferenceAndRelation()
    {
        var exact = Repository.StoreInvoice("F-001", Day, 242m, 0m, relation: "Acme BV");
        var near = Repository.StoreInvoice("F-002", Day, 241.5m, 0m, relation: "Ander");
        var relation = Repository.StoreInvoice("F-003", Day, 900m, 0m, relation: "Acme BV");
        // F-004 matches nothing, and F-005 matches amount and relation but is already Betaald;
        // neither appears among the suggestions.
        Repository.StoreInvoice("F-004", Day, 50m, 0m, relation: "Niemand");
        Repository.StoreInvoice("F-005", Day, 242m, 0m, status: "Betaald", relation: "Acme BV");
        Repository.AddTransaction(Booking(TransactionType.Expense, Day, 50m, ledger: 3240, relation: "Shop"));
        Repository.AddBankMutation(Mutation(Day, 242m, "Acme BV", "Factuur F-001"));
        Repository.AddBankMutation(Mutation(Day, -60.5m, "Shop", "Pinbetaling"));
        var mutations = Repository.GetBankMutations();

        // Suggestions come highest score first: 241.50 against 242 counts as nearly equal (25),
        // and a relation alone counts as 10.
        Assert.Equal(
            [(exact, 100, "bedrag exact, referentie gevonden, relatie gevonden"), (near, 25, "bedrag bijna gelijk"), (relation, 10, "relatie gevonden")],
            Repository.GetBankMatchSuggestions(mutations.Single(row => row.Credit > 0).Id).Select(row => (row.LinkedId, row.Score, row.Reason)));
        // The 50 expense at the helper's 21% has a gross of 60.50, the debit's amount, and with
        // relation Shop it is the single suggestion at 80.
        var expense = Repository.GetBankMatchSuggestions(mutations.Single(row => row.Debit > 0).Id).Single();
        Assert.Equal(("Uitgave", 80), (expense.LinkedType, expense.Score));
    }

    [Fact]
    public void CertainMatchesAreLinkedAndMarkTheInvoicePaid()
    {
        var jansen = Repository.StoreInvoice("F-100", Day, 121m, 0m, relation: "Jansen");
        // F-100 scores 100 against 70 for F-101; F-200 (reference, 90) and F-201 (relation, 80) lie
        // within 15 points; F-300 has the amount alone (70), below 80.
        Repository.StoreInvoice("F-101", Day, 121m, 0m, relation: "Pietersen");
        Repository.StoreInvoice("F-200", Day, 300m, 0m, relation: "De Vries");
        Repository.StoreInvoice("F-201", Day, 300m, 0m, relation: "Bakker");
        Repository.StoreInvoice("F-300", Day, 55m, 0m, relation: "Visser");
        Repository.AddBankMutation(Mutation(Day, 121m, "Jansen", "F-100"));
        Repository.AddBankMutation(Mutation(Day.AddDays(-1), 300m, "Bakker", "F-200"));
        Repository.AddBankMutation(Mutation(Day.AddDays(-2), 55m, "Onbekend", "Betaling"));

        // One mutation is linked and two stay open: the 300 payment has two candidates within 15
        // points, and the 55 payment scores too low.
        Assert.Equal(new BankAutoMatchResult(1, 2), Repository.LinkCertainBankMatches());

        // Mutations come back newest date first, so the linked mutation dated Day leads.
        Assert.Equal(
            [("Verwerkt", "Factuur", (int?)jansen), ("Open", null!, null), ("Open", null!, null)],
            Repository.GetBankMutations().Select(row => (row.Status, row.LinkedType, row.LinkedId)));
        var paid = Assert.Single(Repository.GetInvoices(), invoice => invoice.Status == "Betaald");
        // The paid date is the mutation's date.
        Assert.Equal((jansen, Day), (paid.Id, paid.PaidDate));
    }

    [Fact]
    public void MarkProcessedKeepsALinkAndClearingReopens()
    {
        Repository.AddBankMutation(Mutation(Day, -10m, "Bank", "Kosten"));
        Repository.AddBankMutation(Mutation(Day.AddDays(-1), -20m, "Shop", "Aankoop"));
        var (unlinked, linked) = (Repository.GetBankMutations()[0].Id, Repository.GetBankMutations()[1].Id);
        // Id 5 is linked without any expense stored in this database.
        Repository.LinkBankMutation(linked, "Uitgave", 5);

        // Marking an unlinked mutation processed records it as "Handmatig" without an id; a linked
        // one keeps its link.
        Repository.MarkBankMutationProcessed(unlinked);
        Repository.MarkBankMutationProcessed(linked);
        Assert.Equal(
            [("Verwerkt", "Handmatig", null), ("Verwerkt", "Uitgave", (int?)5)],
            Repository.GetBankMutations().Select(row => (row.Status, row.LinkedType, row.LinkedId)));

        // Clearing removes the link and returns the status to Open.
        Repository.ClearBankMutationLink(linked);
        var cleared = Repository.GetBankMutations()[1];
        Assert.Equal(("Open", null, null), (cleared.Status, cleared.LinkedType, cleared.LinkedId));
    }
}

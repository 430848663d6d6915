/*
 * Tests invoice handling in the repository: adding, updating and deleting invoices, status
 * changes, the recomputation of invoice lines, invoices built from time entries, and the reminder
 * summary. Each test stores records through the Samples helpers and then reads them back through
 * the repository. xUnit creates a new instance for every fact, so each test works on its own
 * TestDatabase, and Dispose removes it afterwards.
 */
using BoekhoudenApp.Core;
using Xunit;
using static BoekhoudenApp.Tests.Samples;

namespace BoekhoudenApp.Tests;

public sealed class InvoiceTests : IDisposable
{
    /// <summary>
    /// Fixed invoice date, so that derived dates such as Day.AddDays(30) give the same results on
    /// every run.
    /// </summary>
    private static readonly DateTime Day = new(2024, 3, 1);

    /// <summary>
    /// Gets a fresh database per fact, because xUnit constructs the class again for every test.
    /// </summary>
    private readonly TestDatabase _database = new();

    public void Dispose() => _database.Dispose();

    private BookkeepingRepository Repository => _database.Repository;

    [Fact]
    public void InvoiceLifecycleFromAddToDelete()
    {
        var id = Repository.StoreInvoice("F-001", Day, 200m, status: "Concept");
        Invoice Stored() => Repository.GetInvoices().Single();

        Assert.True(Repository.InvoiceNumberExists(" F-001 "));
        Assert.False(Repository.InvoiceNumberExists("F-001", id));
        // The update replaces the lines: one line of 3 × 100 gives a net of 300, which the next
        // assertion reads back.
        Repository.UpdateInvoice(Stored() with { Description = "Nieuw" }, [Line("Uren", 3m, 100m)]);
        Assert.Equal(("Nieuw", 300m), (Stored().Description, Repository.GetInvoiceLines(id).Single().NetAmount));

        Repository.MarkInvoiceSent(id);
        Assert.Equal("Verzonden", Stored().Status);
        Repository.MarkInvoiceReminded(id, Day.AddDays(30));
        Assert.Equal(("Herinnerd", Day.AddDays(30)), (Stored().Status, Stored().LastReminderDate));
        Repository.MarkInvoicePaid(id, Day.AddDays(40));
        // Marking a paid invoice as sent again is expected to leave status Betaald and the paid
        // date unchanged.
        Repository.MarkInvoiceSent(id);
        Assert.Equal(("Betaald", Day.AddDays(40)), (Stored().Status, Stored().PaidDate));

        Repository.DeleteInvoice(id);
        Assert.Empty(Repository.GetInvoices());
        Assert.Empty(Repository.GetInvoiceLines(id));
    }

    [Fact]
    public void InvoiceLinesAreRecomputedAndEmptyLinesDropped()
    {
        // The preset amounts of 1 on the first line are expected to be overwritten: 2.5 × 80 = 200
        // net, 21% gives 42, and gross is 242, with the description trimmed. The line with
        // quantity 0 and price 0 is dropped. The blank description gets "Factuurregel", and 10.5
        // at 9% gives 0.945, which rounds to 0.95.
        Repository.AddInvoice(Invoice("F-002", Day, 0m),
        [
            Line(" Uren ", 2.5m, 80m) with { NetAmount = 1m, VatAmount = 1m, GrossAmount = 1m },
            Line("", 0m, 0m),
            Line(" ", 1m, 10.5m, 9m)
        ]);

        var lines = Repository.GetInvoiceLines(Repository.GetInvoices().Single().Id);
        Assert.Equal(
            [("Uren", 200m, 42m, 242m), ("Factuurregel", 10.5m, 0.95m, 11.45m)],
            lines.Select(line => (line.Description, line.NetAmount, line.VatAmount, line.GrossAmount)));

        // No line left: nothing is stored, the header is rolled back too.
        Assert.Throws<InvalidOperationException>(() => Repository.AddInvoice(Invoice("F-003", Day, 0m), [Line("", 0m, 0m)]));
        Assert.False(Repository.InvoiceNumberExists("F-003"));
    }

    [Fact]
    public void InvoiceFromTimeEntriesBillsOpenHoursOfThatCustomer()
    {
        // Stores a February 2024 time entry with id 0 and the trailing flag false.
        void Hours(int day, string relation, string project, string description, decimal hours, decimal rate, bool billable = true) =>
            Repository.AddTimeEntry(new TimeEntry(0, new DateTime(2024, 2, day), relation, project, description, hours, rate, billable, false));
        // Billable Acme hours: 1.5 × 85 = 127.5 plus 2 × 100 = 200 gives a net of 327.5. Day 4 is
        // not billable and day 5 belongs to another relation, so neither is billed.
        Hours(1, "Acme", "Site", "Bouwen", 1.5m, 85m);
        Hours(3, "Acme", "", "Testen", 2m, 100m);
        Hours(4, "Acme", "", "Intern", 3m, 100m, false);
        Hours(5, "Ander", "", "Werk", 1m, 100m);

        // A blank relation is refused, while " Acme " on the next line is expected to be trimmed
        // to match the stored entries.
        Assert.Throws<ArgumentException>(() => Repository.CreateInvoiceFromTimeEntries(" ", "F-010", Day, null, 21m));
        var id = Repository.CreateInvoiceFromTimeEntries(" Acme ", "F-010", Day, Day.AddDays(14), 21m);

        var invoice = Repository.GetInvoices().Single();
        // The description runs from the first billed entry date to the last; the unbilled day 4
        // and 5 entries do not widen it.
        Assert.Equal((id, "Concept", "Uren 01-02-2024 t/m 03-02-2024"), (invoice.Id, invoice.Status, invoice.Description));
        // VAT is rounded per line: 127.50 gives 26.775, so 26.78.
        Assert.Equal((327.5m, 68.78m, 396.28m), (invoice.NetAmount, invoice.VatAmount, invoice.GrossAmount));
        // Each line reads "date - project: description", and the project part is left out when it
        // is empty.
        Assert.Equal(
            ["01-02-2024 - Site: Bouwen", "03-02-2024 - Testen"],
            Repository.GetInvoiceLines(id).Select(line => line.Description));
        Assert.Equal(2, Repository.GetTimeEntries().Count(entry => entry.IsInvoiced && entry.InvoiceId == id));
        // A second invoice for Acme is refused because no open billable hours remain.
        Assert.Throws<InvalidOperationException>(() => Repository.CreateInvoiceFromTimeEntries("Acme", "F-011", Day, null, 21m));

        // Deleting the invoice makes the hours billable again.
        Repository.DeleteInvoice(id);
        Assert.DoesNotContain(Repository.GetTimeEntries(), entry => entry.IsInvoiced || entry.InvoiceId is not null);
    }

    [Fact]
    public void RemindersAreDueAfterTheDueDateAndEveryFourteenDays()
    {
        var today = new DateTime(2024, 4, 15);
        // Due: F-1 never reminded, F-2 reminded 14 days ago, F-7 past its invoice date (no due date).
        Repository.StoreInvoice("F-1", Day, 100m, dueDate: Day);
        Repository.StoreInvoice("F-2", Day, 200m, status: "Herinnerd", dueDate: Day, lastReminder: today.AddDays(-14));
        // Not due: F-3 was reminded only 13 days ago, F-4 falls due today, F-5 is paid and F-6 is
        // a draft. The three due invoices net 6700, which at 21% is 8107 gross.
        Repository.StoreInvoice("F-3", Day, 400m, status: "Herinnerd", dueDate: Day, lastReminder: today.AddDays(-13));
        Repository.StoreInvoice("F-4", Day, 800m, dueDate: today);
        Repository.StoreInvoice("F-5", Day, 1600m, status: "Betaald", dueDate: Day);
        Repository.StoreInvoice("F-6", Day, 3200m, status: "Concept", dueDate: Day);
        Repository.StoreInvoice("F-7", Day.AddDays(-1), 6400m);

        Assert.Equal(new ReminderSummary(3, (100m + 200m + 6400m) * 1.21m), Repository.GetReminderSummary(today));
    }
}

/*
 * Builders that the tests import with using static. They fill records with fixed defaults such as
 * relation Acme, 21% and status Verzonden. VAT is rounded with Money.Round, so the stored totals
 * match what the assertions compute.
 */
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Tests;

/// <summary>
/// Short builders for the records the tests store.
/// </summary>
internal static class Samples
{
    public static Invoice Invoice(string number, DateTime date, decimal net, decimal vatRate = 21m, string status = "Verzonden",
        string relation = "Acme", DateTime? dueDate = null, DateTime? lastReminder = null)
    {
        // For example, net 1000 at 21% gives 210 VAT and 1210 gross.
        var vat = Money.Round(net * vatRate / 100m);
        return new Invoice(0, number, date, dueDate, null, lastReminder, relation, "Advies", status, vatRate, net, vat, net + vat);
    }

    public static InvoiceLine Line(string description, decimal quantity, decimal unitPrice, decimal vatRate = 21m) =>
        new(0, 0, description, quantity, unitPrice, vatRate, 0m, 0m, 0m, null);

    /// <summary>
    /// Stores the invoice with one line of its own net amount and returns its id.
    /// </summary>
    public static int StoreInvoice(this BookkeepingRepository repository, string number, DateTime date, decimal net, decimal vatRate = 21m,
        string status = "Verzonden", string relation = "Acme", DateTime? dueDate = null, DateTime? lastReminder = null)
    {
        repository.AddInvoice(Invoice(number, date, net, vatRate, status, relation, dueDate, lastReminder), [Line("Advies", 1m, net, vatRate)]);
        // The lookup by number expects invoice numbers to be unique within a test.
        return repository.GetInvoices().Single(invoice => invoice.InvoiceNumber == number).Id;
    }

    public static BookTransaction Booking(TransactionType type, DateTime date, decimal net, decimal vatRate = 21m, int ledger = 4000,
        string? relation = "Acme", string? number = null, decimal? vat = null)
    {
        // An explicit vat overrides the computed one, so a test can store VAT that disagrees with
        // the rate.
        var vatAmount = vat ?? Money.Round(net * vatRate / 100m);
        return new BookTransaction(0, type, date, null, number!, relation!, "Boeking", ledger, vatRate, net + vatAmount, vatAmount, net, null!);
    }

    /// <summary>
    /// A negative amount goes into the first of the two amount fields and a positive one into the
    /// second; both are stored as non-negative values.
    /// </summary>
    public static BankMutation Mutation(DateTime date, decimal amount, string name, string description) =>
        new(0, date, "", name, description, "", "", amount < 0 ? -amount : 0m, amount > 0 ? amount : 0m);
}

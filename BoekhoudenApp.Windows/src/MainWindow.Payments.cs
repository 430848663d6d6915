/*
 * Collects everything still open into one payments list: unsettled invoices, expenses with no
 * payment date and bank mutations with status "Open", all read from the already loaded _invoices,
 * _expenses and _bankMutations. FillPayments builds the rows, binds them to PaymentsGrid and
 * writes the summary texts. Each button handler hands RunPaymentAction a row type and a repository
 * call. RunPaymentAction checks that the selected row has that type, runs the call with the row's
 * TargetId and on success reloads the data.
 */
using System.Windows;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    private List<PaymentRow> _paymentRows = [];

    /// <summary>
    /// Lists what still has to be paid or processed: invoices to be received (not Betaald, Vervallen
    /// or Concept; past the due date shows "Te laat"), expenses without a payment date and open bank
    /// mutations.
    /// </summary>
    private void FillPayments()
    {
        // The status test is an exact, case-sensitive string match, so an invoice with status
        // "Verzonden" is listed.
        var openInvoices = _invoices.Where(invoice => invoice.Status is not ("Betaald" or "Vervallen" or "Concept")).ToList();
        // A missing DueDate makes the lifted comparison false, so such an invoice is never late.
        // An invoice due today is not late yet; one due yesterday is.
        var lateInvoices = openInvoices.Where(invoice => invoice.DueDate?.Date < DateTime.Today).ToList();
        // Only the missing payment date counts here; no status of the expense is checked.
        var unpaidExpenses = _expenses.Where(expense => expense.PaymentDate is null).ToList();
        var openBank = _bankMutations.Where(mutation => mutation.Status == "Open").ToList();
        // Rows come in a fixed order: all invoices, then expenses, then bank mutations, each group
        // in its source list's order.
        _paymentRows =
        [
            .. openInvoices.Select(invoice => new PaymentRow(
                lateInvoices.Contains(invoice) ? "Te laat" : invoice.Status,
                "Factuur",
                invoice.InvoiceDate.ToString("dd-MM-yyyy"),
                invoice.DueDate?.ToString("dd-MM-yyyy") ?? string.Empty,
                invoice.RelationName,
                invoice.InvoiceNumber,
                invoice.Description,
                Money.Format(invoice.GrossAmount),
                lateInvoices.Contains(invoice) ? "Herinnering sturen" : "Betaling afwachten",
                "Factuur",
                invoice.Id)),
            .. unpaidExpenses.Select(expense => new PaymentRow(
                "Te betalen",
                "Uitgave",
                expense.InvoiceDate.ToString("dd-MM-yyyy"),
                string.Empty,
                expense.RelationName ?? string.Empty,
                expense.InvoiceNumber ?? string.Empty,
                expense.Description,
                Money.Format(expense.GrossAmount),
                "Betalen en betaald markeren",
                "Uitgave",
                expense.Id)),
            .. openBank.Select(mutation => new PaymentRow(
                mutation.Status,
                "Bankmutatie",
                mutation.Date.ToString("dd-MM-yyyy"),
                string.Empty,
                mutation.Name ?? string.Empty,
                mutation.CounterAccount ?? string.Empty,
                mutation.Description,
                Money.Format(mutation.Credit - mutation.Debit),
                "Verwerken of koppelen",
                "Bankmutatie",
                mutation.Id))
        ];

        PaymentsGrid.ItemsSource = _paymentRows;
        PaymentsStatusText.Text = $"{_paymentRows.Count} open posten: {openInvoices.Count} facturen, {unpaidExpenses.Count} uitgaven, {openBank.Count} bankmutaties.";
        // Late invoices are a subset of the open ones, so they are included here too: 3 open
        // invoices with 1 late give a count of 3.
        PaymentsReceivableText.Text = $"Te ontvangen: {Money.Format(openInvoices.Sum(invoice => invoice.GrossAmount))} ({openInvoices.Count} facturen)";
        PaymentsOverdueText.Text = $"Te laat: {Money.Format(lateInvoices.Sum(invoice => invoice.GrossAmount))} ({lateInvoices.Count} facturen)";
        PaymentsPayableText.Text = $"Te betalen: {Money.Format(unpaidExpenses.Sum(expense => expense.GrossAmount))} ({unpaidExpenses.Count} uitgaven)";
        // This is a net sum, so +500 and -120 show as 380.
        PaymentsOpenBankText.Text = $"Open bankmutaties: {openBank.Count} ({Money.Format(openBank.Sum(mutation => mutation.Credit - mutation.Debit))})";
    }

    /// <summary>
    /// Opens the tab of the selected payment row's record and selects it.
    /// </summary>
    private void OpenSelectedPaymentSource()
    {
        // With no row selected nothing happens and no message is shown.
        if (PaymentsGrid.SelectedItem is PaymentRow row)
        {
            OpenLinkedRecord(row.TargetType, row.TargetId);
        }
    }

    private void OpenPaymentSource_Click(object sender, RoutedEventArgs e)
    {
        OpenSelectedPaymentSource();
    }

    private void MarkPaymentInvoicePaid_Click(object sender, RoutedEventArgs e)
    {
        RunPaymentAction("Factuur", id => _repository.MarkInvoicePaid(id, DateTime.Today), "Factuur als betaald gemarkeerd.");
    }

    private void MarkPaymentInvoiceReminded_Click(object sender, RoutedEventArgs e)
    {
        RunPaymentAction("Factuur", id => _repository.MarkInvoiceReminded(id, DateTime.Today), "Factuur als herinnerd gemarkeerd.");
    }

    private void MarkPaymentExpensePaid_Click(object sender, RoutedEventArgs e)
    {
        RunPaymentAction(
            "Uitgave",
            id => _repository.UpdateTransaction(_expenses.First(expense => expense.Id == id) with { PaymentDate = DateTime.Today }),
            "Uitgave als betaald gemarkeerd.");
    }

    private void MarkPaymentBankProcessed_Click(object sender, RoutedEventArgs e)
    {
        // The method group receives the selected row's TargetId, like the lambdas above.
        RunPaymentAction("Bankmutatie", _repository.MarkBankMutationProcessed, "Bankmutatie verwerkt.");
    }

    /// <summary>
    /// Runs the action on the selected payment row when it is of the given type, else says which
    /// row is needed. The message is set after LoadData, which rewrites PaymentsStatusText.
    /// </summary>
    private void RunPaymentAction(string targetType, Action<int> action, string success)
    {
        // If a bank mutation row is selected when an invoice action is clicked, the type check
        // fails and the message becomes "Kies eerst een factuur in de lijst.".
        if (PaymentsGrid.SelectedItem is not PaymentRow row || row.TargetType != targetType)
        {
            PaymentsStatusText.Text = $"Kies eerst een {targetType.ToLowerInvariant()} in de lijst.";
            return;
        }

        // The data reloads only when RunAction returns true, so after a failure the grid keeps its
        // old rows and selection.
        if (RunAction(PaymentsStatusText, () => action(row.TargetId)))
        {
            LoadData();
            PaymentsStatusText.Text = success;
        }
    }
}

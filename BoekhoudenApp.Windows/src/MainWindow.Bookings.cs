/*
 * Drives the income and expense tabs with one shared set of methods: each tab's controls are
 * bundled once into a BookingForm, and FillBookingForm, SaveBooking and DeleteBooking work on
 * whichever form they are given. A selected grid row loads a booking and its id into the form;
 * saving or deleting uses that id and, when RunAction reports success, empties the form and
 * reloads the data. Amounts are typed gross and split into VAT and net by VatSplit before they are
 * stored.
 */
using System.Windows;
using System.Windows.Controls;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    /// <summary>
    /// Built on first use by IncomeForm and ExpenseForm.
    /// </summary>
    private BookingForm? _incomeForm;
    private BookingForm? _expenseForm;

    /// <summary>
    /// The controls of the income or expense form, which share one form logic. SelectedId holds the
    /// booking being changed; null means saving adds a new one. Grid is the form's list.
    /// </summary>
    private sealed record BookingForm(
        TransactionType Type,
        TextBlock Title,
        DatePicker InvoiceDate,
        DatePicker PaymentDate,
        TextBox InvoiceNumber,
        ComboBox Relation,
        TextBox Description,
        ComboBox Ledger,
        ComboBox VatRate,
        TextBox Gross,
        TextBox Statement,
        Button SaveButton,
        TextBlock ResultText,
        DataGrid Grid)
    {
        public int? SelectedId { get; set; }
    }

    /// <summary>
    /// The ??= builds the record once and hands back the same instance afterwards, so SelectedId
    /// set by a row selection is still there when Save or Delete is clicked.
    /// </summary>
    private BookingForm IncomeForm => _incomeForm ??= new(
        TransactionType.Income, IncomeFormTitle, IncomeInvoiceDate, IncomePaymentDate, IncomeInvoiceNumber, IncomeRelation,
        IncomeDescription, IncomeLedger, IncomeVatRate, IncomeGross, IncomeStatement, IncomeSaveButton, IncomeResultText, IncomeGrid);

    private BookingForm ExpenseForm => _expenseForm ??= new(
        TransactionType.Expense, ExpenseFormTitle, ExpenseInvoiceDate, ExpensePaymentDate, ExpenseInvoiceNumber, ExpenseRelation,
        ExpenseDescription, ExpenseLedger, ExpenseVatRate, ExpenseGross, ExpenseStatement, ExpenseSaveButton, ExpenseResultText, ExpenseGrid);

    private void AddIncome_Click(object sender, RoutedEventArgs e)
    {
        SaveBooking(IncomeForm);
    }

    private void NewIncome_Click(object sender, RoutedEventArgs e)
    {
        FillBookingForm(IncomeForm, null);
    }

    private void DeleteIncome_Click(object sender, RoutedEventArgs e)
    {
        DeleteBooking(IncomeForm);
    }

    private void IncomeGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (IncomeGrid.SelectedItem is TransactionRow row)
        {
            // First, unlike FirstOrDefault, throws when no loaded income has the row's id.
            FillBookingForm(IncomeForm, _incomes.First(income => income.Id == row.Id));
        }
    }

    private void AddExpense_Click(object sender, RoutedEventArgs e)
    {
        SaveBooking(ExpenseForm);
    }

    private void NewExpense_Click(object sender, RoutedEventArgs e)
    {
        FillBookingForm(ExpenseForm, null);
    }

    private void LinkExpenseDocument_Click(object sender, RoutedEventArgs e)
    {
        // Only a booking loaded in the form can get a document; with none, a message asks to pick
        // one.
        if (ExpenseForm.SelectedId is int id)
        {
            PrepareDocumentForLink("Uitgave", id);
        }
        else
        {
            ExpenseResultText.Text = "Kies eerst een uitgave.";
        }
    }

    private void DeleteExpense_Click(object sender, RoutedEventArgs e)
    {
        DeleteBooking(ExpenseForm);
    }

    private void ExpenseGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (ExpenseGrid.SelectedItem is TransactionRow row)
        {
            FillBookingForm(ExpenseForm, _expenses.First(expense => expense.Id == row.Id));
        }
    }

    /// <summary>
    /// Loads a booking into the form, or clears it and its list's selection for a new one (null)
    /// dated today at 21% VAT.
    /// </summary>
    private static void FillBookingForm(BookingForm form, BookTransaction? booking)
    {
        var name = form.Type.ToDbValue();
        form.SelectedId = booking?.Id;
        if (booking is null)
        {
            form.Grid.SelectedItem = null;
        }

        form.Title.Text = booking is null ? $"Nieuwe {name.ToLowerInvariant()}" : $"{name} wijzigen";
        form.SaveButton.Content = booking is null ? "Toevoegen" : "Opslaan";
        form.InvoiceDate.SelectedDate = booking?.InvoiceDate ?? DateTime.Today;
        form.PaymentDate.SelectedDate = booking?.PaymentDate;
        form.InvoiceNumber.Text = booking?.InvoiceNumber ?? string.Empty;
        form.Relation.Text = booking?.RelationName ?? string.Empty;
        form.Description.Text = booking?.Description ?? string.Empty;
        // Finds the ledger by number among the combo box items; with no booking, or a number not
        // among them, FirstOrDefault gives null and the box is cleared.
        form.Ledger.SelectedItem = form.Ledger.Items.OfType<LedgerAccount>().FirstOrDefault(account => account.Number == booking?.LedgerNumber);
        // 21m is a decimal, the type SaveBooking demands of the selected rate.
        form.VatRate.SelectedItem = booking?.VatRate ?? 21m;
        // Shown with two decimals in nl-NL, e.g. 121 as "121,00"; empty for a new booking.
        form.Gross.Text = booking?.GrossAmount.ToString("0.00", NlCulture) ?? string.Empty;
        form.Statement.Text = booking?.BankStatementNumber ?? string.Empty;
    }

    /// <summary>
    /// Adds the form as a new booking or updates the selected one; net and VAT follow from the
    /// gross amount and the rate.
    /// </summary>
    private void SaveBooking(BookingForm form)
    {
        // All four are required; one message names them all, whichever is missing.
        if (string.IsNullOrWhiteSpace(form.Description.Text) || !TryParseAmount(form.Gross.Text, out var gross)
            || form.Ledger.SelectedItem is not LedgerAccount ledger || form.VatRate.SelectedItem is not decimal vatRate)
        {
            form.ResultText.Text = "Vul een omschrijving, een geldig brutobedrag, een grootboekrekening en een BTW-tarief in.";
            return;
        }

        // The stored gross, VAT and net all come from this split, not from the typed text, so
        // whatever rounding FromGross applies is what gets saved.
        var split = VatSplit.FromGross(gross, vatRate);
        // Id 0 marks a new booking; an empty invoice date falls back to today, while the payment
        // date may stay null.
        var booking = new BookTransaction(
            form.SelectedId ?? 0,
            form.Type,
            form.InvoiceDate.SelectedDate ?? DateTime.Today,
            form.PaymentDate.SelectedDate,
            form.InvoiceNumber.Text.Trim(),
            form.Relation.Text.Trim(),
            form.Description.Text.Trim(),
            ledger.Number,
            vatRate,
            split.GrossAmount,
            split.VatAmount,
            split.NetAmount,
            form.Statement.Text.Trim());
        // Taken before the action runs so the add-or-update choice and the message agree.
        var isNew = form.SelectedId is null;
        if (RunAction(
            form.ResultText,
            () =>
            {
                if (isNew)
                {
                    _repository.AddTransaction(booking);
                }
                else
                {
                    _repository.UpdateTransaction(booking);
                }
            },
            $"{form.Type.ToDbValue()} {(isNew ? "toegevoegd" : "opgeslagen")}."))
        {
            // The form is emptied, dropping SelectedId, before LoadData refreshes the lists.
            FillBookingForm(form, null);
            LoadData();
        }
    }

    private void DeleteBooking(BookingForm form)
    {
        var name = form.Type.ToDbValue().ToLowerInvariant();
        // Without a loaded booking nothing is deleted and the form asks for one.
        if (form.SelectedId is not int id)
        {
            form.ResultText.Text = $"Kies eerst een {name}.";
            return;
        }

        // Confirm runs first, so cancelling leaves data and form untouched; the form is reset only
        // when the delete succeeded.
        if (Confirm($"Deze {name} verwijderen?") && RunAction(form.ResultText, () => _repository.DeleteTransaction(id), $"{form.Type.ToDbValue()} verwijderd."))
        {
            FillBookingForm(form, null);
            LoadData();
        }
    }
}

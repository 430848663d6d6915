/*
 * Handles the fiscal-year tab: closing and reopening a year, keeping opening balances per ledger
 * account, and booking private withdrawals and deposits. Each action reads the year from the
 * FiscalYear box and runs its repository call through RunAction, with OpeningBalanceResultText as
 * the message area. On success it calls LoadData, so every tab, including this tab's grid, shows
 * the new state. Closing, reopening and deleting an opening balance ask for confirmation first.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    private void CloseFiscalYear_Click(object sender, RoutedEventArgs e)
    {
        ChangeFiscalYearStatus(true);
    }

    private void ReopenFiscalYear_Click(object sender, RoutedEventArgs e)
    {
        ChangeFiscalYearStatus(false);
    }

    /// <summary>
    /// One routine serves both buttons: close true closes the year, false reopens it, and the
    /// question and the success message follow the same flag.
    /// </summary>
    private void ChangeFiscalYearStatus(bool close)
    {
        var year = ParseYear(FiscalYear.Text);
        var question = close
            ? $"Boekjaar {year} afsluiten? Daarna kan er in {year} niet meer worden geboekt."
            : $"Boekjaar {year} heropenen?";
        // The && short-circuits, so a No answer runs nothing. LoadData runs only when the
        // repository call did not throw.
        if (Confirm(question)
            && RunAction(
                OpeningBalanceResultText,
                () =>
                {
                    if (close)
                    {
                        _repository.CloseFiscalYear(year);
                    }
                    else
                    {
                        _repository.ReopenFiscalYear(year);
                    }
                },
                close ? $"Boekjaar {year} afgesloten." : $"Boekjaar {year} heropend."))
        {
            LoadData();
        }
    }

    private void SaveOpeningBalance_Click(object sender, RoutedEventArgs e)
    {
        // Both the account choice and the amount are checked before anything else. A missing
        // account or unreadable amount only sets the message, and no repository call is made.
        if (OpeningBalanceLedger.SelectedItem is not LedgerAccount account || !TryParseAmount(OpeningBalanceAmount.Text, out var amount))
        {
            OpeningBalanceResultText.Text = "Kies een grootboekrekening en vul een geldig bedrag in.";
            return;
        }

        var year = ParseYear(FiscalYear.Text);
        // The year comes from the same box as the grid, so the saved balance shows up in the list
        // that LoadData rebuilds.
        if (RunAction(OpeningBalanceResultText, () => _repository.SaveOpeningBalance(year, account.Number, amount), $"Beginbalans {year} voor {account.DisplayName}: {Money.Format(amount)}."))
        {
            LoadData();
        }
    }

    private void DeleteOpeningBalance_Click(object sender, RoutedEventArgs e)
    {
        if (OpeningBalanceGrid.SelectedItem is not OpeningBalanceRowView row)
        {
            OpeningBalanceResultText.Text = "Kies eerst een beginbalansregel.";
            return;
        }

        // row.Amount is the grid's formatted text, so the question shows the amount exactly as the
        // list does.
        if (Confirm($"Beginbalans van {row.Ledger} ({row.Amount}) verwijderen?")
            && RunAction(OpeningBalanceResultText, () => _repository.DeleteOpeningBalance(row.Id), $"Beginbalans van {row.Ledger} verwijderd."))
        {
            LoadData();
        }
    }

    /// <summary>
    /// The row shows its amount formatted as money; it is read back so the form holds a plain
    /// amount that TryParseAmount accepts.
    /// </summary>
    private void OpeningBalanceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (OpeningBalanceGrid.SelectedItem is not OpeningBalanceRowView row)
        {
            return;
        }

        // The account is found by number among the box's items. When no item matches, the
        // selection becomes null and the amount is still filled in.
        OpeningBalanceLedger.SelectedItem = OpeningBalanceLedger.Items.OfType<LedgerAccount>().FirstOrDefault(account => account.Number == row.LedgerNumber);
        // For example, a row showing "1.234,50" parses with nl-NL group and decimal signs to
        // 1234.50 and is written back as "1234,50".
        OpeningBalanceAmount.Text = decimal.Parse(row.Amount, NumberStyles.Currency, NlCulture).ToString("0.00", NlCulture);
    }

    private void AddPrivateWithdrawal_Click(object sender, RoutedEventArgs e)
    {
        BookPrivateTransaction(true);
    }

    private void AddPrivateDeposit_Click(object sender, RoutedEventArgs e)
    {
        BookPrivateTransaction(false);
    }

    private void BookPrivateTransaction(bool isWithdrawal)
    {
        if (!TryParseAmount(PrivateTransactionAmount.Text, out var amount))
        {
            OpeningBalanceResultText.Text = "Vul een geldig bedrag in.";
            return;
        }

        // Without a chosen date the booking is made on today.
        var date = PrivateTransactionDate.SelectedDate ?? DateTime.Today;
        var description = PrivateTransactionDescription.Text.Trim();
        var label = isWithdrawal ? "Privé-opname" : "Privé-storting";
        // The amount goes to the repository as typed, while the message shows its absolute value.
        // Withdrawal or deposit is carried only by isWithdrawal and the label.
        if (RunAction(
            OpeningBalanceResultText,
            () => _repository.AddPrivateTransaction(date, amount, isWithdrawal, description),
            $"{label} van {Money.Format(Math.Abs(amount))} geboekt op {date:dd-MM-yyyy}."))
        {
            LoadData();
        }
    }
}

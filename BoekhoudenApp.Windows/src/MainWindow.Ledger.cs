/*
 * Edits ledger accounts in a form that holds either a new account or an existing one.
 * _originalLedgerNumber records which it is, and ShowLedgerForm is the only place that sets it.
 * Saving updates the account under its original number, which lets the number itself be changed,
 * or else adds the account. Deleting asks the repository to delete or deactivate. After a
 * successful save or delete the data is reloaded and the form is emptied for a new account.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    /// <summary>
    /// The number of the account in the form before editing; null while the form holds a new account.
    /// </summary>
    private int? _originalLedgerNumber;

    private void LedgerGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (LedgerGrid.SelectedItem is LedgerAccount account)
        {
            ShowLedgerForm(account);
        }
    }

    private void NewLedger_Click(object sender, RoutedEventArgs e)
    {
        ShowLedgerForm(null);
    }

    private void SaveLedger_Click(object sender, RoutedEventArgs e)
    {
        // NumberStyles.None accepts only digits, so "-5", "1.000" and "12a" are all rejected along
        // with an empty name.
        if (!int.TryParse(LedgerNumber.Text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var number)
            || string.IsNullOrWhiteSpace(LedgerName.Text))
        {
            LedgerResultText.Text = "Vul een geldig rekeningnummer en een naam in.";
            return;
        }

        // Blank optional fields are stored as null rather than as empty or whitespace text.
        static string? Optional(string text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        var account = new LedgerAccount(
            number,
            LedgerName.Text.Trim(),
            LedgerIsActive.IsChecked == true,
            Optional(LedgerAccountType.Text),
            Optional(LedgerVatCode.Text),
            Optional(LedgerGblCode.Text),
            Optional(LedgerSoleProprietorCode.Text));
        // The original number is copied before the action runs, so the lambda and the message both
        // use the form's state at the moment of the click.
        var originalNumber = _originalLedgerNumber;
        var saved = RunAction(
            LedgerResultText,
            () =>
            {
                // The update passes the number the account had when loaded, so the repository can
                // locate it even after the number box was edited.
                if (originalNumber is int original)
                {
                    _repository.UpdateLedgerAccount(original, account);
                }
                else
                {
                    _repository.AddLedgerAccount(account);
                }
            },
            originalNumber is null ? $"Rekening {account.DisplayName} toegevoegd." : $"Rekening {account.DisplayName} opgeslagen.");
        // On failure the form keeps its contents, so the user can correct and retry.
        if (saved)
        {
            LoadData();
            ShowLedgerForm(null);
        }
    }

    private void DeleteLedger_Click(object sender, RoutedEventArgs e)
    {
        // The account is looked up in the repository rather than the grid. With an empty form the
        // number is null, no int equals it, and the message is shown instead.
        if (_repository.GetLedgerAccounts().FirstOrDefault(item => item.Number == _originalLedgerNumber) is not { } account)
        {
            LedgerResultText.Text = "Kies eerst een grootboekrekening.";
            return;
        }

        if (Confirm($"Rekening {account.DisplayName} verwijderen? Een rekening met boekingen wordt gedeactiveerd.")
            && RunAction(LedgerResultText, () => _repository.DeleteOrDeactivateLedgerAccount(account.Number), $"Rekening {account.DisplayName} verwijderd of gedeactiveerd."))
        {
            LoadData();
            ShowLedgerForm(null);
        }
    }

    /// <summary>
    /// Fills the form with an account to change, or empties it and the list's selection for a new
    /// one (null).
    /// </summary>
    private void ShowLedgerForm(LedgerAccount? account)
    {
        // The field is set first, so save and delete see the same account that the form shows.
        _originalLedgerNumber = account?.Number;
        if (account is null)
        {
            // Clearing the selection raises SelectionChanged with no item, which
            // LedgerGrid_SelectionChanged ignores, so the form is not refilled.
            LedgerGrid.SelectedItem = null;
        }

        LedgerNumber.Text = account?.Number.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        LedgerName.Text = account?.Name ?? string.Empty;
        LedgerAccountType.Text = account?.AccountType ?? string.Empty;
        LedgerVatCode.Text = account?.VatCode ?? string.Empty;
        LedgerGblCode.Text = account?.GblCode ?? string.Empty;
        LedgerSoleProprietorCode.Text = account?.SoleProprietorCode ?? string.Empty;
        // A new account starts as active.
        LedgerIsActive.IsChecked = account?.IsActive ?? true;
        // The usage count is queried each time an account is shown, so it reflects bookings made
        // since the last reload.
        LedgerUsageText.Text = account is null ? string.Empty : $"In gebruik bij {_repository.GetLedgerUsageCount(account.Number)} boeking(en).";
        LedgerFormTitle.Text = account is null ? "Nieuwe grootboekrekening" : "Grootboekrekening wijzigen";
        LedgerSaveButton.Content = account is null ? "Toevoegen" : "Opslaan";
    }
}

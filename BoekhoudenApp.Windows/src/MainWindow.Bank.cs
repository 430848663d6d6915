/*
 * Runs the bank mutations tab: a form that adds or changes one mutation, CSV import, automatic and
 * suggested matching, and links to documents and other records. A grid selection fills the form
 * through ShowBankForm, which keeps the mutation's id in _bankFormId; save and delete act on that
 * id, while the matching, processing and link buttons act on the grid selection. Each repository
 * change goes through RunBankAction, so the data is reloaded and the form emptied only when
 * RunAction reports success.
 */
using System.Windows;
using System.Windows.Controls;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    /// <summary>
    /// The id of the mutation in the form; null while the form holds a new one.
    /// </summary>
    private int? _bankFormId;

    /// <summary>
    /// Looks the row up by id in _bankMutations to get the full record instead of BankRow's display
    /// strings; null when no row is selected or the id is no longer loaded.
    /// </summary>
    private BankMutation? SelectedBankMutation() =>
        BankGrid.SelectedItem is BankRow row ? _bankMutations.FirstOrDefault(mutation => mutation.Id == row.Id) : null;

    /// <summary>
    /// Null while _bankFormId is null, because no loaded mutation's id equals null.
    /// </summary>
    private BankMutation? FormBankMutation() => _bankMutations.FirstOrDefault(mutation => mutation.Id == _bankFormId);

    /// <summary>
    /// An empty amount counts as zero; text that is no amount gives null.
    /// </summary>
    private static decimal? AmountOrZero(string text) =>
        text.Trim().Length == 0 ? 0m : TryParseAmount(text, out var amount) ? amount : null;

    /// <summary>
    /// Runs a bank action; on success the tab is reloaded and the form starts a new mutation.
    /// </summary>
    private void RunBankAction(Action action, string? success = null)
    {
        if (RunAction(BankResultText, action, success))
        {
            LoadData();
            ShowBankForm(null);
        }
    }

    /// <summary>
    /// Fills the form with a mutation to change, or empties it and the list's selection (null).
    /// </summary>
    private void ShowBankForm(BankMutation? mutation)
    {
        // The id is set before the selection is cleared; clearing it raises
        // BankGrid_SelectionChanged, which does nothing when no row is selected.
        _bankFormId = mutation?.Id;
        if (mutation is null)
        {
            BankGrid.SelectedItem = null;
        }

        BankDate.SelectedDate = mutation?.Date ?? DateTime.Today;
        BankCode.Text = mutation?.Code ?? string.Empty;
        BankCounterAccount.Text = mutation?.CounterAccount ?? string.Empty;
        BankName.Text = mutation?.Name ?? string.Empty;
        BankDescription.Text = mutation?.Description ?? string.Empty;
        BankIban.Text = mutation?.Iban ?? string.Empty;
        // A zero amount shows as an empty box, which AmountOrZero reads back as 0 on save; others
        // get two decimals in nl-NL, e.g. 1234.5 shows as "1234,50".
        BankDebit.Text = mutation is { Debit: not 0 } ? mutation.Debit.ToString("0.00", NlCulture) : string.Empty;
        BankCredit.Text = mutation is { Credit: not 0 } ? mutation.Credit.ToString("0.00", NlCulture) : string.Empty;
        BankFormTitle.Text = mutation is null ? "Nieuwe bankmutatie" : "Bankmutatie wijzigen";
        BankSaveButton.Content = mutation is null ? "Toevoegen" : "Opslaan";
        // Suggestions found for an earlier mutation are cleared.
        BankSuggestionGrid.ItemsSource = null;
    }

    /// <summary>
    /// Adds a mutation, or updates the one in the form keeping its import key, status and link.
    /// </summary>
    private void AddBank_Click(object sender, RoutedEventArgs e)
    {
        // A date must be picked and each amount must be empty or valid; a typo stops the save
        // instead of being read as zero.
        if (BankDate.SelectedDate is not DateTime date || AmountOrZero(BankDebit.Text) is not decimal debit || AmountOrZero(BankCredit.Text) is not decimal credit)
        {
            BankResultText.Text = "Vul een datum en geldige bedragen in.";
            return;
        }

        // Built with id 0; for an update the with-expression below copies the id and the fields
        // the form does not show.
        var mutation = new BankMutation(0, date, BankCounterAccount.Text.Trim(), BankName.Text.Trim(), BankDescription.Text.Trim(),
            BankIban.Text.Trim(), BankCode.Text.Trim(), debit, credit);
        var selected = FormBankMutation();
        RunBankAction(
            () =>
            {
                if (selected is null)
                {
                    _repository.AddBankMutation(mutation);
                }
                else
                {
                    // Keeping the import key means a later import of the same CSV line is still
                    // recognised as present and skipped.
                    _repository.UpdateBankMutation(mutation with
                    {
                        Id = selected.Id, ImportKey = selected.ImportKey, Status = selected.Status,
                        LinkedType = selected.LinkedType, LinkedId = selected.LinkedId
                    });
                }
            },
            selected is null ? "Bankmutatie toegevoegd." : "Bankmutatie opgeslagen.");
    }

    private void NewBank_Click(object sender, RoutedEventArgs e)
    {
        ShowBankForm(null);
    }

    private void DeleteBank_Click(object sender, RoutedEventArgs e)
    {
        // Deletes the mutation held in the form, not the grid selection, and only after
        // confirmation.
        if (FormBankMutation() is { } mutation && Confirm($"Bankmutatie van {mutation.Date:dd-MM-yyyy} ({mutation.Name}) verwijderen?"))
        {
            RunBankAction(() => _repository.DeleteBankMutation(mutation.Id), "Bankmutatie verwijderd.");
        }
    }

    private void BankGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only a selected row fills the form; a cleared selection leaves the form as it is.
        if (SelectedBankMutation() is { } mutation)
        {
            ShowBankForm(mutation);
        }
    }

    private void ImportBankCsv_Click(object sender, RoutedEventArgs e)
    {
        if (AskOpenPath("CSV-bestanden (*.csv)|*.csv|Alle bestanden (*.*)|*.*") is not { } path)
        {
            return;
        }

        RunBankAction(() =>
        {
            var read = BankCsvReader.Read(path);
            // Lines the reader could not parse never reach the repository; they appear only as
            // warning text under the counts, e.g. "3 geïmporteerd, 2 overgeslagen (al aanwezig)."
            // followed by the unread lines.
            var result = _repository.AddBankMutations(read.Mutations);
            BankImportStatusText.Text = $"{result.ImportedCount} geïmporteerd, {result.SkippedCount} overgeslagen (al aanwezig)."
                + (read.WarningText.Length == 0 ? string.Empty : Environment.NewLine + read.WarningText);
        });
    }

    private void AutoMatchBank_Click(object sender, RoutedEventArgs e)
    {
        RunBankAction(() =>
        {
            var result = _repository.LinkCertainBankMatches();
            BankResultText.Text = $"{result.ProcessedCount} bankmutaties automatisch gekoppeld, {result.SkippedCount} niet zeker genoeg.";
        });
    }

    private void SuggestBankMatch_Click(object sender, RoutedEventArgs e)
    {
        if (SelectedBankMutation() is { } mutation)
        {
            // The suggestions stay listed until ShowBankForm clears them, e.g. after any
            // successful bank action.
            var suggestions = _repository.GetBankMatchSuggestions(mutation.Id).Select(BankMatchSuggestionRow.From).ToList();
            BankSuggestionGrid.ItemsSource = suggestions;
            BankResultText.Text = $"{suggestions.Count} suggestie(s) voor deze bankmutatie.";
        }
    }

    private void LinkBankMatch_Click(object sender, RoutedEventArgs e)
    {
        // Both a mutation in the bank grid and a row in the suggestion grid must be selected.
        if (SelectedBankMutation() is not { } mutation || BankSuggestionGrid.SelectedItem is not BankMatchSuggestionRow suggestion)
        {
            BankResultText.Text = "Kies een bankmutatie en een suggestie.";
            return;
        }

        RunBankAction(() => _repository.LinkBankMutation(mutation.Id, suggestion.LinkedType, suggestion.LinkedId),
            $"Gekoppeld aan {suggestion.LinkedType} {suggestion.Reference}.");
    }

    private void MarkBankProcessed_Click(object sender, RoutedEventArgs e)
    {
        if (SelectedBankMutation() is { } mutation)
        {
            RunBankAction(() => _repository.MarkBankMutationProcessed(mutation.Id), "Bankmutatie verwerkt.");
        }
    }

    private void ClearBankLink_Click(object sender, RoutedEventArgs e)
    {
        if (SelectedBankMutation() is { } mutation)
        {
            RunBankAction(() => _repository.ClearBankMutationLink(mutation.Id), "Koppeling gewist.");
        }
    }

    private void OpenBankLink_Click(object sender, RoutedEventArgs e)
    {
        // The message shows when the mutation has no linked id or OpenLinkedRecord has no tab for
        // its type; with no row selected nothing happens.
        if (SelectedBankMutation() is { } mutation && !(mutation.LinkedId is int id && OpenLinkedRecord(mutation.LinkedType, id)))
        {
            BankResultText.Text = "Deze bankmutatie is niet aan een factuur, uitgave of inkomst gekoppeld.";
        }
    }

    private void LinkBankDocument_Click(object sender, RoutedEventArgs e)
    {
        if (SelectedBankMutation() is { } mutation)
        {
            // "Bankmutatie" is also a case in OpenLinkedRecord, so the new document can lead back
            // to this mutation.
            PrepareDocumentForLink("Bankmutatie", mutation.Id);
        }
    }
}

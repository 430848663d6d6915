/*
 * Edits hour registrations through one form that is either new or bound to a stored entry by
 * _timeFormId. Selecting a grid row copies the entry into the form and sets the id, and the new
 * button clears both. Saving adds when the id is null and updates otherwise, then reloads.
 * Deleting acts on the entry the id names, not on the grid selection. The invoice button bills the
 * open hours of the relation typed in the form.
 */
using System.Windows;
using System.Windows.Controls;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    /// <summary>
    /// The id of the entry in the form; null while the form holds a new one.
    /// </summary>
    private int? _timeFormId;

    private void TimeGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A cleared selection, as NewTimeEntry_Click causes, leaves the form as it is.
        if (TimeGrid.SelectedItem is not TimeEntryRow row)
        {
            return;
        }

        var entry = _timeEntries.First(item => item.Id == row.Id);
        _timeFormId = entry.Id;
        TimeDate.SelectedDate = entry.Date;
        TimeProject.Text = entry.Project;
        TimeRelation.Text = entry.RelationName ?? string.Empty;
        TimeDescription.Text = entry.Description;
        // Hours keep up to two decimals and the rate always two, in the Dutch culture: 7.5 hours
        // shows "7,5" and a rate of 85 shows "85,00".
        TimeHours.Text = entry.Hours.ToString("0.##", NlCulture);
        TimeHourlyRate.Text = entry.HourlyRate.ToString("0.00", NlCulture);
        TimeIsBillable.IsChecked = entry.IsBillable;
        TimeIsInvoiced.IsChecked = entry.IsInvoiced;
        TimeFormTitle.Text = "Urenregel wijzigen";
        TimeSaveButton.Content = "Opslaan";
    }

    private void NewTimeEntry_Click(object sender, RoutedEventArgs e)
    {
        // The selection is cleared first; the SelectionChanged it raises returns early, and the
        // fields below then reset the form.
        TimeGrid.SelectedItem = null;
        _timeFormId = null;
        TimeDate.SelectedDate = DateTime.Today;
        TimeProject.Text = string.Empty;
        TimeRelation.Text = string.Empty;
        TimeDescription.Text = string.Empty;
        TimeHours.Text = string.Empty;
        TimeHourlyRate.Text = string.Empty;
        TimeIsBillable.IsChecked = true;
        TimeIsInvoiced.IsChecked = false;
        TimeFormTitle.Text = "Nieuwe urenregel";
        TimeSaveButton.Content = "Toevoegen";
    }

    /// <summary>
    /// Adds the form as a new entry or updates the one in the form, which keeps its invoice link.
    /// </summary>
    private void SaveTimeEntry_Click(object sender, RoutedEventArgs e)
    {
        // The description must be non-blank and both numbers must parse through TryParseAmount;
        // otherwise nothing is stored.
        if (string.IsNullOrWhiteSpace(TimeDescription.Text) || !TryParseAmount(TimeHours.Text, out var hours) || !TryParseAmount(TimeHourlyRate.Text, out var hourlyRate))
        {
            TimeResultText.Text = "Vul een omschrijving, een geldig aantal uren en een geldig uurtarief in.";
            return;
        }

        var id = _timeFormId;
        // A new entry gets id 0, and the date is today when none is picked.
        var entry = new TimeEntry(
            id ?? 0,
            TimeDate.SelectedDate ?? DateTime.Today,
            TimeRelation.Text.Trim(),
            TimeProject.Text.Trim(),
            TimeDescription.Text.Trim(),
            hours,
            hourlyRate,
            TimeIsBillable.IsChecked == true,
            TimeIsInvoiced.IsChecked == true,
            _timeEntries.FirstOrDefault(item => item.Id == id)?.InvoiceId);
        // LoadData and the reselect run only when RunAction reports success.
        if (RunAction(TimeResultText, () =>
            {
                if (id is null)
                {
                    _repository.AddTimeEntry(entry);
                }
                else
                {
                    _repository.UpdateTimeEntry(entry);
                }
            }, "Urenregel opgeslagen."))
        {
            LoadData();
            SelectGridRow(TimeGrid, (TimeEntryRow row) => row.Id == id);
        }
    }

    private void DeleteTimeEntry_Click(object sender, RoutedEventArgs e)
    {
        // With _timeFormId null no entry matches, so the message asks to pick one.
        if (_timeEntries.FirstOrDefault(item => item.Id == _timeFormId) is not { } entry)
        {
            TimeResultText.Text = "Kies eerst een urenregel.";
            return;
        }

        // Confirm is evaluated first, so a refusal skips the delete; after deleting, the form is
        // reset to a new entry.
        if (Confirm($"Urenregel {entry.Date:dd-MM-yyyy} {entry.Description} verwijderen?")
            && RunAction(TimeResultText, () => _repository.DeleteTimeEntry(entry.Id), "Urenregel verwijderd."))
        {
            LoadData();
            NewTimeEntry_Click(sender, e);
        }
    }

    /// <summary>
    /// Makes a concept invoice of the relation's open billable hours, numbered, dated and termed as
    /// a new invoice, and opens it on Facturen.
    /// </summary>
    private void CreateInvoiceFromTime_Click(object sender, RoutedEventArgs e)
    {
        // The number and the terms are worked out before the action runs, from the relation text
        // as typed.
        var number = NextInvoiceNumber("Factuurnummer prefix");
        var (dueDate, vatRate) = InvoiceTermsFor(TimeRelation.Text, DateTime.Today);
        // This is set inside the action and read only when RunAction succeeded.
        var invoiceId = 0;
        if (RunAction(TimeResultText,
            () => invoiceId = _repository.CreateInvoiceFromTimeEntries(TimeRelation.Text, number, DateTime.Today, dueDate, vatRate),
            $"Factuur {number} gemaakt van de open uren."))
        {
            ReloadAndOpenInvoice(row => row.Id == invoiceId);
        }
    }
}

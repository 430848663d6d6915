using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    private ObservableCollection<InvoiceLineEditRow> _invoiceLines = [];

    /// <summary>
    /// The id of the invoice in the form; null while the form holds a new one.
    /// </summary>
    private int? _invoiceFormId;

    private void InvoiceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (InvoiceGrid.SelectedItem is not InvoiceRow row)
        {
            return;
        }

        var invoice = _invoices.First(item => item.Id == row.Id);
        _invoiceFormId = invoice.Id;
        InvoiceNumber.Text = invoice.InvoiceNumber;
        InvoiceDate.SelectedDate = invoice.InvoiceDate;
        InvoiceDueDate.SelectedDate = invoice.DueDate;
        InvoicePaidDate.SelectedDate = invoice.PaidDate;
        InvoiceRelation.Text = invoice.RelationName ?? string.Empty;
        InvoiceDescription.Text = invoice.Description;
        InvoiceStatus.SelectedItem = invoice.Status;
        InvoiceVatRate.SelectedItem = invoice.VatRate;
        ShowInvoiceTotals((invoice.NetAmount, invoice.VatAmount, invoice.GrossAmount));
        ShowInvoiceLines(_repository.GetInvoiceLines(invoice.Id).Select(InvoiceLineEditRow.From));
        InvoiceFormTitle.Text = "Factuur wijzigen";
        InvoiceSaveButton.Content = "Opslaan";
    }

    /// <summary>
    /// An empty concept with the next free number, dated today. The relation typed in the form is
    /// kept, so the due date and rate follow its terms.
    /// </summary>
    private void NewInvoice_Click(object sender, RoutedEventArgs e)
    {
        InvoiceGrid.SelectedItem = null;
        _invoiceFormId = null;
        var (dueDate, vatRate) = InvoiceTermsFor(InvoiceRelation.Text, DateTime.Today);
        InvoiceNumber.Text = NextInvoiceNumber("Factuurnummer prefix");
        InvoiceDate.SelectedDate = DateTime.Today;
        InvoiceDueDate.SelectedDate = dueDate;
        InvoicePaidDate.SelectedDate = null;
        InvoiceDescription.Text = string.Empty;
        InvoiceStatus.SelectedItem = "Concept";
        InvoiceVatRate.SelectedItem = vatRate;
        ShowInvoiceTotals((0m, 0m, 0m));
        ShowInvoiceLines([]);
        InvoiceFormTitle.Text = "Nieuwe factuur";
        InvoiceSaveButton.Content = "Toevoegen";
    }

    private void SaveInvoice_Click(object sender, RoutedEventArgs e)
    {
        var id = _invoiceFormId;
        var number = InvoiceNumber.Text.Trim();
        if (_repository.InvoiceNumberExists(number, id))
        {
            InvoiceResultText.Text = $"Factuurnummer {number} bestaat al.";
            return;
        }

        CommitInvoiceLines();
        var (lines, valid) = ReadInvoiceLines();
        if (!valid)
        {
            InvoiceResultText.Text = "Vul bij elke factuurregel een geldig aantal, prijs en BTW-tarief in.";
            return;
        }

        var totals = InvoiceLineTotals(lines);
        var invoice = new Invoice(
            id ?? 0,
            number,
            InvoiceDate.SelectedDate ?? DateTime.Today,
            InvoiceDueDate.SelectedDate,
            InvoicePaidDate.SelectedDate,
            _invoices.FirstOrDefault(item => item.Id == id)?.LastReminderDate,
            InvoiceRelation.Text.Trim(),
            InvoiceDescription.Text.Trim(),
            InvoiceStatus.SelectedItem as string ?? "Concept",
            InvoiceVatRate.SelectedItem as decimal? ?? 21m,
            totals.Net,
            totals.Vat,
            totals.Gross);
        if (RunAction(InvoiceResultText, () =>
            {
                if (id is null)
                {
                    _repository.AddInvoice(invoice, lines);
                }
                else
                {
                    _repository.UpdateInvoice(invoice, lines);
                }
            }, $"Factuur {number} opgeslagen."))
        {
            ReloadAndOpenInvoice(row => row.InvoiceNumber == number);
        }
    }

    private void DuplicateInvoice_Click(object sender, RoutedEventArgs e)
    {
        SaveInvoiceCopy(false);
    }

    private void CreateCreditInvoice_Click(object sender, RoutedEventArgs e)
    {
        SaveInvoiceCopy(true);
    }

    private void ExportInvoicePdf_Click(object sender, RoutedEventArgs e)
    {
        if (SelectedInvoice() is { } invoice && AskSavePath($"{invoice.InvoiceNumber}.pdf", "PDF-bestand (*.pdf)|*.pdf") is { } path)
        {
            RunAction(InvoiceResultText, () => WriteInvoicePdf(invoice, path), $"PDF opgeslagen: {path}");
        }
    }

    private void ExportInvoiceUbl_Click(object sender, RoutedEventArgs e)
    {
        if (SelectedInvoice() is { } invoice && AskSavePath($"{invoice.InvoiceNumber}.xml", "UBL-bestand (*.xml)|*.xml") is { } path)
        {
            RunAction(InvoiceResultText, () => WriteInvoiceUbl(invoice, path), $"UBL opgeslagen: {path}");
        }
    }

    private void MarkInvoiceSent_Click(object sender, RoutedEventArgs e)
    {
        RunInvoiceAction(id => _repository.MarkInvoiceSent(id), "gemarkeerd als verzonden");
    }

    private void MarkInvoiceReminded_Click(object sender, RoutedEventArgs e)
    {
        RunInvoiceAction(id => _repository.MarkInvoiceReminded(id, DateTime.Today), $"herinnerd op {DateTime.Today:dd-MM-yyyy}");
    }

    private void MarkInvoicePaid_Click(object sender, RoutedEventArgs e)
    {
        var paidDate = InvoicePaidDate.SelectedDate ?? DateTime.Today;
        RunInvoiceAction(id => _repository.MarkInvoicePaid(id, paidDate), $"betaald op {paidDate:dd-MM-yyyy}");
    }

    private void LinkInvoiceDocument_Click(object sender, RoutedEventArgs e)
    {
        if (SelectedInvoice() is { } invoice)
        {
            PrepareDocumentForLink("Factuur", invoice.Id);
        }
    }

    private void DeleteInvoice_Click(object sender, RoutedEventArgs e)
    {
        if (_invoices.FirstOrDefault(item => item.Id == _invoiceFormId) is not { } invoice)
        {
            InvoiceResultText.Text = "Kies eerst een factuur.";
        }
        else if (Confirm($"Factuur {invoice.InvoiceNumber} verwijderen?")
            && RunAction(InvoiceResultText, () => _repository.DeleteInvoice(invoice.Id), $"Factuur {invoice.InvoiceNumber} verwijderd."))
        {
            LoadData();
            NewInvoice_Click(sender, e);
        }
    }

    private void AddInvoiceLine_Click(object sender, RoutedEventArgs e)
    {
        // Before any invoice was shown the grid is not bound yet.
        InvoiceLineGrid.ItemsSource ??= _invoiceLines;
        CommitInvoiceLines();
        _invoiceLines.Add(InvoiceLineEditRow.CreateDefault(InvoiceVatRate.SelectedItem as decimal? ?? 21m));
    }

    private void DeleteInvoiceLine_Click(object sender, RoutedEventArgs e)
    {
        CommitInvoiceLines();
        if (InvoiceLineGrid.SelectedItem is InvoiceLineEditRow row)
        {
            _invoiceLines.Remove(row);
            ShowInvoiceTotals(InvoiceLineTotals(ReadInvoiceLines().Lines));
        }
    }

    /// <summary>
    /// The event fires before the edit reaches the row, which the grid only commits when the row is
    /// left; so once the cell is done, the row is committed and the totals are read.
    /// </summary>
    private void InvoiceLineGrid_CellEditEnding(object? sender, DataGridCellEditEndingEventArgs e)
    {
        if (e.EditAction == DataGridEditAction.Commit)
        {
            Dispatcher.BeginInvoke(() =>
            {
                CommitInvoiceLines();
                ShowInvoiceTotals(InvoiceLineTotals(ReadInvoiceLines().Lines));
            });
        }
    }

    /// <summary>
    /// Commits the line being edited, so that reading the lines sees what was typed, and refreshes
    /// the grid so each line shows its amounts.
    /// </summary>
    private void CommitInvoiceLines()
    {
        if (InvoiceLineGrid.CommitEdit(DataGridEditingUnit.Row, true))
        {
            InvoiceLineGrid.Items.Refresh();
        }
    }

    private void ShowInvoiceLines(IEnumerable<InvoiceLineEditRow> rows)
    {
        _invoiceLines = new ObservableCollection<InvoiceLineEditRow>(rows);
        InvoiceLineGrid.ItemsSource = _invoiceLines;
    }

    private void ShowInvoiceTotals((decimal Net, decimal Vat, decimal Gross) totals)
    {
        InvoiceNet.Text = Money.Format(totals.Net);
        InvoiceVat.Text = Money.Format(totals.Vat);
        InvoiceGross.Text = Money.Format(totals.Gross);
    }

    /// <summary>
    /// The form's lines with their amounts computed as InvoiceLineEditRow shows them and the
    /// repository stores them (VAT on the rounded net). Valid is false when a quantity, price or
    /// rate does not parse; that number then counts as 0.
    /// </summary>
    private (List<InvoiceLine> Lines, bool Valid) ReadInvoiceLines()
    {
        var valid = true;
        var lines = _invoiceLines.Select(row =>
        {
            valid &= TryParseAmount(row.Quantity, out var quantity) & TryParseAmount(row.UnitPrice, out var unitPrice) & TryParseAmount(row.VatRate, out var vatRate);
            var net = Money.Round(quantity * unitPrice);
            var vat = Money.Round(net * vatRate / 100m);
            return new InvoiceLine(row.Id, 0, row.Description, quantity, unitPrice, vatRate, net, vat, Money.Round(net + vat), row.TimeEntryId);
        }).ToList();
        return (lines, valid);
    }

    private static (decimal Net, decimal Vat, decimal Gross) InvoiceLineTotals(IReadOnlyList<InvoiceLine> lines) =>
        (lines.Sum(line => line.NetAmount), lines.Sum(line => line.VatAmount), lines.Sum(line => line.GrossAmount));

    /// <summary>
    /// The first free number of the form prefix, year, "-", three-digit counter, e.g. "F2024-001".
    /// </summary>
    private string NextInvoiceNumber(string prefixSettingKey)
    {
        var prefix = $"{SettingsDictionary().GetValueOrDefault(prefixSettingKey, string.Empty)}{DateTime.Today.Year}-";
        var counter = 1;
        while (_repository.InvoiceNumberExists($"{prefix}{counter:000}"))
        {
            counter++;
        }

        return $"{prefix}{counter:000}";
    }

    /// <summary>
    /// The due date after the debtor's payment term, else after "Standaard betaaltermijn" (none when
    /// that is not a number), and the debtor's default VAT rate, else 21.
    /// </summary>
    private (DateTime? DueDate, decimal VatRate) InvoiceTermsFor(string relationName, DateTime invoiceDate)
    {
        var relation = _debtors.FirstOrDefault(item => item.DisplayName == relationName.Trim());
        var days = relation?.PaymentTermDays
            ?? (int.TryParse(SettingsDictionary().GetValueOrDefault("Standaard betaaltermijn"), out var settingDays) ? settingDays : null);
        return (days is int term ? invoiceDate.AddDays(term) : null, relation?.DefaultVatRate ?? 21m);
    }

    /// <summary>
    /// The selected invoice; without one the tab says so and null is returned.
    /// </summary>
    private Invoice? SelectedInvoice()
    {
        if (InvoiceGrid.SelectedItem is InvoiceRow row)
        {
            return _invoices.First(invoice => invoice.Id == row.Id);
        }

        InvoiceResultText.Text = "Kies eerst een factuur.";
        return null;
    }

    private void RunInvoiceAction(Action<int> action, string success)
    {
        if (SelectedInvoice() is { } invoice && RunAction(InvoiceResultText, () => action(invoice.Id), $"Factuur {invoice.InvoiceNumber} {success}."))
        {
            ReloadAndOpenInvoice(row => row.Id == invoice.Id);
        }
    }

    /// <summary>
    /// Saves the selected invoice with its lines as a new concept dated today; a credit invoice gets
    /// the credit prefix and negative quantities. The copies keep no time-entry links.
    /// </summary>
    private void SaveInvoiceCopy(bool credit)
    {
        if (SelectedInvoice() is not { } invoice)
        {
            return;
        }

        var sign = credit ? -1m : 1m;
        var copy = invoice with
        {
            Id = 0,
            InvoiceNumber = NextInvoiceNumber(credit ? "Creditfactuur prefix" : "Factuurnummer prefix"),
            InvoiceDate = DateTime.Today,
            DueDate = InvoiceTermsFor(invoice.RelationName ?? string.Empty, DateTime.Today).DueDate,
            PaidDate = null,
            LastReminderDate = null,
            Description = credit ? $"Creditfactuur voor {invoice.InvoiceNumber}" : invoice.Description,
            Status = "Concept",
            NetAmount = sign * invoice.NetAmount,
            VatAmount = sign * invoice.VatAmount,
            GrossAmount = sign * invoice.GrossAmount
        };
        var lines = _repository.GetInvoiceLines(invoice.Id)
            .Select(line => line with { Quantity = sign * line.Quantity, TimeEntryId = null })
            .ToList();
        if (RunAction(InvoiceResultText, () => _repository.AddInvoice(copy, lines), $"Factuur {copy.InvoiceNumber} aangemaakt."))
        {
            ReloadAndOpenInvoice(row => row.InvoiceNumber == copy.InvoiceNumber);
        }
    }

    /// <summary>
    /// Reloads and selects the invoice on Facturen; the search is cleared so it cannot hide the row.
    /// </summary>
    private void ReloadAndOpenInvoice(Func<InvoiceRow, bool> predicate)
    {
        LoadData();
        InvoiceSearch.Text = string.Empty;
        SelectTabByHeader("Facturen");
        SelectGridRow(InvoiceGrid, predicate);
    }
}

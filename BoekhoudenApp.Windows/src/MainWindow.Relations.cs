/*
 * Drives the debtor and the creditor tab with one set of methods: each tab's controls are bundled
 * in a RelationForm, and every handler passes DebtorForm or CreditorForm to shared code. Selecting
 * a grid row looks the relation up by Id in _debtors or _creditors and fills the form, which
 * records that Id in SelectedId. Saving builds a BusinessRelation from the trimmed text boxes,
 * validates the name, term and VAT rate, then adds or updates it depending on whether SelectedId
 * still matches a loaded relation. A successful save or delete reloads the data and empties the
 * form.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    /// <summary>
    /// The controls of the debtor or the creditor tab; both tabs share one form logic. SelectedId
    /// holds the relation being changed; null means saving adds a new one.
    /// </summary>
    private sealed record RelationForm(
        RelationType Type, TextBlock Title, TextBox Company, TextBox FirstName, TextBox LastName, TextBox Address,
        TextBox PostalCode, TextBox City, TextBox Country, TextBox Phone, TextBox Email, TextBox VatNumber,
        TextBox ChamberOfCommerce, TextBox PaymentTermDays, TextBox DefaultVatRate, TextBox Iban, Button SaveButton,
        TextBlock Result, DataGrid Grid)
    {
        /// <summary>
        /// ShowRelationForm sets this from the relation it shows. Save and delete read it back
        /// through SelectedRelation.
        /// </summary>
        public int? SelectedId { get; set; }
    }

    private RelationForm? _debtorForm;
    private RelationForm? _creditorForm;

    /// <summary>
    /// The record is built on first use and cached by ??=, so later calls return the same instance
    /// and its SelectedId persists.
    /// </summary>
    private RelationForm DebtorForm => _debtorForm ??= new(
        RelationType.Debtor, DebtorFormTitle, DebtorCompany, DebtorFirstName, DebtorLastName, DebtorAddress,
        DebtorPostalCode, DebtorCity, DebtorCountry, DebtorPhone, DebtorEmail, DebtorVatNumber,
        DebtorChamberOfCommerce, DebtorPaymentTermDays, DebtorDefaultVatRate, DebtorIban, DebtorSaveButton,
        DebtorResultText, DebtorGrid);

    private RelationForm CreditorForm => _creditorForm ??= new(
        RelationType.Creditor, CreditorFormTitle, CreditorCompany, CreditorFirstName, CreditorLastName, CreditorAddress,
        CreditorPostalCode, CreditorCity, CreditorCountry, CreditorPhone, CreditorEmail, CreditorVatNumber,
        CreditorChamberOfCommerce, CreditorPaymentTermDays, CreditorDefaultVatRate, CreditorIban, CreditorSaveButton,
        CreditorResultText, CreditorGrid);

    private void SaveDebtor_Click(object sender, RoutedEventArgs e) => SaveRelation(DebtorForm);

    private void SaveCreditor_Click(object sender, RoutedEventArgs e) => SaveRelation(CreditorForm);

    private void NewDebtor_Click(object sender, RoutedEventArgs e) => NewRelation(DebtorForm);

    private void NewCreditor_Click(object sender, RoutedEventArgs e) => NewRelation(CreditorForm);

    private void DeleteDebtor_Click(object sender, RoutedEventArgs e) => DeleteRelation(DebtorForm);

    private void DeleteCreditor_Click(object sender, RoutedEventArgs e) => DeleteRelation(CreditorForm);

    private void DebtorGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) => ShowSelectedRelation(DebtorForm);

    private void CreditorGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) => ShowSelectedRelation(CreditorForm);

    /// <summary>
    /// A null id matches no relation, because comparing an int with a null int? is false, so the
    /// result is null.
    /// </summary>
    private BusinessRelation? SelectedRelation(RelationForm form, int? id) =>
        (form.Type == RelationType.Debtor ? _debtors : _creditors).FirstOrDefault(relation => relation.Id == id);

    /// <summary>
    /// Fills the form with a relation to change, or empties it and the list's selection (null).
    /// </summary>
    private static void ShowRelationForm(RelationForm form, BusinessRelation? relation)
    {
        // SelectedId is set first, so it already holds null when clearing the selection raises
        // SelectionChanged. ShowSelectedRelation then finds no RelationRow and leaves the form
        // alone.
        form.SelectedId = relation?.Id;
        if (relation is null)
        {
            form.Grid.SelectedItem = null;
        }

        form.Company.Text = relation?.CompanyName ?? string.Empty;
        form.FirstName.Text = relation?.FirstName ?? string.Empty;
        form.LastName.Text = relation?.LastName ?? string.Empty;
        form.Address.Text = relation?.Address ?? string.Empty;
        form.PostalCode.Text = relation?.PostalCode ?? string.Empty;
        form.City.Text = relation?.City ?? string.Empty;
        form.Country.Text = relation?.Country ?? string.Empty;
        form.Phone.Text = relation?.Phone ?? string.Empty;
        form.Email.Text = relation?.Email ?? string.Empty;
        form.VatNumber.Text = relation?.VatNumber ?? string.Empty;
        form.ChamberOfCommerce.Text = relation?.ChamberOfCommerce ?? string.Empty;
        // Written with the invariant culture as plain digits, matching the NumberStyles.None parse
        // in SaveRelation.
        form.PaymentTermDays.Text = relation?.PaymentTermDays?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        // "0.##" drops trailing zeros and keeps at most two decimals: 21.00 shows as "21".
        form.DefaultVatRate.Text = relation?.DefaultVatRate?.ToString("0.##", NlCulture) ?? string.Empty;
        form.Iban.Text = relation?.Iban ?? string.Empty;
        var typeName = form.Type.ToDbValue();
        form.Title.Text = relation is null ? $"Nieuwe {typeName.ToLowerInvariant()}" : $"{typeName} wijzigen";
        form.SaveButton.Content = relation is null ? "Toevoegen" : "Opslaan";
    }

    /// <summary>
    /// Adds the relation, or updates the one in the form. An empty payment term or VAT rate is stored
    /// as none; one that does not parse, or a relation without company and name, is refused.
    /// </summary>
    private void SaveRelation(RelationForm form)
    {
        var termText = form.PaymentTermDays.Text.Trim();
        var rateText = form.DefaultVatRate.Text.Trim();
        // NumberStyles.None allows digits only. "30" gives 30, while "-5", "+5" or "1.000" fail
        // and are refused below because the text is not empty. Empty text also fails to parse but
        // is accepted as no term.
        int? term = int.TryParse(termText, NumberStyles.None, CultureInfo.InvariantCulture, out var days) ? days : null;
        decimal? rate = TryParseAmount(rateText, out var vatRate) ? vatRate : null;
        // If SelectedId no longer matches a loaded relation, selected is null and the form is
        // saved as a new relation with Id 0.
        var selected = SelectedRelation(form, form.SelectedId);
        var relation = new BusinessRelation(
            selected?.Id ?? 0, form.Type, form.Company.Text.Trim(), form.FirstName.Text.Trim(), form.LastName.Text.Trim(),
            form.Address.Text.Trim(), form.PostalCode.Text.Trim(), form.City.Text.Trim(), form.Country.Text.Trim(),
            form.Phone.Text.Trim(), form.Email.Text.Trim(), form.VatNumber.Text.Trim(), form.ChamberOfCommerce.Text.Trim(),
            form.Iban.Text.Trim(), term, rate);
        // The check runs after the relation is built because DisplayName is read from the relation
        // object. A term or rate counts as invalid only when text was entered but did not parse.
        if (relation.DisplayName.Length == 0 || (termText.Length > 0 && term is null) || (rateText.Length > 0 && rate is null))
        {
            form.Result.Text = "Vul een bedrijfsnaam of naam in, en een betaaltermijn in hele dagen en een BTW-tarief als getal (of laat die leeg).";
            return;
        }

        // The success message is fixed before the call runs: "toegevoegd" for a new relation and
        // "opgeslagen" for a change.
        if (RunAction(form.Result, () =>
            {
                if (selected is null)
                {
                    _repository.AddRelation(relation);
                }
                else
                {
                    _repository.UpdateRelation(relation);
                }
            },
            $"{form.Type.ToDbValue()} {(selected is null ? "toegevoegd" : "opgeslagen")}."))
        {
            LoadData();
            // Clearing the form resets SelectedId to null, so the next save adds a new relation.
            ShowRelationForm(form, null);
        }
    }

    private static void NewRelation(RelationForm form)
    {
        ShowRelationForm(form, null);
    }

    private void DeleteRelation(RelationForm form)
    {
        // The && chain stops early: with no matching relation, or when confirmation is declined,
        // nothing is deleted and no message is shown.
        if (SelectedRelation(form, form.SelectedId) is { } relation
            && Confirm($"{form.Type.ToDbValue()} '{relation.DisplayName}' verwijderen?")
            && RunAction(form.Result, () => _repository.DeleteRelation(relation.Id), $"{form.Type.ToDbValue()} verwijderd."))
        {
            LoadData();
            ShowRelationForm(form, null);
        }
    }

    private void ShowSelectedRelation(RelationForm form)
    {
        // Only a found relation fills the form. A cleared selection leaves the current input and
        // SelectedId in place.
        if (SelectedRelation(form, (form.Grid.SelectedItem as RelationRow)?.Id) is { } relation)
        {
            ShowRelationForm(form, relation);
        }
    }
}

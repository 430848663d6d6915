/*
 * Exports the selected VAT return, the three reports and the audit log as PDF or CSV files. Each
 * handler gathers its figures, asks for a path in a save dialog and stops when that is cancelled.
 * It then hands the write to RunAction, so a failure appears in the tab's result text instead of
 * being thrown. The two VAT handlers share SelectedVatReturn, which reads the year box and quarter
 * choice on the VAT tab. Each CSV is built as a list of string rows, with an empty row between
 * sections.
 */
using System.Windows;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    /// <summary>
    /// The quarter falls back to 1 when nothing is selected, and ParseYear turns unreadable year
    /// text into the current year. So year text "abc" with no quarter chosen gives the current
    /// year, quarter 1.
    /// </summary>
    private VatReturn SelectedVatReturn() => _repository.GetVatReturn(ParseYear(VatYear.Text), VatQuarter.SelectedItem as int? ?? 1);

    private void ExportVatPdf_Click(object sender, RoutedEventArgs e)
    {
        var vatReturn = SelectedVatReturn();
        // The property pattern binds path only when the dialog returned a file name; a cancelled
        // dialog skips the export.
        if (AskSavePath($"BTW-aangifte {vatReturn.Year} Q{vatReturn.Quarter}.pdf", "PDF-bestand (*.pdf)|*.pdf") is { } path)
        {
            // The settings are read and the file is written inside the action, so a failure in
            // either is shown in VatSummaryText.
            RunAction(VatSummaryText, () => VatPdfExporter.Export(path, vatReturn, SettingsDictionary(), NlCulture), $"BTW-aangifte opgeslagen: {path}");
        }
    }

    private void ExportVatCsv_Click(object sender, RoutedEventArgs e)
    {
        var vatReturn = SelectedVatReturn();
        if (AskSavePath($"BTW-aangifte {vatReturn.Year} Q{vatReturn.Quarter}.csv", "CSV-bestand (*.csv)|*.csv") is not { } path)
        {
            return;
        }

        // These are the same view rows that FillVat binds to the VAT grids, so the CSV holds the
        // values as the grids show them.
        var lines = vatReturn.Lines.Select(VatReturnLineRow.From);
        var details = vatReturn.Details.Select(VatReturnDetailRow.From);
        // Two sections follow each other: the rubric lines, an empty row, then one row per source
        // booking. Each spread adds one row per item.
        RunAction(VatSummaryText, () => CsvWriter.Write(path,
        [
            ["Rubriek", "Omschrijving", "Omzet", "BTW", "BTW afgerond"],
            .. lines.Select(row => new[] { row.Code, row.Description, row.Turnover, row.VatAmount, row.RoundedVatAmount }),
            [],
            ["Bron", "Datum", "Relatie", "Omschrijving", "Tarief", "Netto", "BTW", "Bruto"],
            .. details.Select(row => new[] { row.Source, row.Date, row.RelationName, row.Description, row.VatRate, row.NetAmount, row.VatAmount, row.GrossAmount })
        ]), $"BTW-aangifte opgeslagen: {path}");
    }

    private void ExportReportsPdf_Click(object sender, RoutedEventArgs e)
    {
        var year = ParseYear(ReportYear.Text);
        if (AskSavePath($"Rapportages {year}.pdf", "PDF-bestand (*.pdf)|*.pdf") is { } path)
        {
            // The debtor aging is taken at today's date, not at the chosen year; only profit and
            // loss and the balance follow the year box.
            RunAction(ReportResultText, () => ReportPdfExporter.Export(path, year, _repository.GetProfitLossReport(year), _repository.GetBalanceReport(year),
                _repository.GetDebtorAgingReport(DateTime.Today), SettingsDictionary(), NlCulture), $"Rapportages opgeslagen: {path}");
        }
    }

    /// <summary>
    /// The three reports one below the other in one file, each under its own title and header row.
    /// </summary>
    private void ExportReportsCsv_Click(object sender, RoutedEventArgs e)
    {
        var year = ParseYear(ReportYear.Text);
        if (AskSavePath($"Rapportages {year}.csv", "CSV-bestand (*.csv)|*.csv") is not { } path)
        {
            return;
        }

        // These are the same view rows that FillReports binds to its grids, read again here so the
        // file reflects the repository at the moment of export.
        var profitLoss = _repository.GetProfitLossReport(year).Select(ProfitLossReportRowView.From);
        var balance = _repository.GetBalanceReport(year).Select(BalanceReportRowView.From);
        var aging = _repository.GetDebtorAgingReport(DateTime.Today).Select(DebtorAgingReportRowView.From);
        RunAction(ReportResultText, () => CsvWriter.Write(path,
        [
            [$"Winst en verlies {year}"],
            ["Soort", "Grootboek", "Bedrag"],
            .. profitLoss.Select(row => new[] { row.Category, row.Ledger, row.Amount }),
            [],
            [$"Balans {year}"],
            ["Grootboek", "Debet", "Credit"],
            .. balance.Select(row => new[] { row.Ledger, row.DebitBalance, row.CreditBalance }),
            [],
            [$"Openstaande debiteuren {DateTime.Today:dd-MM-yyyy}"],
            ["Klant", "Factuur", "Vervaldatum", "Dagen te laat", "Niet vervallen", "1-30 dagen", "31-60 dagen", "61+ dagen"],
            .. aging.Select(row => new[] { row.RelationName, row.InvoiceNumber, row.DueDate, row.DaysOverdue, row.NotDue, row.Days1To30, row.Days31To60, row.Days61Plus })
        ]), $"Rapportages opgeslagen: {path}");
    }

    private void ExportAuditLogCsv_Click(object sender, RoutedEventArgs e)
    {
        // The suggested file name carries today's date as yyyy-MM-dd, so exports from different
        // days do not share a default name.
        if (AskSavePath($"Logboek {DateTime.Today:yyyy-MM-dd}.csv", "CSV-bestand (*.csv)|*.csv") is not { } path)
        {
            return;
        }

        // The rows pass through AuditLogRow, as the audit log grid does, so the columns match what
        // that tab shows.
        var rows = _repository.GetAuditLogs().Select(AuditLogRow.From);
        RunAction(AuditLogResultText, () => CsvWriter.Write(path,
        [
            ["Datum", "Onderdeel", "Actie", "Doel", "Omschrijving"],
            .. rows.Select(row => new[] { row.CreatedAt, row.Area, row.Action, row.Target, row.Description })
        ]), $"Logboek opgeslagen: {path}");
    }
}

/*
 * Converts core report rows for the journal, profit and loss, balance, opening balances and debtor
 * aging into records that hold only display text, each through a static From factory. Dates are
 * written as day-month-year, plain numbers use the nl-NL culture, and ledgers appear as "number -
 * name". Several views show zero amounts as empty text instead of formatting them.
 */
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public sealed record JournalRowView(
	string Date,
	string Source,
	string Description,
	string Ledger,
	string Debit,
	string Credit)
{
	/// <summary>
	/// A blank or whitespace ledger name shows the number alone; otherwise 8000 with Omzet gives
	/// "8000 - Omzet". A zero debit or credit becomes an empty cell, so the unused side stays
	/// blank.
	/// </summary>
	public static JournalRowView From(BoekhoudenApp.Core.JournalRow row) =>
		new(
			row.Date.ToString("dd-MM-yyyy"),
			row.Source,
			row.Description,
			string.IsNullOrWhiteSpace(row.LedgerName) ? row.LedgerNumber.ToString(System.Globalization.CultureInfo.GetCultureInfo("nl-NL")) : $"{row.LedgerNumber} - {row.LedgerName}",
			row.Debit == 0 ? string.Empty : Money.Format(row.Debit),
			row.Credit == 0 ? string.Empty : Money.Format(row.Credit));
}

public sealed record ProfitLossReportRowView(
	string Category,
	string Ledger,
	string Amount)
{
	/// <summary>
	/// Unlike the journal and balance views, a zero amount is still formatted, and the ledger label
	/// has no blank-name check.
	/// </summary>
	public static ProfitLossReportRowView From(BoekhoudenApp.Core.ProfitLossReportRow row) => new(row.Category, $"{row.LedgerNumber} - {row.LedgerName}", Money.Format(row.Amount));
}

public sealed record BalanceReportRowView(
	string Ledger,
	string DebitBalance,
	string CreditBalance)
{
	public static BalanceReportRowView From(BoekhoudenApp.Core.BalanceReportRow row) => new($"{row.LedgerNumber} - {row.LedgerName}", row.DebitBalance == 0 ? string.Empty : Money.Format(row.DebitBalance), row.CreditBalance == 0 ? string.Empty : Money.Format(row.CreditBalance));
}

public sealed record OpeningBalanceRowView(
	int Id,
	int LedgerNumber,
	string Ledger,
	string Amount)
{
	/// <summary>
	/// Id and the raw LedgerNumber are carried over unformatted next to the display label.
	/// </summary>
	public static OpeningBalanceRowView From(OpeningBalanceRow row) => new(row.Id, row.LedgerNumber, $"{row.LedgerNumber} - {row.LedgerName}", Money.Format(row.Amount));
}

public sealed record DebtorAgingReportRowView(
	string RelationName,
	string InvoiceNumber,
	string DueDate,
	string DaysOverdue,
	string NotDue,
	string Days1To30,
	string Days31To60,
	string Days61Plus)
{
	/// <summary>
	/// Zero days overdue and empty aging buckets are shown as empty strings.
	/// </summary>
	public static DebtorAgingReportRowView From(BoekhoudenApp.Core.DebtorAgingReportRow row) => new(
		row.RelationName,
		row.InvoiceNumber,
		row.DueDate.ToString("dd-MM-yyyy"),
		row.DaysOverdue == 0 ? string.Empty : row.DaysOverdue.ToString(System.Globalization.CultureInfo.GetCultureInfo("nl-NL")),
		row.NotDue == 0 ? string.Empty : Money.Format(row.NotDue),
		row.Days1To30 == 0 ? string.Empty : Money.Format(row.Days1To30),
		row.Days31To60 == 0 ? string.Empty : Money.Format(row.Days31To60),
		row.Days61Plus == 0 ? string.Empty : Money.Format(row.Days61Plus));
}

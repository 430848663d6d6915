/*
 * Immutable journal rows posting debit or credit to a ledger, plus totals that report balance.
 */
namespace BoekhoudenApp.Core;

public sealed record JournalRow(
    DateTime Date,
    string Source,
    string Description,
    int LedgerNumber,
    string LedgerName,
    decimal Debit,
    decimal Credit);

public sealed record JournalTotals(decimal Debit, decimal Credit)
{
    public decimal Difference => Money.Round(Debit - Credit);
    /// <summary>
    /// Compares the rounded difference, so a gap that Money.Round maps to zero counts as balanced.
    /// </summary>
    public bool IsBalanced => Difference == 0m;
}

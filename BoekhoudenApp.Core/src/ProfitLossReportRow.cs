/*
 * Holds one profit-and-loss report row: category, ledger number, ledger name and amount.
 */
namespace BoekhoudenApp.Core;

public sealed record ProfitLossReportRow(string Category, int LedgerNumber, string LedgerName, decimal Amount);

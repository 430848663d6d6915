/*
 * Defines immutable records that carry report data: yearly totals, ledger balances, debtor aging
 * buckets, opening balances and audit log entries.
 */
namespace BoekhoudenApp.Core;

public sealed record YearOverview(
    decimal IncomeNet,
    decimal IncomeVat,
    decimal IncomeGross,
    decimal ExpenseNet,
    decimal ExpenseVat,
    decimal ExpenseGross)
{
    public decimal ResultNet => IncomeNet - ExpenseNet;
    /// <summary>
    /// A positive value means more VAT was charged on income than paid on expenses; for example,
    /// 2100 income VAT minus 840 expense VAT gives 1260 payable.
    /// </summary>
    public decimal VatPayable => IncomeVat - ExpenseVat;
}

public sealed record BalanceReportRow(
    int LedgerNumber,
    string LedgerName,
    decimal DebitBalance,
    decimal CreditBalance);

public sealed record DebtorAgingReportRow(
    string RelationName,
    string InvoiceNumber,
    DateTime DueDate,
    int DaysOverdue,
    decimal NotDue,
    decimal Days1To30,
    decimal Days31To60,
    decimal Days61Plus);

public sealed record OpeningBalanceRow(
    int Id,
    int Year,
    int LedgerNumber,
    string LedgerName,
    decimal Amount);

public sealed record AuditLogEntry(
    int Id,
    DateTime CreatedAt,
    string Area,
    string Action,
    string TargetType,
    int? TargetId,
    string Description);

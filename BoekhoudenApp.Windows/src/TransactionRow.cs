/*
 * Turns a stored bookkeeping transaction into a row of ready-made display strings for a grid.
 * Dates are written as dd-MM-yyyy, amounts go through Money.Format and the ledger number uses
 * invariant digits.
 */
using System.Globalization;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

/// <summary>
/// Every column but Id is already text; an invoice date of 5 January 2024 becomes "05-01-2024".
/// </summary>
public sealed record TransactionRow(
    int Id,
    string InvoiceDate,
    string PaymentDate,
    string InvoiceNumber,
    string RelationName,
    string Description,
    string LedgerNumber,
    string VatRate,
    string NetAmount,
    string VatAmount,
    string GrossAmount,
    string BankStatementNumber)
{
    /// <summary>
    /// A missing payment date shows as empty text; the VAT rate drops trailing zeros, so 21.00 shows "21".
    /// </summary>
    public static TransactionRow From(BookTransaction transaction) => new(
        transaction.Id,
        transaction.InvoiceDate.ToString("dd-MM-yyyy"),
        transaction.PaymentDate?.ToString("dd-MM-yyyy") ?? string.Empty,
        transaction.InvoiceNumber,
        transaction.RelationName,
        transaction.Description,
        transaction.LedgerNumber.ToString(CultureInfo.InvariantCulture),
        transaction.VatRate.ToString("0.##", CultureInfo.GetCultureInfo("nl-NL")),
        Money.Format(transaction.NetAmount),
        Money.Format(transaction.VatAmount),
        Money.Format(transaction.GrossAmount),
        transaction.BankStatementNumber);
}

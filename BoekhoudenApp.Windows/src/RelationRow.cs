/*
 * Builds rows for debtor and creditor lists, totalling invoices or expenses matched to the
 * relation, then handing the numbers to one private builder that formats them as text.
 */
using BoekhoudenApp.Core;
using System.Globalization;

namespace BoekhoudenApp.Windows;

public sealed record RelationRow(int Id, string DisplayName, string Address, string City, string Iban, string VatNumber, string Turnover, string Outstanding, string OpenInvoices, string LastInvoiceDate)
{
    public static RelationRow FromDebtor(BusinessRelation relation, IReadOnlyList<Invoice> invoices)
    {
        // Invoices are matched by display name, ignoring case, not by relation Id.
        var rows = invoices.Where(row => string.Equals(row.RelationName, relation.DisplayName, StringComparison.OrdinalIgnoreCase)).ToList();
        // Turnover sums net amounts and skips Concept and Vervallen invoices, while outstanding
        // and the open count use gross amounts and skip Betaald and Vervallen.
        var turnover = rows.Where(row => row.Status is not ("Concept" or "Vervallen")).Sum(row => row.NetAmount);
        var outstanding = rows.Where(row => row.Status is not ("Betaald" or "Vervallen")).Sum(row => row.GrossAmount);
        var openInvoices = rows.Count(row => row.Status is not ("Betaald" or "Vervallen"));
        // If no rows match, the date stays null and is shown as an empty string.
        var last = rows.OrderByDescending(row => row.InvoiceDate).FirstOrDefault()?.InvoiceDate;
        return From(relation, turnover, outstanding, openInvoices, last);
    }

    public static RelationRow FromCreditor(BusinessRelation relation, IReadOnlyList<BookTransaction> expenses)
    {
        var rows = expenses.Where(row => string.Equals(row.RelationName, relation.DisplayName, StringComparison.OrdinalIgnoreCase)).ToList();
        var turnover = rows.Sum(row => row.NetAmount);
        var last = rows.OrderByDescending(row => row.InvoiceDate).FirstOrDefault()?.InvoiceDate;
        // Creditors get zero outstanding and zero open invoices, and a zero count is shown as an
        // empty string.
        return From(relation, turnover, 0m, 0, last);
    }

    private static RelationRow From(BusinessRelation relation, decimal turnover, decimal outstanding, int openInvoices, DateTime? lastInvoiceDate) => new(
        relation.Id,
        relation.DisplayName,
        relation.Address,
        relation.City,
        relation.Iban,
        relation.VatNumber,
        Money.Format(turnover),
        Money.Format(outstanding),
        openInvoices == 0 ? string.Empty : openInvoices.ToString(CultureInfo.GetCultureInfo("nl-NL")),
        lastInvoiceDate?.ToString("dd-MM-yyyy") ?? string.Empty);
}

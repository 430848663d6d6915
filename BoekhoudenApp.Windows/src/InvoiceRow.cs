/*
 * Turns a core invoice into an immutable row of display strings. Dates are formatted as
 * dd-MM-yyyy, with empty text when absent, and amounts go through Core.Money.Format.
 */
using System;
using Core = BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public sealed record InvoiceRow(
    int Id,
    string InvoiceDate,
    string InvoiceNumber,
    string RelationName,
    string DueDate,
    string DaysOpen,
    string PaidDate,
    string LastReminderDate,
    string Description,
    string Status,
    string NetAmount,
    string VatAmount,
    string GrossAmount)
{
    /// <summary>
    /// Days open is empty only for status "Betaald". Otherwise it counts whole days from the
    /// invoice date to today, so an invoice dated three days ago shows "3".
    /// </summary>
    public static InvoiceRow From(Core.Invoice invoice) => new(
        invoice.Id,
        invoice.InvoiceDate.ToString("dd-MM-yyyy"),
        invoice.InvoiceNumber,
        invoice.RelationName,
        invoice.DueDate?.ToString("dd-MM-yyyy") ?? string.Empty,
        invoice.Status == "Betaald" ? string.Empty : (DateTime.Today - invoice.InvoiceDate.Date).Days.ToString(System.Globalization.CultureInfo.GetCultureInfo("nl-NL")),
        invoice.PaidDate?.ToString("dd-MM-yyyy") ?? string.Empty,
        invoice.LastReminderDate?.ToString("dd-MM-yyyy") ?? string.Empty,
        invoice.Description,
        InvoiceStatusLabel(invoice),
        Core.Money.Format(invoice.NetAmount),
        Core.Money.Format(invoice.VatAmount),
        Core.Money.Format(invoice.GrossAmount));

    private static string InvoiceStatusLabel(Core.Invoice invoice)
    {
        // These four statuses are shown unchanged, even when the due date has passed.
        if (invoice.Status == "Betaald" || invoice.Status == "Vervallen" || invoice.Status == "Concept" || invoice.Status == "Herinnerd") return invoice.Status;
        // Any other status becomes "Te laat" once the due date is before today; a missing due date
        // keeps the stored status.
        return invoice.DueDate.HasValue && invoice.DueDate.Value.Date < DateTime.Today ? "Te laat" : invoice.Status;
    }
}

/*
 * Holds one invoice as an immutable record: its dates, relation name, status text, VAT rate and
 * amounts.
 */
namespace BoekhoudenApp.Core;

public sealed record Invoice(
    int Id,
    string InvoiceNumber,
    DateTime InvoiceDate,
    DateTime? DueDate,
    DateTime? PaidDate,
    DateTime? LastReminderDate,
    string RelationName,
    string Description,
    string Status,
    decimal VatRate,
    decimal NetAmount,
    decimal VatAmount,
    decimal GrossAmount);

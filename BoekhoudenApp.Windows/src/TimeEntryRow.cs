/*
 * Converts a time entry into display strings, keeping Id and IsInvoiced as typed values.
 */
using System.Globalization;
using System.Windows;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public sealed record TimeEntryRow(
    int Id,
    string Date,
    string RelationName,
    string Project,
    string Description,
    string Hours,
    string HourlyRate,
    string Amount,
    bool IsInvoiced)
{
    public static TimeEntryRow From(TimeEntry entry)
    {
        // Looked up once and used only for Hours, since the date pattern's dashes are literal.
        var nlCulture = CultureInfo.GetCultureInfo("nl-NL");
        // Hours keep up to two decimals with a comma, so 7.5 becomes "7,5"; the money columns go
        // through Money.Format.
        return new TimeEntryRow(
            Id: entry.Id,
            Date: entry.Date.ToString("dd-MM-yyyy"),
            RelationName: entry.RelationName,
            Project: entry.Project,
            Description: entry.Description,
            Hours: entry.Hours.ToString("0.##", nlCulture),
            HourlyRate: Money.Format(entry.HourlyRate),
            Amount: Money.Format(entry.Amount),
            IsInvoiced: entry.IsInvoiced);
    }
}

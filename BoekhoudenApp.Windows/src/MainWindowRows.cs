/*
 * Immutable display-row records with all values as text, plus two derivations: a check row's
 * suggested action, chosen by its target type, and an audit row built from a core audit log entry.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public sealed record ControlCheckRow(
    string Severity,
    string Area,
    string Reference,
    string Message,
    string Amount,
    string TargetType = "",
    int? TargetId = null)
{
    /// <summary>
    /// Exact, case-sensitive match on TargetType; a Factuur whose message contains "herinnerd" in
    /// any casing gets the reminder text, so that arm must stay above the plain Factuur arm; other
    /// or empty types give an empty string.
    /// </summary>
    public string SuggestedAction => TargetType switch
    {
        "Bankmutatie" => "Verwerken of koppelen",
        "Uitgave" => "Bon/document koppelen",
        "Inkomst" => "Boeking controleren",
        "Document" => "Document controleren",
        "Factuur" when Message.Contains("herinnerd", StringComparison.OrdinalIgnoreCase) => "Herinnering markeren",
        "Factuur" => "Factuur controleren",
        "BTW" => "BTW-scherm openen",
        "Journaal" => "Journaal controleren",
        "Boekjaar" => "Jaarafsluiting openen",
        "Back-up" => "Back-up maken",
        _ => string.Empty
    };
}

public sealed record PaymentRow(
    string Status,
    string Type,
    string Date,
    string DueDate,
    string RelationName,
    string Reference,
    string Description,
    string Amount,
    string Action,
    string TargetType,
    int TargetId);

public sealed record ExportPackageResult(int InvoiceCount, int DocumentCount);

public sealed record SetupCheckRow(
    string Status,
    string Area,
    string Check,
    string Action,
    string TargetType,
    string TargetKey);

public sealed record AuditLogRow(
    string CreatedAt,
    string Area,
    string Action,
    string Target,
    string Description)
{
    public static AuditLogRow From(AuditLogEntry entry)
    {
        // Factuur with id 12 gives "Factuur #12", without an id just "Factuur"; a blank type gives
        // an empty target even when an id is set.
        var target = string.IsNullOrWhiteSpace(entry.TargetType)
            ? string.Empty
            : entry.TargetId.HasValue
                ? entry.TargetType + " #" + entry.TargetId
                : entry.TargetType;

        // Fixed day-month-year, 24-hour pattern under nl-NL, whatever the machine's culture.
        return new AuditLogRow(
            entry.CreatedAt.ToString("dd-MM-yyyy HH:mm:ss", CultureInfo.GetCultureInfo("nl-NL")),
            entry.Area,
            entry.Action,
            target,
            entry.Description);
    }
}

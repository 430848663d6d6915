/*
 * Immutable display row of text fields, with an optional numeric target id defaulting to null.
 */
namespace BoekhoudenApp.Windows;

public sealed record ClosingCheckRow(
    string Status,
    string Step,
    string Check,
    string Detail,
    string Action,
    string TargetType,
    int? TargetId = null);

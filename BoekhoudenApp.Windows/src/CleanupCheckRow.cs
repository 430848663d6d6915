/*
 * Immutable display row of text fields, with an optional numeric target id defaulting to null.
 */
namespace BoekhoudenApp.Windows;

public sealed record CleanupCheckRow(
    string Status,
    string Area,
    string Reference,
    string Check,
    string Action,
    string TargetType,
    int? TargetId = null);

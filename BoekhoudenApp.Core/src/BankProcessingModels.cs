/*
 * Immutable records holding bank-match suggestions, the counts from an automatic matching run, and
 * a reminder count with its total amount.
 */
namespace BoekhoudenApp.Core;

public sealed record BankMatchSuggestion(
    string LinkedType,
    int LinkedId,
    string Reference,
    string RelationName,
    decimal Amount,
    int Score,
    string Reason);

public sealed record BankAutoMatchResult(int ProcessedCount, int SkippedCount);

public sealed record ReminderSummary(int Count, decimal Amount);

/*
 * Copies a bank match suggestion into a record of strings for display, with the amount and score
 * turned into text.
 */
using BoekhoudenApp.Core;
using System.Globalization;

namespace BoekhoudenApp.Windows;

public sealed record BankMatchSuggestionRow(string LinkedType, int LinkedId, string Reference, string RelationName, string Amount, string Score, string Reason)
{
    public static BankMatchSuggestionRow From(BankMatchSuggestion suggestion) => new(
        suggestion.LinkedType,
        suggestion.LinkedId,
        suggestion.Reference,
        suggestion.RelationName,
        Money.Format(suggestion.Amount),
        suggestion.Score.ToString(CultureInfo.GetCultureInfo("nl-NL")),
        suggestion.Reason);
}

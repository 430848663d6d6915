/*
 * Maps the relation and transaction enums to and from fixed Dutch strings, so each ToDbValue arm
 * must keep a matching arm in the reverse method. A value outside the known pairs throws
 * ArgumentOutOfRangeException rather than falling back to a default.
 */
namespace BoekhoudenApp.Core;

public enum RelationType
{
    Debtor,
    Creditor
}

public enum TransactionType
{
    Income,
    Expense
}

/// <summary>
/// The Dutch type names under which transactions and relations are stored and logged.
/// </summary>
public static class EnumExtensions
{
    /// <summary>
    /// The discard arm only fires for a value cast from an integer outside the declared members,
    /// such as (TransactionType)5.
    /// </summary>
    public static string ToDbValue(this TransactionType type) => type switch
    {
        TransactionType.Income => "Inkomst",
        TransactionType.Expense => "Uitgave",
        _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
    };

    public static string ToDbValue(this RelationType type) => type switch
    {
        RelationType.Debtor => "Debiteur",
        RelationType.Creditor => "Crediteur",
        _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
    };

    /// <summary>
    /// Matching is exact and case-sensitive, so "inkomst" or "Inkomst " with a trailing space
    /// throws; null also lands in the discard arm.
    /// </summary>
    public static TransactionType ToTransactionType(this string value) => value switch
    {
        "Inkomst" => TransactionType.Income,
        "Uitgave" => TransactionType.Expense,
        _ => throw new ArgumentOutOfRangeException(nameof(value), value, "Onbekend boekingstype.")
    };

    public static RelationType ToRelationType(this string value) => value switch
    {
        "Debiteur" => RelationType.Debtor,
        "Crediteur" => RelationType.Creditor,
        _ => throw new ArgumentOutOfRangeException(nameof(value), value, "Onbekend relatietype.")
    };
}

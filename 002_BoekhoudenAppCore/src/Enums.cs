namespace BoekhoudenApp.Core;

/// <summary>
/// Members get 0 and 1 in declaration order, so reordering changes their numbers.
/// </summary>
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

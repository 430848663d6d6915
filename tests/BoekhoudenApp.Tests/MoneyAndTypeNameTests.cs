/*
 * Checks pure helpers without a database: money rounding and nl-NL euro formatting, and the round
 * trip between the enums and the Dutch names used as database values.
 */
using BoekhoudenApp.Core;
using Xunit;

namespace BoekhoudenApp.Tests;

public class MoneyAndTypeNameTests
{
    [Fact]
    public void RoundHalvesAwayFromZero()
    {
        // 0.125 becoming 0.13 and 2.675 becoming 2.68 show rounding away from zero; banker's
        // rounding would give 0.12 and 2.68.
        Assert.Equal([0.13m, -0.13m, 0.12m, 2.68m], new[] { 0.125m, -0.125m, 0.124m, 2.675m }.Select(Money.Round));
    }

    [Fact]
    public void FormatShowsEurosAsNlNl()
    {
        // Uses a dot for thousands and a comma for decimals, with the minus sign after the euro
        // sign.
        Assert.Equal(["€ 1.234,56", "€ -0,50", "€ 0,00"], new[] { 1234.56m, -0.5m, 0m }.Select(Money.Format));
    }

    [Fact]
    public void TypeNamesRoundTripAndUnknownNamesThrow()
    {
        Assert.Equal(["Inkomst", "Uitgave", "Debiteur", "Crediteur"],
            [TransactionType.Income.ToDbValue(), TransactionType.Expense.ToDbValue(), RelationType.Debtor.ToDbValue(), RelationType.Creditor.ToDbValue()]);
        Assert.All(Enum.GetValues<TransactionType>(), type => Assert.Equal(type, type.ToDbValue().ToTransactionType()));
        Assert.All(Enum.GetValues<RelationType>(), type => Assert.Equal(type, type.ToDbValue().ToRelationType()));
        // Only the Dutch stored names parse; the English enum names are refused.
        Assert.Throws<ArgumentOutOfRangeException>(() => "Income".ToTransactionType());
        Assert.Throws<ArgumentOutOfRangeException>(() => "Debtor".ToRelationType());
    }
}

using BoekhoudenApp.Core;
using Xunit;
namespace BoekhoudenApp.Tests;
public class VatSplitTests
{
    [Theory]
    [InlineData(121, 21, 100, 21)]
    [InlineData(100, 21, 82.64, 17.36)]
    [InlineData(10, 9, 9.17, 0.83)]
    [InlineData(-121, 21, -100, -21)]
    [InlineData(50, 0, 50, 0)]
    public void FromGrossSplitsIntoNetAndRoundedVat(double gross, double rate, double net, double vat)
    {
        var split = VatSplit.FromGross((decimal)gross, (decimal)rate);
        Assert.Equal(new VatSplit((decimal)net, (decimal)vat, (decimal)gross), split);
    }
}

/*
 * At 21%, gross 100 holds 100 × 21 / 121 = 17.355 VAT, which rounds to 17.36 and leaves 82.64 as
 * net.
 */
using BoekhoudenApp.Core;
using Xunit;

namespace BoekhoudenApp.Tests;

public class VatSplitTests
{
    [Fact]
    public void FromGrossRoundsTheVatAndLeavesTheRestAsNet()
    {
        Assert.Equal(new VatSplit(100m, 21m, 121m), VatSplit.FromGross(121m, 21m));
        Assert.Equal(new VatSplit(82.64m, 17.36m, 100m), VatSplit.FromGross(100m, 21m));
    }
}

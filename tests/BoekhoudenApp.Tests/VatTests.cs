/*
 * Tests the VAT return, the quarterly overview and the VAT checks. Invoices and bookings are
 * stored in a fresh database, and the tests read back the rubric lines, details, checks and
 * per-quarter totals. Under the KOR setting, VAT is expected to drop to zero while the bookings
 * that carry VAT are flagged.
 */
using BoekhoudenApp.Core;
using Xunit;
using static BoekhoudenApp.Tests.Samples;

namespace BoekhoudenApp.Tests;

public sealed class VatTests : IDisposable
{
    private readonly TestDatabase _database = new();

    public void Dispose() => _database.Dispose();

    private BookkeepingRepository Repository => _database.Repository;

    [Fact]
    public void VatReturnAndOverviewFollowInvoiceLinesIncomeAndExpenses()
    {
        // F-1 splits into rubric 1a (1000 at 21%) and 1b (100 at 9%). F-2 is a draft and is
        // excluded, and the April F-3 adds 63 VAT to quarter 2.
        Repository.AddInvoice(Invoice("F-1", new DateTime(2024, 1, 10), 1100m), [Line("Hoog", 1m, 1000m), Line("Laag", 1m, 100m, 9m)]);
        Repository.StoreInvoice("F-2", new DateTime(2024, 2, 1), 500m, status: "Concept");
        Repository.StoreInvoice("F-3", new DateTime(2024, 4, 1), 300m);
        Repository.AddTransaction(Booking(TransactionType.Income, new DateTime(2024, 3, 1), 50m, 0m, number: "K-1"));
        Repository.AddTransaction(Booking(TransactionType.Expense, new DateTime(2024, 2, 10), 200m, ledger: 3240, relation: "Shop"));

        // The income at 0% lands in 1e. The expense gives 42 input VAT in 5b, so 5c = 219 - 42 =
        // 177.
        var vatReturn = Repository.GetVatReturn(2024, 1);
        Assert.Equal(
            [("1a", 1000m, 210m), ("1b", 100m, 9m), ("1c", 0m, 0m), ("1e", 50m, 0m), ("5a", null, 219m), ("5b", null, 42m), ("5c", null, 177m), ("5e", null, 177m)],
            vatReturn.Lines.Select(line => (line.Code, line.Turnover, line.VatAmount)));
        Assert.Equal(["Facturen", "Facturen", "Uitgaven", "Inkomsten"], vatReturn.Details.Select(detail => detail.Source));
        Assert.Equal("OK", vatReturn.Checks.Single().Severity);
        Assert.Equal(
            [new VatQuarter(1, 219m, 42m, 177m), new VatQuarter(2, 63m, 0m, 63m), new VatQuarter(3, 0m, 0m, 0m), new VatQuarter(4, 0m, 0m, 0m)],
            Repository.GetVatOverview(2024));
    }

    [Fact]
    public void KorRegimeReportsNoVatButFlagsBookingsWithVat()
    {
        Repository.SaveSetting(new Setting("BTW-regime", "KOR"));
        Repository.StoreInvoice("F-1", new DateTime(2024, 1, 10), 1000m);

        var vatReturn = Repository.GetVatReturn(2024, 1);
        // Under KOR, the turnover stays at 1000 while its VAT is reported as 0.
        Assert.Equal((1000m, 0m), (vatReturn.Lines[0].Turnover, vatReturn.Lines[0].VatAmount));
        Assert.Equal(0m, vatReturn.Lines.Single(line => line.Code == "5e").VatAmount);
        Assert.Equal(("Controle", "BTW-regime"), (vatReturn.Checks.Single().Severity, vatReturn.Checks.Single().Source));
        Assert.Equal(new VatQuarter(1, 0m, 0m, 0m), Repository.GetVatOverview(2024)[0]);
    }

    [Fact]
    public void VatChecksFlagDoubtfulSalesAndExpenses()
    {
        // F-9 has no relation, and the income "f-9" has a 0% rate but 5 VAT. The duplicate check
        // is expected to match F-9 and f-9 regardless of case. The 6% booking has no number. The
        // expense has no relation, and its 30 VAT exceeds its gross of 20.
        Repository.StoreInvoice("F-9", new DateTime(2024, 1, 10), 100m, relation: "");
        Repository.AddTransaction(Booking(TransactionType.Income, new DateTime(2024, 2, 1), 100m, 0m, number: "f-9", vat: 5m));
        Repository.AddTransaction(Booking(TransactionType.Income, new DateTime(2024, 2, 2), 100m, 6m));
        Repository.AddTransaction(Booking(TransactionType.Expense, new DateTime(2024, 2, 3), 10m, relation: null, vat: 30m) with { GrossAmount = 20m });

        Assert.Equal(
            [
                ("Waarschuwing", "Verkoop zonder klant."),
                ("Fout", "0%-regel heeft toch een BTW-bedrag."),
                ("Waarschuwing", "Verkoop zonder factuurnummer."),
                ("Controle", "Ongebruikelijk BTW-percentage: 6%."),
                ("Controle", "Factuurnummer F-9 komt in meerdere verkoopbronnen voor. Controleer op dubbele omzet."),
                ("Waarschuwing", "Uitgave zonder crediteur."),
                ("Fout", "BTW-bedrag is hoger dan het totaalbedrag.")
            ],
            Repository.GetVatReturn(2024, 1).Checks.Select(check => (check.Severity, check.Message)));
    }
}

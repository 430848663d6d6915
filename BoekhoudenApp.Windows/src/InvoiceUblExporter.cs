/*
 * Builds a UBL Invoice XML document from an invoice, its lines, an optional business relation and
 * a settings dictionary, and writes it to a file. Export first rejects an invoice with no lines,
 * then assembles the header, the supplier and customer parties, payment details, a VAT total with
 * one subtotal per VAT rate, the monetary totals and one numbered element per line. Optional parts
 * come back as null from the helper methods, and LINQ to XML skips null content, so blank data
 * leaves elements out instead of writing them empty. Amounts are written as invariant two-decimal
 * text with an EUR currency attribute.
 */
using System.Globalization;
using System.Xml.Linq;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

/// <summary>UBL Invoice XML, bruikbaar als de standaardstructuur van de Europese CEN/EN 16931-projectie.</summary>
public static class InvoiceUblExporter
{
    private static readonly XNamespace InvoiceNamespace = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
    private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
    private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

    public static void Export(string path, Invoice invoice, IReadOnlyList<InvoiceLine> lines, BusinessRelation? relation, IReadOnlyDictionary<string, string> settings)
    {
        // Checked before any XML is built or any folder is created, so a failed export leaves
        // nothing on disk.
        if (lines.Count == 0)
        {
            throw new InvalidOperationException("UBL kan niet worden gemaakt zonder factuurregels.");
        }

        var document = new XDocument(
            new XDeclaration("1.0", "utf-8", "yes"),
            new XElement(InvoiceNamespace + "Invoice",
                new XAttribute(XNamespace.Xmlns + "cac", Cac),
                new XAttribute(XNamespace.Xmlns + "cbc", Cbc),
                new XElement(Cbc + "CustomizationID", "urn:cen.eu:en16931:2017"),
                new XElement(Cbc + "ProfileID", "urn:fdc:peppol.eu:2017:poacc:billing:01:1.0"),
                new XElement(Cbc + "ID", invoice.InvoiceNumber),
                new XElement(Cbc + "IssueDate", Date(invoice.InvoiceDate)),
                invoice.DueDate is null ? null : new XElement(Cbc + "DueDate", Date(invoice.DueDate.Value)),
                new XElement(Cbc + "InvoiceTypeCode", invoice.GrossAmount < 0 ? "381" : "380"),
                new XElement(Cbc + "DocumentCurrencyCode", "EUR"),
                Party("AccountingSupplierParty", SupplierParty(settings)),
                Party("AccountingCustomerParty", CustomerParty(invoice, relation)),
                PaymentMeans(invoice, settings),
                TaxTotal(invoice, lines),
                MonetaryTotal(invoice),
                lines.Select((line, index) => InvoiceLine(index + 1, line))));

        // The full path gives a bare file name its folder; GetDirectoryName returns null for a root
        // path, so "." keeps CreateDirectory from receiving null; an existing folder is left as is.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)) ?? ".");
        document.Save(path);
    }

    private static XElement Party(string name, XElement party) => new(Cac + name, party);

    /// <summary>
    /// The supplier comes entirely from settings; a missing or blank company name falls back to
    /// "Bedrijf" and a missing country to "NL".
    /// </summary>
    private static XElement SupplierParty(IReadOnlyDictionary<string, string> settings) =>
        new(Cac + "Party",
            PartyName(Setting(settings, "Bedrijf", "Bedrijf")),
            PostalAddress(Setting(settings, "Adres", string.Empty), Setting(settings, "Plaats", string.Empty),
                Setting(settings, "Postcode", string.Empty), Setting(settings, "Land", "NL")),
            TaxScheme(Setting(settings, "BTW", string.Empty)),
            LegalEntity(Setting(settings, "Bedrijf", "Bedrijf"), Setting(settings, "KvK", string.Empty)),
            Contact(Setting(settings, "Contact", string.Empty), Setting(settings, "Telefoon", string.Empty), Setting(settings, "E-mail", string.Empty)));

    /// <summary>
    /// The customer name prefers the relation's display name, then the name stored on the invoice,
    /// then "Klant"; the tax scheme appears only when the relation has a non-blank VAT number.
    /// </summary>
    private static XElement CustomerParty(Invoice invoice, BusinessRelation? relation) =>
        new(Cac + "Party",
            PartyName(relation?.DisplayName ?? invoice.RelationName ?? "Klant"),
            PostalAddress(relation?.Address ?? string.Empty, relation?.City ?? string.Empty,
                relation?.PostalCode ?? string.Empty, relation?.Country ?? "NL"),
            string.IsNullOrWhiteSpace(relation?.VatNumber) ? null : TaxScheme(relation.VatNumber),
            LegalEntity(relation?.DisplayName ?? invoice.RelationName ?? "Klant", relation?.ChamberOfCommerce ?? string.Empty),
            Contact(relation?.DisplayName ?? string.Empty, relation?.Phone ?? string.Empty, relation?.Email ?? string.Empty));

    private static XElement PartyName(string value) => new(Cac + "PartyName", new XElement(Cbc + "Name", value));

    /// <summary>
    /// Blank street, city or postal code is left out, but the country element is always written.
    /// </summary>
    private static XElement PostalAddress(string street, string city, string postalCode, string country) => new(Cac + "PostalAddress",
        string.IsNullOrWhiteSpace(street) ? null : new XElement(Cbc + "StreetName", street),
        string.IsNullOrWhiteSpace(city) ? null : new XElement(Cbc + "CityName", city),
        string.IsNullOrWhiteSpace(postalCode) ? null : new XElement(Cbc + "PostalZone", postalCode),
        new XElement(Cac + "Country", new XElement(Cbc + "IdentificationCode", NormalizeCountry(country))));

    private static XElement TaxScheme(string vatNumber) => new(Cac + "PartyTaxScheme",
        new XElement(Cbc + "CompanyID", vatNumber), new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT")));

    private static XElement LegalEntity(string name, string registration) => new(Cac + "PartyLegalEntity",
        new XElement(Cbc + "RegistrationName", name),
        string.IsNullOrWhiteSpace(registration) ? null : new XElement(Cbc + "CompanyID", registration));

    private static XElement Contact(string name, string phone, string email) => new(Cac + "Contact",
        string.IsNullOrWhiteSpace(name) ? null : new XElement(Cbc + "Name", name),
        string.IsNullOrWhiteSpace(phone) ? null : new XElement(Cbc + "Telephone", phone),
        string.IsNullOrWhiteSpace(email) ? null : new XElement(Cbc + "ElectronicMail", email));

    private static XElement PaymentMeans(Invoice invoice, IReadOnlyDictionary<string, string> settings)
    {
        // Spaces are stripped from the IBAN, so "NL00 BANK 0123" becomes "NL00BANK0123"; with no
        // IBAN the account element is omitted.
        var iban = Setting(settings, "IBAN", string.Empty).Replace(" ", string.Empty, StringComparison.Ordinal);
        return new XElement(Cac + "PaymentMeans",
            new XElement(Cbc + "PaymentMeansCode", "30"),
            new XElement(Cbc + "PaymentID", invoice.InvoiceNumber),
            string.IsNullOrWhiteSpace(iban) ? null : new XElement(Cac + "PayeeFinancialAccount", new XElement(Cbc + "ID", iban)));
    }

    /// <summary>
    /// The overall tax amount is the invoice's own VAT total, while each subtotal sums its lines'
    /// net and VAT. Lines at 21, 21 and 9 percent give two subtotals. The key is a decimal, so 21
    /// and 21.00 fall into one group.
    /// </summary>
    private static XElement TaxTotal(Invoice invoice, IReadOnlyList<InvoiceLine> lines) =>
        new(Cac + "TaxTotal", Amount(Cbc + "TaxAmount", invoice.VatAmount),
            lines.GroupBy(line => line.VatRate).Select(group => new XElement(Cac + "TaxSubtotal",
                Amount(Cbc + "TaxableAmount", group.Sum(line => line.NetAmount)),
                Amount(Cbc + "TaxAmount", group.Sum(line => line.VatAmount)),
                TaxCategory("TaxCategory", group.Key))));

    private static XElement MonetaryTotal(Invoice invoice) => new(Cac + "LegalMonetaryTotal",
        Amount(Cbc + "LineExtensionAmount", invoice.NetAmount),
        Amount(Cbc + "TaxExclusiveAmount", invoice.NetAmount),
        Amount(Cbc + "TaxInclusiveAmount", invoice.GrossAmount),
        Amount(Cbc + "PayableAmount", invoice.GrossAmount));

    private static XElement InvoiceLine(int index, InvoiceLine line) => new(Cac + "InvoiceLine",
        new XElement(Cbc + "ID", index.ToString(CultureInfo.InvariantCulture)),
        new XElement(Cbc + "InvoicedQuantity", new XAttribute("unitCode", "H87"), Format(line.Quantity)),
        Amount(Cbc + "LineExtensionAmount", line.NetAmount),
        new XElement(Cac + "Item", new XElement(Cbc + "Name", line.Description), TaxCategory("ClassifiedTaxCategory", line.VatRate)),
        new XElement(Cac + "Price", Amount(Cbc + "PriceAmount", line.UnitPrice)));

    /// <summary>
    /// A rate of exactly zero becomes category "Z" and any other rate "S"; the same helper serves
    /// both the header subtotals and each line's item.
    /// </summary>
    private static XElement TaxCategory(string name, decimal vatRate) => new(Cac + name,
        new XElement(Cbc + "ID", vatRate == 0 ? "Z" : "S"),
        new XElement(Cbc + "Percent", Format(vatRate)),
        new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT")));

    private static XElement Amount(XName name, decimal value) =>
        new(name, new XAttribute("currencyID", "EUR"), Format(value));

    /// <summary>
    /// A key that is missing or only whitespace gives the fallback; any other value is trimmed.
    /// </summary>
    private static string Setting(IReadOnlyDictionary<string, string> settings, string key, string fallback) =>
        settings.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value) ? value.Trim() : fallback;

    /// <summary>
    /// Two-letter input is just uppercased ("nl" gives "NL"), "Nederland" in any casing maps to
    /// "NL", and any other text is uppercased unchanged.
    /// </summary>
    private static string NormalizeCountry(string country)
    {
        var trimmed = country.Trim();
        if (trimmed.Length == 2) return trimmed.ToUpperInvariant();
        return trimmed.Equals("Nederland", StringComparison.OrdinalIgnoreCase) ? "NL" : trimmed.ToUpperInvariant();
    }

    private static string Date(DateTime value) => value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Invariant culture always writes a dot and two decimals with no grouping, e.g. 1234.5 becomes
    /// "1234.50".
    /// </summary>
    private static string Format(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);
}

/*
 * Holds one business relation's contact, address, tax and optional payment details as an immutable
 * record, and builds a readable name from its company and person names.
 */
namespace BoekhoudenApp.Core;

public sealed record BusinessRelation(
    int Id,
    RelationType Type,
    string CompanyName,
    string FirstName,
    string LastName,
    string Address,
    string PostalCode,
    string City,
    string Country,
    string Phone,
    string Email,
    string VatNumber,
    string? ChamberOfCommerce = null,
    string? Iban = null,
    int? PaymentTermDays = null,
    decimal? DefaultVatRate = null)
{
    public string DisplayName
    {
        get
        {
            // Blank or whitespace name parts are skipped, so a missing first or last name leaves
            // no stray space.
            var person = string.Join(" ", new[] { FirstName, LastName }.Where(value => !string.IsNullOrWhiteSpace(value)));
            // Company X with first name F and blank last name gives "X (F)"; a blank company gives
            // "F"; blank person names give "X".
            return !string.IsNullOrWhiteSpace(CompanyName) && !string.IsNullOrWhiteSpace(person)
                ? $"{CompanyName} ({person})"
                : string.IsNullOrWhiteSpace(CompanyName)
                    ? person
                    : CompanyName;
        }
    }
}

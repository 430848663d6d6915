using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public sealed record BankRow(
    int Id,
    string Date,
    string Name,
    string Description,
    string CounterAccount,
    string Iban,
    string Code,
    string Debit,
    string Credit,
    string Status,
    string Link)
{
    /// <summary>
    /// Zero debit or credit shows blank; the link reads "Factuur #12", or just the type without an id.
    /// </summary>
    public static BankRow From(BankMutation mutation) => new(
        mutation.Id,
        mutation.Date.ToString("dd-MM-yyyy"),
        mutation.Name,
        mutation.Description,
        mutation.CounterAccount,
        mutation.Iban,
        mutation.Code,
        mutation.Debit == 0 ? string.Empty : Money.Format(mutation.Debit),
        mutation.Credit == 0 ? string.Empty : Money.Format(mutation.Credit),
        mutation.Status,
        mutation.LinkedId is null ? mutation.LinkedType ?? string.Empty : $"{mutation.LinkedType} #{mutation.LinkedId}");
}

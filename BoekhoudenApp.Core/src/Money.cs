using System.Globalization;

namespace BoekhoudenApp.Core;

public static class Money
{
    private static readonly CultureInfo Culture = CultureInfo.GetCultureInfo("nl-NL");

    /// <summary>
    /// Rounds to cents, halves away from zero: 0.125 gives 0.13 and -0.125 gives -0.13.
    /// </summary>
    public static decimal Round(decimal amount) => Math.Round(amount, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// A euro amount as nl-NL shows it, e.g. "€ 1.234,56".
    /// </summary>
    public static string Format(decimal amount) => amount.ToString("C2", Culture);
}

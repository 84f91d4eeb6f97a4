// Stand-in for the host application's string helpers.
namespace Finkit.ManicTime.Shared.Helpers;

public static class StringHelper
{
    public static bool EqualsIgnoringCase(this string? value, string? other) =>
        string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
}

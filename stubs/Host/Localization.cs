// Stand-in for the host application's translations: every key answers itself.
namespace Finkit.ManicTime.Common.Localization;

public class Translation
{
    public static Translation Current { get; } = new();

    public string this[string key] => key;
}

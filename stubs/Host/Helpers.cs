// Stand-in for the host application's helpers: strings, colours, collections, threads, activity texts.
using System.Globalization;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class StringHelper
    {
        public static bool EqualsIgnoringCase(this string? value, string? other) =>
            string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
    }

    public static class EnumerableHelper
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }

    /// <summary>Colours as the host keeps them: RGB (0xRRGGBB) or ARGB (0xAARRGGBB) numbers.</summary>
    public static class ColorHelper
    {
        /// <summary>"#rrggbb" as an opaque ARGB number.</summary>
        public static int ToArgb(string color) => unchecked((int)0xFF000000) | ToRgb(color);

        /// <summary>"#rrggbb" as an RGB number.</summary>
        public static int ToRgb(string color) => int.Parse(color.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
    }
}

namespace Finkit.ManicTime.Shared.Reporting.ActivityReport
{
    public static class ActivityReportActivityDisplayExtensions
    {
        /// <summary>The tooltip of a plug-in's activity: its name, and below it the description where there is one.</summary>
        public static string GetPluginTooltipDescription(this string? displayName, string? description) =>
            string.IsNullOrEmpty(description) ? displayName ?? "" : displayName + Environment.NewLine + description;

        /// <summary>The details of a plug-in's activity: the description where there is one, else its name.</summary>
        public static string GetPluginDetailsDescription(this string? displayName, string? description) =>
            string.IsNullOrEmpty(description) ? displayName ?? "" : description;
    }
}

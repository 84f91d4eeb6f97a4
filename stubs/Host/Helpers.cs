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
        public static bool IsNullOrEmpty<T>(this IEnumerable<T>? items) => items == null || !items.Any();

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

        public static int RgbValuesToColor(int red, int green, int blue) => (red << 16) | (green << 8) | blue;

        /// <summary>"#rrggbb" as an RGB number.</summary>
        public static int ToRgb(string color) => int.Parse(color.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
    }

    public static class IOHelper
    {
        /// <summary>Runs the action, again after a pause while it fails on a file in use, up to five times.</summary>
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (System.IO.IOException) when (attempt < 5)
                {
                    Thread.Sleep(100 * attempt);
                }
            }
        }
    }

    public static class RandomColorGenerator
    {
        /// <summary>An RGB colour that looks random but is always the same for the same name.</summary>
        public static int GetRandomColor(string name) => name.Aggregate(17, (hash, c) => unchecked(hash * 31 + c)) & 0xFFFFFF;
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset time) => time.ToString("o", CultureInfo.InvariantCulture);
    }
}

namespace Finkit.ManicTime.Client.Main.Logic
{
    public static class ClientColorHelper
    {
        public static System.Windows.Media.Color FromArgb(int argb) =>
            System.Windows.Media.Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    /// <summary>The host's log: here, the trace listeners.</summary>
    public static class ApplicationLog
    {
        public static void WriteError(Exception error) => System.Diagnostics.Trace.TraceError(error.ToString());

        public static void WriteInfo(string format, params object?[] args) => System.Diagnostics.Trace.TraceInformation(format, args);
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

// Stand-in for the host application's settings, and its helpers for days that start at a shift after midnight.
namespace Finkit.ManicTime.Shared.AppSettings
{
    using Finkit.ManicTime.Shared.DayStartShifting;
    using Finkit.ManicTime.Shared.Logging;

    public interface IGlobalAppSettingsSnapshot
    {
        TimeSpan GetDayStartShift();

        T? Get<T>(string key);

        /// <summary>The host's data folder.</summary>
        string DataDir();
    }

    public static class AppSettinsKeyNames
    {
        public const string JumpListRetrieverEnabled = "JumpListRetrieverEnabled";
    }

    /// <summary>The host's settings, one for the whole program; tests set them through the plain properties.</summary>
    public class GlobalAppSettings
    {
        private bool? jumpListRetrieverEnabled;

        private event Action<IGlobalAppSettingsSnapshot>? Changed;

        /// <summary>When a day starts after midnight (zero by default).</summary>
        public TimeSpan DayStartShift
        {
            get => WindowsDayStartShiftHelper.CurrentShift;
            set
            {
                WindowsDayStartShiftHelper.CurrentShift = value;
                Changed?.Invoke(GetSnapshot());
            }
        }

        /// <summary>Whether the recent file of a document is looked up in the jump lists (unset by default).</summary>
        public bool? JumpListRetrieverEnabled
        {
            get => jumpListRetrieverEnabled;
            set
            {
                jumpListRetrieverEnabled = value;
                Changed?.Invoke(GetSnapshot());
            }
        }

        /// <summary>The host's data folder (the current folder by default).</summary>
        public string DataDirectory { get; set; } = Environment.CurrentDirectory;

        public Finkit.ManicTime.Shared.Time.ActivityOptions ActivityOptions { get; } = new();

        public IGlobalAppSettingsSnapshot GetSnapshot(object? owner = null, bool reload = false) =>
            new Snapshot(DayStartShift, DataDirectory, new Dictionary<string, object?> { [AppSettinsKeyNames.JumpListRetrieverEnabled] = JumpListRetrieverEnabled });

        /// <summary>Hands every new snapshot to the handler until disposed; what the handler throws is logged.</summary>
        public IDisposable SafeSubscribe<T>(Action<T> handler) where T : IGlobalAppSettingsSnapshot
        {
            Action<IGlobalAppSettingsSnapshot> safeHandler = snapshot =>
            {
                try
                {
                    handler((T)snapshot);
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                }
            };
            Changed += safeHandler;
            return new Subscription(() => Changed -= safeHandler);
        }

        private sealed record Snapshot(TimeSpan DayStartShift, string DataDirectory, Dictionary<string, object?> Values) : IGlobalAppSettingsSnapshot
        {
            public TimeSpan GetDayStartShift() => DayStartShift;

            public T? Get<T>(string key) => Values.GetValueOrDefault(key) is T value ? value : default;

            public string DataDir() => DataDirectory;
        }

        private sealed class Subscription(Action unsubscribe) : IDisposable
        {
            public void Dispose() => unsubscribe();
        }
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    /// <summary>Host day numbers (days since 2000-01-01) and times, for days that start at a shift after midnight.</summary>
    public static class WindowsDayStartShiftHelper
    {
        private static readonly DateTime FirstDay = new(2000, 1, 1);

        /// <summary>The day start shift of the settings, for the helpers that take none.</summary>
        internal static TimeSpan CurrentShift { get; set; }

        public static DateTime AsStartDateTime(this int day, TimeSpan dayStartShift) => FirstDay.AddDays(day) + dayStartShift;

        public static DateTime AsEndDateTime(this int day, TimeSpan dayStartShift) => AsStartDateTime(day + 1, dayStartShift);

        /// <summary>The date of the day that the time falls in.</summary>
        public static DateTime AsStartDate(this DateTime time, TimeSpan dayStartShift) => (time - dayStartShift).Date;

        /// <summary>The time as the settings' days see it, where each day starts at midnight.</summary>
        public static DateTime FromUnshiftedDateTime(this DateTime time) => time - CurrentShift;

        /// <summary>The time as days of the shift see it, where each day starts at midnight.</summary>
        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;
    }
}

namespace Finkit.ManicTime.Shared.Time
{
    /// <summary>How calendar timelines show their events.</summary>
    public class ActivityOptions
    {
        public bool ShowActivitiesInTimeline { get; set; } = true;

        public bool IncludePrivateTitles { get; set; }

        public bool IncludeAllDayEvents { get; set; } = true;

        /// <summary>Events in this computer's time zone, rather than in their calendar's.</summary>
        public bool UseLocalTimeZone { get; set; }
    }
}

namespace Finkit.ManicTime.Shared.TimeProviders
{
    /// <summary>The host's clock.</summary>
    public class Clock
    {
        public static Clock System { get; } = new();

        public DateTime DateTimeToday() => DateTime.Today;
    }

    public static class TimeProviderHelper
    {
        public static DateTime GetUtcDateTimeNow(this TimeProvider timeProvider, DateTimeKind kind) =>
            DateTime.SpecifyKind(timeProvider.GetUtcNow().UtcDateTime, kind);

        /// <summary>A UTC time as the clock of this computer shows it.</summary>
        public static DateTime ToClockLocalTime(this DateTime utcTime) => DateTime.SpecifyKind(utcTime, DateTimeKind.Utc).ToLocalTime();
    }
}

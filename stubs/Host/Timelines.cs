// Stand-in for the host application's plug-in API: timelines, their activities and groups, and how plug-ins register them.
using System.Collections.Concurrent;

namespace Finkit.ManicTime.Plugins.Timelines
{
    using Finkit.ManicTime.Plugins.Activities;
    using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

    public enum TimelineState
    {
        Disconnected,
        Connected,
    }

    public class TimelineType
    {
        private readonly Func<string> getDisplayName;

        public TimelineType(PluginSpec spec, string typeName, Func<string> getDisplayName)
        {
            Spec = spec;
            TypeName = typeName;
            this.getDisplayName = getDisplayName;
        }

        public PluginSpec Spec { get; }

        public string TypeName { get; }

        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances()
        {
            AllowMultipleInstances = true;
            return this;
        }

        public string GetDefaultDisplayName() => getDisplayName();
    }

    /// <summary>A timeline; a plug-in's own settings live in <see cref="Properties"/>.</summary>
    public class Timeline
    {
        private readonly Func<Timeline, string>? getDefaultDisplayName;
        private string displayName;

        public Timeline(TimelineType timelineType, string timelineKey, string displayName, Func<Timeline, string>? getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TimelineKey = timelineKey;
            this.displayName = displayName;
            this.getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }

        public ConcurrentDictionary<string, object?> Properties { get; } = new();

        public string TimelineKey { get; set; }

        /// <summary>The name given, else the timeline type's default name.</summary>
        public string DisplayName
        {
            get => string.IsNullOrEmpty(displayName) && getDefaultDisplayName != null ? getDefaultDisplayName(this) : displayName;
            set => displayName = value;
        }

        public string SourceTypeName { get; set; } = "";

        public string SourceAddress { get; set; } = "";

        public TimeSpan UpdateInterval { get; set; }

        public TimelineState State { get; set; }

        /// <summary>When the timeline was last saved.</summary>
        public long Timestamp { get; set; }

        public T GetPropertyValueOrDefault<T>(string key) =>
            Properties.TryGetValue(key, out var value) && value is T typed ? typed : default!;
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);

        void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline);

        /// <summary>How the activities of the type's timelines are created.</summary>
        void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> createActivity);
    }
}

namespace Finkit.ManicTime.Plugins
{
    using Finkit.ManicTime.Plugins.Timelines;

    /// <summary>Creates the activities and groups of a timeline.</summary>
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : class;
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    using Finkit.ManicTime.Plugins.Groups;

    public abstract class Activity
    {
        public string? SourceId { get; set; }

        public string? DisplayName { get; set; }

        public string? TooltipDescription { get; set; }

        public string? DetailsDescription { get; set; }

        public Group? Group { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public bool IsActive { get; set; } = true;
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    /// <summary>An activity of one group.</summary>
    public class SingleGroupActivity : Finkit.ManicTime.Plugins.Activities.Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string? SourceId { get; set; }

        public string? DisplayKey { get; set; }

        public string? DisplayName { get; set; }

        /// <summary>RGB.</summary>
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

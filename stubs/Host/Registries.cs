// Stand-in for the host application's registries: what the plug-ins register, kept for the host to use.
namespace Finkit.ManicTime.Common
{
    using Finkit.ManicTime.Plugins.Timelines;

    public interface ITimelineFactory
    {
        /// <summary>A new timeline of the type, with a new key, created by the factory that its plug-in registered.</summary>
        Timeline Create(string timelineTypeName, string displayName);
    }
}

namespace Finkit.ManicTime.Plugins.Timelines
{
    using Finkit.ManicTime.Common;
    using Finkit.ManicTime.Plugins.Activities;

    public class TimelineRegistry : ITimelineTypeRegistry, ITimelineFactory, ITimelineEntityFactory
    {
        private readonly Dictionary<string, Func<Timeline>> timelineFactories = [];
        private readonly Dictionary<string, Func<Activity>> activityFactories = [];

        public List<TimelineType> TimelineTypes { get; } = [];

        public void RegisterTimeline(TimelineType timelineType) => TimelineTypes.Add(timelineType);

        public void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline) =>
            timelineFactories[timelineTypeName] = createTimeline;

        public void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> createActivity) =>
            activityFactories[timelineTypeName] = createActivity;

        public Timeline Create(string timelineTypeName, string displayName)
        {
            var timeline = timelineFactories.TryGetValue(timelineTypeName, out var create)
                ? create()
                : throw new ArgumentException($"No timeline type {timelineTypeName} is registered.");
            timeline.TimelineKey = Guid.NewGuid().ToString();
            timeline.DisplayName = displayName;
            return timeline;
        }

        public T Create<T>(Timeline timeline) where T : class =>
            typeof(T) == typeof(Activity)
                ? (T)(object)activityFactories[timeline.TimelineType.TypeName]()
                : Activator.CreateInstance<T>();
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    using Finkit.ManicTime.Client.Main.Views;
    using Finkit.ManicTime.Client.Views.DayView;

    public class SourceTypeRegistry : ISourceTypeRegistry
    {
        public List<SourceType> SourceTypes { get; } = [];

        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = [];

        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = [];

        public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> AddTimelineViewModelFactories { get; } = [];

        public void RegisterSourceType(SourceType sourceType) => SourceTypes.Add(sourceType);

        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader) => DayViewLoaders[sourceTypeName] = loader;

        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher) => ActivityFetchers[sourceTypeName] = fetcher;

        public void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> createViewModel) =>
            AddTimelineViewModelFactories[sourceTypeName] = createViewModel;
    }
}

// Stand-in for the host application's plug-in API: the sources of timelines, and how the host reads their activities.
namespace Finkit.ManicTime.Client.Plugins
{
    using Finkit.ManicTime.Client.Main.Views;
    using Finkit.ManicTime.Client.Views.DayView;
    using Finkit.ManicTime.Plugins.Activities;
    using Finkit.ManicTime.Plugins.Timelines;
    using Finkit.ManicTime.Shared.ManicTimeGrammar;

    public class SourceType
    {
        private readonly Func<string> getDisplayName;

        public SourceType(string name, Func<string> getDisplayName)
        {
            Name = name;
            this.getDisplayName = getDisplayName;
        }

        public string Name { get; }

        public string DisplayName => getDisplayName();

        public string? HelpTopic { get; private set; }

        public string? Icon32Path { get; private set; }

        public Func<string>? GetDescription { get; private set; }

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string icon32Path)
        {
            Icon32Path = icon32Path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            GetDescription = getDescription;
            return this;
        }
    }

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);

        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader);

        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher);

        void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> createViewModel);
    }

    /// <summary>The activity search: the activities of a timeline over days (host day numbers), newest first.</summary>
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior);
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    using Finkit.ManicTime.Plugins.Activities;
    using Finkit.ManicTime.Plugins.Folders;
    using Finkit.ManicTime.Plugins.Timelines;

    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object? timestamp)
        {
            Activities = activities;
            Folders = folders;
            Timestamp = timestamp;
        }

        public Activity[] Activities { get; }

        public Folder[] Folders { get; }

        public object? Timestamp { get; }
    }

    /// <summary>The day view: loads the activities of timelines between two local times, answering on another thread.</summary>
    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Shared.ManicTimeGrammar
{
    /// <summary>How the search query treats a term without an operator.</summary>
    public enum DefaultNodeBehavior
    {
        Contains,
    }
}

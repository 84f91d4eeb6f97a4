using System;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

/// <summary>The add-timeline wizard: the Outlook calendar folders to show, and whether to group by category.</summary>
public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
    private readonly ITimelineFactory timelineFactory;
    private string? title;
    private bool useCategories = true;
    private OutlookCalendarModelItem[] calendarList = [];
    private Exception? error;

    public string? Title
    {
        get => title;
        set
        {
            if (title == value)
                return;

            title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    public bool UseCategories
    {
        get => useCategories;
        set
        {
            if (useCategories == value)
                return;

            useCategories = value;
            OnPropertyChanged(nameof(UseCategories));
        }
    }

    public OutlookCalendarModelItem[] CalendarList
    {
        get => calendarList;
        set
        {
            if (calendarList == value)
                return;

            calendarList = value;
            OnPropertyChanged(nameof(CalendarList));
        }
    }

    public Exception? Error
    {
        get => error;
        set
        {
            if (error == value)
                return;

            error = value;
            OnPropertyChanged(nameof(Error));
        }
    }

    public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory)
    {
        this.timelineFactory = timelineFactory;
        Name = Translation.Current[OutlookCalendarPlugin.TimelineTypeDisplayNameKey];
        Title = Name;
    }

    public override void OnViewLoaded(bool isReloaded)
    {
        base.OnViewLoaded(isReloaded);

        var editedTimeline = (OutlookCalendarTimeline?)State.EditedTimeline;
        if (editedTimeline != null)
        {
            Title = editedTimeline.DisplayName;
            UseCategories = editedTimeline.UseCategories;
        }

        try
        {
            CalendarList = OutlookCalendarImporter.GetAllCalendarFolders()
                .Select(folder => new OutlookCalendarModelItem
                {
                    OutlookCalendarFolder = folder,
                    IsChecked = editedTimeline?.OutlookCalendars.Any(c => c.OutlookCalendarId == folder.Id) == true,
                })
                .ToArray();
        }
        catch (Exception exception)
        {
            ApplicationLog.WriteError(exception);
            Error = exception;
        }
    }

    public override Task<bool> CanMoveToNextPage()
    {
        var checkedFolders = CalendarList.Where(c => c.IsChecked).Select(c => c.OutlookCalendarFolder).ToArray();
        if (checkedFolders.Length == 0)
        {
            Error = new ArgumentException(Translation.Current["OutlookCalendar.SelectCalendars"]);
            return Task.FromResult(false);
        }

        var timeline = (OutlookCalendarTimeline?)State.EditedTimeline;
        if (timeline == null)
        {
            timeline = (OutlookCalendarTimeline)timelineFactory.Create(OutlookCalendarPlugin.TimelineTypeName, OutlookCalendarPlugin.TimelineTypeName);
            timeline.SourceTypeName = OutlookCalendarPlugin.SourceTypeName;
            timeline.SourceAddress = "";
        }

        timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current[OutlookCalendarPlugin.TimelineTypeDisplayNameKey] : Title;
        timeline.UseCategories = UseCategories;
        timeline.OutlookCalendars = checkedFolders
            .Select(folder => new OutlookCalendar
            {
                Name = folder.Name,
                OutlookCalendarId = folder.Id,
                Color = RandomColorGenerator.GetRandomColor(folder.Name),
            })
            .ToList();

        if (State.EditedTimeline == null)
            State.AddTimeline(timeline);
        else
            State.UpdateTimeline(timeline);

        return Task.FromResult(true);
    }

    public override WizardModel<TimelineEditorWizardState>? GetNextPage() => null;

    public override bool IsLastPage => true;
}

namespace ClientPlugins.Timelines.ExchangeCalendar;

using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

public class ExchangeCalendarDayViewLoader : IDayViewLoader
{
  private readonly ITimelineEntityFactory timelineEntityFactory;

  private readonly Office365Credentials credentials;

  private readonly Office365CalendarService office365CalendarService;

  private readonly IPE ipe;

  private readonly GlobalAppSettings globalAppSettings;

  public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
  {
    this.timelineEntityFactory = timelineEntityFactory;
    this.credentials = credentials;
    this.ipe = iIpe;
    this.office365CalendarService = office365CalenderService;
    this.globalAppSettings = globalAppSettings;
  }

  public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
  {
    ThreadHelper.QueueUserWorkItem(delegate
    {
      DateTime dateTime = new DateTime(2000, 1, 1);
      DateTime date = fromLocalTime.Date.AddDays(-1.0);
      DateTime date2 = toLocalTime.Date;
      int startDate = (int)(date - dateTime).TotalDays;
      int endDate = (int)(date2 - dateTime).TotalDays;
      Dictionary<Timeline, DayViewLoadResult> dictionary = timelinesWithTimestamps.Keys.GroupBy((Timeline p) => p).Select((IGrouping<Timeline, Timeline> p) => p.FirstOrDefault()).ToDictionary((Timeline p) => p, (Timeline p) => (DayViewLoadResult)null);
      Dictionary<Timeline, DayViewLoadResult> obj = dictionary;
      foreach (Timeline timeline in timelinesWithTimestamps.Keys.GroupBy((Timeline p) => p).Select((IGrouping<Timeline, Timeline> p) => p.FirstOrDefault())
        .ToList())
      {
        if (timeline == null || timeline.State != TimelineState.Connected || !this.globalAppSettings.ActivityOptions.ShowActivitiesInTimeline)
        {
          continue;
        }

        try
        {
          Func<Group> createGroup = () => this.timelineEntityFactory.Create<Group>(timeline);
          Func<Activity> createActivity = () => this.timelineEntityFactory.Create<Activity>(timeline);
          this.credentials.SetGlobalCredentialsFromTimelineOptions((ExchangeCalendarTimeline)timeline);
          List<Activity> list = this.office365CalendarService.EnumerateAsync((ExchangeCalendarTimeline)timeline, startDate, endDate, createGroup, createActivity, this.globalAppSettings.ActivityOptions.IncludePrivateTitles, this.globalAppSettings.ActivityOptions.IncludeAllDayEvents, this.globalAppSettings.ActivityOptions.UseLocalTimeZone, default(CancellationToken)).GetAwaiter().GetResult();
          Activity[] value = ((list == null) ? null : list.ToArray());
          DayViewLoadResult value2 = new DayViewLoadResult(value, new Folder[0], null);
          obj[timeline] = value2;
        }
        catch (Exception ex)
        {
          onLoadComplete(null, new Exception("Error loading activities from " + timeline.DisplayName + ": " + ex.Message, ex));
          return;
        }
      }

      onLoadComplete(dictionary, null);
    });
  }
}

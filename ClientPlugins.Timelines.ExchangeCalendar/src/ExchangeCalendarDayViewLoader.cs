/*
 * Loads calendar activities for the Day View on a worker thread. BeginLoad turns the requested
 * local range into day numbers, fetches each distinct connected timeline through the calendar
 * service, and collects one result per timeline. The onLoadComplete callback is called once,
 * either with all the results or with only an exception after the first failure.
 */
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

  public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalendarService, IPE iIpe, GlobalAppSettings globalAppSettings)
  {
    this.timelineEntityFactory = timelineEntityFactory;
    this.credentials = credentials;
    this.ipe = iIpe;
    this.office365CalendarService = office365CalendarService;
    this.globalAppSettings = globalAppSettings;
  }

  public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
  {
    // The work runs off the calling thread, so BeginLoad does not wait for it, and onLoadComplete
    // is called from the worker thread.
    ThreadHelper.QueueUserWorkItem(delegate
    {
      // Day numbers count whole days from firstDay, and the start is moved back one day. For
      // example, a fromLocalTime five days after firstDay gives startDate 4, while endDate is the
      // day of toLocalTime itself.
      DateTime firstDay = new DateTime(2000, 1, 1);
      DateTime fromDate = fromLocalTime.Date.AddDays(-1.0);
      DateTime toDate = toLocalTime.Date;
      int startDate = (int)(fromDate - firstDay).TotalDays;
      int endDate = (int)(toDate - firstDay).TotalDays;
      // Every distinct timeline starts out mapped to null, so timelines skipped below still appear
      // in the results with a null entry.
      Dictionary<Timeline, DayViewLoadResult> results = timelinesWithTimestamps.Keys.GroupBy((Timeline p) => p).Select((IGrouping<Timeline, Timeline> p) => p.FirstOrDefault()).ToDictionary((Timeline p) => p, (Timeline p) => (DayViewLoadResult)null);
      foreach (Timeline timeline in timelinesWithTimestamps.Keys.GroupBy((Timeline p) => p).Select((IGrouping<Timeline, Timeline> p) => p.FirstOrDefault())
        .ToList())
      {
        // A null timeline, a timeline that is not connected, or the global setting that hides
        // activities leaves the entry null.
        if (timeline == null || timeline.State != TimelineState.Connected || !this.globalAppSettings.ActivityOptions.ShowActivitiesInTimeline)
        {
          continue;
        }

        try
        {
          Func<Group> createGroup = () => this.timelineEntityFactory.Create<Group>(timeline);
          Func<Activity> createActivity = () => this.timelineEntityFactory.Create<Activity>(timeline);
          this.credentials.SetGlobalCredentialsFromTimelineOptions((ExchangeCalendarTimeline)timeline);
          List<Activity> activities = this.office365CalendarService.EnumerateAsync((ExchangeCalendarTimeline)timeline, startDate, endDate, createGroup, createActivity, this.globalAppSettings.ActivityOptions.IncludePrivateTitles, this.globalAppSettings.ActivityOptions.IncludeAllDayEvents, this.globalAppSettings.ActivityOptions.UseLocalTimeZone, default(CancellationToken)).GetAwaiter().GetResult();
          // If the service returns a null activity list, the activity array is null; the folders
          // are always empty.
          results[timeline] = new DayViewLoadResult(activities?.ToArray(), new Folder[0], null);
        }
        catch (Exception ex)
        {
          // The first failing timeline ends the whole load. Results already gathered are dropped,
          // and the new exception keeps the original as its inner exception.
          onLoadComplete(null, new Exception("Error loading activities from " + timeline.DisplayName + ": " + ex.Message, ex));
          return;
        }
      }

      onLoadComplete(results, null);
    });
  }
}

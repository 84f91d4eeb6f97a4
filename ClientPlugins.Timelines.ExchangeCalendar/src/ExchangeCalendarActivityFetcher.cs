/*
 * Fetches a timeline's calendar activities for a day range and returns them ordered by end time.
 * Enumerate hands off to a lazy iterator, which sets the shared credentials from the timeline's
 * options, then calls the calendar service synchronously with the global activity options and
 * sorts the result.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar;

using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

public class ExchangeCalendarActivityFetcher : IActivityFetcher
{
  private readonly ITimelineEntityFactory timelineEntityFactory;

  private readonly Office365Credentials credentials;

  private readonly Office365CalendarService office365CalendarService;

  private readonly IPE ipe;

  private readonly GlobalAppSettings globalAppSettings;

  public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalendarService, IPE iIpe, GlobalAppSettings globalAppSettings)
  {
    this.timelineEntityFactory = timelineEntityFactory;
    this.credentials = credentials;
    this.ipe = iIpe;
    this.office365CalendarService = office365CalendarService;
    this.globalAppSettings = globalAppSettings;
  }

  public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
  {
    // The query and defaultNodeBehavior arguments are ignored. Because EnumerateIterator is an
    // iterator, no credentials are set and no service call is made until the caller starts
    // enumerating.
    return this.EnumerateIterator(timeline, startDate, endDate);
  }

  private IEnumerable<Activity> EnumerateIterator(Timeline timeline, int startDate, int endDate)
  {
    // Both factories build entities for this timeline through the timeline entity factory.
    Func<Group> createGroup = () => this.timelineEntityFactory.Create<Group>(timeline);
    Func<Activity> createActivity = () => this.timelineEntityFactory.Create<Activity>(timeline);
    this.credentials.SetGlobalCredentialsFromTimelineOptions((ExchangeCalendarTimeline)timeline);
    // This blocks on the async call. GetAwaiter().GetResult() rethrows the original exception
    // rather than an AggregateException, and the cast throws if the timeline is not an
    // ExchangeCalendarTimeline.
    List<Activity> activities = this.office365CalendarService.EnumerateAsync((ExchangeCalendarTimeline)timeline, startDate, endDate, createGroup, createActivity, this.globalAppSettings.ActivityOptions.IncludePrivateTitles, this.globalAppSettings.ActivityOptions.IncludeAllDayEvents, this.globalAppSettings.ActivityOptions.UseLocalTimeZone, default(CancellationToken)).GetAwaiter().GetResult();
    if (activities == null || activities.Count < 0)
    {
      yield break;
    }

    // The sort is by EndTime ascending and is stable, so activities that end at the same time keep
    // the order the service returned them in.
    foreach (Activity boundActivity in from a in activities
                                       orderby a.EndTime
                                       select a)
    {
      yield return boundActivity;
    }
  }
}

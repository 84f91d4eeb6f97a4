/*
 * Loads Google Calendar events for the day view in a queued work item and reports the results
 * through a callback. Each timeline is fetched and reported on its own, so the callback can run
 * once per timeline rather than once overall. A timeline that fails is reported with a null result
 * and its exception, while the others still load.
 */
namespace ClientPlugins.Timelines.GoogleCalendar;

using System;
using System.Linq;
using System.Collections.Generic;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

public class GoogleCalendarDayViewLoader : IDayViewLoader
{
    private readonly ITimelineEntityFactory timelineEntityFactory;
    private readonly GoogleCalendarImporter googleCalendarImporter;

    public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
    {
        this.timelineEntityFactory = timelineEntityFactory;
        this.googleCalendarImporter = googleCalendarImporter;
    }
    
    public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
    {
        // BeginLoad does not wait for this work, and every onLoadComplete call is made from inside
        // it.
        ThreadHelper.QueueUserWorkItem(() =>
        {
            try
            {
                foreach (Timeline timeline in timelinesWithTimestamps.Keys)
                {
                    try
                    {
                        // A one-entry dictionary per timeline lets results arrive one by one. If
                        // the callback itself throws here, the catch below calls it again for the
                        // same timeline with a null result.
                        onLoadComplete.Invoke(new[] { timeline }.ToDictionary(a => a, a =>
                        {
                            // The requested range is passed through unshifted. Any key that is not
                            // a GoogleCalendarTimeline makes the cast throw, and the catch below
                            // reports it.
                            var activities = this.googleCalendarImporter.GetEvents(((GoogleCalendarTimeline) a).TimelineKey, () => this.timelineEntityFactory.Create<Group>(timeline), () => this.timelineEntityFactory.Create<Activity>(timeline), ((GoogleCalendarTimeline) a).CalendarsToShow, fromLocalTime, toLocalTime);
                                       
                            return new DayViewLoadResult(activities, new Folder[0], null);
                        }), null);
                    }
                    catch (Exception exception)
                    {
                        // Reporting the failure and moving on keeps one bad timeline from stopping
                        // the rest.
                        onLoadComplete.Invoke(new[] { timeline }.ToDictionary(a => a, a => null as DayViewLoadResult), exception);
                    }
                }
            }
            catch (Exception exception)
            {
                // Reached only when something outside the per-timeline catch fails, such as the
                // callback throwing inside that catch. Every timeline, including those already
                // reported, then gets a null result.
                onLoadComplete.Invoke(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => null as DayViewLoadResult), exception);
            }
        });
    }
}

/*
 * Turns Google Calendar events into a stream of activities for a timeline by walking the requested
 * range one day at a time, from the last date back to the first. Each day's bounds come from the
 * day-start shift setting. The importer fetches that day's events, which are yielded newest end
 * time first, so the whole stream runs from newest to oldest.
 */
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar;

using System;
using System.Collections.Generic;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;

public class GoogleCalendarActivityFetcher : IActivityFetcher
{
    private readonly ITimelineEntityFactory timelineEntityFactory;
    private readonly GoogleCalendarImporter googleCalendarImporter;
    private readonly GlobalAppSettings globalAppSettings;

    public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter, GlobalAppSettings globalAppSettings)
    {
        this.timelineEntityFactory = timelineEntityFactory;
        this.googleCalendarImporter = googleCalendarImporter;
        this.globalAppSettings = globalAppSettings;
    }

    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
        DefaultNodeBehavior defaultNodeBehavior)
    {
        // Because the method is a lazy iterator, the shift is read once, when the caller first
        // advances it, and that one value is used for every day.
        var dayStartShift = this.globalAppSettings.GetSnapshot(null, false).GetDayStartShift();
        // Counting down keeps the output in descending time order. For example, startDate 10 and
        // endDate 12 fetch days 12, 11 and then 10; if startDate exceeds endDate, the sequence is
        // empty.
        for (int dayStartShiftedDate = endDate; dayStartShiftedDate >= startDate; --dayStartShiftedDate)
        {
            // The timeline must be a GoogleCalendarTimeline or the cast throws. The factory
            // lambdas let the importer create groups and activities bound to this timeline.
            var activities = googleCalendarImporter.GetEvents(((GoogleCalendarTimeline) timeline).TimelineKey,
                () => this.timelineEntityFactory.Create<Group>(timeline), () => this.timelineEntityFactory.Create<Activity>(timeline),
                ((GoogleCalendarTimeline) timeline).CalendarsToShow,
                WindowsDayStartShiftHelper.AsStartDateTime(dayStartShiftedDate, dayStartShift),
                WindowsDayStartShiftHelper.AsEndDateTime(dayStartShiftedDate, dayStartShift));

            // Sorting by EndTime within each day, combined with the reversed day loop, gives
            // newest-first output.
            foreach (var activity in activities.OrderByDescending(a => a.EndTime))
                yield return activity;
        }
    }
}

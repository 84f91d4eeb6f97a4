/*
 * Lists a calendar timeline's activities one day at a time, newest day first, by asking
 * OutlookCalendarImporter for each day's events within that day's shifted start and end times.
 * Each day's events are sorted by end time, newest first, before being yielded. Because Enumerate
 * is an iterator, no work starts until the caller begins enumerating, and later days are only
 * fetched if the caller keeps reading.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(
            Timeline timeline,
            int startDate,
            int endDate,
            string query,
            DefaultNodeBehavior defaultNodeBehavior)
        {
            // Read once per enumeration, so every day in the range uses the same day start shift.
            var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();
            int currentStartDate = endDate;

            // Both ends are inclusive: startDate 5 and endDate 7 yield days 7, 6 and 5. If
            // startDate is greater than endDate, nothing is yielded.
            while (currentStartDate >= startDate)
            {
                // The cast throws if the timeline is not an OutlookCalendarTimeline.
                var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

                var activities = OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars, outlookCalendarTimeline.UseCategories, () => timelineEntityFactory.Create<Group>(outlookCalendarTimeline), () => timelineEntityFactory.Create<Activity>(outlookCalendarTimeline), currentStartDate.AsStartDateTime(dayStartShift), currentStartDate.AsEndDateTime(dayStartShift), dayStartShift);

                // Sorting only applies within one day.
                foreach (var current in activities.OrderByDescending(a => a.EndTime))
                {
                    yield return current;
                }

                currentStartDate--;
            }
        }
    }
}

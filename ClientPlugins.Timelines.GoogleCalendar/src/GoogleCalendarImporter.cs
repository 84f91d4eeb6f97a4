/*
 * Turns Google Calendar event groups into timeline activities for a requested time range.
 * GetEvents fetches the groups from GoogleCalendarService, waits for the result, and flattens
 * every group's activities into one array. GetActivitiesFromGroup builds one group object per
 * calendar group and shares it across all of that group's activities. It keeps only timed events
 * that overlap the range, and clips each event's start and end to the range.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    using Finkit.ManicTime.Shared.AppSettings;

    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService _googleCalendarService;
        private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarImporter(
            GoogleCalendarService googleCalendarService,
            GlobalAppSettings globalAppSettings)
        {
            _googleCalendarService = googleCalendarService;
            _globalAppSettings = globalAppSettings;
        }

        public Activity[] GetEvents(
            string timelineKey,
            Func<Group> createGroup,
            Func<Activity> createActivity,
            string[] calendarIds,
            DateTime from,
            DateTime to)
        {
            // Result blocks the caller until the service's task finishes, so this method runs
            // synchronously even though the fetch is asynchronous.
            return _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
                .SelectMany(eventGroup => GetActivitiesFromGroup(eventGroup, from, to, createGroup, createActivity))
                .ToArray();
        }

        private IEnumerable<Activity> GetActivitiesFromGroup(
            global::ManicTime.GoogleCalendar.CalendarEventGroup group,
            DateTime from,
            DateTime to,
            Func<Group> createGroup,
            Func<Activity> createActivity)
        {
            // A new group is created on every call, and each activity from this calendar group
            // references that same instance.
            var g = createGroup();
            g.SourceId = group.Id;
            g.DisplayKey = g.DisplayName = group.Title;
            g.Color = group.Color;

            // The day-start shift is read once per group and reused in the filter for every event.
            var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();

            // This overlap test uses strict comparisons, so an event ending exactly at the shifted
            // start of the range, or starting exactly at its shifted end, is dropped. All-day
            // events are skipped.
            return group
                    .CalendarEvents
                    .Where(ce => !ce.IsAllDay &&
                                 ce.StartTime.DateTime.FromUnshiftedDateTime() < to.AsStartDate(dayStartShift) &&
                                 ce.EndTime.DateTime.FromUnshiftedDateTime() > from.AsStartDate(dayStartShift)).Select(ce =>
                    {
                        var activity = createActivity();

                        // Prefixing the group id keeps activity ids distinct when two calendars
                        // contain the same event id.
                        activity.SourceId = $"{g.SourceId}_{ce.Id}";
                        activity.DisplayName = ce.Summary +
                                               (!string.IsNullOrEmpty(ce.Location) ? $" ({ce.Location})" : "");
                        activity.TooltipDescription =
                            Finkit.ManicTime.Shared.Reporting.ActivityReport.ActivityReportActivityDisplayExtensions.GetPluginTooltipDescription(
                                activity.DisplayName,
                                ce.Description);

                        activity.DetailsDescription =
                            Finkit.ManicTime.Shared.Reporting.ActivityReport.ActivityReportActivityDisplayExtensions.GetPluginDetailsDescription(
                                activity.DisplayName,
                                ce.Description);

                        activity.Group = g;

                        if (ce.IsAllDay)
                        {
                            activity.StartTime = from;
                            activity.EndTime = to;
                            activity.IsActive = false;
                        }
                        else
                        {
                            // The event is clipped to the requested range using its unshifted
                            // times. For example, with a range of 08:00–12:00, an event from 07:00
                            // to 09:00 becomes 08:00–09:00.
                            activity.StartTime = from > ce.StartTime.DateTime ? from : ce.StartTime.DateTime;
                            activity.EndTime = to < ce.EndTime.DateTime ? to : ce.EndTime.DateTime;
                        }

                        return activity;
                    });
        }
    }
}

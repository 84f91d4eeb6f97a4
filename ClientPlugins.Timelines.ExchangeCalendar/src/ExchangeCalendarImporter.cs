/*
 * Turns Exchange or Office 365 calendar entries into activities for a requested time range. The
 * public GetEvents picks a source from the timeline: a stored username and encrypted password go
 * through the legacy ExchangeCalendarService, and otherwise an access token goes through
 * Office365CalendarService. Both paths fetch one extra day on each side and hand the items to an
 * overload. That overload builds the groups and one activity per item. Timed items are limited to
 * the range, and all-day items stretch over the whole range but are kept only when they start on
 * the shifted range start.
 */
using ManicTime.Office365Calendar.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Office365Calendar;
using Exchange365WS;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using Finkit.ManicTime.Shared.TimeProviders;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarImporter
    {
        public static Activity[] GetEvents(
            ExchangeCalendarTimeline timeline,
            Func<Group> getNewGroup,
            Func<Activity> getNewActivity,
            DateTime from,
            DateTime to,
            Office365CalendarService office365CalendarService,
            Func<string, string> decryptPassword,
            TimeSpan dayStartShift)
        {
            // Credentials win over a token: when both a username and an encrypted password are
            // stored, the legacy path is used. When only the password is stored, control falls
            // through to the token check.
            if (timeline.Properties.TryGetValue("EncryptedPassword", out var encryptedPassword))
            {
                if (timeline.Properties.TryGetValue("Username", out var username))
                {
                    // The window is widened by a day on each side so that items overlapping the
                    // range edges are still returned; the GetEvents overloads below decide which
                    // to keep and how to limit them.
                    var calendarItems = ExchangeCalendarService
                        .GetCalendarItems(
                            (string) username,
                            decryptPassword((string) encryptedPassword),
                            from.AddDays(-1),
                            to.AddDays(1)
                        );

                    return GetEvents(getNewActivity,
                            getNewGroup,
                            calendarItems.ToArray(),
                            from,
                            to,
                            dayStartShift
                        );
                }
            }

            if (timeline.AccessToken != null)
            {
                // The calendar request and the time zone request are both issued before either
                // result is read, and reading Result waits for each of them synchronously on this
                // thread.
                var calendarsWithItemsTask = office365CalendarService
                    .GetSelectedCalendarsWithItems(from.AddDays(-1), to.AddDays(1), timeline).ToArrayAsync();

                var timezoneSetting = office365CalendarService.GetTimezoneSetting(timeline);

                // When the timeline has no selected calendars, addPrefixToGroupName is true, so
                // every calendar's items are grouped under the same fixed name instead of their
                // own calendar name.
                return GetEvents(getNewActivity,
                    getNewGroup,
                    calendarsWithItemsTask.Result,
                    from,
                    to,
                    dayStartShift,
                    timezoneSetting.Result,
                    EnumerableHelper.IsNullOrEmpty(timeline.SelectedCalendars)
                );
            }

            // Reached when neither a complete username and password pair nor an access token is
            // stored on the timeline.
            throw new Exception("Username or authentication token is required");
        }

        /// <summary>
        /// Item times are converted with the mailbox time zone, and activities come out in calendar
        /// order, then item order. Each calendar creates its own Group object, which is shared by
        /// all of that calendar's activities. With addPrefixToGroupName set, these groups all get
        /// the same fixed name, key and grey color.
        /// </summary>
        internal static Activity[] GetEvents(
            Func<Activity> getNewActivity,
            Func<Group> createGroup,
            CalendarWithItems[] calendarsWithItems,
            DateTime from,
            DateTime to,
            TimeSpan dayStartShift,
            Office365TimeZone timeZone,
            bool addPrefixToGroupName
        )
        {
            // FindSystemTimeZoneById throws when the mailbox's zone ID is not known on this
            // machine, which aborts the whole import.
            var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZone.TimeZone);

            var activities = new List<Activity>();
            foreach (var calendarWithItems in calendarsWithItems)
            {
                var group = addPrefixToGroupName
                    ? createGroup()
                        .WithFirstCalendarObject()
                    : createGroup()
                        .WithCalendarObject(calendarWithItems.CalendarData.Name, calendarWithItems.CalendarData.Color);
                foreach (var calendarItem in calendarWithItems.Items)
                {
                    // all-day event does not start on the imported day
                    if (calendarItem.IsAllDay &&
                        from.GetShiftedTime(dayStartShift) != calendarItem.Start.DateTime)
                        continue;

                    // GetTimes is given the mailbox time zone and the range with the day-start
                    // shift applied. Its result is not read for all-day items, which take the
                    // unshifted from and to below.
                    var times = CalendarItemService.GetTimes(calendarItem,
                        timeZoneInfo,
                        from.GetShiftedTime(dayStartShift),
                        to.GetShiftedTime(dayStartShift));
                    
                    if ((!calendarItem.IsAllDay && times == null)) // skips events where no start time is found.
                        continue;

                    var activity = getNewActivity();
                    activity.SourceId = calendarItem.Id;
                    // For example, subject Standup, location Room 2 and categories A and B give
                    // "Standup [Room 2] <A, B>". An empty location or an empty category list adds
                    // nothing.
                    activity.DisplayName = calendarItem.Subject
                                           + (string.IsNullOrEmpty(calendarItem.Location?.DisplayName)
                                               ? ""
                                               : " [" + calendarItem.Location.DisplayName + "]")
                                           + (calendarItem.Categories != null && calendarItem.Categories.Count > 0
                                               ? " <" + string.Join(", ", calendarItem.Categories) +
                                                 ">"
                                               : "");
                    
                    if (!calendarItem.IsAllDay)
                    {
                        activity.StartTime = times.StartTime;
                        activity.EndTime = times.EndTime;
                    }
                    else
                    {
                        // All-day items cover the whole requested range using the unshifted from
                        // and to, and they are marked inactive.
                        activity.StartTime = from;
                        activity.EndTime = to;
                        activity.IsActive = false;
                    }
                    
                    // The bare subject is passed alongside the decorated display name when the
                    // details and tooltip texts are built.
                    var plainSubject = calendarItem.Subject;
                    activity.Group = group;
                    activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(plainSubject);
                    activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(plainSubject);

                    activities.Add(activity);
                }
            }

            return activities.ToArray();
        }

        /// <summary>
        /// Used when no calendars are selected. Every group built this way gets the same name, key
        /// and SourceId.
        /// </summary>
        static Group WithFirstCalendarObject(this Group group)
        {
            group.DisplayName = "Office365 Calendar Plus";
            group.DisplayKey = group.DisplayName;
            group.Color = ColorHelper.RgbValuesToColor(125, 125, 125);
            group.SourceId = "Office365 Calendar Plus";
            return group;
        }

        static Group WithCalendarObject(this Group group,
            string calendarName,
            string calendarColor)
        {
            group.DisplayName = calendarName;
            group.DisplayKey = group.DisplayName;
            // A calendar without a color falls back to the same grey (125, 125, 125) used by the
            // fixed groups. Otherwise the stored color string is converted by ColorHelper.ToRgb.
            group.Color = !calendarColor.IsNullOrEmpty()
                ? ColorHelper.ToRgb(calendarColor)
                : ColorHelper.RgbValuesToColor(125, 125, 125);
            group.SourceId = calendarName;

            return group;
        }


        /// <summary>
        /// Legacy path: all items go into one grey group named Office365 Calendar, which is created
        /// once and shared by every activity. Item times are converted with ToClockLocalTime
        /// instead of a mailbox time zone.
        /// </summary>
        static Activity[] GetEvents(Func<Activity> getNewActivity,
            Func<Group> getNewGroup,
            CalendarItemType[] calendarItems,
            DateTime from,
            DateTime to,
            TimeSpan dayStartShift)
        {
            var group = getNewGroup();
            group.DisplayName = "Office365 Calendar";
            group.DisplayKey = group.DisplayName;
            group.Color = ColorHelper.RgbValuesToColor(125, 125, 125);
            group.SourceId = "Office365 Calendar";
            
            var activities = new List<Activity>();
            foreach (var calendarItem in calendarItems)
            {
                // As in the Office 365 path, an all-day item is kept only when its start equals
                // the shifted range start.
                if (calendarItem.IsAllDayEvent &&
                    from.GetShiftedTime(dayStartShift) != calendarItem.Start.ToClockLocalTime())
                    continue;

                var activity = getNewActivity();
                activity.SourceId = calendarItem.ItemId.Id;
                activity.DisplayName = calendarItem.Subject
                                       + (string.IsNullOrEmpty(calendarItem.Location)
                                           ? ""
                                           : " [" + calendarItem.Location + "]")
                                       + (calendarItem.Categories == null || calendarItem.Categories.Length == 0
                                           ? ""
                                           : " <" + string.Join(", ", calendarItem.Categories) + ">");

                var plainSubject = calendarItem.Subject;
                activity.Group = group;
                activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(plainSubject);
                activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(plainSubject);

                if (calendarItem.IsAllDayEvent)
                {
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }
                else
                {
                    // Timed items are limited to the range. For example, an item from 07:30 to
                    // 09:00, with from at 08:00 and to at 23:00, becomes 08:00 to 09:00. Unlike
                    // the Office 365 path, no timed item is skipped here.
                    activity.StartTime = from > calendarItem.Start.ToClockLocalTime()
                        ? from
                        : calendarItem.Start.ToClockLocalTime();
                    activity.EndTime = to < calendarItem.End.ToClockLocalTime() ? to : calendarItem.End.ToClockLocalTime();
                }

                activities.Add(activity);
            }

            return activities.ToArray();
        }
        
    }
}

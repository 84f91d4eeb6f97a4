/*
 * Reads Office 365 calendars and their events for Exchange calendar timelines and turns them into
 * activities. Every public data call first runs EnsureAuthenticated, which renews the tokens in
 * the shared credentials when they are within a minute of expiry and, if a timeline is given,
 * copies them onto that timeline and saves it. Only after that is dataAccessApi called with the
 * current access token. GetSelectedCalendarsWithItems picks the calendars and fetches their items,
 * and EnumerateAsync filters those items and hands them, one host day at a time, to
 * ExchangeCalendarImporter.
 */
using Finkit.ManicTime.Client.Main.Logic;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.TimeProviders;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365CalendarService
{
    private readonly Office365Authentication authentication;
    /// <summary>
    /// Supplies the access token for every data call and is the source that SaveTokens copies onto
    /// a timeline after authentication.
    /// </summary>
    private readonly Office365Credentials globCredentials;
    private readonly TimelinesMessageClient timelinesMessageClient;
    private readonly DataAccessApi dataAccessApi;
    private readonly TimeProvider timeProvider;
    private readonly GlobalAppSettings globalAppSettings;

    public Office365CalendarService(Office365Credentials globCredentials, Office365Authentication authentication, TimelinesMessageClient timelinesMessageClient,
        DataAccessApi dataAccessApi, TimeProvider timeProvider, GlobalAppSettings globalAppSettings)
    {
        this.globalAppSettings = globalAppSettings;
        this.globCredentials = globCredentials;
        this.authentication = authentication;
        this.timelinesMessageClient = timelinesMessageClient;
        this.dataAccessApi = dataAccessApi;
        this.timeProvider = timeProvider;
    }

    /// <summary>
    /// Yields one CalendarWithItems per selected calendar, each with all of its items read into an
    /// array first. With no timeline or an empty selection, only calendars flagged IsDefault are
    /// used; selected ids that match no returned calendar are skipped.
    /// </summary>
    public async IAsyncEnumerable<CalendarWithItems> GetSelectedCalendarsWithItems(
        DateTime from, DateTime to, ExchangeCalendarTimeline? timeline = null
    )
    {
        await EnsureAuthenticated(timeline).ConfigureAwait(false);

        var filter = new SelectedCalendarFilter(this);
        var allCalendars = await dataAccessApi.GetCalendars(globCredentials.AccessToken).ConfigureAwait(false);
        filter.SelectedCalendarIds = timeline?.SelectedCalendars;
        var selectedCalendars =
            filter.SelectedCalendarIds.IsNullOrEmpty()
                ? allCalendars
                    .Where(s => s.IsDefault)
                    .ToList()
                : allCalendars
                    .Where(s => filter.SelectedCalendarIds.Contains(s.Id))
                    .ToList();
        foreach (var calendar in selectedCalendars)
        {
            // The items are collected without a cancellation token, so a read that has begun
            // finishes before the next calendar starts.
            yield return new CalendarWithItems(calendar, await filter.StreamItems(calendar.Id, from, to).ToArrayAsync());
        }
    }

    /// <summary>
    /// The activities of the timeline's calendars over the host days from <paramref name="startDate"/> to
    /// <paramref name="endDate"/>, a day at a time, as the importer maps them; private events without their titles
    /// unless <paramref name="includePrivateTitles"/>, all-day events only if <paramref name="includeAllDayEvents"/>,
    /// in this computer's time zone if <paramref name="useLocalTimeZone"/>, else in the calendars'.
    /// </summary>
    public async Task<List<Activity>> EnumerateAsync(ExchangeCalendarTimeline timeline, int startDate, int endDate,
        Func<Group> createGroup, Func<Activity> createActivity, bool includePrivateTitles, bool includeAllDayEvents,
        bool useLocalTimeZone, CancellationToken cancellationToken)
    {
        var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();
        // The fetch window reaches one day before the first host day and one day after the last.
        // For a single day d, items come from the shifted start of d-1 to the shifted end of d+1,
        // so events that cross the range's edges are still fetched.
        var calendarsWithItems = await GetSelectedCalendarsWithItems(
                startDate.AsStartDateTime(dayStartShift).AddDays(-1), endDate.AsEndDateTime(dayStartShift).AddDays(1), timeline)
            .Select(calendar => calendar with
            {
                Items = calendar.Items
                    .Where(item => includeAllDayEvents || !item.IsAllDay)
                    .Select(item => includePrivateTitles || item.Sensitivity != "private"
                        ? item
                        : item with { Subject = Translation.Current[TranslationKeys.PrivateEvent], Location = null, Categories = null })
                    .ToArray(),
            })
            .ToArrayAsync(cancellationToken).ConfigureAwait(false);
        // A local zone is built from this computer's zone id; otherwise the zone comes from the
        // mailbox setting, which may authenticate again.
        var timeZone = useLocalTimeZone
            ? new Office365TimeZone { TimeZone = TimeZoneInfo.Local.Id }
            : await GetTimezoneSetting(timeline).ConfigureAwait(false);

        var activities = new List<Activity>();
        // Both ends are inclusive, so startDate 5 and endDate 7 give three importer calls, and
        // startDate greater than endDate returns an empty list. The last argument tells the
        // importer whether the default-calendar fallback was used.
        for (var day = startDate; day <= endDate; day++)
        {
            activities.AddRange(ExchangeCalendarImporter.GetEvents(createActivity, createGroup, calendarsWithItems,
                day.AsStartDateTime(dayStartShift), day.AsEndDateTime(dayStartShift), dayStartShift, timeZone,
                timeline.SelectedCalendars.IsNullOrEmpty()));
        }

        return activities;
    }

    public async Task<Office365CalendarData[]> GetCalendars(ExchangeCalendarTimeline? timeline = null)
    {
        await EnsureAuthenticated(timeline).ConfigureAwait(false);

        return await dataAccessApi.GetCalendars(globCredentials.AccessToken).ConfigureAwait(false);
    }

    public async Task<Office365CalendarViewModelItem[]> GetCalendarViewModelItems()
    {
        var calendars = await GetCalendars().ConfigureAwait(false);

        // Every item starts unchecked; a calendar with no color gets the default Office 365
        // calendar color.
        return calendars.Select(item => new Office365CalendarViewModelItem
        {
            Id = item.Id,
            Name = item.Name,
            IsChecked = false,
            CalendarColor = ClientColorHelper.FromArgb(item.Color.IsNullOrEmpty()
                ? Office365DefaultCalendarColor.Get()
                : ColorHelper.ToArgb(item.Color)),
        }).ToArray();
    }


    public async Task<Office365TimeZone> GetTimezoneSetting(ExchangeCalendarTimeline? timeline = null)
    {
        await EnsureAuthenticated(timeline).ConfigureAwait(false);

        return await dataAccessApi.GetCalendarTimeZoneSetting(globCredentials.AccessToken).ConfigureAwait(false);
    }

    private async Task EnsureAuthenticated(ExchangeCalendarTimeline? timeline, CancellationToken cancellation = default)
    {
        // Renews one minute early. If ValidUntilUtc is 10:00:00, a check at 09:59:30 renews,
        // because 09:59:00 is earlier than the current time, while a check at 09:58:59 does not.
        if (globCredentials.ValidUntilUtc.Subtract(TimeSpan.FromMinutes(1)) < timeProvider.GetUtcDateTimeNow(DateTimeKind.Utc))
        {
            // Without a cached token it authenticates interactively, and with one it asks for a
            // silent refresh.
            if (globCredentials.SerializedTokenCache == null)
                await authentication.AuthenticateAsync(cancellation).ConfigureAwait(false);
            else
                await authentication.RefreshTokenSilentlyAsync(false, cancellation).ConfigureAwait(false);

            // Without a timeline, only the shared credentials hold the renewed tokens.
            if (timeline != null)
                SaveTokens(timeline);
        }
    }

    private void SaveTokens(ExchangeCalendarTimeline timeline)
    {
        timeline.AccessToken = globCredentials.AccessToken;
        timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(globCredentials.ValidUntilUtc);
        // Each byte of the token cache is stored as an int in the timeline.
        timeline.SerializedTokenCache = globCredentials.SerializedTokenCache.Select(b => (int)b).ToArray();
        timeline.SerializedTokenCacheFormat = globCredentials.SerializedTokenCacheFormat;
        // Waits for the save to finish, without cancellation, and keeps the timestamp the save
        // returns.
        timeline.Timestamp = timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result.Timestamp;
    }

    /// <summary>
    /// Holds the selected calendar ids and reads items through its owner's data API and access
    /// token.
    /// </summary>
    private class SelectedCalendarFilter
    {
        public string[]? SelectedCalendarIds;

        public SelectedCalendarFilter(Office365CalendarService owner)
        {
            Owner = owner;
        }

        private Office365CalendarService Owner { get; }

        public async IAsyncEnumerable<CalendarItem> StreamItems(
            string calendarId, DateTime from, DateTime to
        )
        {
            // Passes items on one by one as the API yields them, using the token that is current
            // when streaming starts.
            await foreach (var item in Owner.dataAccessApi.GetCalendarItemsForCalendar(Owner.globCredentials.AccessToken, calendarId, from, to).ConfigureAwait(false))
            {
                yield return item;
            }
        }
    }
}

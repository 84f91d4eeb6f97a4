using System.Globalization;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;

namespace ManicTime.GoogleCalendar;

/// <summary>The Google Calendar requests of the plug-in.</summary>
public static class GoogleApiService
{
    public static Task<CalendarList> GetCalendarListAsync(CalendarService service) => service.CalendarList.List().ExecuteAsync();

    /// <summary>The colours that calendars may take, by colour id.</summary>
    public static async Task<IDictionary<string, ColorDefinition>> GetColorsAsync(CalendarService service) =>
        (await service.Colors.Get().ExecuteAsync().ConfigureAwait(false)).Calendar;

    /// <summary>The events of each calendar that overlap the range, in the calendar's title and colour.</summary>
    public static async Task<CalendarEventGroup[]> GetCalendarEventsAsync(CalendarService service, DateTime from, DateTime to,
        string[] calendarIds, IDictionary<string, ColorDefinition> colors)
    {
        var calendars = (await GetCalendarListAsync(service).ConfigureAwait(false)).Items.ToDictionary(c => c.Id);
        var groups = new List<CalendarEventGroup>();
        foreach (var calendarId in calendarIds)
        {
            var events = new List<CalendarEvent>();
            string? pageToken = null;
            do
            {
                var request = service.Events.List(calendarId);
                request.TimeMin = new DateTimeOffset(from).ToString("o");
                request.TimeMax = new DateTimeOffset(to).ToString("o");
                request.SingleEvents = true;
                request.PageToken = pageToken;
                var page = await request.ExecuteAsync().ConfigureAwait(false);
                events.AddRange(page.Items.Select(ReadEvent));
                pageToken = page.NextPageToken;
            }
            while (pageToken != null);

            var calendar = calendars.GetValueOrDefault(calendarId);
            var color = calendar?.BackgroundColor
                ?? (calendar?.ColorId != null && colors.TryGetValue(calendar.ColorId, out var definition) ? definition.Background : null);
            groups.Add(new CalendarEventGroup
            {
                Id = calendarId,
                Title = calendar?.Summary ?? calendarId,
                Color = color != null ? ColorHelper.ToRgb(color) : 0,
                CalendarEvents = events.ToArray(),
            });
        }

        return groups.ToArray();
    }

    private static CalendarEvent ReadEvent(Event item) => new()
    {
        Id = item.Id,
        Summary = item.Summary,
        Location = item.Location,
        Description = item.Description,
        IsAllDay = item.Start.DateTime == null,
        StartTime = ReadTime(item.Start),
        EndTime = ReadTime(item.End),
    };

    /// <summary>The time in local time; an all-day event's date at local midnight.</summary>
    private static DateTimeOffset ReadTime(EventDateTime time) =>
        time.DateTime?.ToLocalTime() ?? new DateTimeOffset(DateTime.ParseExact(time.Date!, "yyyy-MM-dd", CultureInfo.InvariantCulture));
}

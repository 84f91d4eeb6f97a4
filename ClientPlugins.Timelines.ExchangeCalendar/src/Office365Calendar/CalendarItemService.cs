using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar;

public record CalendarItemTimes(DateTime StartTime, DateTime EndTime);

public static class CalendarItemService
{
    /// <summary>
    /// The times of the event in the time zone, cut to the range; null where the event doesn't overlap it.
    /// </summary>
    public static CalendarItemTimes? GetTimes(CalendarItem calendarItem, TimeZoneInfo timeZone, DateTime from, DateTime to)
    {
        var start = InTimeZone(calendarItem.Start, timeZone);
        var end = InTimeZone(calendarItem.End, timeZone);
        if (start >= to || end <= from)
            return null;

        return new CalendarItemTimes(start < from ? from : start, end > to ? to : end);
    }

    private static DateTime InTimeZone(DateTimeTimeZone time, TimeZoneInfo timeZone) =>
        TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time.DateTime, DateTimeKind.Unspecified), TimeZoneInfo.FindSystemTimeZoneById(time.TimeZone), timeZone);
}

/// <summary>The colour of calendars that have none of their own.</summary>
public static class Office365DefaultCalendarColor
{
    /// <summary>ARGB.</summary>
    public static int Get() => unchecked((int)0xFF0078D4);
}

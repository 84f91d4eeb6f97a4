/*
 * Tests the Microsoft Graph calendar timeline through the host run, which prints a day view and
 * then an activity search. Also tests the time conversion that places an item in a zone and cuts
 * it to a range.
 */
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;

namespace Tests;

public class ExchangeCalendarTests
{
    private static readonly string Timeline = HostRun.Data("exchange.json");

    [Fact]
    public void DayViewAndSearchShowTheSelectedCalendarWithTheTimelinesToken()
    {
        // An all-day event prints as 00:00 - 00:00. A private event shows the
        // ExchangeCalendar.PrivateEvent text in place of its title unless private titles are
        // turned on.
        string[] day =
        [
            "2026-12-01 00:00 - 00:00 | Calendar | Offsite",
            "2026-12-01 10:00 - 11:00 | Calendar | Review [Room 2] <Blue, Red>",
            "2026-12-01 14:00 - 15:00 | Calendar | ExchangeCalendar.PrivateEvent",
        ];

        Assert.Equal(["day view:", .. day, "activity search:", .. day], HostRun.Timeline(Timeline));
    }

    [Fact]
    public void OptionsDropAllDayEventsAndShowPrivateTitles()
    {
        var output = HostRun.Timeline(Timeline, settings =>
        {
            settings.ActivityOptions.IncludeAllDayEvents = false;
            settings.ActivityOptions.IncludePrivateTitles = true;
        });

        Assert.DoesNotContain(output, line => line.Contains("Offsite"));
        Assert.Contains("2026-12-01 14:00 - 15:00 | Calendar | Doctor [Clinic]", output);
    }

    [Fact]
    public void RefusedTokenIsReported()
    {
        var output = HostRun.Timeline(HostRun.TimelineFile(
            """{ "type": "ManicTime/ExchangeCalendar", "AccessToken": "bad", "ValidUntilUtc": "2100-01-01T00:00:00Z", "SelectedCalendars": ["c1"] }"""));

        // There are four lines, each heading followed by its failure line.
        Assert.Equal(4, output.Length);
        Assert.StartsWith("day view failed: Microsoft Graph answered 401", output[1]);
        Assert.StartsWith("activity search failed: Microsoft Graph answered 401", output[3]);
    }

    [Fact]
    public void TimesAreInTheTimeZoneCutToTheRangeOrNoneOutsideIt()
    {
        var item = new CalendarItem
        {
            Start = new DateTimeTimeZone { DateTime = new DateTime(2026, 11, 30, 22, 0, 0), TimeZone = "UTC" },
            End = new DateTimeTimeZone { DateTime = new DateTime(2026, 12, 1, 10, 0, 0), TimeZone = "UTC" },
        };
        var day = new DateTime(2026, 12, 1);
        var berlin = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");

        // Worked case: 22:00 to 10:00 UTC is 23:00 to 11:00 in Berlin, which is UTC+1 in December.
        // Cut to the range that starts at the day, it becomes 00:00 to 11:00.
        Assert.Equal(new CalendarItemTimes(day, day.AddHours(11)), CalendarItemService.GetTimes(item, berlin, day, day.AddDays(1)));
        Assert.Equal(new CalendarItemTimes(day.AddHours(6), day.AddHours(10)), CalendarItemService.GetTimes(item, TimeZoneInfo.Utc, day.AddHours(6), day.AddDays(1)));
        // A range starting at the item's 10:00 end gives null, so an item that only touches the
        // range start counts as outside.
        Assert.Null(CalendarItemService.GetTimes(item, TimeZoneInfo.Utc, day.AddHours(10), day.AddDays(1)));
    }
}

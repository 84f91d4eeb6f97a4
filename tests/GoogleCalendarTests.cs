/*
 * Tests the Google calendar timeline through the host run: the day view and activity search list
 * the same timed events, and an unknown calendar makes both report failure.
 */
namespace Tests;

public class GoogleCalendarTests
{
    [Fact]
    public void DayViewAndSearchShowTheDaysTimedEventsOfTheSelectedCalendarWithinTheDay()
    {
        string[] day =
        [
            "2026-12-01 09:00 - 09:30 | Work | Standup (Room 1)",
            "2026-12-01 23:30 - 00:00 | Work | Release",
        ];

        Assert.Equal(["day view:", .. day, "activity search:", .. day], HostRun.Timeline(HostRun.Data("google.json")));
    }

    [Fact]
    public void UnknownCalendarIsReportedAndTheSearchStillRuns()
    {
        var output = HostRun.Timeline(HostRun.TimelineFile("""{ "type": "ManicTime/GoogleCalendar", "TimelineKey": "k1", "CalendarsToShow": ["nope"] }"""));

        Assert.Equal(4, output.Length);
        Assert.StartsWith("day view failed:", output[1]);
        Assert.StartsWith("activity search failed:", output[3]);
        // Only the search's failure text is expected to carry the NotFound status.
        Assert.Contains("NotFound", output[3]);
    }
}

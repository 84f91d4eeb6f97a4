/*
 * Tests the calendar timeline's failure where COM interop is missing, how an activity's category
 * list picks its group, and the mapping of colour numbers to RGB.
 */
using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;

namespace Tests;

public class OutlookCalendarTests
{
    [Fact]
    public void WithoutOutlookTheDayViewAndSearchReportTheFailure()
    {
        var output = HostRun.Timeline(HostRun.TimelineFile(
            """{ "type": "ManicTime/OutlookCalendar", "OutlookCalendars": [ { "Name": "Calendar", "Color": 255 } ] }"""));

        Assert.Equal(4, output.Length);
        Assert.Equal("day view failed: COM Interop is not supported on this platform.", output[1]);
        Assert.Equal("activity search failed: COM Interop is not supported on this platform.", output[3]);
    }

    [Fact]
    public void ActivityGroupIsTheFirstCategorysElseTheDefault()
    {
        var groups = new OutlookGroups();
        // With no groups and no default set, looking up a category throws.
        Assert.Throws<Exception>(() => groups.GetGroup("Red"));

        var red = new Group { DisplayName = "Red" };
        var calendar = new Group { DisplayName = "Calendar" };
        var team = new Group { DisplayName = "Team" };
        groups.Add(red);
        groups.SetDefaultGroup(calendar);
        // A second SetDefaultGroup replaces the first, and the replaced default is not left in the
        // collection.
        groups.SetDefaultGroup(team);

        Assert.DoesNotContain(calendar, groups);
        Assert.Same(team, groups.GetGroup(""));
        // Only the first comma-separated category counts, trimmed of spaces. " Red " finds red,
        // while "Blue, Red" falls back to the default even though Red is known.
        Assert.Same(red, groups.GetGroup(" Red , Blue"));
        Assert.Same(team, groups.GetGroup("Blue, Red"));
    }

    [Fact]
    public void OutlookColoursMapToRgbUpTo25()
    {
        Assert.Equal(ColorHelper.RgbValuesToColor(255, 0, 0), OutlookGroups.MapOutlookColorToColor(4));
        Assert.Equal(ColorHelper.RgbValuesToColor(190, 202, 192), OutlookGroups.MapOutlookColorToColor(25));
        // Colour numbers above 25 throw.
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
    }
}

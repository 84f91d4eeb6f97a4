using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Shared.Plugins;
using Oblatix.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar;

[Plugin]
public class OutlookCalendarPlugin
{
    public const string SourceTypeName = "ManicTime/OutlookCalendar";

    public const string TimelineTypeName = "ManicTime/OutlookCalendar";

    private const string TimelineTypeDisplayNameKey = "ManicTime.Plugin.OutlookCalendar.Name";
}

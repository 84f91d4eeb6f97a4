/*
 * Builds the PluginHost on the console writers before looking at the arguments, so the plug-ins
 * start on every run. It then runs one command: no arguments lists registrations, window or
 * timeline runs that check, and anything else prints the usage and returns 2.
 */
using System.Globalization;
using Example;

var host = new PluginHost(Console.Out, Console.Error);
switch (args)
{
    case []:
        host.List();
        break;
    case ["window", var desktopFile, var handle]:
        host.Window(desktopFile, nint.Parse(handle));
        break;
    case ["timeline", var timelineFile, var from, var to]:
        host.Timeline(timelineFile, Date(from), Date(to));
        break;
    default:
        Console.Error.WriteLine("usage: [window <desktop.xml> <handle> | timeline <timeline.json> <from yyyy-MM-dd> <to yyyy-MM-dd>]");
        return 2;
}

return 0;

static DateTime Date(string date) => DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture);

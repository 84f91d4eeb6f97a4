// Stand-in server for the calendar services: dotnet run --project stubs/CalendarServer -- <data.json> <http://127.0.0.1:PORT/>
using CalendarServer;

if (args is not [var dataFile, var prefix])
{
    Console.Error.WriteLine("usage: <data.json> <http://127.0.0.1:PORT/>");
    return 2;
}

using var server = new CalendarDataServer(dataFile, prefix);
Console.WriteLine($"serving {dataFile} on {prefix}; Ctrl+C ends");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
return 0;

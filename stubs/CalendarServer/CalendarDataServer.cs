// Stand-in server for the Google Calendar and Microsoft Graph calendar endpoints that the plug-ins call: answers from
// one data file (see README), in the public APIs' shapes, on a loopback address. Requests without the file's bearer
// token get 401; event lists hold only the events that overlap the requested range.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace CalendarServer;

public sealed class CalendarDataServer : IDisposable
{
    private readonly JsonNode data;
    private readonly HttpListener listener = new();

    public CalendarDataServer(string dataFile, string prefix)
    {
        data = JsonNode.Parse(File.ReadAllText(dataFile))!;
        listener.Prefixes.Add(prefix);
        listener.Start();
        _ = ServeAsync();
    }

    public void Dispose() => listener.Close();

    private async Task ServeAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }

            var (status, body) = Answer(context.Request);
            var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    private (int Status, JsonNode Body) Answer(HttpListenerRequest request)
    {
        var path = request.Url!.AbsolutePath.TrimEnd('/');
        var google = data["google"]!;
        var graph = data["graph"]!;
        if (request.Headers["Authorization"] != $"Bearer {data["token"]}")
            return Error(401, "Unauthorized");
        if (path.EndsWith("/users/me/calendarList"))
            return (200, new JsonObject { ["items"] = google["calendars"]!.DeepClone() });
        if (path.EndsWith("/colors"))
            return (200, new JsonObject { ["calendar"] = google["colors"]!.DeepClone(), ["event"] = new JsonObject() });
        if (Regex.Match(path, "/calendars/([^/]+)/events$") is { Success: true } events)
        {
            return google["events"]![Uri.UnescapeDataString(events.Groups[1].Value)] is JsonArray items
                ? (200, new JsonObject { ["items"] = Overlapping(items, request.QueryString["timeMin"], request.QueryString["timeMax"], GoogleTime) })
                : Error(404, "Not Found");
        }

        if (path.EndsWith("/me/calendars"))
            return (200, new JsonObject { ["value"] = graph["calendars"]!.DeepClone() });
        if (path.EndsWith("/me/mailboxSettings/timeZone"))
            return (200, new JsonObject { ["value"] = graph["timeZone"]!.DeepClone() });
        if (Regex.Match(path, "/me/calendars/([^/]+)/calendarView$") is { Success: true } view)
        {
            return graph["events"]![Uri.UnescapeDataString(view.Groups[1].Value)] is JsonArray items
                ? (200, new JsonObject { ["value"] = Overlapping(items, request.QueryString["startDateTime"], request.QueryString["endDateTime"], GraphTime) })
                : Error(404, "ErrorItemNotFound");
        }

        return Error(404, "Not Found");
    }

    private static (int, JsonNode) Error(int status, string message) =>
        (status, new JsonObject { ["error"] = new JsonObject { ["code"] = status, ["message"] = message } });

    /// <summary>The events that end after the range's start and start before its end (either bound may be missing).</summary>
    private static JsonArray Overlapping(JsonArray events, string? from, string? to, Func<JsonNode, DateTimeOffset> time)
    {
        var start = from != null ? DateTimeOffset.Parse(from) : DateTimeOffset.MinValue;
        var end = to != null ? DateTimeOffset.Parse(to) : DateTimeOffset.MaxValue;
        return new JsonArray(events.Where(e => time(e!["end"]!) > start && time(e!["start"]!) < end).Select(e => e!.DeepClone()).ToArray());
    }

    /// <summary>A Graph event time: its dateTime in its timeZone.</summary>
    private static DateTimeOffset GraphTime(JsonNode time)
    {
        var clock = DateTime.Parse((string)time["dateTime"]!);
        return new DateTimeOffset(clock, TimeZoneInfo.FindSystemTimeZoneById((string)time["timeZone"]!).GetUtcOffset(clock));
    }

    /// <summary>A Google event time: its dateTime, or for an all-day event its date (UTC midnight).</summary>
    private static DateTimeOffset GoogleTime(JsonNode time) =>
        DateTimeOffset.Parse((string?)time["dateTime"] ?? (string)time["date"]! + "T00:00:00Z");
}

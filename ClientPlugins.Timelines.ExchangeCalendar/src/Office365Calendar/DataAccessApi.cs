using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar;

/// <summary>
/// The Microsoft Graph calendar requests of the plug-in, over HTTP with the bearer token; the address is
/// GRAPH_API_URL where that is set, else the real service's.
/// </summary>
public class DataAccessApi
{
    private static readonly HttpClient Client = new();

    private static Uri BaseAddress => new(Environment.GetEnvironmentVariable("GRAPH_API_URL") ?? "https://graph.microsoft.com/v1.0/");

    public async Task<Office365CalendarData[]> GetCalendars(string accessToken) =>
        (await GetAsync<Page<Office365CalendarData>>(accessToken, new Uri(BaseAddress, "me/calendars")).ConfigureAwait(false)).Value;

    public Task<Office365TimeZone> GetCalendarTimeZoneSetting(string accessToken) =>
        GetAsync<Office365TimeZone>(accessToken, new Uri(BaseAddress, "me/mailboxSettings/timeZone"));

    /// <summary>The events of the calendar that overlap the range, a page of the answer at a time.</summary>
    public async IAsyncEnumerable<CalendarItem> GetCalendarItemsForCalendar(string accessToken, string calendarId, DateTime from, DateTime to,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var range = $"startDateTime={Uri.EscapeDataString(new DateTimeOffset(from).ToString("o"))}&endDateTime={Uri.EscapeDataString(new DateTimeOffset(to).ToString("o"))}";
        Uri? next = new(BaseAddress, $"me/calendars/{Uri.EscapeDataString(calendarId)}/calendarView?{range}");
        while (next != null)
        {
            var page = await GetAsync<Page<CalendarItem>>(accessToken, next, cancellationToken).ConfigureAwait(false);
            foreach (var item in page.Value)
                yield return item;
            next = page.NextLink;
        }
    }

    private static async Task<T> GetAsync<T>(string accessToken, Uri address, CancellationToken cancellationToken = default)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, address);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        using var response = await Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException(
                $"Microsoft Graph answered {(int)response.StatusCode} {response.ReasonPhrase}: {await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false)}",
                null, response.StatusCode);
        }

        return (await response.Content.ReadFromJsonAsync<T>(JsonSerializerOptions.Web, cancellationToken).ConfigureAwait(false))!;
    }

    private sealed class Page<T>
    {
        public T[] Value { get; set; } = [];

        [System.Text.Json.Serialization.JsonPropertyName("@odata.nextLink")]
        public Uri? NextLink { get; set; }
    }
}

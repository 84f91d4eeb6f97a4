using System.Text.Json.Serialization;

namespace ManicTime.Office365Calendar.Models;

/// <summary>A calendar, as Microsoft Graph gives it.</summary>
public class Office365CalendarData
{
    public string Id { get; set; } = "";

    public string Name { get; set; } = "";

    /// <summary>"#rrggbb", or empty where the calendar takes the default colour.</summary>
    [JsonPropertyName("hexColor")]
    public string? Color { get; set; }

    [JsonPropertyName("isDefaultCalendar")]
    public bool IsDefault { get; set; }
}

/// <summary>The time zone of the mailbox's calendars (a Windows or IANA id).</summary>
public class Office365TimeZone
{
    [JsonPropertyName("value")]
    public string TimeZone { get; set; } = "";
}

/// <summary>An event, as Microsoft Graph gives it.</summary>
public record CalendarItem
{
    public string Id { get; init; } = "";

    public string? Subject { get; init; }

    public bool IsAllDay { get; init; }

    /// <summary>normal, personal, private or confidential.</summary>
    public string? Sensitivity { get; init; }

    public DateTimeTimeZone Start { get; init; } = new();

    public DateTimeTimeZone End { get; init; } = new();

    public Location? Location { get; init; }

    public List<object>? Categories { get; init; }
}

/// <summary>A clock time in a time zone.</summary>
public class DateTimeTimeZone
{
    public DateTime DateTime { get; set; }

    public string TimeZone { get; set; } = "UTC";
}

public class Location
{
    public string? DisplayName { get; set; }
}

public record CalendarWithItems(Office365CalendarData CalendarData, CalendarItem[] Items);

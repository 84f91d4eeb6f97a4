namespace ManicTime.GoogleCalendar;

/// <summary>The events of one Google calendar.</summary>
public class CalendarEventGroup
{
    public string Id { get; set; } = "";

    public string Title { get; set; } = "";

    /// <summary>RGB.</summary>
    public int Color { get; set; }

    public CalendarEvent[] CalendarEvents { get; set; } = [];
}

public class CalendarEvent
{
    public string Id { get; set; } = "";

    public string? Summary { get; set; }

    public string? Location { get; set; }

    public string? Description { get; set; }

    public bool IsAllDay { get; set; }

    /// <summary>In local time.</summary>
    public DateTimeOffset StartTime { get; set; }

    /// <summary>In local time.</summary>
    public DateTimeOffset EndTime { get; set; }
}

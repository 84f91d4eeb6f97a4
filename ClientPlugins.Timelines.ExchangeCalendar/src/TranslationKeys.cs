namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class TranslationKeys
{
    public const string ExchangeCalendar = "ExchangeCalendar.Name";
    public const string PlannedTimelineName = "ExchangeCalendar.TimelineName";
    public const string NoCalendarSelected = "ExchangeCalendar.NoCalendarSelected";
    public const string SelectCalendars = "ExchangeCalendar.SelectCalendars";
    public const string PrivateEvent = "ExchangeCalendar.PrivateEvent";

    /// <summary>The update interval that the wizard offers, in seconds.</summary>
    public const string DefaultUpdateInterval = "300";
    public const int DefaultUpdateIntervalSeconds = 300;
}

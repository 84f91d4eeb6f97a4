// Replacement of the Google Calendar API client library (not served): the service, its requests and its data as the
// Google Calendar plug-in calls them, on the served Google.Apis package, which does the HTTP and JSON work.
// The address is GOOGLE_CALENDAR_API_URL where that is set, else the real service's.
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public CalendarService(Initializer initializer) : base(initializer)
        {
            CalendarList = new CalendarListResource(this);
            Colors = new ColorsResource(this);
            Events = new EventsResource(this);
        }

        public override string Name => "calendar";

        public override string BaseUri =>
            GetEffectiveUri(BaseUriOverride, Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_API_URL") ?? "https://www.googleapis.com/calendar/v3/");

        public override string BasePath => "calendar/v3/";

        public override string BatchUri => BaseUri + "batch";

        public override string BatchPath => "batch/calendar/v3";

        public override IList<string> Features => [];

        public CalendarListResource CalendarList { get; }

        public ColorsResource Colors { get; }

        public EventsResource Events { get; }

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }
    }

    public abstract class CalendarRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected CalendarRequest(IClientService service, string methodName, string restPath) : base(service)
        {
            MethodName = methodName;
            RestPath = restPath;
            InitParameters();
        }

        public override string MethodName { get; }

        public override string RestPath { get; }

        public override string HttpMethod => "GET";

        /// <summary>Declares a request parameter of the same name as one of the request's [RequestParameter] properties.</summary>
        protected void AddParameter(string name, string type) =>
            RequestParameters.Add(name, new Parameter { Name = name, IsRequired = type == "path", ParameterType = type });
    }

    public class CalendarListResource(IClientService service)
    {
        public ListRequest List() => new(service);

        /// <summary>
        /// Unlike the library's request, this one declares no query parameters, so maxResults and
        /// pageToken cannot be set.
        /// </summary>
        public class ListRequest(IClientService service) : CalendarRequest<CalendarList>(service, "list", "users/me/calendarList");
    }

    public class ColorsResource(IClientService service)
    {
        public GetRequest Get() => new(service);

        public class GetRequest(IClientService service) : CalendarRequest<Data.Colors>(service, "get", "colors");
    }

    public class EventsResource(IClientService service)
    {
        public ListRequest List(string calendarId) => new(service, calendarId);

        /// <summary>
        /// Declares only these five parameters; the library's request has more, such as orderBy and
        /// maxResults.
        /// </summary>
        public class ListRequest : CalendarRequest<Data.Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service, "list", "calendars/{calendarId}/events")
            {
                CalendarId = calendarId;
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public string CalendarId { get; }

            /// <summary>Only events that end after this time.</summary>
            [RequestParameter("timeMin", RequestParameterType.Query)]
            public string? TimeMin { get; set; }

            /// <summary>Only events that start before this time.</summary>
            [RequestParameter("timeMax", RequestParameterType.Query)]
            public string? TimeMax { get; set; }

            /// <summary>Recurring events expanded into their instances.</summary>
            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public bool? SingleEvents { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public string? PageToken { get; set; }

            protected override void InitParameters()
            {
                base.InitParameters();
                AddParameter("calendarId", "path");
                AddParameter("timeMin", "query");
                AddParameter("timeMax", "query");
                AddParameter("singleEvents", "query");
                AddParameter("pageToken", "query");
            }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    /// <summary>
    /// The library's CalendarList also carries NextPageToken; this one keeps only Items, so
    /// calendars cannot be paged through.
    /// </summary>
    public class CalendarList
    {
        public IList<CalendarListEntry> Items { get; set; } = [];
    }

    public class CalendarListEntry
    {
        public string Id { get; set; } = "";

        public string? Summary { get; set; }

        public string? Description { get; set; }

        public string? BackgroundColor { get; set; }

        public string? ColorId { get; set; }
    }

    public class Colors
    {
        /// <summary>The colours of calendars, by colour id.</summary>
        public IDictionary<string, ColorDefinition> Calendar { get; set; } = new Dictionary<string, ColorDefinition>();
    }

    public class ColorDefinition
    {
        public string? Background { get; set; }

        public string? Foreground { get; set; }
    }

    public class Events
    {
        public IList<Event> Items { get; set; } = [];

        public string? NextPageToken { get; set; }
    }

    public class Event
    {
        public string Id { get; set; } = "";

        public string? Summary { get; set; }

        public string? Location { get; set; }

        public string? Description { get; set; }

        public EventDateTime Start { get; set; } = new();

        public EventDateTime End { get; set; } = new();
    }

    /// <summary>A time (<see cref="DateTime"/>), or for an all-day event a date (yyyy-MM-dd).</summary>
    public class EventDateTime
    {
        public string? Date { get; set; }

        /// <summary>
        /// Typed DateTimeOffset here, whereas the library's property of this name is a DateTime and
        /// its offset form is DateTimeDateTimeOffset.
        /// </summary>
        public DateTimeOffset? DateTime { get; set; }
    }
}

// Stand-in for the calendar client library's service and its resources: list calendars, read one calendar's
// entry, list a calendar's events for a range, read the colour definitions. Requests go over HTTP through the
// served client core; the base address is BaseUri of the initializer, else GOOGLE_CALENDAR_API_URL, else the real one.
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Calendar.v3;

public class CalendarService : BaseClientService
{
    public CalendarService(Initializer initializer) : base(initializer)
    {
        CalendarList = new CalendarListResource(this);
        Colors = new ColorsResource(this);
        Events = new EventsResource(this);
    }

    public static class Scope
    {
        public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
    }

    public virtual CalendarListResource CalendarList { get; }
    public virtual ColorsResource Colors { get; }
    public virtual EventsResource Events { get; }

    public override string Name => "calendar";
    public override string BaseUri => BaseUriOverride
        ?? Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_API_URL")
        ?? "https://www.googleapis.com/calendar/v3/";
    public override string BasePath => "calendar/v3/";
    public override IList<string> Features => [];
}

public abstract class CalendarRequest<T>(IClientService service) : ClientServiceRequest<T>(service)
{
    public override string HttpMethod => "GET";

    protected void Add(string name, string type) =>
        RequestParameters.Add(name, new Parameter { Name = name, IsRequired = type == "path", ParameterType = type });
}

public class CalendarListResource(IClientService service)
{
    public virtual ListRequest List() => new(service);
    public virtual GetRequest Get(string calendarId) => new(service, calendarId);

    public class ListRequest : CalendarRequest<CalendarList>
    {
        /// <summary>
        /// This request registers no query parameters, whereas the library's calendar-list request
        /// also takes maxResults, pageToken and other filters. As a result, only the first page can
        /// be asked for here.
        /// </summary>
        public ListRequest(IClientService service) : base(service) => InitParameters();
        public override string MethodName => "list";
        public override string RestPath => "users/me/calendarList";
    }

    public class GetRequest : CalendarRequest<CalendarListEntry>
    {
        public GetRequest(IClientService service, string calendarId) : base(service)
        {
            CalendarId = calendarId;
            InitParameters();
            Add("calendarId", "path");
        }

        [RequestParameter("calendarId", RequestParameterType.Path)]
        public virtual string CalendarId { get; private set; }
        public override string MethodName => "get";
        public override string RestPath => "users/me/calendarList/{calendarId}";
    }
}

public class ColorsResource(IClientService service)
{
    public virtual GetRequest Get() => new(service);

    public class GetRequest : CalendarRequest<Data.Colors>
    {
        public GetRequest(IClientService service) : base(service) => InitParameters();
        public override string MethodName => "get";
        public override string RestPath => "colors";
    }
}

public class EventsResource(IClientService service)
{
    public virtual ListRequest List(string calendarId) => new(service, calendarId);

    public class ListRequest : CalendarRequest<Data.Events>
    {
        /// <summary>
        /// Only calendarId, timeMin, timeMax and singleEvents are registered, whereas the library's
        /// events list request also takes pageToken, maxResults, orderBy and more. Also, the
        /// library's TimeMin and TimeMax DateTimeOffset properties can be read as well as set.
        /// </summary>
        public ListRequest(IClientService service, string calendarId) : base(service)
        {
            CalendarId = calendarId;
            InitParameters();
            Add("calendarId", "path");
            Add("timeMin", "query");
            Add("timeMax", "query");
            Add("singleEvents", "query");
        }

        [RequestParameter("calendarId", RequestParameterType.Path)]
        public virtual string CalendarId { get; private set; }

        [RequestParameter("timeMin", RequestParameterType.Query)]
        public virtual string TimeMinRaw { get; private set; }

        [RequestParameter("timeMax", RequestParameterType.Query)]
        public virtual string TimeMaxRaw { get; private set; }

        public virtual DateTimeOffset? TimeMinDateTimeOffset
        {
            set => TimeMinRaw = Utilities.GetStringFromDateTimeOffset(value);
        }

        public virtual DateTimeOffset? TimeMaxDateTimeOffset
        {
            set => TimeMaxRaw = Utilities.GetStringFromDateTimeOffset(value);
        }

        /// <summary>Expands recurring events into their single occurrences.</summary>
        [RequestParameter("singleEvents", RequestParameterType.Query)]
        public virtual bool? SingleEvents { get; set; }

        public override string MethodName => "list";
        public override string RestPath => "calendars/{calendarId}/events";
    }
}

// Stand-in for the calendar client library's data classes: the fields of the calendar list, colours and
// events that the Google calendar part reads, named as the calendar API's JSON names them.
using System.Globalization;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3.Data;

public class CalendarList
{
    [JsonProperty("items")] public virtual IList<CalendarListEntry> Items { get; set; }
}

public class CalendarListEntry
{
    [JsonProperty("id")] public virtual string Id { get; set; }
    [JsonProperty("summary")] public virtual string Summary { get; set; }
    [JsonProperty("description")] public virtual string Description { get; set; }
    [JsonProperty("colorId")] public virtual string ColorId { get; set; }
    [JsonProperty("backgroundColor")] public virtual string BackgroundColor { get; set; }
}

public class Colors
{
    [JsonProperty("calendar")] public virtual IDictionary<string, ColorDefinition> Calendar { get; set; }
}

public class ColorDefinition
{
    [JsonProperty("background")] public virtual string Background { get; set; }
    [JsonProperty("foreground")] public virtual string Foreground { get; set; }
}

public class Events
{
    [JsonProperty("items")] public virtual IList<Event> Items { get; set; }
}

public class Event
{
    [JsonProperty("id")] public virtual string Id { get; set; }
    [JsonProperty("summary")] public virtual string Summary { get; set; }
    [JsonProperty("location")] public virtual string Location { get; set; }
    [JsonProperty("description")] public virtual string Description { get; set; }
    [JsonProperty("start")] public virtual EventDateTime Start { get; set; }
    [JsonProperty("end")] public virtual EventDateTime End { get; set; }
}

/// <summary>A timed event has DateTimeRaw (RFC 3339), an all-day event has Date (yyyy-MM-dd).</summary>
public class EventDateTime
{
    [JsonProperty("date")] public virtual string Date { get; set; }
    [JsonProperty("dateTime")] public virtual string DateTimeRaw { get; set; }

    [JsonIgnore]
    public virtual DateTimeOffset? DateTimeDateTimeOffset =>
        DateTimeRaw == null ? null : DateTimeOffset.Parse(DateTimeRaw, CultureInfo.InvariantCulture);
}

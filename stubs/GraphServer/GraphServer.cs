// Stand-in for the Graph REST API's calendar endpoints that part 001 reads: the account's calendars,
// a calendar's items for a range (calendarView) and the mailbox time zone, served from a JSON data
// file on 127.0.0.1. A request without the data file's bearer token gets 401.
//   GraphServer <port> [data file]
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace GraphServer;

public static class GraphServer
{
    /// <summary>
    /// A page holds two events here, whereas the real calendarView returns ten by default.
    /// </summary>
    const int PageSize = 2;

    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: GraphServer <port> [data file]");
            return 2;
        }
        using var listener = Start(int.Parse(args[0]), args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "calendar-data.json"));
        Console.WriteLine($"listening on http://127.0.0.1:{args[0]}/v1.0/");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    public static HttpListener Start(int port, string dataFile)
    {
        var data = JsonNode.Parse(File.ReadAllText(dataFile))!;
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                Answer(context, data);
            }
        });
        return listener;
    }

    static void Answer(HttpListenerContext context, JsonNode data)
    {
        var request = context.Request;
        var path = request.Url!.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        JsonNode? body;
        var status = 200;
        if (request.Headers["Authorization"] != "Bearer " + (string)data["token"]!)
            (status, body) = (401, Error("InvalidAuthenticationToken", "Access token is missing or invalid."));
        else if (path is ["v1.0", "me", "calendars"])
            body = new JsonObject { ["value"] = new JsonArray(data["calendars"]!.AsArray().Select(c => (JsonNode)new JsonObject
            {
                ["id"] = (string)c!["id"]!, ["name"] = (string)c["name"]!,
                ["hexColor"] = (string)c["hexColor"]!, ["isDefaultCalendar"] = (bool)c["isDefaultCalendar"]!,
            }).ToArray()) };
        else if (path is ["v1.0", "me", "calendars", var id, "calendarView"]
                 && data["calendars"]!.AsArray().FirstOrDefault(c => (string)c!["id"]! == id) is { } calendar)
            body = CalendarView(request, calendar);
        else if (path is ["v1.0", "me", "mailboxSettings", "timeZone"])
            body = new JsonObject { ["value"] = (string)data["timeZone"]! };
        else
            (status, body) = (404, Error("ErrorItemNotFound", "Not found: " + request.Url.AbsolutePath));

        var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    /// <summary>
    /// The calendar's events that overlap startDateTime..endDateTime (all times in the data are UTC),
    /// PageSize a page, each page but the last linking the next one.
    /// </summary>
    static JsonNode CalendarView(HttpListenerRequest request, JsonNode calendar)
    {
        // Only startDateTime, endDateTime and $skip are read. $top, $select, $orderby and a Prefer
        // outlook.timezone header, all honoured by the real API, are ignored. A missing bound
        // makes Parse throw, where the real API answers 400.
        var from = DateTime.Parse(request.QueryString["startDateTime"]!, CultureInfo.InvariantCulture);
        var to = DateTime.Parse(request.QueryString["endDateTime"]!, CultureInfo.InvariantCulture);
        var skip = int.Parse(request.QueryString["$skip"] ?? "0");
        var events = calendar["events"]!.AsArray()
            .Where(e => DateTime.Parse((string)e!["start"]!["dateTime"]!) < to && DateTime.Parse((string)e["end"]!["dateTime"]!) > from)
            .ToArray();
        var page = new JsonObject { ["value"] = new JsonArray(events.Skip(skip).Take(PageSize).Select(e => e!.DeepClone()).ToArray()) };
        if (skip + PageSize < events.Length)
            page["@odata.nextLink"] = $"{request.Url!.GetLeftPart(UriPartial.Path)}?startDateTime={request.QueryString["startDateTime"]}&endDateTime={request.QueryString["endDateTime"]}&$skip={skip + PageSize}";
        return page;
    }

    static JsonNode Error(string code, string message) =>
        new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } };
}

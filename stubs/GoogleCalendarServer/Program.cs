// Stand-in for the calendar API server: `GoogleCalendarServer <port> [data file]` serves, under
// http://127.0.0.1:<port>/calendar/v3/, the calendar list, one calendar's entry, the colours and a calendar's
// events that overlap the asked timeMin-timeMax, all from the data file (default google-calendar-data.json beside it).
// A request without "Authorization: Bearer <the data file's token>" gets 401.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GoogleCalendarServer;

public static class Program
{
    public static void Main(string[] args)
    {
        using var listener = Start(int.Parse(args[0]), args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "google-calendar-data.json"));
        Console.WriteLine($"serving http://127.0.0.1:{args[0]}/calendar/v3/ (Ctrl+C stops)");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(int port, string dataFile)
    {
        var data = JsonNode.Parse(File.ReadAllText(dataFile), null, new() { CommentHandling = JsonCommentHandling.Skip })!;
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var (status, body) = Answer(data, context.Request);
                var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
        });
        return listener;
    }

    private static (int, JsonNode) Answer(JsonNode data, HttpListenerRequest request)
    {
        if (request.Headers["Authorization"] != "Bearer " + (string)data["token"]!)
            return (401, Error(401, "Request had invalid authentication credentials."));
        var path = request.Url!.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Skip(2).Select(Uri.UnescapeDataString).ToArray();
        var calendars = data["calendarList"]!.AsArray();
        switch (path)
        {
            case ["colors"]:
                return (200, data["colors"]!.DeepClone());
            case ["users", "me", "calendarList"]:
                return (200, new JsonObject { ["items"] = calendars.DeepClone() });
            case ["users", "me", "calendarList", var id] when calendars.Any(c => (string)c!["id"]! == id):
                return (200, calendars.First(c => (string)c!["id"]! == id)!.DeepClone());
            case ["calendars", var id, "events"] when data["events"]![id] is JsonArray events:
                // Both bounds must be present, because Parse rejects null, whereas the real API
                // treats timeMin and timeMax as optional. The real API also honours singleEvents
                // and pages its results; this stub ignores both and sends every overlapping event
                // in one response.
                var from = DateTimeOffset.Parse(request.QueryString["timeMin"]!);
                var to = DateTimeOffset.Parse(request.QueryString["timeMax"]!);
                var items = new JsonArray();
                foreach (var item in events.Select(e => e!.DeepClone()))
                    if (Time(item["end"]!) > from && Time(item["start"]!) < to)
                        items.Add(item);
                return (200, new JsonObject { ["items"] = items });
            default:
                return (404, Error(404, "Not Found"));
        }
    }

    /// <summary>An all-day date is local midnight; a local dateTime of the data file is sent with its offset.</summary>
    private static DateTimeOffset Time(JsonNode time)
    {
        if (time["date"] is { } date)
            return new DateTimeOffset(DateTime.Parse((string)date!));
        var value = DateTimeOffset.Parse((string)time["dateTime"]!);
        time["dateTime"] = value.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
        return value;
    }

    private static JsonNode Error(int code, string message) =>
        new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } };
}

using HostProgram;
using Newtonsoft.Json;
using WebSocketSharp;
using Xunit;

namespace Tests;

/// <summary>
/// The Socket part as the host program loads it: one server on 127.0.0.1:4649 for the whole run,
/// browser messages sent to it over a WebSocket, documents and statuses asked through the host.
/// </summary>
public class SocketTests
{
    private static readonly PartHost Host;

    static SocketTests() => Host = new PartHost("006", Path.GetTempPath());

    private static void Send(params object[] messages)
    {
        // The served websocket library can drop a connection whose messages come in the same instant
        // as it opens, so the client waits a moment and sends again until its marker is answered.
        var marker = new Random().Next(100000, 200000);
        for (var attempt = 0; attempt < 5 && Ask($"status x {marker} - 0") != "status: Undefined"; attempt++)
        {
            using var socket = new WebSocket("ws://127.0.0.1:4649/");
            socket.Connect();
            Thread.Sleep(200);
            foreach (var message in messages.Append(new { ProcessId = marker, Url = "https://marker.test/", IsPrivate = false }))
                socket.Send(JsonConvert.SerializeObject(message));
            var waited = System.Diagnostics.Stopwatch.StartNew();
            while (Ask($"status x {marker} - 0") != "status: Undefined" && waited.Elapsed < TimeSpan.FromSeconds(2))
                Thread.Sleep(20);
        }
    }

    private static string Ask(string command) => Program.Run(Host, command);

    [Fact]
    public void DocumentsComeFromBrowserMessagesByProcessIdThenProcessName()
    {
        Send(
            new { ProcessName = "chrome", ProcessId = 4242, Url = "https://github.com/a/b?c=1", Title = "b" },
            new { ProcessName = "firefox.exe", DocumentType = "Website", Document = "https://example.org/page" },
            new { ProcessId = 4343, DocumentType = "File", Document = "/docs/report.pdf" },
            new { ProcessId = 4444, DocumentType = "Website", Document = "https://example.org/x", DocumentName = "Named", DocumentGroup = "Grouped" },
            new { ProcessId = 4545, Url = "not a url" });

        Assert.Equal("document: group=https://github.com/a/b?c=1 name=https://github.com/a/b?c=1 type=URL", Ask("document chrome 4242 120 0"));
        // Without a known process id the process name is mapped to the name the extension reports.
        Assert.Equal("document: group=example.org name=https://example.org/page type=Website", Ask("document firefox 99 - 0"));
        Assert.Equal("document: group=example.org name=https://example.org/page type=Website", Ask("document chrome - - 0"));
        Assert.Equal("document: group=/docs name=/docs/report.pdf type=File", Ask("document other 4343 - 0"));
        Assert.Equal("document: group=Grouped name=Named type=Website", Ask("document other 4444 - 0"));
        Assert.Equal("document: none", Ask("document other 4545 - 0"));
        Assert.Equal("document: none", Ask("document notepad 1 - 0"));
    }

    [Fact]
    public void PrivateWindowsReportAnonymous()
    {
        Send(
            new { ProcessId = 5151, Url = "https://example.org/", IsPrivate = true },
            new { ProcessId = 5252, Url = "https://example.org/" });

        Assert.Equal("status: Anonymous", Ask("status chrome 5151 - 0"));
        Assert.Equal("status: none", Ask("status chrome 5252 - 0"));
        Assert.Equal("status: none", Ask("status notepad 1 - 0"));
    }
}

// Stand-in for the host program: `HostProgram <part> [content dir]` loads the part (001-006), then
// reads commands from standard input, one a line, and prints each result:
//   document <process> <process id|-> <major version|-> <window handle> [title]
//   status <process> <process id|-> <major version|-> <window handle>
//   dayview <timeline settings file> <yyyy-MM-dd>
//   fetch <timeline settings file> <from yyyy-MM-dd> <to yyyy-MM-dd>
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace HostProgram;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: HostProgram <part 001-006> [content dir]");
            return 2;
        }

        PartHost host;
        try
        {
            host = new PartHost(args[0], args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "host-content", args[0]));
        }
        catch (Exception exception)
        {
            Console.WriteLine("load failed: " + (exception.InnerException ?? exception).Message);
            return 1;
        }

        Console.WriteLine($"loaded {args[0]}: {host.Plugins.Count} plugin(s), {host.DocumentRetreivers.Length} document retriever(s), {host.StatusProviders.Length} status provider(s)");
        string? line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() is "" or "quit")
                break;
            try
            {
                Console.WriteLine(Run(host, line));
            }
            catch (Exception exception)
            {
                Console.WriteLine("error: " + (exception.InnerException ?? exception).Message);
            }
        }
        return 0;
    }

    public static string Run(PartHost host, string line)
    {
        var words = line.Split(' ', 6, StringSplitOptions.RemoveEmptyEntries);
        int? Number(int i) => words.Length > i && int.TryParse(words[i], out var n) ? n : null;
        switch (words[0])
        {
            case "document":
                var document = host.GetDocument(new ApplicationInfo
                {
                    ProcessName = words[1], ProcessId = Number(2), ProductMajorPart = Number(3),
                    WindowHandle = Number(4) ?? 0, WindowTitle = words.Length > 5 ? words[5] : ""
                });
                return document is null
                    ? "document: none"
                    : $"document: group={document.DocumentGroupName} name={document.DocumentName} type={document.DocumentType}";
            case "status":
                var status = host.GetStatus(new ActiveProcess { ProcessName = words[1], ProcessId = Number(2), ProductMajorPart = Number(3) }, Number(4) ?? 0);
                return "status: " + (status?.ToString() ?? "none");
            case "dayview":
                return CalendarCommands.DayView(host, words[1], words[2]);
            case "fetch":
                return CalendarCommands.Fetch(host, words[1], words[2], words[3]);
            default:
                return "unknown command: " + words[0];
        }
    }
}

// Stand-in for the jump-list reader library, which is not served here. A full reader of Windows
// automatic jump-list files would outgrow its one caller, so this is plain: only the members the
// custom title part calls, and LoadAutoJumplist reads no file (its destination lists no entries).
using JumpList.Automatic;

namespace JumpList
{
    public static class JumpList
    {
        public static AutomaticDestination LoadAutoJumplist(string path) => new(path);
    }
}

namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
        public AutomaticDestination(string sourceFile)
        {
            SourceFile = sourceFile;
            AppId = new AppIdInfo(Path.GetFileNameWithoutExtension(sourceFile));
        }

        public string SourceFile { get; }
        public AppIdInfo AppId { get; }
        public List<DestListEntry> DestListEntries { get; } = new();
    }

    public class AppIdInfo
    {
        public AppIdInfo(string appId) => AppId = appId;

        public string AppId { get; }
    }

    public class DestListEntry
    {
        public string Path { get; set; } = "";
        public DateTimeOffset LastModified { get; set; }
    }
}

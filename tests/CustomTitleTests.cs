using HostProgram;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;
using Xunit;

namespace Tests;

public class CustomTitleTests
{
    [Fact]
    public void LoadStopsAtTheHiddenTables()
    {
        var content = Directory.CreateTempSubdirectory().FullName;
        var error = Assert.Throws<TypeInitializationException>(() => new PartHost("005", content));
        Assert.Contains("StringTable.LookupString", error.StackTrace);
        Assert.Contains("JumpListRecentFileRetriever..ctor", error.StackTrace);
        Assert.Empty(Directory.GetFiles(content));
    }

    [Fact]
    public void FileWatcherRaisesChangedForTheRulesFileOnly()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var dir = Directory.CreateDirectory(Path.Combine(root, "rules")).FullName;
        Directory.CreateDirectory(Path.Combine(root, "other"));
        var file = Path.Combine(dir, "regex.txt");
        var watcher = new CustomTitleFileWatcher(file);
        var changed = new SemaphoreSlim(0);
        watcher.Changed += (_, _) => changed.Release();
        watcher.Start();
        try
        {
            File.WriteAllText(Path.Combine(dir, "neighbour.txt"), "x");
            File.WriteAllText(Path.Combine(root, "other", "regex.txt"), "x");
            Assert.False(changed.Wait(500));

            File.WriteAllText(file, "written");
            Assert.True(changed.Wait(5000));
            File.Delete(file);
            Assert.True(changed.Wait(5000));
            File.WriteAllText(file, "again");
            Thread.Sleep(300);
            while (changed.Wait(0)) { }
            File.Move(file, Path.Combine(dir, "renamed.txt"));
            Assert.True(changed.Wait(5000));
        }
        finally
        {
            watcher.Stop();
        }
    }

    [Fact]
    public void RecentFileCacheHitsTheSameWindowAndCountsRetries()
    {
        var cache = new RecentFileCache();
        var window = new ApplicationInfo { ProcessName = "notepad", WindowHandle = 1, WindowTitle = "a.txt - Notepad" };
        var other = new ApplicationInfo { ProcessName = "notepad", WindowHandle = 2, WindowTitle = "a.txt - Notepad" };
        var document = new DocumentInfo { DocumentName = "a.txt" };

        cache.Cache(window, document);
        Assert.Same(document, cache.GetOrClearFromCache(window));
        Assert.Null(cache.GetOrClearFromCache(other));
        Assert.Null(cache.GetOrClearFromCache(window));

        for (var i = 0; i < 5; i++)
            Assert.False(cache.CheckJumpListFileRetryExceeded());
        Assert.True(cache.CheckJumpListFileRetryExceeded());
        Assert.True(cache.CheckJumpListFileRetryExceeded(false));

        cache.Cache(window, document);
        Assert.True(cache.CheckJumpListFileRetryExceeded(false));
        Assert.Null(cache.GetOrClearFromCache(other));
        Assert.False(cache.CheckJumpListFileRetryExceeded(false));
    }
}

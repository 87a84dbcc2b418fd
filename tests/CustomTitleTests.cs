/*
 * Checks the custom title part (005) in four ways. Loading it through PartHost fails while a type
 * initializer runs, so the title rules are tested by building CustomTitleRetreiver directly. A
 * rules file is read, then rewritten, and the new rules are followed. The file watcher is shown to
 * fire only for its own file, and RecentFileCache is walked through its hit, miss and retry
 * counting. Each test makes its own temporary folders, so tests share no files.
 */
using System.Runtime.CompilerServices;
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
        // Assert.Throws needs exactly TypeInitializationException, which the runtime raises when a
        // static constructor or static field initializer throws; PartHost catches nothing, so the
        // exception reaches the test unchanged.
        var error = Assert.Throws<TypeInitializationException>(() => new PartHost("005", content));
        // The failure's stack trace must pass through both StringTable.LookupString and the
        // JumpListRecentFileRetriever constructor.
        Assert.Contains("StringTable.LookupString", error.StackTrace);
        Assert.Contains("JumpListRecentFileRetriever..ctor", error.StackTrace);
    }

    /// <summary>
    /// The title rules as the configurator joins the retriever: the part's assembly folder, a content folder holding
    /// regex.txt, and a jump-list retriever made without its constructor, so it stays disabled and reads no table.
    /// Columns: 0 process, 1 title pattern, 4 name pattern, 6 name replacement, 7 group replacement.
    /// </summary>
    [Fact]
    public void TitleRulesGiveNameAndGroup_AndARewrittenRulesFileIsFollowed()
    {
        // The watcher watches the content folder's parent and all below it: a folder of its own keeps that small.
        var content = Directory.CreateTempSubdirectory().CreateSubdirectory("content").FullName;
        var rules = Path.Combine(content, "regex.txt");
        File.WriteAllLines(rules,
        [
            "# process\ttitle\t\t\tname pattern\t\tname\tgroup",
            "notepad\t^(.+) - (.+) - Notepad$\t\t\t^(.+) - (.+) - Notepad$\t\t$1\t$2",
            "editor\t^\\[(.+)\\] (.+)$\t\t\t^\\[(.+)\\] (.+)$\t\t$2\t$1",
        ]);
        // GetUninitializedObject creates the instance without running any constructor, so every
        // field holds its default value.
        var jumpList = (JumpListRecentFileRetriever)RuntimeHelpers.GetUninitializedObject(typeof(JumpListRecentFileRetriever));
        using var retriever = new CustomTitleRetreiver(Path.GetDirectoryName(typeof(CustomTitleRetreiver).Assembly.Location)!, content, jumpList);
        var handle = 0;
        // Each call takes the next window handle (1, 2, 3 and so on), so no two lookups come from
        // the same window.
        DocumentInfo? Get(string process, string title) =>
            retriever.GetDocument(new ApplicationInfo { ProcessName = process, WindowHandle = ++handle, WindowTitle = title });

        // Traced through the notepad rule: "a.txt - Project - Notepad" gives $1 = a.txt and $2 =
        // Project, so the name column $1 yields a.txt and the group column $2 yields Project. The
        // process here is "Notepad" against the rule's "notepad", and a match is expected.
        var document = Get("Notepad", "a.txt - Project - Notepad")!;
        Assert.Equal(("Project", "a.txt"), (document.DocumentGroupName, document.DocumentName));
        // The editor rule swaps the columns: "[Site] index.html" gives $1 = Site as the group and
        // $2 = index.html as the name.
        document = Get("editor", "[Site] index.html")!;
        Assert.Equal(("Site", "index.html"), (document.DocumentGroupName, document.DocumentName));
        // "untitled" matches no notepad title pattern, so the retriever gives null.
        Assert.Null(Get("notepad", "untitled"));

        // The rewrite leaves a single notepad rule with a literal group and a name built as "file
        // $1".
        File.WriteAllText(rules, "notepad\t^(.+) - Notepad$\t\t\t^(.+) - Notepad$\t\tfile $1\tAll notes" + Environment.NewLine);
        // The new rules take effect only after the watcher reacts, so the test polls every 50 ms
        // for up to five seconds and moves on at the first non-null answer.
        var deadline = DateTime.UtcNow.AddSeconds(5);
        while (Get("notepad", "b.txt - Notepad") == null && DateTime.UtcNow < deadline)
            Thread.Sleep(50);
        document = Get("notepad", "b.txt - Notepad")!;
        Assert.Equal(("All notes", "file b.txt"), (document.DocumentGroupName, document.DocumentName));
        // The editor rule is gone after the rewrite, so the new file replaces the old rules rather
        // than adding to them.
        Assert.Null(Get("editor", "[Site] index.html"));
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
            // Neither a neighbouring file in the same folder nor a file of the same name in
            // another folder may release the semaphore within 500 ms.
            Assert.False(changed.Wait(500));

            File.WriteAllText(file, "written");
            Assert.True(changed.Wait(5000));
            File.Delete(file);
            Assert.True(changed.Wait(5000));
            File.WriteAllText(file, "again");
            // The pause lets this write's events arrive, and the empty loop then drains every
            // pending release, so the next wait can only be satisfied by the rename.
            Thread.Sleep(300);
            while (changed.Wait(0)) { }
            File.Move(file, Path.Combine(dir, "renamed.txt"));
            Assert.True(changed.Wait(5000));
        }
        finally
        {
            // Stopped in finally, so the watcher also stops when an assertion fails.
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
        // Window 1 gets the cached document back and window 2 gets null; after that, window 1 also
        // gets null, so the entry does not outlive these two reads.
        Assert.Null(cache.GetOrClearFromCache(other));
        Assert.Null(cache.GetOrClearFromCache(window));

        // Retry counting: calls one to five report not exceeded, the sixth reports exceeded, and a
        // call with false still reports exceeded.
        for (var i = 0; i < 5; i++)
            Assert.False(cache.CheckJumpListFileRetryExceeded());
        Assert.True(cache.CheckJumpListFileRetryExceeded());
        Assert.True(cache.CheckJumpListFileRetryExceeded(false));

        cache.Cache(window, document);
        // Caching a document again leaves the exceeded state as it was; the check reports false
        // only after the miss for window 2.
        Assert.True(cache.CheckJumpListFileRetryExceeded(false));
        Assert.Null(cache.GetOrClearFromCache(other));
        Assert.False(cache.CheckJumpListFileRetryExceeded(false));
    }
}

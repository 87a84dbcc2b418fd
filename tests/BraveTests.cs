/*
 * Loads the Brave part (004) once for the whole class and drives it through Program.Run, comparing
 * the printed answer text. Each command reads as process, process id, major version and window
 * handle. A "-" in the id or version slot fails int.TryParse and so reaches the part as null. The
 * window number picks one of the windows in BraveWindows.json, so each case pairs a browser
 * version with a window layout.
 */
using System.Runtime.CompilerServices;
using HostProgram;
using Xunit;

namespace Tests;

/// <summary>Brave part (004) through the host program, windows from BraveWindows.json: 1 holds the 89-141 address
/// path, 2 the 142 path, 3 the 143+ path, 4 a path without the address bar, 5 an address that is no URL.</summary>
public class BraveTests
{
    private const string Document = "document: group=github.com name=https://github.com/a/b?c=1 type=Url";

    /// <summary>
    /// Built once, when the class is first used; Load sets UIA_TREE_FILE before the PartHost is
    /// created.
    /// </summary>
    private static readonly PartHost Host = Load();

    /// <summary>
    /// CallerFilePath gives this source file's compile-time path, so BraveWindows.json is read from
    /// beside the source.
    /// </summary>
    private static PartHost Load([CallerFilePath] string file = "")
    {
        Environment.SetEnvironmentVariable("UIA_TREE_FILE", Path.Combine(Path.GetDirectoryName(file)!, "BraveWindows.json"));
        return new PartHost("004", Path.GetTempPath());
    }

    [Theory]
    [InlineData("100 1"), InlineData("142 2"), InlineData("150 3")]
    public void Document_IsTheAddressOfTheWindow(string versionAndWindow) =>
        Assert.Equal(Document, Program.Run(Host, "document brave - " + versionAndWindow));

    [Fact]
    public void Status_IsRunningForBrave120() => Assert.Equal("status: Running", Program.Run(Host, "status brave - 120 1"));

    [Theory]
    [InlineData("brave - 100 2"), InlineData("brave - 100 3"), InlineData("brave - 141 2"),
     InlineData("brave - 142 1"), InlineData("brave - 142 3"), InlineData("brave - 143 1"), InlineData("brave - 143 2"),
     InlineData("brave - 88 1")]
    public void Document_EachVersionRangeReadsOnlyItsOwnPath(string command) =>
        Assert.Equal("document: none", Program.Run(Host, "document " + command));

    [Theory]
    [InlineData("brave - 142 4"), InlineData("brave - 142 5"), InlineData("brave - 142 9"), InlineData("chrome - 100 1")]
    public void Document_IsNoneWithoutAPathOrAUrlOrForAnotherProcess(string command) =>
        Assert.Equal("document: none", Program.Run(Host, "document " + command));

    /// <summary>
    /// In "brave - - 1" the version slot is "-", so ProductMajorPart is null.
    /// </summary>
    [Theory]
    [InlineData("brave - 60 1"), InlineData("brave - - 1"), InlineData("chrome - 120 1")]
    public void Status_IsNoneBelowBrave70OrForAnotherProcess(string command) =>
        Assert.Equal("status: none", Program.Run(Host, "status " + command));
}

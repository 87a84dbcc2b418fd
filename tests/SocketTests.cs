using HostProgram;
using Xunit;

namespace Tests;

public class SocketTests
{
    [Fact]
    public void Placeholder() => Assert.NotNull(PartHost.Parts["006"]);
}

using System.Text.Json;
using VelreRa.Models;
using VelreRa.Services;
using Xunit;

namespace VelreRa.Tests;

public class SessionEngineTests
{
    [Fact]
    public void FinishedResultDigestChecksAlsoAfterJsonRoundTrip()
    {
        var engine = new SessionEngine(new SessionSpec { Text = "ab cd", Mode = "Digest QA" });
        foreach (var (c, at) in new[] { ('a', 0.0), ('b', 1.5), ('x', 2.5), ('c', 3.5), ('d', 4.5) }) engine.Insert(c, at);
        var result = engine.Result();
        Assert.True(result.Completed);
        Assert.True(SessionEngine.CheckDigest(result));
        var copy = JsonSerializer.Deserialize<TestResult>(JsonSerializer.Serialize(result))!;
        Assert.True(SessionEngine.CheckDigest(copy));
        Assert.Equal(result.TestId, copy.TestId);
        Assert.False(SessionEngine.CheckDigest(new TestResult { DigestVersion = 3, Digest = copy.Digest, Mode = "changed" }));
    }
}

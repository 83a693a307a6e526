/*
 * These tests cover the ping scan. The parser turns three octet fields plus count, timeout and
 * parallelism text into an input whose range lists the hosts. PingService pings those hosts and
 * reports each result as a PingProgress. The tracker adds up online and offline counts from that
 * progress and builds the summary and tooltip text. InlineProgress hands each report straight to
 * the callback, so the test sees the tracker state as soon as PingManyAsync returns.
 */
using Netkiton.Services.Ping;

namespace Netkiton.Tests;

public class PingTests
{
    [Fact]
    public async Task Scan_OfLoopbackRange_FindsEveryHostOnline()
    {
        // Parses the 127.0.0 network with count 1, a 1000 ms timeout and 64 parallel pings. The
        // error text is the assertion message, so a parse failure shows why.
        Assert.True(PingScanInputParser.TryParse("127", "0", "0", "1", "1000", "64", out var input, out var error), error);
        var tracker = new PingScanStatusTracker();
        var gate = new object();

        await new PingService().PingManyAsync(
            input.Range.Hosts,
            input.Count,
            input.TimeoutMs,
            input.Parallelism,
            new InlineProgress<PingProgress>(progress =>
            {
                // The lock keeps tracker updates one at a time in case reports arrive from several
                // pings at once.
                lock (gate)
                {
                    tracker.ApplyProgress(progress);
                }
            }),
            CancellationToken.None);

        // The range leaves out .0 and .255. The last host is .254, and the summary expects 254
        // hosts, all online.
        Assert.Equal("127.0.0.254", input.Range.Hosts[^1]);
        Assert.Equal("扫描完成：共 254 个，在线 254 个，离线 0 个。", tracker.BuildCompletedSummary(input.Range));
    }

    [Theory]
    [InlineData("", "0", "0", "1", "1000", "64", "网段第 1 段不能为空")]
    [InlineData("127", "256", "0", "1", "1000", "64", "网段第 2 段必须在 0 到 255 之间")]
    [InlineData("127", "0", "x", "1", "1000", "64", "网段第 3 段必须是整数")]
    [InlineData("127", "0", "0", "0", "1000", "64", "次数不能小于 1")]
    public void TryParse_RejectsBadFields(string o1, string o2, string o3, string count, string timeout, string parallel, string expectedError)
    {
        Assert.False(PingScanInputParser.TryParse(o1, o2, o3, count, timeout, parallel, out var input, out var error));
        Assert.Null(input);
        Assert.Contains(expectedError, error);
    }

    [Fact]
    public async Task PingHostAsync_ReportsBadAddressAsFailure()
    {
        // 999 is above 255, so this is not a valid IPv4 address. The test expects a failed result
        // that names the host, not an exception.
        var result = await new PingService().PingHostAsync("127.0.0.999", 1, 100);

        Assert.False(result.Success);
        Assert.Contains("127.0.0.999", result.Error);
    }

    [Fact]
    public async Task PingManyAsync_StopsWhenCancelled()
    {
        using var cts = new CancellationTokenSource();
        var reported = 0;
        var hosts = new PingScanRange(127, 0, 0).Hosts;

        // Parallelism is 1, and the first report cancels the token. Fewer reports than hosts shows
        // that the scan stopped early.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new PingService().PingManyAsync(
            hosts, 1, 1000, 1, new InlineProgress<PingProgress>(_ =>
            {
                reported++;
                cts.Cancel();
            }), cts.Token));

        Assert.True(reported < hosts.Count);
    }

    [Fact]
    public void Tracker_CountsOfflineResultAndDescribesIt()
    {
        var tracker = new PingScanStatusTracker();
        // Four sent and zero received, with the three optional fields null, marks the host
        // offline.
        var result = new PingResult("10.0.0.9", 4, 0, null, null, null, "请求超时");

        var state = tracker.ApplyProgress(new PingProgress("10.0.0.9", result));

        Assert.False(state.IsOnline);
        Assert.Equal((0, 1), (state.OnlineCount, state.OfflineCount));
        Assert.Equal("10.0.0.9\n离线\n发送 4，接收 0\n错误: 请求超时", state.Tooltip);
    }

    /// <summary>
    /// Unlike Progress&lt;T&gt;, which posts to the captured synchronization context, this calls
    /// the delegate on the reporting thread.
    /// </summary>
    private sealed class InlineProgress<T>(Action<T> report) : IProgress<T>
    {
        public void Report(T value) => report(value);
    }
}

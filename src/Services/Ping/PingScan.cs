/*
 * Parses the ping page's text fields into a scan of one /24 and tracks a running scan's results
 * for display. PingScanInputParser checks the fields in turn and builds a PingScanInput whose
 * PingScanRange holds hosts .1 to .254. Each finished host's PingProgress then goes to
 * PingScanStatusTracker.ApplyProgress, which updates the tracker's counters and returns the texts
 * and totals to show. The counters start at zero and are never reset, so one tracker serves one
 * scan.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Netkiton.Services.Ping;

/// <summary>
/// The 254 hosts a.b.c.1 to a.b.c.254 of a /24, in order.
/// </summary>
public sealed class PingScanRange
{
    public PingScanRange(int octet1, int octet2, int octet3)
    {
        // Hosts .0 and .255 are left out. The list is built once, so HostCount is always 254.
        Hosts = Enumerable.Range(1, 254).Select(i => $"{octet1}.{octet2}.{octet3}.{i}").ToList();
    }

    public IReadOnlyList<string> Hosts { get; }

    public int HostCount => Hosts.Count;
}

/// <summary>
/// Count is the number of echo requests per host and TimeoutMs is the timeout for each request.
/// Parallelism is the largest number of hosts PingService pings at once.
/// </summary>
public sealed record PingScanInput(PingScanRange Range, int Count, int TimeoutMs, int Parallelism);

public static class PingScanInputParser
{
    public static bool TryParse(
        string octet1,
        string octet2,
        string octet3,
        string count,
        string timeout,
        string parallel,
        [NotNullWhen(true)] out PingScanInput? input,
        out string error)
    {
        input = null;
        // The fields are checked in order, and the || chain stops at the first failure, so error
        // holds that field's message. The octets allow 0 to 255, while count, timeout and
        // parallelism must be at least 1.
        if (!TryParseField(octet1, "网段第 1 段", 0, 255, out var first, out error)
            || !TryParseField(octet2, "网段第 2 段", 0, 255, out var second, out error)
            || !TryParseField(octet3, "网段第 3 段", 0, 255, out var third, out error)
            || !TryParseField(count, "次数", 1, int.MaxValue, out var countValue, out error)
            || !TryParseField(timeout, "超时", 1, int.MaxValue, out var timeoutMs, out error)
            || !TryParseField(parallel, "并发", 1, int.MaxValue, out var parallelism, out error))
        {
            return false;
        }

        input = new PingScanInput(new PingScanRange(first, second, third), countValue, timeoutMs, parallelism);
        return true;
    }

    private static bool TryParseField(string? text, string fieldName, int min, int max, out int value, out string error)
    {
        var trimmed = (text ?? string.Empty).Trim();
        error = string.Empty;
        if (trimmed.Length == 0)
        {
            value = 0;
            error = $"{fieldName}不能为空。";
            return false;
        }

        // AllowLeadingSign lets "-1" parse, so it fails the range check and gets a range message
        // rather than a not-an-integer message.
        if (!int.TryParse(trimmed, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
        {
            error = $"{fieldName}必须是整数: {trimmed}";
            return false;
        }

        if (value < min || value > max)
        {
            // When there is no upper bound, only the lower bound is named; for example, a count of
            // "0" gets the lower-bound message.
            error = max == int.MaxValue ? $"{fieldName}不能小于 {min}。" : $"{fieldName}必须在 {min} 到 {max} 之间。";
            return false;
        }

        return true;
    }
}

public sealed record PingScanProgressState(string Host, bool IsOnline, string Tooltip, int OnlineCount, int OfflineCount, string SummaryText);

/// <summary>
/// Keeps one scan's online and offline counts and builds the texts the page shows.
/// </summary>
public sealed class PingScanStatusTracker
{
    private int _onlineCount;
    private int _offlineCount;

    /// <summary>
    /// Each call counts one host as online or offline by Result.Success, meaning at least one reply
    /// came back. It returns that host's state with the running totals; for example, after 3 online
    /// and 2 offline the summary reports 5 done.
    /// </summary>
    public PingScanProgressState ApplyProgress(PingProgress progress)
    {
        var isOnline = progress.Result.Success;
        if (isOnline)
        {
            _onlineCount++;
        }
        else
        {
            _offlineCount++;
        }

        var summary = $"正在扫描，已完成 {_onlineCount + _offlineCount} 个";
        return new PingScanProgressState(progress.Host, isOnline, BuildTooltip(progress.Result), _onlineCount, _offlineCount, summary);
    }

    public string BuildStartSummary(PingScanRange range)
    {
        return $"正在扫描 {range.Hosts[0]} - {range.Hosts[^1]} ...";
    }

    public string BuildStartLog(PingScanInput input)
    {
        return $"开始 Ping {input.Range.Hosts[0]} - {input.Range.Hosts[^1]}，次数 {input.Count}，超时 {input.TimeoutMs} ms，并发 {input.Parallelism}。";
    }

    public string BuildCompletedSummary(PingScanRange range)
    {
        // The total is the size of the range, not the number of hosts counted, so if a scan stops
        // early, online plus offline can be less than the total.
        return $"扫描完成：共 {range.HostCount} 个，在线 {_onlineCount} 个，离线 {_offlineCount} 个。";
    }

    public static string BuildTooltip(PingResult result)
    {
        // Round-trip times are shown only on success, because that is when Received > 0 and the
        // values are set. A failure without error text gets the no-response text.
        var detail = result.Success
            ? $"延迟: 最小 {result.MinRoundtripMs} ms，平均 {result.AvgRoundtripMs} ms，最大 {result.MaxRoundtripMs} ms"
            : $"错误: {result.Error ?? "无响应"}";
        return string.Join('\n', result.Host, result.Success ? "在线" : "离线", $"发送 {result.Sent}，接收 {result.Received}", detail);
    }
}

using System.Net;
using System.Net.NetworkInformation;

namespace Netkiton.Services.Ping;

public sealed record PingResult(
    string Host,
    int Sent,
    int Received,
    long? MinRoundtripMs,
    long? AvgRoundtripMs,
    long? MaxRoundtripMs,
    string? Error)
{
    public bool Success => Received > 0;
}

public sealed record PingProgress(string Host, PingResult Result);

public sealed class PingService
{
    /// <summary>
    /// Sends <paramref name="count"/> echo requests one after another. A bad address or a failed
    /// send gives a failed result instead of an exception; only cancellation throws.
    /// </summary>
    public async Task<PingResult> PingHostAsync(string ip, int count, int timeoutMs, CancellationToken cancellationToken = default)
    {
        if (!IPAddress.TryParse(ip, out var address))
        {
            return new PingResult(ip, 0, 0, null, null, null, $"无效的 IP 地址: {ip}");
        }

        var roundtrips = new List<long>();
        string? error = null;
        // The namespace Netkiton.Services.Ping hides the Ping class, so it is named in full.
        using var ping = new System.Net.NetworkInformation.Ping();
        for (var i = 0; i < count; i++)
        {
            try
            {
                var reply = await ping.SendPingAsync(address, TimeSpan.FromMilliseconds(timeoutMs), cancellationToken: cancellationToken);
                if (reply.Status == IPStatus.Success)
                {
                    roundtrips.Add(reply.RoundtripTime);
                }
                else
                {
                    error = reply.Status == IPStatus.TimedOut ? "请求超时" : reply.Status.ToString();
                }
            }
            catch (PingException ex)
            {
                error = ex.InnerException?.Message ?? ex.Message;
            }
        }

        if (roundtrips.Count == 0)
        {
            return new PingResult(ip, count, 0, null, null, null, error);
        }

        return new PingResult(ip, count, roundtrips.Count, roundtrips.Min(), (long)roundtrips.Average(), roundtrips.Max(), error);
    }

    /// <summary>
    /// Pings at most <paramref name="parallelism"/> hosts at once and reports each host as it
    /// finishes; cancellation throws OperationCanceledException.
    /// </summary>
    public Task PingManyAsync(
        IEnumerable<string> hosts,
        int count,
        int timeoutMs,
        int parallelism,
        IProgress<PingProgress>? progress,
        CancellationToken cancellationToken)
    {
        var options = new ParallelOptions { MaxDegreeOfParallelism = parallelism, CancellationToken = cancellationToken };
        return Parallel.ForEachAsync(hosts, options, async (host, token) =>
        {
            var result = await PingHostAsync(host, count, timeoutMs, token);
            progress?.Report(new PingProgress(host, result));
        });
    }
}

/*
 * Holds one network adapter's details as display texts plus a DHCP flag, set once through
 * init-only properties. Every string starts empty and the DNS list starts as an empty list, so a
 * value that was not found reads as empty rather than null.
 */
namespace Netkiton.Interop.NetConfig;

public sealed class NetworkAdapterInfo
{
    /// <summary>
    /// The connection name that netsh takes as name=.
    /// </summary>
    public string ConnectionId { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string StatusText { get; init; } = string.Empty;
    public string ConnectionStatusText { get; init; } = string.Empty;
    public string MacAddress { get; init; } = string.Empty;
    public string Manufacturer { get; init; } = string.Empty;
    public string Model { get; init; } = string.Empty;
    public bool DhcpEnabled { get; init; }
    public string PrimaryIp { get; init; } = string.Empty;
    public string PrimaryMask { get; init; } = string.Empty;
    public string PrimaryGateway { get; init; } = string.Empty;
    public IReadOnlyList<string> DnsServers { get; init; } = [];
}

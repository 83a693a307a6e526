/*
 * Reads this machine's network adapters through System.Net.NetworkInformation and turns each one
 * into a NetworkAdapterInfo with display texts. GetAllAdaptersAsync filters adapters by type and
 * maps each remaining one through ToAdapterInfo. ToAdapterInfo picks the first IPv4 address and
 * gateway and collects all IPv4 DNS servers, and it uses DescribeStatus to name the operational
 * status.
 */
using Netkiton.Interop.NetConfig;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Netkiton.Services.NetConfig;

public sealed class NetworkAdapterQueryService
{
    /// <summary>
    /// Reads the adapters off the UI thread. Loopback and tunnel adapters are hidden unless
    /// <paramref name="showAll"/> is set.
    /// </summary>
    public Task<IReadOnlyList<NetworkAdapterInfo>> GetAllAdaptersAsync(bool showAll)
    {
        // The query, the filter and the mapping all run on a pool thread, and the list is built
        // there, so the caller only awaits the finished list.
        return Task.Run<IReadOnlyList<NetworkAdapterInfo>>(() => NetworkInterface.GetAllNetworkInterfaces()
            .Where(nic => showAll
                || (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel))
            .Select(ToAdapterInfo)
            .ToList());
    }

    private static NetworkAdapterInfo ToAdapterInfo(NetworkInterface nic)
    {
        var properties = nic.GetIPProperties();
        // Only the first IPv4 unicast address is shown. An adapter without one gets an empty IP
        // and mask.
        var unicast = properties.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
        // GetIPv4Properties throws for adapters without IPv4, and IsDhcpEnabled is read only on
        // Windows because it throws elsewhere.
        var dhcpEnabled = OperatingSystem.IsWindows()
            && nic.Supports(NetworkInterfaceComponent.IPv4)
            && properties.GetIPv4Properties().IsDhcpEnabled;

        // The MAC address is its bytes as two-digit uppercase hex joined by dashes. A missing IPv4
        // gateway gives an empty string, and IPv6 DNS servers are dropped.
        return new NetworkAdapterInfo
        {
            ConnectionId = nic.Name,
            Description = nic.Description,
            StatusText = nic.OperationalStatus == OperationalStatus.Up ? "已启用" : "未启用",
            ConnectionStatusText = DescribeStatus(nic.OperationalStatus),
            MacAddress = string.Join("-", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))),
            DhcpEnabled = dhcpEnabled,
            PrimaryIp = unicast?.Address.ToString() ?? string.Empty,
            PrimaryMask = unicast?.IPv4Mask.ToString() ?? string.Empty,
            PrimaryGateway = properties.GatewayAddresses
                .Select(g => g.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty,
            DnsServers = properties.DnsAddresses
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.ToString())
                .ToList()
        };
    }

    /// <summary>
    /// Maps each known operational status to a status text. Any status not listed, such as Unknown,
    /// falls through to the default text.
    /// </summary>
    private static string DescribeStatus(OperationalStatus status)
    {
        return status switch
        {
            OperationalStatus.Up => "已连接",
            OperationalStatus.Down => "已断开",
            OperationalStatus.Testing => "测试中",
            OperationalStatus.Dormant => "等待连接",
            OperationalStatus.NotPresent => "设备不存在",
            OperationalStatus.LowerLayerDown => "下层连接断开",
            _ => "未知"
        };
    }
}

/*
 * Computes a subnet's network, broadcast and host range from an address and a mask given in dotted
 * or prefix form, using Ipv4Parser for parsing and formatting. TryCalculate returns false with an
 * error text, or true with a SubnetInfo holding the formatted addresses.
 */
using System.Diagnostics.CodeAnalysis;

namespace Netkiton.Services.Subnet;

public sealed record SubnetInfo(
    string NetworkAddress,
    string BroadcastAddress,
    string Mask,
    int PrefixLength,
    string FirstHost,
    string LastHost,
    long UsableHosts);

public static class SubnetCalculator
{
    public static bool TryCalculate(string ip, string mask, [NotNullWhen(true)] out SubnetInfo? info, out string error)
    {
        info = null;
        if (!Ipv4Parser.TryParseAddress(ip, out var address))
        {
            error = $"IP 地址无效: {ip}";
            return false;
        }

        if (!Ipv4Parser.TryParseMask(mask, out var prefixLength))
        {
            error = $"子网掩码无效: {mask}";
            return false;
        }

        var maskValue = Ipv4Parser.PrefixToMask(prefixLength);
        var network = address & maskValue;
        var broadcast = network | ~maskValue;
        // A /31 link uses both of its addresses and a /32 is the single host; wider subnets keep
        // their network and broadcast addresses out of the host range.
        var (first, last, usable) = prefixLength switch
        {
            32 => (address, address, 1L),
            31 => (network, broadcast, 2L),
            _ => (network + 1, broadcast - 1, (1L << (32 - prefixLength)) - 2)
        };

        // For /26 the hosts run from .65 to .126 and usable is 2^6 - 2 = 62. The count is a long,
        // so /0 gives 2^32 - 2 without overflowing.
        info = new SubnetInfo(
            Ipv4Parser.Format(network),
            Ipv4Parser.Format(broadcast),
            Ipv4Parser.Format(maskValue),
            prefixLength,
            Ipv4Parser.Format(first),
            Ipv4Parser.Format(last),
            usable);
        error = string.Empty;
        return true;
    }
}

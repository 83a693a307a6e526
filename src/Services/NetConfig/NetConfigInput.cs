namespace Netkiton.Services.NetConfig;

public enum NetConfigMode
{
    Dhcp,
    Static
}

public sealed record IpConfigInput(string Ip, string Mask, string Gateway);

public sealed record DnsConfigInput(IReadOnlyList<string> Servers);

public sealed record NetConfigInput(NetConfigMode IpMode, NetConfigMode DnsMode, IpConfigInput IpInput, DnsConfigInput DnsInput)
{
    /// <summary>
    /// Builds the input from the page's text boxes; each DNS box may hold several addresses
    /// separated by ',', and the servers keep the order they were typed in.
    /// </summary>
    public static NetConfigInput FromRaw(bool ipManual, bool dnsManual, string ip, string mask, string gateway, string dns1, string dns2)
    {
        var servers = $"{dns1},{dns2}".Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return new NetConfigInput(
            ipManual ? NetConfigMode.Static : NetConfigMode.Dhcp,
            dnsManual ? NetConfigMode.Static : NetConfigMode.Dhcp,
            new IpConfigInput(ip.Trim(), mask.Trim(), gateway.Trim()),
            new DnsConfigInput(servers));
    }
}

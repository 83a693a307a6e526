/*
 * Checks an adapter's IP and DNS settings and applies them by running netsh. Validate checks only
 * the parts set to static, using Ipv4Parser, and returns the first error along with any warnings.
 * ApplyAsync turns the same inputs into netsh command lines through BuildNetshCommands and runs
 * them one at a time through ProcessRunner, stopping at the first failure; Describe builds the
 * success message. ApplyAsync does no checking of its own: in static DNS mode BuildNetshCommands
 * reads Servers[0], so it relies on input that has passed Validate.
 */
namespace Netkiton.Services.NetConfig;

public sealed record NetConfigValidationResult(bool IsValid, string? Error, IReadOnlyList<string> Warnings);

public sealed record NetConfigApplyResult(bool Success, string? Error, string? Message);

public static class NetConfigFacade
{
    /// <summary>
    /// Checks the fields that the chosen modes use; DHCP modes need none. The first error found is
    /// reported, while warnings collect and do not block the apply.
    /// </summary>
    public static NetConfigValidationResult Validate(NetConfigMode ipMode, NetConfigMode dnsMode, IpConfigInput ipInput, DnsConfigInput dnsInput)
    {
        var warnings = new List<string>();
        // In DHCP IP mode every IP check is skipped, so the IP, mask and gateway fields may be
        // empty or unparsable.
        var error = ipMode == NetConfigMode.Static ? ValidateStaticIp(ipInput, warnings) : null;
        // DNS is checked only after the IP part passes, so at most one error is reported.
        if (error == null && dnsMode == NetConfigMode.Static)
        {
            error = ValidateDns(dnsInput);
        }

        return new NetConfigValidationResult(error == null, error, warnings);
    }

    /// <summary>
    /// Runs netsh once per setting and stops at the first command that fails, reporting what netsh
    /// printed.
    /// </summary>
    public static async Task<NetConfigApplyResult> ApplyAsync(string interfaceName, NetConfigMode ipMode, NetConfigMode dnsMode, IpConfigInput ipInput, DnsConfigInput dnsInput)
    {
        foreach (var arguments in BuildNetshCommands(interfaceName, ipMode, dnsMode, ipInput, dnsInput))
        {
            var result = await ProcessRunner.RunAsync("netsh", arguments);
            if (!result.Success)
            {
                // Error holds netsh's combined output, or ProcessRunner's start-failure text. Any
                // commands before the failing one have already been applied.
                return new NetConfigApplyResult(false, result.Output, null);
            }
        }

        return new NetConfigApplyResult(true, null, $"网卡 {interfaceName}: {Describe(ipMode, dnsMode, ipInput, dnsInput)}");
    }

    internal static string Describe(NetConfigMode ipMode, NetConfigMode dnsMode, IpConfigInput ipInput, DnsConfigInput dnsInput)
    {
        var gatewayText = string.IsNullOrEmpty(ipInput.Gateway) ? "未设置" : ipInput.Gateway;
        var ipText = ipMode == NetConfigMode.Static
            ? $"IP地址 {ipInput.Ip}，子网掩码 {ipInput.Mask}，默认网关 {gatewayText}"
            : "自动获取 IP 地址 (DHCP)";
        var dnsText = dnsMode == NetConfigMode.Static
            ? "DNS服务器 " + string.Join(", ", dnsInput.Servers)
            : "自动获取 DNS 服务器";
        return $"{ipText}；{dnsText}";
    }

    private static string? ValidateStaticIp(IpConfigInput input, List<string> warnings)
    {
        if (string.IsNullOrEmpty(input.Ip))
        {
            return "请输入 IP 地址。";
        }

        if (!Ipv4Parser.TryParseAddress(input.Ip, out var address))
        {
            return $"IP 地址格式无效: {input.Ip}";
        }

        if (string.IsNullOrEmpty(input.Mask))
        {
            return "请输入子网掩码。";
        }

        if (!Ipv4Parser.TryParseMask(input.Mask, out var prefixLength))
        {
            return $"子网掩码无效: {input.Mask}";
        }

        var mask = Ipv4Parser.PrefixToMask(prefixLength);
        // /31 and /32 subnets have no separate network and broadcast addresses.
        if (prefixLength <= 30 && (address & ~mask) == 0)
        {
            return $"IP 地址 {input.Ip} 是子网的网络地址，不能分配给网卡。";
        }

        if (prefixLength <= 30 && (address | mask) == uint.MaxValue)
        {
            return $"IP 地址 {input.Ip} 是子网的广播地址，不能分配给网卡。";
        }

        // A missing gateway is accepted with a warning, and the subnet check below is skipped.
        if (string.IsNullOrEmpty(input.Gateway))
        {
            warnings.Add("未设置默认网关，将无法访问其他网段。");
            return null;
        }

        if (!Ipv4Parser.TryParseAddress(input.Gateway, out var gateway))
        {
            return $"默认网关格式无效: {input.Gateway}";
        }

        if ((gateway & mask) != (address & mask))
        {
            warnings.Add($"默认网关 {input.Gateway} 不在 IP 地址所在的子网内。");
        }

        return null;
    }

    private static string? ValidateDns(DnsConfigInput input)
    {
        if (input.Servers.Count == 0)
        {
            return "请至少输入一个 DNS 服务器。";
        }

        // Only the first unparsable server is named. Each entry must be a full dotted address.
        var invalid = input.Servers.FirstOrDefault(server => !Ipv4Parser.TryParseAddress(server, out _));
        return invalid == null ? null : $"DNS 服务器地址无效: {invalid}";
    }

    private static IEnumerable<string> BuildNetshCommands(string interfaceName, NetConfigMode ipMode, NetConfigMode dnsMode, IpConfigInput ipInput, DnsConfigInput dnsInput)
    {
        // The connection name is quoted so that names containing spaces stay a single argument.
        var name = $"name=\"{interfaceName}\"";
        if (ipMode == NetConfigMode.Static)
        {
            // netsh takes only a dotted mask, so a typed prefix is converted.
            Ipv4Parser.TryParseMask(ipInput.Mask, out var prefixLength);
            // Validate has already accepted this mask. For example, "/24" becomes prefix 24 and
            // then 255.255.255.0.
            var mask = Ipv4Parser.Format(Ipv4Parser.PrefixToMask(prefixLength));
            var command = $"interface ipv4 set address {name} source=static address={ipInput.Ip} mask={mask}";
            // The gateway= part is left out when no gateway was typed.
            yield return string.IsNullOrEmpty(ipInput.Gateway) ? command : $"{command} gateway={ipInput.Gateway}";
        }
        else
        {
            yield return $"interface ipv4 set address {name} source=dhcp";
        }

        // Automatic DNS needs only one command. In static mode, the set command below replaces the
        // list with the first server, and the rest are then added after it.
        if (dnsMode != NetConfigMode.Static)
        {
            yield return $"interface ipv4 set dnsservers {name} source=dhcp";
            yield break;
        }

        yield return $"interface ipv4 set dnsservers {name} source=static address={dnsInput.Servers[0]} register=primary validate=no";
        // Additional servers get index 2, 3 and so on after the primary, which keeps the order
        // they were typed in.
        for (var i = 1; i < dnsInput.Servers.Count; i++)
        {
            yield return $"interface ipv4 add dnsservers {name} address={dnsInput.Servers[i]} index={i + 1} validate=no";
        }
    }
}

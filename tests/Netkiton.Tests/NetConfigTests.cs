/*
 * Tests network config input parsing, validation, netsh command building and adapter listing. The
 * validation cases build their input through NetConfigInput.FromRaw, the same way the page does.
 * The ApplyAsync cases first put a stubs folder containing a netsh program at the front of PATH,
 * so ProcessRunner starts that program instead of the system's. The adapter test reads the live
 * machine's adapters and expects a loopback adapter named "lo".
 */
using Netkiton.Services.NetConfig;
using Netkiton.Views;

namespace Netkiton.Tests;

public class NetConfigTests
{
    [Fact]
    public async Task AdapterList_ShowsLoopbackOnlyWhenAllAreShown()
    {
        var service = new NetworkAdapterQueryService();

        // Both calls query the live adapters. The loopback adapter must appear in the unfiltered
        // list only, with mask 255.0.0.0.
        var all = await service.GetAllAdaptersAsync(showAll: true);
        var filtered = await service.GetAllAdaptersAsync(showAll: false);

        var loopback = Assert.Single(all, a => a.ConnectionId == "lo");
        Assert.DoesNotContain(filtered, a => a.ConnectionId == "lo");
        Assert.Equal("255.0.0.0", loopback.PrimaryMask);
        Assert.Contains("IP地址: 127.0.0.1", NetConfigDetailFormatter.Format(loopback));
    }

    [Theory]
    [InlineData("", "24", "", "请输入 IP 地址")]
    [InlineData("10.0.0.300", "24", "", "IP 地址格式无效")]
    [InlineData("10.0.0.5", "", "", "请输入子网掩码")]
    [InlineData("10.0.0.5", "255.0.255.0", "", "子网掩码无效")]
    [InlineData("10.0.0.5", "/33", "", "子网掩码无效")]
    [InlineData("10.0.0.0", "/24", "", "网络地址")]
    [InlineData("10.0.0.255", "255.255.255.0", "", "广播地址")]
    [InlineData("10.0.0.5", "24", "10.0.0", "默认网关格式无效")]
    public void Validate_RejectsBadStaticIp(string ip, string mask, string gateway, string expectedError)
    {
        // IP is set to manual and DNS to automatic, so only the IP fields are checked.
        var input = NetConfigInput.FromRaw(true, false, ip, mask, gateway, "", "");

        var result = NetConfigFacade.Validate(input.IpMode, input.DnsMode, input.IpInput, input.DnsInput);

        Assert.False(result.IsValid);
        Assert.Contains(expectedError, result.Error);
    }

    [Theory]
    [InlineData("10.0.0.5", "24", "10.0.0.1", null)]
    [InlineData("10.0.0.0", "31", "10.0.0.1", null)]
    [InlineData("10.0.0.5", "255.255.255.0", "", "未设置默认网关")]
    [InlineData("10.0.0.5", "/24", "10.0.1.1", "不在 IP 地址所在的子网内")]
    public void Validate_AcceptsStaticIpWithWarnings(string ip, string mask, string gateway, string? expectedWarning)
    {
        var input = NetConfigInput.FromRaw(true, false, ip, mask, gateway, "", "");

        var result = NetConfigFacade.Validate(input.IpMode, input.DnsMode, input.IpInput, input.DnsInput);

        Assert.True(result.IsValid, result.Error);
        if (expectedWarning == null)
        {
            Assert.Empty(result.Warnings);
        }
        else
        {
            Assert.Contains(expectedWarning, Assert.Single(result.Warnings));
        }
    }

    /// <summary>
    /// With automatic DNS nothing is checked. Blank boxes split to no servers, and in the last row
    /// 10.0.0 is the first invalid entry.
    /// </summary>
    [Theory]
    [InlineData(false, "", "", null)]
    [InlineData(true, "10.0.0.53,10.0.0.54", "10.0.0.55", null)]
    [InlineData(true, "", " ", "请至少输入一个 DNS 服务器")]
    [InlineData(true, "10.0.0.53", "10.0.0", "DNS 服务器地址无效: 10.0.0")]
    public void Validate_ChecksDnsOnlyWhenManual(bool dnsManual, string dns1, string dns2, string? expectedError)
    {
        // IP is left automatic so that the empty IP fields cannot produce an error first.
        var input = NetConfigInput.FromRaw(false, dnsManual, "", "", "", dns1, dns2);

        var result = NetConfigFacade.Validate(input.IpMode, input.DnsMode, input.IpInput, input.DnsInput);

        Assert.Equal(expectedError == null, result.IsValid);
        if (expectedError != null)
        {
            Assert.Contains(expectedError, result.Error);
        }
    }

    [Fact]
    public async Task ApplyAsync_SendsNetshCommandsForStaticConfiguration()
    {
        // Environment variables set here are inherited by the netsh child process, which the test
        // expects to write one line per command into the file named by NETSH_LOG.
        UseNetshStub();
        var log = Path.GetTempFileName();
        Environment.SetEnvironmentVariable("NETSH_LOG", log);
        var input = NetConfigInput.FromRaw(true, true, "10.1.2.3", "/24", "10.1.2.1", "10.1.2.53", "10.1.2.54");

        var result = await NetConfigFacade.ApplyAsync("lo", input.IpMode, input.DnsMode, input.IpInput, input.DnsInput);

        Assert.True(result.Success, result.Error);
        Assert.Equal(
            [
                "interface ipv4 set address name=lo source=static address=10.1.2.3 mask=255.255.255.0 gateway=10.1.2.1",
                "interface ipv4 set dnsservers name=lo source=static address=10.1.2.53 register=primary validate=no",
                "interface ipv4 add dnsservers name=lo address=10.1.2.54 index=2 validate=no"
            ],
            File.ReadAllLines(log));
    }

    [Fact]
    public async Task ApplyAsync_FailsForMissingInterface()
    {
        UseNetshStub();
        // Everything is DHCP, so the first command already names the interface. The error is
        // netsh's output, which the test expects to mention the unknown name.
        var input = NetConfigInput.FromRaw(false, false, "", "", "", "", "");

        var result = await NetConfigFacade.ApplyAsync("no-such-nic", input.IpMode, input.DnsMode, input.IpInput, input.DnsInput);

        Assert.False(result.Success);
        Assert.Contains("no-such-nic", result.Error);
    }

    /// <summary>
    /// Each row expects the named box to accept or refuse the text. For example, a slash is refused
    /// in the IP box but accepted in the mask box, and a trailing space is refused in a DNS box.
    /// </summary>
    [Theory]
    [InlineData("IpTextBox", "192.168.1.1", true)]
    [InlineData("IpTextBox", "1/24", false)]
    [InlineData("MaskTextBox", "/24", true)]
    [InlineData("MaskTextBox", "1,2", false)]
    [InlineData("Dns1TextBox", "1.1.1.1,8.8.8.8", true)]
    [InlineData("Dns2TextBox", "8.8.8.8 ", false)]
    [InlineData("GatewayTextBox", "a", false)]
    public void InputTextRules_AllowOnlyEachBoxCharacters(string textBoxName, string text, bool expected)
    {
        Assert.Equal(expected, NetConfigInputTextRules.IsInputTextValid(textBoxName, text));
    }

    /// <summary>
    /// Walks up from the test output folder until it finds stubs/netsh, then puts that folder at
    /// the front of PATH. The StartsWith check stops repeated calls from adding it again. If no
    /// ancestor folder holds it, Parent becomes null and the next loop check throws.
    /// </summary>
    private static void UseNetshStub()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory.FullName, "stubs", "netsh")))
        {
            directory = directory.Parent!;
        }

        var stubs = Path.Combine(directory.FullName, "stubs");
        var path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
        if (!path.StartsWith(stubs + Path.PathSeparator, StringComparison.Ordinal))
        {
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + path);
        }
    }
}

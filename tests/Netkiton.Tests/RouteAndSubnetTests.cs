/*
 * These tests read the live route table and check the subnet calculator. The calculator accepts a
 * dotted mask or a /prefix, and it rejects masks whose one bits are not contiguous.
 */
using Netkiton.Services.Route;
using Netkiton.Services.Subnet;

namespace Netkiton.Tests;

public class RouteAndSubnetTests
{
    [Fact]
    public async Task RouteTable_ShowsNetstatOutput()
    {
        var text = await new RouteTableService().GetRouteTableAsync();

        // Runs against the real machine, so it needs netstat output that has a Destination header.
        Assert.Contains("Destination", text);
    }

    [Theory]
    [InlineData("255.255.255.192")]
    [InlineData("/26")]
    public void Calculate_DescribesSubnet(string mask)
    {
        Assert.True(SubnetCalculator.TryCalculate("192.168.1.130", mask, out var info, out var error), error);
        // A /26 makes blocks of 64, so .130 falls in .128 to .191. Taking away the network and
        // broadcast addresses leaves .129 to .190, which is 64 − 2 = 62 hosts.
        Assert.Equal(new SubnetInfo("192.168.1.128", "192.168.1.191", "255.255.255.192", 26, "192.168.1.129", "192.168.1.190", 62), info);
    }

    [Theory]
    [InlineData("31", "10.0.0.0", "10.0.0.1", 2)]
    [InlineData("32", "10.0.0.1", "10.0.0.1", 1)]
    public void Calculate_UsesEveryAddressOfPointToPointSubnets(string mask, string first, string last, long hosts)
    {
        // /31 and /32 reserve no network or broadcast address, so every address counts as a host.
        Assert.True(SubnetCalculator.TryCalculate("10.0.0.1", mask, out var info, out _));
        Assert.Equal((first, last, hosts), (info.FirstHost, info.LastHost, info.UsableHosts));
    }

    [Fact]
    public void Calculate_RejectsNonContiguousMask()
    {
        Assert.False(SubnetCalculator.TryCalculate("10.0.0.1", "255.0.255.0", out _, out var error));
        Assert.Contains("子网掩码无效", error);
    }
}

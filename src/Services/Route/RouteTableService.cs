namespace Netkiton.Services.Route;

public sealed class RouteTableService
{
    /// <summary>
    /// Returns the output of "netstat -rn", or the failure text when the command fails.
    /// </summary>
    public async Task<string> GetRouteTableAsync()
    {
        var result = await ProcessRunner.RunAsync("netstat", "-rn");
        return result.Success ? result.Output : "读取路由表失败: " + result.Output;
    }
}

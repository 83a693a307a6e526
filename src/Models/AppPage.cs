/*
 * Lists the pages that the main window can switch between.
 */
namespace Netkiton.Models;

public enum AppPage
{
    NetConfig,
    Route,
    Ping,
    Subnet
}

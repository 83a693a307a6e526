/*
 * Holds the main window's navigation entries and the selected entry. A change of selection raises
 * PropertyChanged, so bound views can switch pages.
 */
using Netkiton.Models;
using System.ComponentModel;

namespace Netkiton.ViewModels;

public sealed class MainViewModel : INotifyPropertyChanged
{
    public MainViewModel()
    {
        // The network config page is selected at start, matching the view the window shows first.
        SelectedItem = NavigationItems[0];
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public IReadOnlyList<NavigationItem> NavigationItems { get; } =
    [
        new("网络配置", AppPage.NetConfig),
        new("路由表", AppPage.Route),
        new("Ping 扫描", AppPage.Ping),
        new("子网计算", AppPage.Subnet)
    ];

    public NavigationItem? SelectedItem
    {
        get;
        set
        {
            // Records compare by value, so setting an equal item again raises no event.
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedItem)));
        }
    }
}

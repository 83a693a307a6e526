using Netkiton.Services.Route;
using System.Windows;
using System.Windows.Controls;

namespace Netkiton.Views;

public partial class RouteView : UserControl
{
    private readonly RouteTableService _routeService = new();

    public RouteView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        await LoadRouteTableAsync();
    }

    private async void RefreshButton_OnClick(object sender, RoutedEventArgs e)
    {
        await LoadRouteTableAsync();
    }

    /// <summary>
    /// The service returns the failure text instead of throwing, so the box always gets a result.
    /// </summary>
    private async Task LoadRouteTableAsync()
    {
        RefreshButton.IsEnabled = false;
        RouteTextBox.Text = "正在读取路由表...";
        RouteTextBox.Text = await _routeService.GetRouteTableAsync();
        RefreshButton.IsEnabled = true;
    }
}

/*
 * Hosts the application shell. At construction it fits the window to the screen work area, shows
 * the assembly version, and checks admin status once to set the status label and the elevate
 * button. When the window loads, and on each later navigation change, it builds a new view for the
 * selected page and puts it in ContentHost. The elevate button either shuts this instance down or
 * restores itself and shows a warning.
 */
using Netkiton.Interop;
using Netkiton.Models;
using Netkiton.ViewModels;
using Netkiton.Views;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Netkiton;

public partial class MainWindow : Window
{
    /// <summary>
    /// Set once in the constructor and never refreshed, so the admin label reflects the state at
    /// startup.
    /// </summary>
    private bool _isAdmin;

    public MainWindow()
    {
        InitializeComponent();
        ApplyInitialWindowBounds();
        UpdateVersionUi();

        _isAdmin = AdminHelper.IsAdministrator();
        UpdateAdminUi();
        Loaded += MainWindow_Loaded;
    }

    private void ApplyInitialWindowBounds()
    {
        var workArea = SystemParameters.WorkArea;
        // A 48-pixel margin keeps the window inside the work area. For example, with a 1040-high
        // work area and a requested height of 1200, Height becomes 992, unless MinHeight is
        // larger, because Math.Max is applied last.
        var maxWidth = workArea.Width - 48;
        var maxHeight = workArea.Height - 48;

        Width = Math.Max(MinWidth, Math.Min(Width, maxWidth));
        Height = Math.Max(MinHeight, Math.Min(Height, maxHeight));
        MaxWidth = workArea.Width;
        MaxHeight = workArea.Height;
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is MainViewModel viewModel && viewModel.SelectedItem != null)
        {
            ContentHost.Content = CreateViewForPage(viewModel.SelectedItem.Page);
            return;
        }

        ContentHost.Content = new NetConfigView();
    }

    private void NavigationList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection can change before the window has loaded; the first page is placed by
        // MainWindow_Loaded, so early events are ignored.
        if (!IsLoaded || ContentHost == null)
        {
            return;
        }

        if (DataContext is not MainViewModel viewModel || viewModel.SelectedItem == null)
        {
            return;
        }

        ContentHost.Content = CreateViewForPage(viewModel.SelectedItem.Page);
    }

    private UserControl CreateViewForPage(AppPage page)
    {
        // Each call creates a new view, so switching pages drops the previous view's state;
        // unlisted pages fall back to NetConfigView.
        return page switch
        {
            AppPage.NetConfig => new NetConfigView(),
            AppPage.Route => new RouteView(),
            AppPage.Ping => new PingView(),
            AppPage.Subnet => new SubnetView(),
            _ => new NetConfigView()
        };
    }

    private void UpdateAdminUi()
    {
        if (_isAdmin)
        {
            AdminStatusText.Text = "管理员模式";
            ElevateButton.Visibility = Visibility.Collapsed;
            return;
        }

        AdminStatusText.Text = "标准权限";
        ElevateButton.Visibility = Visibility.Visible;
    }

    private void UpdateVersionUi()
    {
        var rawVersion = Assembly.GetExecutingAssembly()
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;

        // Drops everything from the first '+', so "1.2.3+build" shows as "v1.2.3". A missing
        // attribute or empty result shows "v0.0.0".
        var semanticVersion = rawVersion?.Split('+')[0];
        VersionText.Text = string.IsNullOrWhiteSpace(semanticVersion)
            ? "v0.0.0"
            : $"v{semanticVersion}";
    }

    private void ElevateButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Disabled while the request runs so it cannot be started twice.
        ElevateButton.IsEnabled = false;
        ElevateButton.Content = "正在请求权限...";

        if (AdminHelper.TryRunAsAdministrator())
        {
            // TryRunAsAdministrator returned true, so this instance exits.
            Application.Current.Shutdown();
            return;
        }

        // On failure the button text and enabled state are restored before the warning is shown.
        ElevateButton.IsEnabled = true;
        ElevateButton.Content = "以管理员身份重启";
        MessageBox.Show("未能获取管理员权限（可能是用户取消或系统限制）。", "权限提示", MessageBoxButton.OK, MessageBoxImage.Warning);
    }
}

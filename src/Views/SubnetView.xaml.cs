/*
 * Code-behind for the subnet calculator page. The calculate button passes the two text boxes to
 * SubnetCalculator and writes either the error or a six-line result into the result box.
 */
using Netkiton.Services.Subnet;
using System.Windows;
using System.Windows.Controls;

namespace Netkiton.Views;

public partial class SubnetView : UserControl
{
    public SubnetView()
    {
        InitializeComponent();
    }

    private void CalculateButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Invalid input shows its error text in the result box instead of a result.
        if (!SubnetCalculator.TryCalculate(IpTextBox.Text, MaskTextBox.Text, out var info, out var error))
        {
            ResultTextBox.Text = error;
            return;
        }

        ResultTextBox.Text = string.Join(Environment.NewLine,
            $"网络地址: {info.NetworkAddress}",
            $"广播地址: {info.BroadcastAddress}",
            $"子网掩码: {info.Mask} (/{info.PrefixLength})",
            $"第一个可用地址: {info.FirstHost}",
            $"最后一个可用地址: {info.LastHost}",
            $"可用主机数: {info.UsableHosts}");
    }
}

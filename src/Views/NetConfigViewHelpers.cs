/*
 * Static helpers used by NetConfigView: clipboard actions on the details box, formatting of an
 * adapter's details, per-character rules for the IP, mask and DNS boxes, and the text written to
 * the status log. Status messages end with a newline so they can be appended directly. An empty
 * string means there is nothing to log.
 */
using Netkiton.Interop.NetConfig;
using Netkiton.Services.NetConfig;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Netkiton.Views;

internal static class NetConfigClipboardActions
{
    public static void CopySelected(TextBox textBox)
    {
        // With nothing selected, the clipboard is left unchanged.
        if (string.IsNullOrEmpty(textBox.SelectedText))
        {
            return;
        }

        TrySetClipboardText(textBox.SelectedText);
    }

    public static void SelectAll(TextBox textBox)
    {
        // Focus comes first so the selection is visible.
        textBox.Focus();
        textBox.SelectAll();
    }

    public static void CopyAll(TextBox textBox)
    {
        // Blank or whitespace-only text is not copied.
        if (string.IsNullOrWhiteSpace(textBox.Text))
        {
            return;
        }

        TrySetClipboardText(textBox.Text);
    }

    /// <summary>
    /// Failures are swallowed, so the copy buttons give no feedback when the clipboard cannot be
    /// set.
    /// </summary>
    private static void TrySetClipboardText(string text)
    {
        try
        {
            Clipboard.SetText(text);
        }
        catch (Exception)
        {
            // 忽略剪贴板占用或系统限制导致的失败，避免影响主流程。
        }
    }
}

internal static class NetConfigDetailFormatter
{
    public static string Format(NetworkAdapterInfo adapter)
    {
        // With no DNS servers the placeholder is shown; otherwise they are joined with ", ".
        var dnsText = adapter.DnsServers.Any() ? string.Join(", ", adapter.DnsServers) : "未配置";
        var builder = new StringBuilder();
        builder.AppendLine($"网卡名称: {adapter.ConnectionId}");
        builder.AppendLine($"描述: {adapter.Description}");
        builder.AppendLine($"状态: {adapter.StatusText}（{adapter.ConnectionStatusText}）");
        builder.AppendLine($"物理地址: {adapter.MacAddress}");
        // The manufacturer and model lines are left out when blank, so the number of lines varies
        // by adapter.
        if (!string.IsNullOrWhiteSpace(adapter.Manufacturer))
        {
            builder.AppendLine($"制造商: {adapter.Manufacturer}");
        }

        if (!string.IsNullOrWhiteSpace(adapter.Model))
        {
            builder.AppendLine($"型号: {adapter.Model}");
        }

        builder.AppendLine($"模式: {(adapter.DhcpEnabled ? "DHCP" : "静态IP")}");
        // PrimaryIp is printed as is, while mask and gateway go through DescribeValue and show the
        // placeholder when blank.
        builder.AppendLine($"IP地址: {adapter.PrimaryIp}");
        builder.AppendLine($"子网掩码: {DescribeValue(adapter.PrimaryMask)}");
        builder.AppendLine($"默认网关: {DescribeValue(adapter.PrimaryGateway)}");
        builder.AppendLine($"DNS服务器: {dnsText}");

        return builder.ToString();
    }

    private static string DescribeValue(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? "未配置" : value;
    }
}

internal static class NetConfigInputTextRules
{
    public static bool IsInputTextValid(string? textBoxName, string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return true;
        }

        foreach (var c in text)
        {
            if (char.IsWhiteSpace(c))
            {
                return false;
            }

            if (char.IsDigit(c) || c == '.')
            {
                continue;
            }

            if (c == '/' && textBoxName == "MaskTextBox")
            {
                continue;
            }

            if (c == ',' && (textBoxName == "Dns1TextBox" || textBoxName == "Dns2TextBox"))
            {
                continue;
            }

            return false;
        }

        return true;
    }

    public static string Trim(string? value)
    {
        // Null or whitespace-only input becomes an empty string.
        return string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim();
    }
}

internal static class NetConfigStatusTextBuilder
{
    public static string BuildMissingAdapterMessage()
    {
        return "请先选择一个网卡。" + Environment.NewLine;
    }

    public static string BuildNoAdaptersMessage()
    {
        return "未找到可用网卡。" + Environment.NewLine;
    }

    public static string BuildAdapterLoadFailureMessage(string? error)
    {
        return "加载网卡失败: " + error + Environment.NewLine;
    }

    public static string BuildValidationMessage(NetConfigValidationResult validation)
    {
        // Invalid input gives one error line; valid input with no warnings gives an empty string;
        // otherwise a header is followed by one indented line per warning.
        if (!validation.IsValid)
        {
            return "配置验证失败: " + validation.Error + Environment.NewLine;
        }

        if (validation.Warnings.Count == 0)
        {
            return string.Empty;
        }

        var builder = new StringBuilder();
        builder.AppendLine("配置警告:");
        foreach (var warning in validation.Warnings)
        {
            builder.AppendLine("  - " + warning);
        }

        return builder.ToString();
    }

    public static string BuildApplyResultMessage(NetConfigApplyResult result)
    {
        if (!result.Success)
        {
            // A null Error falls back to the generic unknown-error text.
            return "网络配置应用失败：" + (result.Error ?? "未知错误") + Environment.NewLine;
        }

        var builder = new StringBuilder();
        builder.AppendLine("已应用网络配置。");
        // The extra message line is added only when it is not blank.
        if (!string.IsNullOrWhiteSpace(result.Message))
        {
            builder.AppendLine(result.Message);
        }

        return builder.ToString();
    }
}

internal static class NetConfigApplySummaryBuilder
{
    public static string Build(string connectionId, NetConfigInput input)
    {
        // The mode and address description comes from NetConfigFacade.Describe, using the same
        // four values that Validate and ApplyAsync receive.
        var description = NetConfigFacade.Describe(input.IpMode, input.DnsMode, input.IpInput, input.DnsInput);
        return $"正在应用到网卡 {connectionId}: {description}" + Environment.NewLine;
    }
}

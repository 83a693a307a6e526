/*
 * Shows network adapters and applies IP and DNS settings to the selected one. A load is started on
 * Loaded, on Refresh, and on the show-all toggle; each load clears the list, awaits the query
 * service with the current filter, and shows the result only if no newer load began meanwhile.
 * Input boxes are filtered per keystroke and per paste, and trimmed on focus loss. Apply builds a
 * NetConfigInput, validates it, logs messages to the status box, applies it through
 * NetConfigFacade, and reloads the list on success.
 */
using Netkiton.Interop.NetConfig;
using Netkiton.Services.NetConfig;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Netkiton.Views;

public partial class NetConfigView : UserControl
{
    /// <summary>
    /// One query service per view instance.
    /// </summary>
    private readonly NetworkAdapterQueryService _networkService = new();
    private bool _showAllAdapters = false;
    /// <summary>
    /// Incremented by every load; a load whose captured value no longer matches discards its
    /// result.
    /// </summary>
    private int _adapterLoadVersion;

    public NetConfigView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    /// <summary>
    /// async void because it is an event handler; LoadAdaptersAsync catches its own exceptions.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        await LoadAdaptersAsync();
    }

    private async Task LoadAdaptersAsync()
    {
        try
        {
            var loadVersion = ++_adapterLoadVersion;
            BeginAdapterLoad();
            var adapters = await _networkService.GetAllAdaptersAsync(_showAllAdapters);
            // If a newer load started while this one ran, only its list matches the current filter.
            if (loadVersion != _adapterLoadVersion)
            {
                return;
            }

            DisplayAdapters(adapters);
        }
        catch (Exception ex)
        {
            TopStatusText.Text = "加载网卡失败";
            AppendStatus(NetConfigStatusTextBuilder.BuildAdapterLoadFailureMessage(ex.Message));
        }
        finally
        {
            RefreshButton.IsEnabled = true;
        }
    }

    private void NicComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (NicComboBox.SelectedItem is NetworkAdapterInfo adapter)
        {
            DisplayAdapterDetails(adapter);
        }
    }

    private void ShowAllCheckBox_OnChecked(object sender, RoutedEventArgs e)
    {
        // The filter follows IsChecked when the event fires, and the reload task is not awaited.
        _showAllAdapters = ShowAllCheckBox.IsChecked == true;
        _ = LoadAdaptersAsync();
    }

    private void RefreshButton_OnClick(object sender, RoutedEventArgs e)
    {
        _ = LoadAdaptersAsync();
    }

    private void IpModeRadio_OnChecked(object sender, RoutedEventArgs e)
    {
        UpdateIpInputEnabledState();
    }

    private void DnsModeRadio_OnChecked(object sender, RoutedEventArgs e)
    {
        UpdateDnsInputEnabledState();
    }

    private void IpInput_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        // Setting Handled blocks the typed text. The allowed characters depend on the TextBox
        // name, so the XAML names must match those tested in NetConfigInputTextRules.
        e.Handled = !NetConfigInputTextRules.IsInputTextValid(textBox.Name, e.Text);
    }

    private void IpInput_OnPaste(object sender, DataObjectPastingEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        // A paste with no text format is cancelled outright.
        if (!e.DataObject.GetDataPresent(DataFormats.Text))
        {
            e.CancelCommand();
            return;
        }

        var pastedText = e.DataObject.GetData(DataFormats.Text)?.ToString() ?? string.Empty;
        // The whole pasted string is checked, so a single disallowed character rejects the entire
        // paste.
        if (!NetConfigInputTextRules.IsInputTextValid(textBox.Name, pastedText))
        {
            e.CancelCommand();
        }
    }

    private void TrimTextBox_OnLostFocus(object sender, RoutedEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        var trimmed = NetConfigInputTextRules.Trim(textBox.Text);
        // Ordinal comparison skips the assignment when nothing changed, so Text is not reset
        // needlessly.
        if (!string.Equals(textBox.Text, trimmed, StringComparison.Ordinal))
        {
            textBox.Text = trimmed;
        }
    }

    private async void ApplyButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (NicComboBox.SelectedItem is not NetworkAdapterInfo adapter)
        {
            AppendStatus(NetConfigStatusTextBuilder.BuildMissingAdapterMessage());
            return;
        }

        // Radio states become the manual flags, and the raw box texts are passed as entered.
        var input = NetConfigInput.FromRaw(
            IpManualRadio.IsChecked == true,
            DnsManualRadio.IsChecked == true,
            IpTextBox.Text,
            MaskTextBox.Text,
            GatewayTextBox.Text,
            Dns1TextBox.Text,
            Dns2TextBox.Text);

        var validation = NetConfigFacade.Validate(input.IpMode, input.DnsMode, input.IpInput, input.DnsInput);
        // Logged whether or not validation passed; for a valid input with no warnings the message
        // is empty and AppendStatus skips it.
        AppendStatus(NetConfigStatusTextBuilder.BuildValidationMessage(validation));

        if (!validation.IsValid)
        {
            return;
        }

        // The summary is logged before applying, so it appears even if the apply fails.
        AppendStatus(NetConfigApplySummaryBuilder.Build(adapter.ConnectionId, input));

        // The adapter's ConnectionId is passed as the interface name.
        await ApplyConfigurationAsync(adapter.ConnectionId, input);
    }

    private async Task ApplyConfigurationAsync(string interfaceName, NetConfigInput input)
    {
        try
        {
            // Disabled during the apply; the finally block re-enables it whatever the outcome.
            ApplyButton.IsEnabled = false;
            var applyResult = await NetConfigFacade.ApplyAsync(interfaceName, input.IpMode, input.DnsMode, input.IpInput, input.DnsInput);

            AppendStatus(NetConfigStatusTextBuilder.BuildApplyResultMessage(applyResult));

            if (applyResult.Success)
            {
                // 配置成功后刷新网卡列表，确保显示最新的配置信息
                await LoadAdaptersAsync();
            }
        }
        finally
        {
            ApplyButton.IsEnabled = true;
        }
    }

    private void BeginAdapterLoad()
    {
        TopStatusText.Text = "正在加载网卡列表...";
        RefreshButton.IsEnabled = false;
        // Clearing ItemsSource also drops the current selection until DisplayAdapters sets a new
        // list.
        NicComboBox.ItemsSource = null;
    }

    private void DisplayAdapters(IReadOnlyList<NetworkAdapterInfo> adapters)
    {
        // With an empty result the combo box stays empty and nothing is selected.
        if (adapters.Count == 0)
        {
            TopStatusText.Text = "未找到可用网卡";
            AppendStatus(NetConfigStatusTextBuilder.BuildNoAdaptersMessage());
            return;
        }

        NicComboBox.ItemsSource = adapters;
        // Selecting index 0 raises SelectionChanged, which fills the details box for the first
        // adapter.
        NicComboBox.SelectedIndex = 0;
        TopStatusText.Text = "网卡列表已就绪";
    }

    private void DisplayAdapterDetails(NetworkAdapterInfo adapter)
    {
        DetailsTextBox.Text = NetConfigDetailFormatter.Format(adapter);
    }

    private void UpdateIpInputEnabledState()
    {
        // Radio events can fire before the view has loaded; until then the boxes are left
        // unchanged.
        if (!IsLoaded || IpTextBox == null || MaskTextBox == null || GatewayTextBox == null)
        {
            return;
        }

        var manual = IpManualRadio.IsChecked == true;
        IpTextBox.IsEnabled = manual;
        MaskTextBox.IsEnabled = manual;
        GatewayTextBox.IsEnabled = manual;
    }

    private void UpdateDnsInputEnabledState()
    {
        if (!IsLoaded || Dns1TextBox == null || Dns2TextBox == null)
        {
            return;
        }

        var manual = DnsManualRadio.IsChecked == true;
        Dns1TextBox.IsEnabled = manual;
        Dns2TextBox.IsEnabled = manual;
    }

    private void AppendStatus(string text)
    {
        // Empty messages are skipped; every non-empty message carries its own trailing newline.
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        StatusTextBox.AppendText(text);
        StatusTextBox.ScrollToEnd();
    }

    private void CopySelectedDetails_OnClick(object sender, RoutedEventArgs e)
    {
        NetConfigClipboardActions.CopySelected(DetailsTextBox);
    }

    private void SelectAllDetails_OnClick(object sender, RoutedEventArgs e)
    {
        NetConfigClipboardActions.SelectAll(DetailsTextBox);
    }

    private void CopyAllDetails_OnClick(object sender, RoutedEventArgs e)
    {
        NetConfigClipboardActions.CopyAll(DetailsTextBox);
    }
}

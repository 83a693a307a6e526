/*
 * Runs a ping sweep over a parsed host range and shows each host as a coloured grid cell, with a
 * right-click menu to retry or copy IPs and a left-click details box. A click on Start parses the
 * form and rebuilds `_cells` and `_cellByIp` from a fresh `PingScanGridState`. It then runs
 * `PingManyAsync`, whose progress reports go through `OnPingProgress` to the shared tracker and to
 * the matching cell. While the scan runs, a timer blinks the borders of cells still flagged
 * `IsScanning`. Applying a result clears that flag and so stops the blink for that cell. Stop only
 * cancels the token, and the start handler's `finally` restores the idle UI.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Netkiton.Services.Ping;

namespace Netkiton.Views
{
    public static class PingCellActions
    {
        /// <summary>
        /// Builds a fresh menu around caller-supplied callbacks, so the same menu works for any
        /// cell: a retry entry labelled with the IP, a separator, then four copy entries.
        /// </summary>
        public static ContextMenu CreateContextMenu(
            string ip,
            Func<Task> retryAsync,
            Action copySingleIp,
            Action copyOnlineIps,
            Action copyOfflineIps,
            Action copyAllIps)
        {
            var contextMenu = new ContextMenu();

            var retryItem = new MenuItem { Header = $"重试该 IP ({ip})" };
            // The handler is async void, so the retry's own try/catch in the view must handle its
            // failures.
            retryItem.Click += async (s, e) => await retryAsync();
            contextMenu.Items.Add(retryItem);

            contextMenu.Items.Add(new Separator());

            var copySingleItem = new MenuItem { Header = "复制该 IP" };
            copySingleItem.Click += (s, e) => copySingleIp();
            contextMenu.Items.Add(copySingleItem);

            var copyOnlineItem = new MenuItem { Header = "复制所有在线的 IP" };
            copyOnlineItem.Click += (s, e) => copyOnlineIps();
            contextMenu.Items.Add(copyOnlineItem);

            var copyOfflineItem = new MenuItem { Header = "复制所有离线的 IP" };
            copyOfflineItem.Click += (s, e) => copyOfflineIps();
            contextMenu.Items.Add(copyOfflineItem);

            var copyAllItem = new MenuItem { Header = "复制所有的 IP" };
            copyAllItem.Click += (s, e) => copyAllIps();
            contextMenu.Items.Add(copyAllItem);

            return contextMenu;
        }

        /// <summary>
        /// Any clipboard exception (for example, the clipboard is held by another process) is
        /// swallowed and reported as false.
        /// </summary>
        public static bool TryCopyText(string text)
        {
            try
            {
                Clipboard.SetText(text);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the Ips of cells matching <paramref name="predicate"/> and returns whether any
        /// were copied; <paramref name="copiedCount"/> receives the number of Ips. (No MessageBox.)
        /// </summary>
        public static bool TryCopyIps(IEnumerable<PingCellViewModel> cells, Func<PingCellViewModel, bool> predicate, out int copiedCount)
        {
            // The count is reset first, so both failure paths leave it at 0.
            copiedCount = 0;
            var targetIps = cells.Where(predicate).Select(c => c.Ip).ToList();
            if (targetIps.Count == 0)
            {
                return false;
            }

            // IPs are joined one per line in the order of `cells`, e.g. three matches give
            // "a\r\nb\r\nc" on Windows.
            if (!TryCopyText(string.Join(Environment.NewLine, targetIps)))
            {
                return false;
            }

            copiedCount = targetIps.Count;
            return true;
        }

        public static string BuildDetailText(PingCellViewModel cell)
        {
            // A null, empty or whitespace-only tooltip falls back to the IP plus a no-result line.
            if (!string.IsNullOrWhiteSpace(cell.Tooltip))
            {
                return cell.Tooltip;
            }

            return $"{cell.Ip}\n尚无结果";
        }

        public static void ShowDetails(PingCellViewModel cell)
        {
            MessageBox.Show(BuildDetailText(cell), "IP 详细信息", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    public static class PingCellStateApplier
    {
        /// <summary>
        /// Clearing `IsScanning` takes the cell out of the blink loop. The border is reset because
        /// the timer may have left it in a blink brush and thickness.
        /// </summary>
        public static void ApplyProgressState(PingCellViewModel cell, PingScanProgressState progressState, Brush successBrush, Brush failedBrush)
        {
            cell.IsScanning = false;
            cell.BorderBrush = Brushes.Transparent;
            cell.BorderThickness = new Thickness(1);
            cell.Background = progressState.IsOnline ? successBrush : failedBrush;
            cell.Tooltip = progressState.Tooltip;
            cell.HasResult = true;
            cell.IsOnline = progressState.IsOnline;
        }

        public static void ApplyPingResult(PingCellViewModel cell, PingResult result, Brush successBrush, Brush failedBrush)
        {
            cell.IsScanning = false;
            cell.BorderBrush = Brushes.Transparent;
            cell.BorderThickness = new Thickness(1);
            cell.Background = result.Success ? successBrush : failedBrush;
            // Unlike `ApplyProgressState`, the tooltip is built here from the raw result, because
            // a single retry has no tracker-computed state.
            cell.Tooltip = PingScanStatusTracker.BuildTooltip(result);
            cell.HasResult = true;
            cell.IsOnline = result.Success;
        }
    }

    /// <summary>
    /// Immutable snapshot of a new grid; the private constructor makes `Create` the only way to
    /// build one.
    /// </summary>
    public sealed class PingScanGridState
    {
        public IReadOnlyList<PingCellViewModel> Cells { get; }
        public IReadOnlyDictionary<string, PingCellViewModel> CellByIp { get; }

        private PingScanGridState(IReadOnlyList<PingCellViewModel> cells, IReadOnlyDictionary<string, PingCellViewModel> cellByIp)
        {
            Cells = cells;
            CellByIp = cellByIp;
        }

        public static PingScanGridState Create(PingScanRange range, Brush idleBrush)
        {
            var cells = new List<PingCellViewModel>(range.HostCount);
            // Lookups ignore case. A duplicate host keeps both cells in `cells`, but the
            // dictionary points only at the later one.
            var cellByIp = new Dictionary<string, PingCellViewModel>(range.HostCount, StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < range.Hosts.Count; i++)
            {
                var ip = range.Hosts[i];
                // Cells start as `IsScanning` so the blink timer highlights every host until its
                // result arrives. `LastOctet` is the 1-based position in `Hosts`, so the third
                // host gets 3.
                var cell = new PingCellViewModel
                {
                    Ip = ip,
                    LastOctet = i + 1,
                    Background = idleBrush,
                    Tooltip = $"{ip}\n尚未开始",
                    BorderBrush = Brushes.Transparent,
                    BorderThickness = new Thickness(1),
                    IsScanning = true
                };
                cells.Add(cell);
                cellByIp[ip] = cell;
            }

            return new PingScanGridState(cells, cellByIp);
        }
    }

    public partial class PingView : UserControl
    {
        private readonly PingService _pingService = new();
        /// <summary>
        /// `_cells` is bound once as `ItemsSource`. It is cleared and refilled in place rather than
        /// replaced, so the binding stays valid.
        /// </summary>
        private readonly ObservableCollection<PingCellViewModel> _cells = new();
        /// <summary>
        /// Case-insensitive index used to route progress reports and retries to their cell by host
        /// string.
        /// </summary>
        private readonly Dictionary<string, PingCellViewModel> _cellByIp = new(StringComparer.OrdinalIgnoreCase);

        private static readonly Brush IdleBrush = new SolidColorBrush(Color.FromRgb(60, 60, 60));
        private static readonly Brush SuccessBrush = new SolidColorBrush(Color.FromRgb(63, 139, 103));
        private static readonly Brush FailedBrush = new SolidColorBrush(Color.FromRgb(178, 34, 34));

        private static readonly Brush ScanningBorderBrush1 = new SolidColorBrush(Color.FromRgb(255, 220, 0));
        private static readonly Brush ScanningBorderBrush2 = new SolidColorBrush(Color.FromRgb(200, 160, 0));

        private CancellationTokenSource? _cts;
        private PingScanStatusTracker? _scanStatusTracker;
        private bool _isRunning;
        private readonly DispatcherTimer _blinkTimer;
        private bool _blinkToggle;

        public PingView()
        {
            InitializeComponent();
            CellsItemsControl.ItemsSource = _cells;
            // At 333 ms per tick, each border toggles about three times a second, a full
            // two-colour cycle taking about 666 ms.
            _blinkTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(333) };
            _blinkTimer.Tick += BlinkTimer_Tick;
        }

        private async void StartButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The handler is async void and the button may still react before it is disabled, so
            // this flag blocks a second concurrent scan.
            if (_isRunning)
            {
                return;
            }

            if (!PingScanInputParser.TryParse(
                    Octet1TextBox.Text,
                    Octet2TextBox.Text,
                    Octet3TextBox.Text,
                    CountTextBox.Text,
                    TimeoutTextBox.Text,
                    ParallelTextBox.Text,
                    out var input,
                    out var error))
            {
                // On a parse failure nothing is reset: the previous grid and counters stay on
                // screen.
                AppendLog(error + Environment.NewLine);
                return;
            }

            var range = input.Range;
            var scanStatusTracker = InitializeScanState(range);

            _isRunning = true;
            _cts = new CancellationTokenSource();
            SummaryText.Text = scanStatusTracker.BuildStartSummary(range);
            AppendLog(scanStatusTracker.BuildStartLog(input) + Environment.NewLine);

            TotalCountText.Text = range.HostCount.ToString();
            StartButton.IsEnabled = false;
            StopButton.IsEnabled = true;

            // `Progress<T>` is created here on the UI thread, so it posts its reports through the
            // UI's synchronization context.
            var progress = new Progress<PingProgress>(OnPingProgress);

            _blinkToggle = false;
            _blinkTimer.Start();

            try
            {
                await _pingService.PingManyAsync(
                    range.Hosts,
                    input.Count,
                    input.TimeoutMs,
                    input.Parallelism,
                    progress,
                    _cts.Token);

                // Only reached if the sweep finishes without cancellation.
                SummaryText.Text = scanStatusTracker.BuildCompletedSummary(range);
            }
            catch (OperationCanceledException)
            {
                SummaryText.Text = "已停止 Ping。";
                AppendLog("用户已停止 Ping。" + Environment.NewLine);
            }
            finally
            {
                // Runs on completion, on cancellation and on any other exception. Nulling `_cts`
                // after disposal turns a later Stop click into a no-op.
                _isRunning = false;
                _cts?.Dispose();
                _cts = null;
                StartButton.IsEnabled = true;
                StopButton.IsEnabled = false;
                _blinkTimer.Stop();
            }
        }

        private void StopButton_OnClick(object sender, RoutedEventArgs e)
        {
            _cts?.Cancel();
        }

        /// <summary>
        /// Creating a new tracker resets the online and offline tallies for each scan; the text
        /// fields are zeroed to match.
        /// </summary>
        private PingScanStatusTracker InitializeScanState(PingScanRange range)
        {
            var gridState = PingScanGridState.Create(range, IdleBrush);
            _cells.Clear();
            foreach (var cell in gridState.Cells)
            {
                _cells.Add(cell);
            }

            _cellByIp.Clear();
            foreach (var kvp in gridState.CellByIp)
            {
                _cellByIp[kvp.Key] = kvp.Value;
            }

            _scanStatusTracker = new PingScanStatusTracker();
            OnlineCountText.Text = "0";
            OfflineCountText.Text = "0";

            return _scanStatusTracker;
        }

        private void OnPingProgress(PingProgress progress)
        {
            // Keeps the cell, tracker and text updates on the UI thread whichever thread delivers
            // the report.
            Dispatcher.Invoke(() =>
            {
                // The tracker is checked for null because a report can arrive before the tracker
                // exists.
                if (_scanStatusTracker == null)
                {
                    return;
                }

                var progressState = _scanStatusTracker.ApplyProgress(progress);
                // A report for a host not in the current grid still updates the tracker but
                // changes no cell or counter text.
                if (!_cellByIp.TryGetValue(progressState.Host, out var cell))
                {
                    return;
                }

                PingCellStateApplier.ApplyProgressState(cell, progressState, SuccessBrush, FailedBrush);
                OnlineCountText.Text = progressState.OnlineCount.ToString();
                OfflineCountText.Text = progressState.OfflineCount.ToString();
                SummaryText.Text = progressState.SummaryText;
            });
        }

        private void BlinkTimer_Tick(object? sender, EventArgs e)
        {
            _blinkToggle = !_blinkToggle;
            var brush = _blinkToggle ? ScanningBorderBrush1 : ScanningBorderBrush2;
            var thickness = _blinkToggle ? new Thickness(3) : new Thickness(1.5);
            // Only cells still scanning are touched; finished cells keep the transparent border
            // set when their result was applied.
            foreach (var cell in _cells.Where(c => c.IsScanning))
            {
                cell.BorderBrush = brush;
                cell.BorderThickness = thickness;
            }
        }

        /// <summary>
        /// Can run during or after a scan. It uses fixed values 4 and 1000 instead of the parsed
        /// form input, and it does not update the tracker, so the online and offline counters stay
        /// as they were.
        /// </summary>
        private async Task RetrySingleIpAsync(string ip)
        {
            try
            {
                AppendLog($"正在重试 {ip} ..." + Environment.NewLine);
                var result = await _pingService.PingHostAsync(ip, 4, 1000);

                // If the grid was rebuilt and no longer holds this IP, the result is only logged.
                if (_cellByIp.TryGetValue(ip, out var cell))
                {
                    PingCellStateApplier.ApplyPingResult(cell, result, SuccessBrush, FailedBrush);
                }

                // Tooltip line breaks become " | " so the result fits on one log line.
                AppendLog($"重试结果: {PingScanStatusTracker.BuildTooltip(result).Replace("\n", " | ")}" + Environment.NewLine);
            }
            catch (Exception ex)
            {
                AppendLog($"重试 {ip} 失败: {ex.Message}" + Environment.NewLine);
            }
        }

        private void CellBorder_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Border border || border.DataContext is not PingCellViewModel cell)
            {
                return;
            }

            var ip = cell.Ip;
            // A new menu is built on every right-click and attached to the clicked border before
            // it is opened.
            var contextMenu = PingCellActions.CreateContextMenu(
                ip,
                () => RetrySingleIpAsync(ip),
                () => PingCellActions.TryCopyText(ip),
                () => CopyIps(c => c.HasResult && c.IsOnline),
                () => CopyIps(c => c.HasResult && !c.IsOnline),
                () => CopyIps(_ => true));

            border.ContextMenu = contextMenu;
            contextMenu.IsOpen = true;
        }

        private void CopyIps(Func<PingCellViewModel, bool> predicate)
        {
            // A failure, from no match or from a clipboard error, is silent; only a success is
            // logged.
            if (PingCellActions.TryCopyIps(_cells, predicate, out var copiedCount))
            {
                AppendLog($"已复制 {copiedCount} 个 IP 到剪贴板。" + Environment.NewLine);
            }
        }

        private void CellBorder_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Border border || border.DataContext is not PingCellViewModel cell)
            {
                return;
            }

            // Opens a modal message box, which blocks input to this view until it is dismissed.
            PingCellActions.ShowDetails(cell);
        }

        private void AppendLog(string text)
        {
            LogTextBox.AppendText(text);
            // Keeps the newest log line in view after each append.
            LogTextBox.ScrollToEnd();
        }
    }
}

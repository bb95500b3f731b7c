/*
 * Handles the window's menu, status-bar and toolbar commands, mostly by forwarding each click to
 * the view model, showing a dialog, or opening one of five tool windows. Each tool window is kept
 * as a single instance in a field: it is created on first request, brought to the front on later
 * requests, and its field is cleared when it closes. Presence changes and window closing both call
 * PersistLoginContext, which copies connection and agent settings from the view model into
 * _loginContext, saves them and refreshes the window title. Closing also saves layout sizes into
 * _preferences, disposes timers and the tray icon, closes tool windows, and then shuts down the
 * live connection. The file also holds static building blocks: the composer emoji palette, the
 * visitor-grid column catalog with XAML cell templates, a URL regex, a resize splitter, a
 * minutes-option row builder and a keyboard accelerator helper.
 */
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Diagnostics;
using System.IO.Compression;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using RalmeMex.WinUI3.ViewModels;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics;

namespace RalmeMex.WinUI3;

public sealed partial class ClassicMainWindow : Window
{
    /// <summary>Quick-reaction emoji palette shown by the composer's Emoji button (legacy-style picker).</summary>
    private static readonly string[] ComposerEmojis =
    {
        "😀", "😄", "😉", "🙂", "😊", "😍", "😎", "🤔", "👍", "👎", "🙏", "👏", "🙌", "💪", "🤝", "👋", "❤️", "🔥", "✨", "🎉", "✅", "❌", "⭐", "💡", "😢", "😅", "😬", "🤦", "🚀", "⏰", "📎", "💬"
    };

    /// <summary>
    /// Forwards straight to the view model with no local checks.
    /// </summary>
    private void PushSelectedUrlButton_Click(object sender, RoutedEventArgs e) => ViewModel.PushSelectedUrl();

    private void OpenPushUrlButton_Click(object sender, RoutedEventArgs e)
    {
        // A blank or whitespace URL from the view model means nothing to open, so the click is
        // ignored.
        var url = ViewModel.GetOpenPushUrl();
        if (!string.IsNullOrWhiteSpace(url))
        {
            OpenLink(url);
        }
    }

    private void ConnectionStatusButton_Click(object sender, RoutedEventArgs e)
    {
        // Chooses the action from IsConnected at the moment of the click, so one button connects
        // when offline and disconnects when online.
        if (ViewModel.IsConnected) DisconnectButton_Click(sender, e); else ConnectButton_Click(sender, e);
    }

    /// <summary>
    /// Reuses the connection options handler with the same sender and arguments.
    /// </summary>
    private async void AgentStatusButton_Click(object sender, RoutedEventArgs e) => OnConnectionOptionsClick(sender, e);

    private void VisitorsStatusButton_Click(object sender, RoutedEventArgs e) => ShowVisitorsWindow();

    private void QueueStatusButton_Click(object sender, RoutedEventArgs e) => ShowOfflineMessagesWindow();

    /// <summary>
    /// Shows the same license dialog as the License menu item.
    /// </summary>
    private async void LicenseStatusButton_Click(object sender, RoutedEventArgs e) => await ShowLicenseDialogAsync();

    private void ExitMenuItem_Click(object sender, RoutedEventArgs e) => Close();

    // Legacy "Presence" menu order: Ready, Away, Busy, Appear Offline.
    private void ReadyMenuItem_Click(object sender, RoutedEventArgs e) => ApplyLegacyPresence("Ready");

    /// <summary>
    /// Each presence item passes its menu label; ApplyLegacyPresence converts it to the value the
    /// presence combo box holds.
    /// </summary>
    private void AwayMenuItem_Click(object sender, RoutedEventArgs e) => ApplyLegacyPresence("Away");

    private void BusyMenuItem_Click(object sender, RoutedEventArgs e) => ApplyLegacyPresence("Busy");

    private void AppearOfflineMenuItem_Click(object sender, RoutedEventArgs e) => ApplyLegacyPresence("Appear Offline");

    /// <summary>
    /// Locks the workspace; UnlockButton_Click undoes it when given the right PIN.
    /// </summary>
    private void LockConsoleMenuItem_Click(object sender, RoutedEventArgs e) => ViewModel.LockWorkspace();

    private async void UnlockButton_Click(object sender, RoutedEventArgs e)
    {
        // UnlockWithPin returns false for a wrong PIN, and only then is the error dialog shown.
        if (!ViewModel.UnlockWithPin())
        {
            await ShowInfoDialogAsync("Unlock Console", "The PIN entered is incorrect.");
        }
    }

    private async void DisableTriggersMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // A false result from ToggleTriggers is reported as the desk not being connected.
        if (!ViewModel.ToggleTriggers())
        {
            await ShowInfoDialogAsync("Triggers", "The desk is not connected.");
        }
    }

    private void ViewVisitorsMenuItem_Click(object sender, RoutedEventArgs e) => ShowVisitorsWindow();

    private void ViewChatRecordsMenuItem_Click(object sender, RoutedEventArgs e) => ShowChatRecordsWindow();

    private void ViewOfflineMessagesMenuItem_Click(object sender, RoutedEventArgs e) => ShowOfflineMessagesWindow();

    private void BlockListMenuItem_Click(object sender, RoutedEventArgs e) => ShowBlockListWindow();

    private void CannedResponsesMenuItem_Click(object sender, RoutedEventArgs e) => ShowCannedResponsesWindow();

    private async void LicenseMenuItem_Click(object sender, RoutedEventArgs e) => await ShowLicenseDialogAsync();

    private async void AboutMenuItem_Click(object sender, RoutedEventArgs e)
    {
        await ShowInfoDialogAsync("About RalmeMex", $"{ViewModel.AboutConsoleName}{Environment.NewLine}{ViewModel.AboutVersion}{Environment.NewLine}{ViewModel.AboutDeveloper}{Environment.NewLine}{ViewModel.AboutCopyright}{Environment.NewLine}{ViewModel.CompanyWebsite}");
    }

    /// <summary>
    /// Display Language override. <see cref="UiText"/> always reflects the effective language,
    /// so relocalizing the open window only requires switching the culture and reloading the resource dictionary.
    /// </summary>
    private async void DisplayLanguageMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // Each entry pairs the label shown in the combo box with the culture code saved in
        // preferences; the empty code stands for following the Windows language.
        var options = new[]
        {
            ("Follow Windows", (string?)""),
            ("English", (string?)"en-US"),
            ("Simplified Chinese", (string?)"zh-CN"),
            ("Traditional Chinese", (string?)"zh-TW"),
            ("Japanese", (string?)"ja-JP"),
            ("Korean", (string?)"ko-KR"),
        };

        var combo = new ComboBox { Width = 240 };
        foreach (var option in options)
        {
            combo.Items.Add(option.Item1);
        }

        // A null stored culture becomes "" so that it matches the "Follow Windows" entry.
        var current = _preferences.UiCulture ?? "";
        // Index 0 is the fallback, so a stored culture missing from the list shows as "Follow
        // Windows".
        combo.SelectedIndex = 0;
        for (var i = 0; i < options.Length; i++)
        {
            // Case-insensitive match, so a stored "zh-cn" still selects Simplified Chinese.
            if (string.Equals(options[i].Item2 ?? "", current, StringComparison.OrdinalIgnoreCase))
            {
                combo.SelectedIndex = i;
                break;
            }
        }

        var panel = new Microsoft.UI.Xaml.Controls.StackPanel { Children = { combo } };
        var dialog = new ContentDialog
        {
            XamlRoot = Content?.XamlRoot,
            Title = "Display Language",
            Content = panel,
            PrimaryButtonText = "Save",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
        };

        var result = await dialog.ShowAsync();
        // Cancel, or no selection, leaves preferences and the current language unchanged.
        if (result != ContentDialogResult.Primary || combo.SelectedIndex < 0)
        {
            return;
        }

        var raw = options[combo.SelectedIndex].Item2;
        // The empty "Follow Windows" code is saved as null, so the preference carries no override.
        var normalized = string.IsNullOrWhiteSpace(raw) ? null : raw.Trim();
        _preferences.UiCulture = normalized;
        _preferences.Save();

        // The culture must be switched before the legacy resources are reloaded, because the
        // reload reads strings for whatever culture is current.
        // UiText's codes are the language alone, but for Chinese, where the script counts.
        var culture = normalized ?? System.Globalization.CultureInfo.CurrentUICulture.Name;
        // For example, "ja-JP" becomes "ja", "zh-TW" stays "zh-TW", and with no override on a
        // system whose UI culture is "en-GB" the language becomes "en".
        UiText.SetLanguage(culture.StartsWith("zh", StringComparison.OrdinalIgnoreCase) ? culture : culture.Split('-')[0]);
        ApplyLegacyResources();
    }

    private void ClassicMainWindow_Closed(object sender, WindowEventArgs args)
    {
        // Layout is saved before anything else is torn down. Each later resource is disposed or
        // stopped and then set to null.
        SaveLayoutPreferences();
        _idleMonitor?.Dispose();
        _idleMonitor = null;
        // The empty catch lets shutdown carry on if stopping the reminder timer throws.
        try { _waitingReminderTimer?.Stop(); } catch { }
        _waitingReminderTimer = null;
        _trayIcon?.Dispose();
        _trayIcon = null;
        CloseToolWindows();
        // Login context is saved from the view model before ShutdownLive runs, so it records the
        // state the session had while live.
        PersistLoginContext();
        ViewModel.ShutdownLive();
    }

    private void SaveLayoutPreferences()
    {
        try
        {
            // Size is stored only at 900x600 or more, so a smaller window keeps the size stored
            // earlier. For example, a 1200x500 window stores neither dimension.
            if (_appWindow is not null && _appWindow.Size.Width >= 900 && _appWindow.Size.Height >= 600)
            {
                _preferences.WindowWidth = _appWindow.Size.Width;
                _preferences.WindowHeight = _appWindow.Size.Height;
            }

            // The same rule applies to the splitter-controlled sizes, with minimums of 140 for the
            // departments column, 120 for the top row and 220 for the visitor detail column.
            if (_departmentsColumn is not null && _departmentsColumn.ActualWidth >= 140)
            {
                _preferences.DepartmentsColumnWidth = _departmentsColumn.ActualWidth;
            }

            if (_workspaceTopRow is not null && _workspaceTopRow.ActualHeight >= 120)
            {
                _preferences.WorkspaceTopRowHeight = _workspaceTopRow.ActualHeight;
            }

            if (_visitorDetailColumn is not null && _visitorDetailColumn.ActualWidth >= 220)
            {
                _preferences.VisitorDetailColumnWidth = _visitorDetailColumn.ActualWidth;
            }

            // Saves even if no value passed its threshold. Any exception is logged and swallowed,
            // so a save failure does not interrupt window closing.
            _preferences.Save();
        }
        catch (Exception ex)
        {
            Diagnostics.Log("SaveLayoutPreferences failed: " + ex.Message);
        }
    }

    private void ApplyLegacyPresence(string legacyPresence)
    {
        // Maps menu labels to presence values: "Ready" becomes "Online" and "Appear Offline"
        // becomes "Appear offline", while "Away" and "Busy" pass through unchanged.
        var presence = legacyPresence switch
        {
            "Ready" => "Online",
            "Appear Offline" => "Appear offline",
            _ => legacyPresence,
        };

        // The combo box is updated first so the UI shows the new presence. The view model is then
        // told, and the result is persisted.
        _presenceComboBox.SelectedItem = presence;
        ViewModel.SetPresence(presence);
        PersistLoginContext();
    }

    private static string GetLegacyPresenceText(string presence)
    {
        // Reverses only the Ready mapping, ignoring case; any other value, including "Appear
        // offline", is shown as it is.
        return string.Equals(presence, "Online", StringComparison.OrdinalIgnoreCase)
            ? "Ready"
            : presence;
    }

    private void UpdateToolbarVisibility()
    {
        if (_toolbarHost is not null)
        {
            // Collapsing the host alone would leave the row's height in place, so the row is also
            // sized to 0 below.
            _toolbarHost.Visibility = _toolbarVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        if (_rootGrid is { RowDefinitions.Count: > 1 } root)
        {
            // Row 1 of the root grid is treated as the toolbar row. It is resized only when the
            // grid has more than one row, and its height is Auto when visible and 0 when hidden.
            root.RowDefinitions[1].Height = _toolbarVisible ? GridLength.Auto : new GridLength(0);
        }
    }

    private async System.Threading.Tasks.Task ShowLicenseDialogAsync()
    {
        await ShowInfoDialogAsync(ViewModel.LicenseHeadline, ViewModel.LicenseBody);
    }

    /// <summary>
    /// Single-instance tool window: it is created only when the field is null, an existing one is
    /// just activated, and the Closed handler clears the field so the next call builds a new
    /// window.
    /// </summary>
    private void ShowChatRecordsWindow()
    {
        if (_chatRecordsWindow is null)
        {
            _chatRecordsWindow = new LegacyChatRecordsWindow(ViewModel);
            if (_chatRecordsWindow.Content is FrameworkElement chatRecordsWindowRoot)
            {
                // Once the window's root has loaded, accessible names are filled in from tooltips.
                chatRecordsWindowRoot.Loaded += (_, _) => A11yHelper.AutoNameFromTooltips(chatRecordsWindowRoot);
            }
            // Without this reset, the field would keep pointing at a closed window and later calls
            // would try to activate it.
            _chatRecordsWindow.Closed += (_, _) => _chatRecordsWindow = null;
        }

        _chatRecordsWindow.Activate();
    }
    /// <summary>
    /// Same single-instance pattern as ShowChatRecordsWindow, for the visitors window.
    /// </summary>
    private void ShowVisitorsWindow()
    {
        if (_visitorsWindow is null)
        {
            _visitorsWindow = new LegacyVisitorsWindow(ViewModel);
            if (_visitorsWindow.Content is FrameworkElement visitorsWindowRoot)
            {
                visitorsWindowRoot.Loaded += (_, _) => A11yHelper.AutoNameFromTooltips(visitorsWindowRoot);
            }
            _visitorsWindow.Closed += (_, _) => _visitorsWindow = null;
        }

        _visitorsWindow.Activate();
    }

    /// <summary>
    /// Same single-instance pattern, for the offline messages window.
    /// </summary>
    private void ShowOfflineMessagesWindow()
    {
        if (_offlineMessagesWindow is null)
        {
            _offlineMessagesWindow = new LegacyOfflineMessagesWindow(ViewModel);
            if (_offlineMessagesWindow.Content is FrameworkElement offlineMessagesWindowRoot)
            {
                offlineMessagesWindowRoot.Loaded += (_, _) => A11yHelper.AutoNameFromTooltips(offlineMessagesWindowRoot);
            }
            _offlineMessagesWindow.Closed += (_, _) => _offlineMessagesWindow = null;
        }

        _offlineMessagesWindow.Activate();
    }

    /// <summary>
    /// Same single-instance pattern, for the canned responses window.
    /// </summary>
    private void ShowCannedResponsesWindow()
    {
        if (_cannedResponsesWindow is null)
        {
            _cannedResponsesWindow = new LegacyCannedResponsesWindow(ViewModel);
            if (_cannedResponsesWindow.Content is FrameworkElement cannedResponsesWindowRoot)
            {
                cannedResponsesWindowRoot.Loaded += (_, _) => A11yHelper.AutoNameFromTooltips(cannedResponsesWindowRoot);
            }
            _cannedResponsesWindow.Closed += (_, _) => _cannedResponsesWindow = null;
        }

        _cannedResponsesWindow.Activate();
    }

    /// <summary>
    /// Same single-instance pattern, for the block list window.
    /// </summary>
    private void ShowBlockListWindow()
    {
        if (_blockListWindow is null)
        {
            _blockListWindow = new LegacyBlockListWindow(ViewModel);
            if (_blockListWindow.Content is FrameworkElement blockListWindowRoot)
            {
                blockListWindowRoot.Loaded += (_, _) => A11yHelper.AutoNameFromTooltips(blockListWindowRoot);
            }
            _blockListWindow.Closed += (_, _) => _blockListWindow = null;
        }

        _blockListWindow.Activate();
    }

    private void CloseToolWindows()
    {
        // Closes every open tool window, then sets all five fields to null whether or not their
        // Closed handlers already did.
        _visitorsWindow?.Close();
        _chatRecordsWindow?.Close();
        _offlineMessagesWindow?.Close();
        _cannedResponsesWindow?.Close();
        _blockListWindow?.Close();
        _visitorsWindow = null;
        _chatRecordsWindow = null;
        _offlineMessagesWindow = null;
        _cannedResponsesWindow = null;
        _blockListWindow = null;
    }

    private void PersistLoginContext()
    {
        // Copy from the view model, then save, then retitle. The title is read from _loginContext,
        // so saving the id first keeps the title in step with it.
        SyncLoginContextFromViewModel();
        _loginContextStore.Save(_loginContext);
        // The title depends on RalmeMexId, which may have just changed.
        UpdateWindowTitle();
    }

    private void SyncLoginContextFromViewModel()
    {
        // Copies the agent identity, presence, connection flags and all proxy settings, then
        // normalizes the filled context before it is saved.
        _loginContext.RalmeMexId = ViewModel.RalmeMexId;
        _loginContext.AgentName = ViewModel.CurrentAgentName;
        _loginContext.Presence = ViewModel.SelectedPresence;
        _loginContext.SecureConnectionEnabled = ViewModel.SecureConnectionEnabled;
        _loginContext.WebSocketEnabled = ViewModel.WebSocketEnabled;
        _loginContext.UseCustomProxy = ViewModel.UseCustomProxy;
        _loginContext.ProxyHost = ViewModel.ProxyHost;
        _loginContext.ProxyPort = ViewModel.ProxyPort;
        _loginContext.ProxyUserName = ViewModel.ProxyUserName;
        _loginContext.ProxyPassword = ViewModel.ProxyPassword;
        _loginContext.ProxyDomain = ViewModel.ProxyDomain;
        _loginContext.Normalize();
    }

    /// <summary>
    /// Built from the saved context, not directly from the view model.
    /// </summary>
    private string BuildWindowTitle()
    {
        // An id of "abc" gives "RalmeMex - abc". A blank id gives just "RalmeMex".
        return string.IsNullOrWhiteSpace(_loginContext.RalmeMexId)
            ? "RalmeMex"
            : $"RalmeMex - {_loginContext.RalmeMexId}";
    }

    private void UpdateWindowTitle()
    {
        if (_appWindow is not null)
        {
            // Does nothing until _appWindow has been set.
            _appWindow.Title = BuildWindowTitle();
        }
    }

    private static void OpenLink(string target)
    {
        // UseShellExecute lets the shell open the target with its default handler, such as the
        // browser for an http URL, instead of starting it as an executable.
        Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
    }

    // Legacy visitors grid columns: location / avatar / visitor / status / duration /
    // visits / platform / domain / referrer / DNS.
    private static readonly VisitorColumn[] VisitorColumnCatalog =
    {
        new("location", "visitor.col.location", "Location", "location", 150,
            """
            <StackPanel Grid.Column="__COL__" Orientation="Horizontal" Spacing="5" VerticalAlignment="Center">
                <Image Width="16" Height="11" Source="{Binding CountryFlagImage}" Visibility="{Binding FlagVisibility}" VerticalAlignment="Center" />
                <TextBlock FontSize="12" Foreground="#333333" Text="{Binding Location}" TextTrimming="CharacterEllipsis" VerticalAlignment="Center" />
            </StackPanel>
            """),
        new("avatar", "", "", "", 30,
            """
            <Grid Grid.Column="__COL__" Width="26" Height="26">
                <Ellipse Fill="#E1E7EF" Visibility="{Binding InitialsVisibility}" />
                <TextBlock Text="{Binding Initial}" FontSize="12" FontWeight="SemiBold" Foreground="#4A6079" HorizontalAlignment="Center" VerticalAlignment="Center" Visibility="{Binding InitialsVisibility}" />
                <Ellipse Visibility="{Binding HasAvatar}">
                    <Ellipse.Fill><ImageBrush ImageSource="{Binding AvatarImage}" Stretch="UniformToFill" /></Ellipse.Fill>
                </Ellipse>
            </Grid>
            """),
        new("visitor", "visitor.col.visitor", "Visitor", "visitor", 140,
            """
            <StackPanel Grid.Column="__COL__" Orientation="Horizontal" Spacing="5" VerticalAlignment="Center">
                <TextBlock VerticalAlignment="Center" FontWeight="SemiBold" FontSize="12" Text="{Binding Name}" TextTrimming="CharacterEllipsis" />
                <Image Width="14" Height="14" Source="{Binding OAuthIconImage}" Visibility="{Binding OAuthIconVisibility}" VerticalAlignment="Center" />
            </StackPanel>
            """),
        new("status", "visitor.col.status", "Status", "status", 150,
            """
            <Grid Grid.Column="__COL__" ColumnSpacing="6" VerticalAlignment="Center">
                <Grid.ColumnDefinitions>
                    <ColumnDefinition Width="*" />
                    <ColumnDefinition Width="Auto" />
                </Grid.ColumnDefinitions>
                <TextBlock VerticalAlignment="Center" FontSize="12" Foreground="{Binding StatusBrush}" FontWeight="SemiBold" Text="{Binding Status}" TextTrimming="CharacterEllipsis" />
                <Button Grid.Column="1" Content="{Binding ActionLabel}" Visibility="{Binding ActionVisibility}" FontSize="11" Padding="7,1" MinWidth="0" VerticalAlignment="Center" />
            </Grid>
            """),
        new("duration", "visitor.col.duration", "Duration", "duration", 62,
            """
            <TextBlock Grid.Column="__COL__" VerticalAlignment="Center" FontSize="12" Foreground="#666666" Text="{Binding Duration}" />
            """),
        new("visits", "visitor.col.visits", "Visits", "visits", 56,
            """
            <TextBlock Grid.Column="__COL__" VerticalAlignment="Center" FontSize="12" Foreground="#666666" Text="{Binding SessionCountLabel}" TextTrimming="CharacterEllipsis" />
            """),
        new("platform", "visitor.col.platform", "Platform", "platform", 130,
            """
            <TextBlock Grid.Column="__COL__" VerticalAlignment="Center" FontSize="12" Foreground="#666666" Text="{Binding PlatformSummary}" TextTrimming="CharacterEllipsis" />
            """),
        new("domain", "visitor.col.domain", "Domain", "domain", 120,
            """
            <TextBlock Grid.Column="__COL__" VerticalAlignment="Center" FontSize="12" Foreground="#2E5E9E" Text="{Binding Domain}" TextTrimming="CharacterEllipsis" />
            """),
        new("referrer", "visitor.col.referrer", "Referrer", "referrer", 120,
            """
            <TextBlock Grid.Column="__COL__" VerticalAlignment="Center" FontSize="12" Foreground="#A66A2E" Text="{Binding ReferrerDomain}" TextTrimming="CharacterEllipsis" />
            """),
        new("dns", "visitor.col.dns", "DNS", "dns", 130,
            """
            <TextBlock Grid.Column="__COL__" VerticalAlignment="Center" FontSize="12" Foreground="#666666" Text="{Binding DnsName}" TextTrimming="CharacterEllipsis" />
            """),
    };

    /// <summary>
    /// Regex matching http(s) links (case-insensitive).
    /// </summary>
    private static readonly Regex UrlRegex =
        new Regex(@"https?://[^\s<>""]+", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>Bare splitter bar showing a west-east (vertical) or north-south (horizontal) resize cursor.</summary>
    private sealed class SplitterBar : Grid
    {
        /// <summary>
        /// ProtectedCursor can only be set from a derived class, which is why this small subclass
        /// of Grid exists. Passing true gives the west-east cursor for a bar that is dragged
        /// sideways.
        /// </summary>
        public SplitterBar(bool vertical)
        {
            ProtectedCursor = InputSystemCursor.Create(vertical
                ? InputSystemCursorShape.SizeWestEast
                : InputSystemCursorShape.SizeNorthSouth);
        }
    }

    /// <summary>
    /// One column of the legacy visitors grid: key, header resource key with English fallback, sort key, width and cell template.
    /// </summary>
    private sealed partial record VisitorColumn(string Key, string HeaderKey, string HeaderFallback, string Sort, int Width, string CellXaml);

    /// <summary>
    /// Builds a horizontal row of a checkbox, a number box limited to 1..max, and a "min" label.
    /// The checkbox and box are returned so the caller can read them later, usually through
    /// ReadMinutes.
    /// </summary>
    internal static (StackPanel Root, CheckBox CheckBox, NumberBox Box) BuildMinutesOption(
        string label, bool enabled, int minutes, double max)
    {
        var checkBox = new CheckBox
        {
            Content = label,
            IsChecked = enabled,
            MinWidth = 250,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var box = new NumberBox
        {
            Value = minutes,
            Minimum = 1,
            Maximum = max,
            SmallChange = 1,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact,
            Width = 110,
            IsEnabled = enabled,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var unit = new TextBlock { Text = "min", VerticalAlignment = VerticalAlignment.Center, Opacity = 0.7 };
        // Keeps the box enabled only while the checkbox is ticked. The starting state comes from
        // the enabled argument.
        checkBox.Checked += (_, _) => box.IsEnabled = true;
        checkBox.Unchecked += (_, _) => box.IsEnabled = false;

        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        row.Children.Add(checkBox);
        row.Children.Add(box);
        row.Children.Add(unit);
        return (row, checkBox, box);
    }

    internal static int ReadMinutes(NumberBox box, int fallback)
    {
        var value = box.Value;
        // A cleared NumberBox reports NaN, so the fallback is used. Otherwise the value is rounded
        // and kept at least 1: 2.6 gives 3, 0.4 rounds to 0 and becomes 1, and 2.5 gives 2 because
        // Math.Round rounds halves to even.
        return double.IsNaN(value) ? fallback : Math.Max(1, (int)Math.Round(value));
    }

    private void AddAccelerator(Windows.System.VirtualKey key, Windows.System.VirtualKeyModifiers modifiers, Action action)
    {
        // Shortcuts are attached to the root grid, so they fire when focus is anywhere inside it.
        var accelerator = new KeyboardAccelerator { Key = key, Modifiers = modifiers };
        accelerator.Invoked += (_, e) =>
        {
            // The key is marked handled before the action runs. Exceptions from the action are
            // swallowed, so a failing shortcut never escapes the input event.
            e.Handled = true;
            try { action(); } catch { }
        };
        _rootGrid.KeyboardAccelerators.Add(accelerator);
    }

}

/*
 * Opens the window's dialogs for customer notes, connection options and preferences, runs a
 * delayed update check, and provides a reusable single-line text prompt. Each dialog is a
 * ContentDialog attached to a XamlRoot, and each caller acts only when the primary button was
 * chosen. The connection and preferences handlers copy the dialog's values into the shared fields
 * _loginContext and _preferences, store them through PersistLoginContext or _preferences.Save, and
 * pass them on to the ViewModel and the window.
 */
using System;
using System.Runtime.InteropServices;
using Windows.Graphics;
using Windows.UI;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.ApplicationModel.DataTransfer;
using RalmeMex.WinUI3.Services;

namespace RalmeMex.WinUI3;

public sealed partial class ClassicMainWindow : Window
{
    /// <summary>
    /// Opens the notes dialog over the shared ViewModel; the dialog's result is not read, so any
    /// changes happen inside the dialog itself.
    /// </summary>
    private async void OnCustomerNotesClick(object sender, RoutedEventArgs e)
    {
        var dialog = new CustomerNotesDialog(ViewModel) { XamlRoot = _rootGrid.XamlRoot };
        await dialog.ShowAsync();
    }

    /// <summary>
    /// Waits three seconds, then asks UpdateChecker for a newer version string, where null means
    /// there is nothing to offer. Every exception, including one raised while showing the dialog or
    /// starting the browser, is swallowed, so a failed check never reaches the caller.
    /// </summary>
    private async System.Threading.Tasks.Task CheckForUpdateAsync()
    {
        try
        {
            await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(3));
            string? latest = await UpdateChecker.CheckForNewerVersionAsync();
            // A ContentDialog cannot be shown without a XamlRoot, so if the root grid is not yet
            // in a live visual tree, the offer is skipped rather than shown.
            if (latest != null && _rootGrid.XamlRoot != null)
            {
                var dlg = new ContentDialog
                {
                    Title = UiText.T("dlg.update", "Update available"),
                    Content = string.Format(
                        UiText.T("msg.updatebody", "RalmeMex Console {0} is available (you are on {1}). Download it now?"),
                        latest, AppInfo.CurrentVersion),
                    PrimaryButtonText = UiText.T("btn.download", "Download"),
                    CloseButtonText = UiText.T("btn.later", "Later"),
                    DefaultButton = ContentDialogButton.Primary,
                    XamlRoot = _rootGrid.XamlRoot
                };
                if (await dlg.ShowAsync() == ContentDialogResult.Primary)
                {
                    // UseShellExecute is required on .NET for a URL to open in the default browser
                    // instead of being run as an executable path. The installer sits beside the
                    // version file the check read.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                        UpdateChecker.DownloadUrl) { UseShellExecute = true });
                }
            }
        }
        catch { /* update checks are best-effort */ }
    }

    /// <summary>
    /// The dialog starts from the current _loginContext; Cancel or closing leaves everything
    /// unchanged.
    /// </summary>
    private async void OnConnectionOptionsClick(object sender, RoutedEventArgs e)
    {
        var dialog = new ConnectionOptionsDialog(_loginContext) { XamlRoot = _rootGrid.XamlRoot };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            return;
        // _loginContext takes the dialog's values before the ViewModel checks them, so when
        // TryApplyConnectionOptions rejects them, its error text is shown and PersistLoginContext
        // is skipped, but the field still holds the new values.
        _loginContext = dialog.ResultContext;
        if (!ViewModel.TryApplyConnectionOptions(
                _loginContext.RalmeMexId,
                _loginContext.SecureConnectionEnabled,
                _loginContext.WebSocketEnabled,
                _loginContext.UseCustomProxy,
                _loginContext.ProxyHost,
                _loginContext.ProxyPort,
                _loginContext.ProxyUserName,
                _loginContext.ProxyPassword,
                _loginContext.ProxyDomain,
                out string proxyErr))
        {
            await ShowInfoDialogAsync("Connection Options", proxyErr);
            return;
        }
        PersistLoginContext();
    }

    /// <summary>
    /// Every control is seeded from _preferences, and values are copied back only after Save, so
    /// Cancel leaves the stored preferences untouched.
    /// </summary>
    private async void OnPreferencesClick(object sender, RoutedEventArgs e)
    {
        // Preferences dialog: the behavior toggles, the idle actions (Set me Away,
        // Lock the console, Disconnect), each enableable and set to a number of
        // minutes, and the repeating waiting-visitor reminder. All are persisted.
        var waitSecondsBox = new NumberBox
        {
            Value = _preferences.WaitingReminderSeconds, Minimum = 10, Maximum = 120,
            SmallChange = 5, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact,
            Width = 110, IsEnabled = _preferences.WaitingReminderEnabled,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The repeat count runs from 1 to 20 and shares the reminder checkbox's enabled state with
        // the seconds box.
        var waitRepeatsBox = new NumberBox
        {
            Value = _preferences.WaitingReminderMaxRepeats, Minimum = 1, Maximum = 20,
            SmallChange = 1, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact,
            Width = 100, IsEnabled = _preferences.WaitingReminderEnabled,
            VerticalAlignment = VerticalAlignment.Center
        };
        var waitReminderCheck = new CheckBox
        {
            Content = "Repeat the waiting-visitor alert every", IsChecked = _preferences.WaitingReminderEnabled,
            MinWidth = 250, VerticalAlignment = VerticalAlignment.Center
        };
        // Both number boxes start with IsEnabled taken from the same preference as the checkbox's
        // IsChecked, so these handlers keep them in step from the first toggle onward.
        waitReminderCheck.Checked += (_, _) => { waitSecondsBox.IsEnabled = true; waitRepeatsBox.IsEnabled = true; };
        waitReminderCheck.Unchecked += (_, _) => { waitSecondsBox.IsEnabled = false; waitRepeatsBox.IsEnabled = false; };
        var waitRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        waitRow.Children.Add(waitReminderCheck);
        waitRow.Children.Add(waitSecondsBox);
        waitRow.Children.Add(new TextBlock { Text = "sec, up to", VerticalAlignment = VerticalAlignment.Center, Opacity = 0.7 });
        waitRow.Children.Add(waitRepeatsBox);
        waitRow.Children.Add(new TextBlock { Text = "times", VerticalAlignment = VerticalAlignment.Center, Opacity = 0.7 });

        var desktopCheck = new CheckBox { Content = "Show desktop notifications for new chats", IsChecked = _preferences.DesktopNotifications };
        var soundCheck = new CheckBox { Content = "Play a sound for new chats and messages", IsChecked = _preferences.SoundAlerts };
        var autoCheck = new CheckBox { Content = "Auto-accept the next waiting visitor", IsChecked = _preferences.AutoAcceptWaiting };
        var aiCheck = new CheckBox { Content = "Enable AI assist (draft / translate / rewrite)", IsChecked = _preferences.AiAssist };
        var alwaysTopCheck = new CheckBox { Content = "Keep the console always on top", IsChecked = _preferences.AlwaysOnTop };

        // Builds one idle row: a checkbox that enables or disables its minutes box, with a
        // 10-minute floor and a per-row ceiling. The checkbox and box are returned alongside the
        // row so the Save path can read them after the dialog closes.
        static (StackPanel Row, CheckBox Check, NumberBox Box) idleRow(string label, bool on, int minutes, double max)
        {
            var c = new CheckBox { Content = label, IsChecked = on, MinWidth = 250, VerticalAlignment = VerticalAlignment.Center };
            var b = new NumberBox
            {
                Value = minutes, Minimum = 10, Maximum = max, SmallChange = 10, LargeChange = 60,
                SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact,
                Width = 120, IsEnabled = on, VerticalAlignment = VerticalAlignment.Center
            };
            c.Checked += (_, _) => b.IsEnabled = true;
            c.Unchecked += (_, _) => b.IsEnabled = false;
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            row.Children.Add(c);
            row.Children.Add(b);
            row.Children.Add(new TextBlock { Text = "minutes", VerticalAlignment = VerticalAlignment.Center, Opacity = 0.7 });
            return (row, c, b);
        }

        // The ceilings grow with the severity of the action: 120 minutes for Away, 240 for lock
        // and 480 for disconnect. With SmallChange 10, a spin from 10 goes to 20; LargeChange
        // moves by 60.
        var awayRow = idleRow("Set me Away when idle for", _preferences.IdleAwayEnabled, _preferences.IdleAwayMinutes, 120);
        var idleLockRow = idleRow("Lock the console when idle for", _preferences.IdleLockEnabled, _preferences.IdleLockMinutes, 240);
        var idleDisconnectRow = idleRow("Disconnect when idle for", _preferences.IdleDisconnectEnabled, _preferences.IdleDisconnectMinutes, 480);

        var panel = new StackPanel { Spacing = 10, MinWidth = 400 };
        panel.Children.Add(desktopCheck);
        panel.Children.Add(soundCheck);
        panel.Children.Add(autoCheck);
        panel.Children.Add(aiCheck);
        panel.Children.Add(alwaysTopCheck);
        panel.Children.Add(new TextBlock { Text = "When I'm away from the keyboard", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 0) });
        panel.Children.Add(awayRow.Row);
        panel.Children.Add(idleLockRow.Row);
        panel.Children.Add(idleDisconnectRow.Row);
        panel.Children.Add(new TextBlock { Text = "Waiting queue", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 0) });
        panel.Children.Add(waitRow);

        // The panel sits in a ScrollViewer capped at 520 pixels, so on a short window the rows
        // scroll instead of overflowing the dialog.
        var dialog = new ContentDialog
        {
            Title = "Preferences",
            Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 520 },
            PrimaryButtonText = "Save",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = _rootGrid.XamlRoot
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            return;

        // IsChecked is a nullable bool, and comparing with true maps both false and null to false.
        _preferences.DesktopNotifications = desktopCheck.IsChecked == true;
        _preferences.SoundAlerts = soundCheck.IsChecked == true;
        _preferences.AutoAcceptWaiting = autoCheck.IsChecked == true;
        _preferences.AiAssist = aiCheck.IsChecked == true;
        _preferences.AlwaysOnTop = alwaysTopCheck.IsChecked == true;
        _preferences.IdleAwayEnabled = awayRow.Check.IsChecked == true;
        // Each ReadMinutes call receives the box and the value already stored, for the same field.
        _preferences.IdleAwayMinutes = ReadMinutes(awayRow.Box, _preferences.IdleAwayMinutes);
        _preferences.IdleLockEnabled = idleLockRow.Check.IsChecked == true;
        _preferences.IdleLockMinutes = ReadMinutes(idleLockRow.Box, _preferences.IdleLockMinutes);
        _preferences.IdleDisconnectEnabled = idleDisconnectRow.Check.IsChecked == true;
        _preferences.IdleDisconnectMinutes = ReadMinutes(idleDisconnectRow.Box, _preferences.IdleDisconnectMinutes);
        _preferences.WaitingReminderEnabled = waitReminderCheck.IsChecked == true;
        // ReadMinutes also reads the reminder seconds (10 to 120) and the repeat count, which are
        // not minutes.
        _preferences.WaitingReminderSeconds = ReadMinutes(waitSecondsBox, _preferences.WaitingReminderSeconds);
        _preferences.WaitingReminderMaxRepeats = ReadMinutes(waitRepeatsBox, _preferences.WaitingReminderMaxRepeats);
        // Saving comes before ApplyIdlePreferences and the ViewModel call, so the stored file and
        // the running state both reflect the same values.
        _preferences.Save();
        ApplyIdlePreferences();
        ViewModel.ApplyPreferences(_preferences.DesktopNotifications, _preferences.SoundAlerts, _preferences.AutoAcceptWaiting, _preferences.AiAssist, true);
        // _alwaysOnTop is kept equal to the preference; the window itself changes only when its
        // presenter is an OverlappedPresenter, and otherwise only the field is updated.
        _alwaysOnTop = _preferences.AlwaysOnTop;
        if (_appWindow?.Presenter is OverlappedPresenter presenter)
            presenter.IsAlwaysOnTop = _alwaysOnTop;
    }

    /// <summary>
    /// Shows a one-line text box prefilled with initial, on the XamlRoot the caller supplies rather
    /// than the root grid's.
    /// </summary>
    private async System.Threading.Tasks.Task<string?> PromptTextAsync(string title, string label, string initial, XamlRoot? xamlRoot, string placeholder = "")
    {
        var box = new TextBox { Text = initial, PlaceholderText = placeholder, MinWidth = 360 };
        var dialog = new ContentDialog
        {
            Title = title,
            PrimaryButtonText = "OK",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = xamlRoot,
            Content = new StackPanel { Spacing = 8, Children = { new TextBlock { Text = label }, box } }
        };
        // Returns the text on OK, even when it is empty, and null on Cancel, so callers can tell
        // an empty entry from a dismissal.
        return await dialog.ShowAsync() == ContentDialogResult.Primary ? box.Text : null;
    }
}

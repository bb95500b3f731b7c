/*
 * Creates the notification-area icon for the main window. A double-click or the context menu shows
 * or hides the window. Status choices are not applied here; they are passed as code strings
 * through StatusChanged for other code to act on. The menu also toggles sound muting, opens a web
 * console derived from the site URL and exits the app. Initialize must run once with the window,
 * and Dispose removes the icon and drops the window reference.
 */
using System;
using System.Windows.Input;
using H.NotifyIcon;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace RalmeMex.Helpers;

public static class TrayIconHelper
{
    public static event Action<string>? StatusChanged;
    private static TaskbarIcon? _trayIcon;
    private static Window? _mainWindow;
    /// <summary>
    /// Starts true and changes only in ToggleWindowVisibility, which relies on it to decide between
    /// hiding and showing.
    /// </summary>
    private static bool _isWindowVisible = true;

    public static void Initialize(Window mainWindow)
    {
        _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));

        _trayIcon = new TaskbarIcon
        {
            ToolTipText = "RalmeMex",
            ContextMenuMode = ContextMenuMode.SecondWindow,
            DoubleClickCommand = new SimpleCommand(ToggleWindowVisibility)
        };

        // Set icon - load from ICO file
        try
        {
            // If the icon image cannot be loaded, the tray icon is still created, just without
            // this image.
            _trayIcon.IconSource = new BitmapImage(new Uri("ms-appx:///Assets/App.ico"));
        }
        catch { }

        // Right-click context menu
        var contextMenu = new MenuFlyout();

        var showHideItem = new MenuFlyoutItem { Text = "Show/Hide" };
        showHideItem.Click += (_, _) => ToggleWindowVisibility();

        var statusMenu = new MenuFlyoutSubItem { Text = "Status" };
        var statusReady = new MenuFlyoutItem { Text = "Ready" };
        // The menu label Ready sends the code ONLINE.
        statusReady.Click += (_, _) => SetStatus("ONLINE");
        var statusAway = new MenuFlyoutItem { Text = "Away" };
        statusAway.Click += (_, _) => SetStatus("AWAY");
        var statusBusy = new MenuFlyoutItem { Text = "Busy" };
        statusBusy.Click += (_, _) => SetStatus("BUSY");
        var statusOffline = new MenuFlyoutItem { Text = "Appear Offline" };
        statusOffline.Click += (_, _) => SetStatus("APPEAROFFLINE");

        statusMenu.Items.Add(statusReady);
        statusMenu.Items.Add(statusAway);
        statusMenu.Items.Add(statusBusy);
        statusMenu.Items.Add(statusOffline);

        var soundToggle = new ToggleMenuFlyoutItem { Text = "Mute Sound" };
        // Writes the item's new checked state straight into the shared mute flag.
        soundToggle.Click += (_, _) => NotificationHelper.DisableSound = soundToggle.IsChecked;
        // The options dialog mutes too, so the item shows the flag as it is when the menu opens.
        contextMenu.Opening += (_, _) => soundToggle.IsChecked = NotificationHelper.DisableSound;

        var webConsoleItem = new MenuFlyoutItem { Text = "Open Web Console" };
        webConsoleItem.Click += (_, _) =>
        {
            // The launch task is not awaited, so the catch covers only errors raised while
            // building the URI or starting the launch.
            try { _ = Windows.System.Launcher.LaunchUriAsync(new Uri(ResolveWebConsoleUrl())); }
            catch { }
        };

        var exitItem = new MenuFlyoutItem { Text = "Exit" };
        exitItem.Click += (_, _) =>
        {
            Dispose();
            Application.Current.Exit();
        };

        contextMenu.Items.Add(showHideItem);
        contextMenu.Items.Add(statusMenu);
        contextMenu.Items.Add(new MenuFlyoutSeparator());
        contextMenu.Items.Add(soundToggle);
        contextMenu.Items.Add(webConsoleItem);
        contextMenu.Items.Add(new MenuFlyoutSeparator());
        contextMenu.Items.Add(exitItem);

        _trayIcon.ContextFlyout = contextMenu;
    }

    private static void SetStatus(string status)
    {
        StatusChanged?.Invoke(status);
    }

    private static void ToggleWindowVisibility()
    {
        // Does nothing before Initialize or after Dispose.
        if (_mainWindow == null) return;

        if (_isWindowVisible)
        {
            _mainWindow.AppWindow.Hide();
            _isWindowVisible = false;
        }
        else
        {
            _mainWindow.AppWindow.Show();
            // Activate gives the restored window focus.
            _mainWindow.Activate();
            _isWindowVisible = true;
        }
    }

    public static void Dispose()
    {
        _trayIcon?.Dispose();
        _trayIcon = null;
        _mainWindow = null;
    }

    /// <summary>Resolve the per-site web console URL from the site URL, falling back to the
    /// default web console.</summary>
    private static string ResolveWebConsoleUrl()
    {
        try
        {
            var siteUrl = AppState.SiteUrl;
            if (!string.IsNullOrWhiteSpace(siteUrl))
            {
                // A trailing slash is added when missing, so a site URL ending in /chat yields
                // /chat/webconsole/, and one ending in /chat/ yields the same.
                if (!siteUrl.EndsWith("/", StringComparison.Ordinal)) siteUrl += "/";
                return siteUrl + "webconsole/";
            }
        }
        catch { }
        // Used when the site URL is blank or reading it throws.
        return "https://www.ralmemex.example/webconsole/";
    }

    /// <summary>
    /// Adapts an Action to ICommand for DoubleClickCommand. It is always executable, so
    /// CanExecuteChanged never needs to fire and ignores subscribers.
    /// </summary>
    private class SimpleCommand : System.Windows.Input.ICommand
    {
        private readonly Action _action;
        public SimpleCommand(Action action) => _action = action;
        public event EventHandler? CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter) => _action();
    }
}

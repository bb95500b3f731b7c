using System;
using System.Security;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.AppNotifications;

namespace RalmeMex.Helpers;

/// <summary>
/// The console's alerts: an InfoBar over the main window's content, and a Windows notification
/// (with its sound) for a visitor asking to chat.
/// </summary>
public static class NotificationHelper
{
    private static Window? _window;
    private static bool _toastsRegistered;

    /// <summary>No sound with the new-visitor alert: the console's one mute (SoundHelper.IsMuted).</summary>
    public static bool DisableSound { get => SoundHelper.IsMuted; set => SoundHelper.IsMuted = value; }

    /// <summary>No Windows notification for a new visitor.</summary>
    public static bool DisablePopup { get; set; }

    public static void Initialize(Window window)
    {
        _window = window;
        if (_toastsRegistered) return;
        try
        {
            AppNotificationManager.Default.Register();
            _toastsRegistered = true;
        }
        catch
        {
            // Without notification registration the in-app bar stands in for the toast.
        }
    }

    /// <summary>An InfoBar at the bottom of the main window; it closes itself after 8 s.</summary>
    public static void ShowInApp(string title, string message, InfoBarSeverity severity = InfoBarSeverity.Informational)
    {
        if (_window?.Content is not Panel root) return;
        var bar = new InfoBar
        {
            Title = title,
            Message = message,
            Severity = severity,
            IsOpen = true,
            VerticalAlignment = VerticalAlignment.Bottom,
            HorizontalAlignment = HorizontalAlignment.Right,
            MaxWidth = 480,
            Margin = new Thickness(12, 12, 12, 36),
        };
        if (root is Grid grid && grid.RowDefinitions.Count > 0)
            Grid.SetRowSpan(bar, grid.RowDefinitions.Count);
        bar.Closed += (_, _) => root.Children.Remove(bar);
        root.Children.Add(bar);

        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(8) };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            bar.IsOpen = false;
            root.Children.Remove(bar);
        };
        timer.Start();
    }

    /// <summary>A visitor of the department waits for a chat.</summary>
    public static void NotifyNewCustomer(string name, string department)
    {
        string title = "Visitor waiting";
        string body = string.IsNullOrWhiteSpace(department) ? $"{name} is waiting for a chat." : $"{name} ({department}) is waiting for a chat.";
        // Play stays silent while muted (DisableSound).
        SoundHelper.Play(SoundType.NewChat);
        if (DisablePopup) return;

        if (_toastsRegistered)
        {
            try
            {
                string xml = "<toast><visual><binding template=\"ToastGeneric\"><text>" + SecurityElement.Escape(title)
                    + "</text><text>" + SecurityElement.Escape(body) + "</text></binding></visual><audio silent=\"true\"/></toast>";
                AppNotificationManager.Default.Show(new AppNotification(xml));
                return;
            }
            catch
            {
            }
        }
        ShowInApp(title, body, InfoBarSeverity.Warning);
    }
}

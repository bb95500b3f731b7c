using System;

namespace RalmeMex.ViewModels;

/// <summary>
/// One entry of the notification panel (newest first in MainViewModel.Notifications).
/// </summary>
public class NotificationItem
{
    public DateTime Timestamp { get; set; } = DateTime.Now;
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    /// <summary>A Segoe Fluent Icons glyph.</summary>
    public string Glyph { get; set; } = "\uE7E7";
    public NotificationType Type { get; set; }

    /// <summary>The time of day for today's entries, else the date and time.</summary>
    public string TimeDisplay => Timestamp.Date == DateTime.Today
        ? Timestamp.ToString("HH:mm")
        : Timestamp.ToString("yyyy-MM-dd HH:mm");
}

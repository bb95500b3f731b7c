/*
 * Wraps a SupportSession in string properties for display, with fallbacks for a missing name,
 * email or agent id.
 */
namespace RalmeMex.Views.Windows;

internal class SessionDisplayItem
{
    public SupportSession Session { get; }

    public string VisitorName => Session.DisplayName ?? "Unknown";

    public string StartTime => Session.BeginTime.ToString("g");

    public string Email => Session.Email ?? "";

    /// <summary>
    /// Measured from BeginTime to ActiveTime: 45 minutes gives "45 min", and 90 minutes gives "1h
    /// 30m".
    /// </summary>
    public string Duration
    {
        get
        {
            var duration = Session.ActiveTime - Session.BeginTime;
            if (duration.TotalMinutes < 1)
                return "<1 min";
            if (duration.TotalHours < 1)
                return $"{(int)duration.TotalMinutes} min";
            return $"{(int)duration.TotalHours}h {duration.Minutes}m";
        }
    }

    public string AgentName => Session.AgentUserId ?? "";

    public SessionDisplayItem(SupportSession session)
    {
        Session = session;
    }
}

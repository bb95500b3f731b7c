using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.UI.Dispatching;

namespace RalmeMex.Helpers;

/// <summary>
/// The idle policy of the site's settings: after so many minutes without keyboard or mouse input
/// on this machine the agent goes away, the console locks, the agent is disconnected, then logged
/// out (the options dialog sets away, lock and disconnect). Each step fires once per idle stretch;
/// input again raises ActivityResumed and re-arms them. Sampled every 15 s.
/// </summary>
public sealed class IdlePolicyHelper
{
    private DispatcherQueueTimer? _timer;
    private bool _awayFired, _lockFired, _disconnectFired, _logoutFired;

    public event Action? IdleAway;
    public event Action? ActivityResumed;
    public event Action? IdleLock;
    public event Action? IdleDisconnect;
    public event Action? IdleLogout;

    public bool AwayEnabled { get; set; }
    public bool LockEnabled { get; set; }
    public bool DisconnectEnabled { get; set; }
    public bool LogoutEnabled { get; set; }
    public int AwayTimeoutMinutes { get; set; } = 5;
    public int LockTimeoutMinutes { get; set; } = 15;
    public int DisconnectTimeoutMinutes { get; set; } = 30;
    public int LogoutTimeoutMinutes { get; set; } = 60;

    /// <summary>
    /// Reads IdlePolicy{Away,Lock,Disconnect,Logout}{Enabled,Timeout} from AppState.Settings ("1"
    /// for on; minutes), keeping the defaults for what is missing or unreadable.
    /// </summary>
    public void LoadFromSettings()
    {
        var s = AppState.Settings;
        AwayEnabled = Read(s, "IdlePolicyAwayEnabled") == "1";
        LockEnabled = Read(s, "IdlePolicyLockEnabled") == "1";
        DisconnectEnabled = Read(s, "IdlePolicyDisconnectEnabled") == "1";
        LogoutEnabled = Read(s, "IdlePolicyLogoutEnabled") == "1";
        if (int.TryParse(Read(s, "IdlePolicyAwayTimeout"), out var away) && away > 0) AwayTimeoutMinutes = away;
        if (int.TryParse(Read(s, "IdlePolicyLockTimeout"), out var lockAfter) && lockAfter > 0) LockTimeoutMinutes = lockAfter;
        if (int.TryParse(Read(s, "IdlePolicyDisconnectTimeout"), out var disconnect) && disconnect > 0) DisconnectTimeoutMinutes = disconnect;
        if (int.TryParse(Read(s, "IdlePolicyLogoutTimeout"), out var logout) && logout > 0) LogoutTimeoutMinutes = logout;
    }

    /// <summary>Starts sampling on the calling (UI) thread's dispatcher queue.</summary>
    public void Start()
    {
        if (_timer != null) return;
        _timer = DispatcherQueue.GetForCurrentThread().CreateTimer();
        _timer.Interval = TimeSpan.FromSeconds(15);
        _timer.Tick += (_, _) => Evaluate(SystemIdleMinutes());
        _timer.Start();
    }

    public void Stop() => _timer?.Stop();

    /// <summary>Acts on the minutes since the last input.</summary>
    public void Evaluate(double idleMinutes)
    {
        // Under half a minute counts as activity.
        if (idleMinutes < 0.5)
        {
            if (_awayFired || _lockFired || _disconnectFired || _logoutFired)
            {
                _awayFired = _lockFired = _disconnectFired = _logoutFired = false;
                ActivityResumed?.Invoke();
            }
            return;
        }
        if (AwayEnabled && !_awayFired && idleMinutes >= AwayTimeoutMinutes)
        {
            _awayFired = true;
            IdleAway?.Invoke();
        }
        if (LockEnabled && !_lockFired && idleMinutes >= LockTimeoutMinutes)
        {
            _lockFired = true;
            IdleLock?.Invoke();
        }
        if (DisconnectEnabled && !_disconnectFired && idleMinutes >= DisconnectTimeoutMinutes)
        {
            _disconnectFired = true;
            IdleDisconnect?.Invoke();
        }
        if (LogoutEnabled && !_logoutFired && idleMinutes >= LogoutTimeoutMinutes)
        {
            _logoutFired = true;
            IdleLogout?.Invoke();
        }
    }

    private static string? Read(Dictionary<string, string> settings, string key) =>
        settings.TryGetValue(key, out var value) ? value : null;

    private static double SystemIdleMinutes()
    {
        var info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf<LASTINPUTINFO>() };
        if (!GetLastInputInfo(ref info))
            return 0;
        // The unsigned difference stays right when the tick count wraps.
        return unchecked((uint)Environment.TickCount - info.dwTime) / 60000.0;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;
    }

    [DllImport("user32.dll")]
    private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
}

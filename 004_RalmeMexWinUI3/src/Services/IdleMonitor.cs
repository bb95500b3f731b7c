/*
 * Raises away, lock and disconnect events when system-wide input idle time passes each enabled
 * threshold in minutes. It raises ActivityResumed when input returns after any of them fired. A
 * DispatcherQueue timer samples every 15 seconds, so events run on that queue's thread and can
 * arrive up to 15 seconds after a threshold.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.UI.Dispatching;

namespace RalmeMex.WinUI3.Services;

/// <summary>
/// Watches system session idle time (GetLastInputInfo vs Environment.TickCount) and fires
/// events when minute thresholds pass: away, lock and disconnect. Coming back clears the one-shot
/// flags (events re-arm). Samples every 15s.
/// </summary>
public sealed class IdleMonitor : IDisposable
{
    private readonly DispatcherQueueTimer _timer;
    private bool _awayFired;
    private bool _lockFired;
    private bool _disconnectFired;

    public event Action? IdleAway;
    public event Action? IdleLock;
    public event Action? IdleDisconnect;
    public event Action? ActivityResumed;

    public bool AwayEnabled { get; set; }
    public bool LockEnabled { get; set; }
    public bool DisconnectEnabled { get; set; }

    public int AwayMinutes { get; set; } = 10;
    public int LockMinutes { get; set; } = 30;
    public int DisconnectMinutes { get; set; } = 60;

    public IdleMonitor(DispatcherQueue dispatcher)
    {
        _timer = dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromSeconds(15);
        _timer.Tick += (_, _) => Evaluate();
        _timer.Start();
    }

    private static double SystemIdleMinutes()
    {
        var lii = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf<LASTINPUTINFO>() };
        if (!GetLastInputInfo(ref lii))
            return 0;
        // Tick counts are wrapping milliseconds. The int subtraction wraps too, and the uint cast
        // keeps the difference positive: dwTime 4294967000 is -296 as an int, so TickCount 704
        // gives 1000 ms, about 0.017 minutes. A failed call returns 0, which counts as activity.
        return (uint)(Environment.TickCount - (int)lii.dwTime) / 60000.0;
    }

    private void Evaluate()
    {
        var idle = SystemIdleMinutes();
        // Under half a minute of idle counts as activity. It re-arms all three events and raises
        // ActivityResumed only if one had fired.
        if (idle < 0.5)
        {
            if (_awayFired || _lockFired || _disconnectFired)
            {
                _awayFired = _lockFired = _disconnectFired = false;
                try { ActivityResumed?.Invoke(); } catch { }
            }
            return;
        }
        // Thresholds are checked independently, so one tick after a long gap can raise several
        // events, in away, lock, disconnect order. A disabled event sets no flag, so enabling it
        // while already idle fires it on the next tick.
        if (AwayEnabled && !_awayFired && idle >= AwayMinutes)
        {
            _awayFired = true;
            // Exceptions from a handler are swallowed, and the flag stays set either way.
            try { IdleAway?.Invoke(); } catch { }
        }
        if (LockEnabled && !_lockFired && idle >= LockMinutes)
        {
            _lockFired = true;
            try { IdleLock?.Invoke(); } catch { }
        }
        if (DisconnectEnabled && !_disconnectFired && idle >= DisconnectMinutes)
        {
            _disconnectFired = true;
            try { IdleDisconnect?.Invoke(); } catch { }
        }
    }

    public void Dispose()
    {
        try { _timer.Stop(); } catch { }
        // Clears all subscribers so the monitor keeps no references to them after disposal.
        IdleAway = IdleLock = IdleDisconnect = ActivityResumed = null;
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

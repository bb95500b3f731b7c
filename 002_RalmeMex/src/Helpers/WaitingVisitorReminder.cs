using System;
using System.Collections.Generic;
using Microsoft.UI.Dispatching;

namespace RalmeMex.Helpers;

/// <summary>
/// Re-pings the agent about a visitor waiting in the queue.
/// One timer per visitor; it ends after the configured repeat count or when
/// the visitor's reminders are stopped.
/// </summary>
public static class WaitingVisitorReminder
{
    private static DispatcherQueue? _dispatcher;
    private static readonly Dictionary<string, Entry> _entries = new(StringComparer.OrdinalIgnoreCase);

    public static void Initialize(DispatcherQueue dispatcher) => _dispatcher = dispatcher;

    /// <summary>Start tracking a waiting visitor. The first ping happens after the configured
    /// RequestInterval; pings repeat up to RequestRepeatCount times.</summary>
    public static void Track(string? customerId, string? customerName, string? department)
    {
        if (string.IsNullOrEmpty(customerId) || _dispatcher == null) return;
        if (_entries.ContainsKey(customerId)) return;

        // Values are in seconds and clamped. With the defaults of 15 s and 3 repeats, pings come
        // at 15, 30 and 45 s and then tracking ends.
        var interval = ReadIntSetting("RequestInterval", 15, 5, 180);
        var repeat   = ReadIntSetting("RequestRepeatCount", 3, 0, 20);
        // A repeat count of 0 turns reminders off entirely.
        if (repeat <= 0) return;

        var timer = _dispatcher.CreateTimer();
        timer.Interval = TimeSpan.FromSeconds(interval);
        timer.IsRepeating = true;

        var entry = new Entry
        {
            Timer = timer,
            Remaining = repeat,
            Name = customerName ?? "Visitor",
            Department = department ?? ""
        };
        _entries[customerId] = entry;

        // Ticks run on the dispatcher thread. The lookup stops a timer whose entry was already
        // removed by Stop or StopAll.
        timer.Tick += (s, e) =>
        {
            if (!_entries.TryGetValue(customerId!, out var cur))
            {
                timer.Stop();
                return;
            }
            cur.Remaining--;
            // A failing notification still uses up one repeat.
            try { NotificationHelper.NotifyNewCustomer(cur.Name, cur.Department); } catch { }
            if (cur.Remaining <= 0)
            {
                timer.Stop();
                _entries.Remove(customerId!);
            }
        };
        timer.Start();
    }

    /// <summary>Stop reminders for one visitor.</summary>
    public static void Stop(string? customerId)
    {
        if (string.IsNullOrEmpty(customerId)) return;
        if (_entries.TryGetValue(customerId, out var entry))
        {
            try { entry.Timer.Stop(); } catch { }
            _entries.Remove(customerId);
        }
    }

    /// <summary>Stop every active reminder.</summary>
    public static void StopAll()
    {
        // Entries are cleared after the loop, because removing them during enumeration would
        // throw.
        foreach (var e in _entries.Values)
        {
            try { e.Timer.Stop(); } catch { }
        }
        _entries.Clear();
    }

    /// <summary>Read an integer setting from AppState.Settings, clamped to [min,max].</summary>
    private static int ReadIntSetting(string key, int defaultVal, int min, int max)
    {
        try
        {
            var settings = AppState.Settings;
            if (settings != null && settings.TryGetValue(key, out var raw) && int.TryParse(raw, out var v))
                return Math.Clamp(v, min, max);
        }
        catch { }
        return defaultVal;
    }

    private class Entry
    {
        public DispatcherQueueTimer Timer = null!;
        public int Remaining;
        public string Name = "";
        public string Department = "";
    }
}

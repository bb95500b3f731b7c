/*
 * Keeps an in-memory, case-insensitive set of pinned visitor IDs for one site at a time and
 * mirrors it to a text file with one ID per line. LoadFor switches the site and reloads the set.
 * Pin, Unpin and Toggle change the set and call Save, which rewrites the whole file and then
 * raises Changed. Until LoadFor has been given a non-empty site, edits stay in memory only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalmeMex.Helpers;

/// <summary>
/// Persists pinned visitor IDs per-site in %AppData%\RalmeMex\pinned-visitors\{siteId}.txt.
/// </summary>
public static class PinnedVisitorsHelper
{
    private static readonly HashSet<string> _pinned = new(StringComparer.OrdinalIgnoreCase);
    private static string? _siteId;

    public static event Action? Changed;

    /// <summary>
    /// The set is cleared before reading, so pins from the previous site never carry over. Read
    /// failures are swallowed and keep whatever was loaded up to that point. Each line is trimmed,
    /// and blank lines are skipped.
    /// </summary>
    public static void LoadFor(string? siteId)
    {
        _siteId = siteId;
        _pinned.Clear();
        try
        {
            var path = GetPathFor(siteId);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return;
            foreach (var line in File.ReadAllLines(path))
            {
                var l = (line ?? "").Trim();
                if (l.Length > 0) _pinned.Add(l);
            }
        }
        catch { }
    }

    public static bool IsPinned(string? visitorId)
        => !string.IsNullOrEmpty(visitorId) && _pinned.Contains(visitorId!);

    public static void Pin(string? visitorId)
    {
        if (string.IsNullOrEmpty(visitorId)) return;
        // Save runs only when the set actually changed, so pinning the same ID twice writes
        // nothing.
        if (_pinned.Add(visitorId!))
            Save();
    }

    public static void Unpin(string? visitorId)
    {
        if (string.IsNullOrEmpty(visitorId)) return;
        if (_pinned.Remove(visitorId!))
            Save();
    }

    public static void Toggle(string? visitorId)
    {
        if (string.IsNullOrEmpty(visitorId)) return;
        if (!_pinned.Add(visitorId!))
            _pinned.Remove(visitorId!);
        Save();
    }

    private static void Save()
    {
        try
        {
            var path = GetPathFor(_siteId ?? "");
            // With no site there is no path, and returning here also skips raising Changed.
            if (string.IsNullOrEmpty(path)) return;
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllLines(path, _pinned.OrderBy(s => s, StringComparer.OrdinalIgnoreCase));
        }
        catch { }
        try { Changed?.Invoke(); } catch { }
    }

    private static string GetPathFor(string? siteId)
    {
        if (string.IsNullOrEmpty(siteId)) return "";
        var dir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "RalmeMex", "pinned-visitors");
        var safe = SafeFilename(siteId);
        return Path.Combine(dir, safe + ".txt");
    }

    private static string SafeFilename(string s)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var sb = new System.Text.StringBuilder(s.Length);
        foreach (var ch in s)
            sb.Append(Array.IndexOf(invalid, ch) >= 0 ? '_' : ch);
        return sb.ToString();
    }
}

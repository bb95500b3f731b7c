using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace RalmeMex.WinUI3.Services;

/// <summary>
/// Persists per-visitor draft chat text to %LocalAppData%\RalmeMex.WinUI3\drafts.json so a
/// half-written reply survives an app restart. At most 200 non-empty drafts are kept.
///
/// Writes are coalesced: Persist() stores the newest snapshot under a lock and schedules ONE
/// flush a short delay out; further edits inside that delay just swap in a newer snapshot. The
/// flush runs off the UI thread.
/// </summary>
public static class DraftStore
{
    private const int MaxDrafts = 200;
    private static readonly object Gate = new();
    private static Dictionary<string, string>? _pending;
    private static bool _flushScheduled;

    /// <summary>
    /// This folder is the path actually used, whatever the class summary says.
    /// </summary>
    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "RalmeMex.WinUI3", "drafts.json");

    public static Dictionary<string, string> Load()
    {
        try
        {
            if (File.Exists(FilePath))
            {
                // Loaded keys are re-wrapped with a case-insensitive comparer, which
                // deserialization does not keep.
                var loaded = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
                if (loaded is not null)
                    return new Dictionary<string, string>(loaded, StringComparer.OrdinalIgnoreCase);
            }
        }
        catch (Exception ex)
        {
            Diagnostics.Log("DraftStore load failed (drafts start empty): " + ex.Message);
        }
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public static void Persist(Dictionary<string, string> drafts)
    {
        lock (Gate)
        {
            // Newest snapshot wins; empty/whitespace drafts are dropped and the cap applied to the kept ones.
            _pending = drafts.Where(pair => !string.IsNullOrWhiteSpace(pair.Value)).Take(MaxDrafts).ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase);
            // Only the first call in a burst schedules a flush. Later calls just replace _pending.
            if (_flushScheduled)
                return;
            _flushScheduled = true;
        }
        // Debounce: one write per quiet stretch of typing, not one per keystroke.
        _ = Task.Delay(TimeSpan.FromSeconds(2)).ContinueWith(_ => Flush());
    }

    private static void Flush()
    {
        try
        {
            Dictionary<string, string>? snapshot;
            lock (Gate)
            {
                snapshot = _pending;
                _pending = null;
                // The flag is cleared under the lock before writing, so an edit made during the
                // write schedules a new flush and is not lost.
                _flushScheduled = false;
            }
            if (snapshot is null)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(snapshot));
        }
        catch (Exception ex)
        {
            Diagnostics.Log("DraftStore flush failed: " + ex.Message);
        }
    }
}

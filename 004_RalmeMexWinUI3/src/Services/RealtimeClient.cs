using System.Buffers;
using System.Net.Http;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Linq;

using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;

namespace RalmeMex.WinUI3.Services;

// Builds a mailto URI that replies to an offline message, quoting the
// visitor's text.
public static class OfflineReply
{
    public static Uri BuildReplyMailto(RalmeMex.WinUI3.Models.OfflineMessageItem message)
    {
        var subject = string.IsNullOrWhiteSpace(message.Subject)
            ? "Your message to our support"
            : "RE: " + message.Subject;
        var body = message.Preview ?? string.Empty;
        // The quoted body is capped at 800 characters plus " ...". A 1000-character preview keeps
        // its first 800.
        if (body.Length > 800) body = body[..800] + " ...";
        // Line endings are first collapsed to LF, so the second Replace turns each one into CRLF
        // plus "> " exactly once.
        var quoted = "Hello " + (string.IsNullOrWhiteSpace(message.VisitorName) ? "there" : message.VisitorName)
            + ",\r\n\r\n\r\n\r\n> On " + message.ReceivedAt + " you wrote:\r\n> "
            + body.Replace("\r\n", "\n").Replace("\n", "\r\n> ");
        var safeEmail = message.Email.Trim();
        // Subject and body are percent-escaped; the address is only trimmed.
        return new Uri("mailto:" + safeEmail + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(quoted));
    }
}

// Maps the English option words to their localized labels; unknown words
// pass through unchanged.
public sealed class OptionLabelConverter : Microsoft.UI.Xaml.Data.IValueConverter
{
    private static readonly Dictionary<string, string> Keys = new(StringComparer.Ordinal)
    {
        ["All desk traffic"] = "opt.alltraffic",
        ["Waiting and queued"] = "opt.waitingqueued",
        ["Active conversations"] = "opt.activeconv",
        ["Follow-up review"] = "opt.followupreview",
        ["Online"] = "opt.online",
        ["Away"] = "opt.away",
        ["Busy"] = "opt.busy",
        ["Appear offline"] = "opt.appearoffline",
        ["All teams"] = "opt.allteams",
        ["All countries"] = "opt.allcountries",
    };

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        var s = value as string ?? string.Empty;
        // Labels are looked up by exact, case-sensitive English text. A null or non-string value
        // becomes an empty string.
        return Keys.TryGetValue(s, out var key) ? UiText.T(key, s) : s;
    }

    /// <summary>
    /// Returns the label as given, without mapping it back to the English word.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, string language) => value;
}

// CSV export of a list of chat record sessions.
public static class RecordsExport
{
    /// <summary>
    /// One header row, then one row per session in the same twelve-column order. SessionId is
    /// written unquoted.
    /// </summary>
    public static string BuildCsv(System.Collections.Generic.IEnumerable<RalmeMex.WinUI3.Models.ChatRecordSession> sessions)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("SessionId,Started,Duration,Visitor,Email,Agent,Location,Platform,Culture,IP,Question,PageUrl");
        foreach (var s in sessions)
        {
            sb.Append(s.SessionId).Append(',')
              .Append(Csv(s.StartedLabel)).Append(',')
              .Append(Csv(s.DurationLabel)).Append(',')
              .Append(Csv(s.VisitorName)).Append(',')
              .Append(Csv(s.Email)).Append(',')
              .Append(Csv(s.AgentUserId)).Append(',')
              .Append(Csv(s.Location)).Append(',')
              .Append(Csv(s.Platform)).Append(',')
              .Append(Csv(s.Culture)).Append(',')
              .Append(Csv(s.IpAddress)).Append(',')
              .Append(Csv(s.Question)).Append(',')
              .Append(Csv(s.PageUrl))
              .AppendLine();
        }
        return sb.ToString();
    }

    private static string Csv(string? value)
    {
        value ??= string.Empty;
        // Formula-injection guard, neutralized with a leading apostrophe
        if (value.Length > 0 && "=+-@\t\r".IndexOf(value[0]) >= 0)
            value = "'" + value;
        // Quoting is decided after the apostrophe is added. For example, "=1,2" becomes "'=1,2"
        // and is then quoted.
        if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0) return value;
        // Embedded quotes are doubled: say "hi" becomes "say ""hi""".
        return "\"" + value.Replace("\"", "\"\"") + "\"";
    }
}

// Escalating wait-time colours for a conversation awaiting this agent's reply.
// Pure and UI-free so the thresholds stay unit-testable.
public static class ReplyWaitState
{
    // Twenty seconds starts the waiting state, one minute needs attention,
    // two minutes is overdue.
    public const int WaitingSeconds = 20;
    public const int AttentionSeconds = 60;
    public const int OverdueSeconds = 120;

    public enum Tier { None, Waiting, Attention, Overdue }

    /// <summary>
    /// Checks run from the highest threshold down, so 90 seconds is Attention and 19.9 is None.
    /// </summary>
    public static Tier TierFor(double elapsedSeconds)
    {
        if (elapsedSeconds >= OverdueSeconds) return Tier.Overdue;
        if (elapsedSeconds >= AttentionSeconds) return Tier.Attention;
        if (elapsedSeconds >= WaitingSeconds) return Tier.Waiting;
        return Tier.None;
    }

    // Waiting dark yellow, attention amber, overdue red; None neutral grey.
    public static (byte R, byte G, byte B) ColorFor(Tier tier) => tier switch
    {
        Tier.Overdue => (0xd1, 0x34, 0x38),
        Tier.Attention => (0xd9, 0x77, 0x06),
        Tier.Waiting => (0xb4, 0x8a, 0x0e),
        _ => (0x8a, 0x8a, 0x8a),
    };

    // "Waiting" then the age, once past the first threshold; seconds in the
    // first minute, minutes and seconds beyond it.
    public static string LabelFor(Tier tier, double elapsedSeconds)
        => tier is Tier.None ? string.Empty : "Waiting " + FormatAge(elapsedSeconds);

    public static string FormatAge(double elapsedSeconds)
    {
        // Negative ages clamp to 0 and fractions truncate. Minutes divide by AttentionSeconds, so
        // changing that threshold changes this unit too. 59.9 gives "59s", 120 gives "2m" and 125
        // gives "2m 5s".
        var seconds = (int)Math.Max(0d, elapsedSeconds);
        if (seconds < AttentionSeconds) return seconds + "s";
        var minutes = seconds / AttentionSeconds;
        var rest = seconds % AttentionSeconds;
        return rest == 0 ? minutes + "m" : minutes + "m " + rest + "s";
    }
}

// Persistent log of visitor user ids already seen on this machine.
public static class ReturningVisitorLog
{
    // Sighting log cap. Beyond this the oldest ids age out, and a long-gone
    // visitor simply reads as first-time again.
    private const int MaxTrackedIds = 5000;

    private static readonly object Gate = new();
    private static HashSet<string>? _seen;
    private static List<string>? _order;
    private static bool _flushScheduled;

    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "RalmeMex.WinUI3", "seen-visitors.txt");

    // True the first time an id is seen; repeat sightings return false.
    public static bool IsFirstSighting(string userId)
    {
        // Blank ids are never recorded and always read as not first-time.
        if (string.IsNullOrWhiteSpace(userId)) return false;
        lock (Gate)
        {
            EnsureLoaded();
            if (_seen!.Contains(userId)) return false;
            _seen.Add(userId);
            _order!.Add(userId);
            ScheduleFlush();
            return true;
        }
    }

    private static void EnsureLoaded()
    {
        // Loads at most once. After a failed read the empty set stays, so the file is not retried
        // this run.
        if (_seen is not null) return;
        // Ids compare case-insensitively. Duplicates and blank lines in the file are dropped, and
        // first-seen order is kept.
        _seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        _order = new List<string>();
        try
        {
            if (File.Exists(FilePath))
            {
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var id = line.Trim();
                    if (id.Length > 0 && _seen.Add(id)) _order.Add(id);
                }
            }
        }
        catch (Exception ex)
        {
            // Unreadable log: every conversation reads as first-time this
            // run until the next flush rewrites it.
            Diagnostics.Log("ReturningVisitorLog load failed (badges start fresh): " + ex.Message);
        }
    }

    // One file write per burst of sightings rather than per sighting.
    private static void ScheduleFlush()
    {
        if (_flushScheduled) return;
        _flushScheduled = true;
        // Runs on the thread pool ten seconds later, and sightings in that window share the same
        // write.
        _ = Task.Delay(TimeSpan.FromSeconds(10)).ContinueWith(_ => Flush());
    }

    private static void Flush()
    {
        try
        {
            string[] snapshot;
            lock (Gate)
            {
                // Cleared under the lock before the snapshot, so a sighting made after it
                // schedules another write rather than being lost.
                _flushScheduled = false;
                if (_order is null) return;
                // The oldest ids by first sighting are dropped: 5003 ids lose the first three.
                if (_order.Count > MaxTrackedIds)
                {
                    foreach (var stale in _order.Take(_order.Count - MaxTrackedIds)) _seen!.Remove(stale);
                    _order = _order.Skip(_order.Count - MaxTrackedIds).ToList();
                }
                snapshot = _order.ToArray();
            }
            // The file write happens outside the lock, so sightings are not held up by disk I/O.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllLines(FilePath, snapshot);
        }
        catch (Exception ex)
        {
            // Losing the log costs nothing but the badges resetting next run.
            Diagnostics.Log("ReturningVisitorLog flush failed: " + ex.Message);
        }
    }
}

// Per-conversation dedup so a conversation's transcript never shows the same
// message twice. Keyed on sender user id, raw ticks and text; messages
// without ticks are never treated as duplicates.
public sealed class SessionMessageLog
{
    private readonly Dictionary<string, HashSet<string>> _seenByConversation = new(StringComparer.OrdinalIgnoreCase);

    // Returns true if this message was already seen for this conversation (a
    // duplicate the caller should skip). Otherwise records it and returns
    // false.
    public bool IsDuplicate(string conversationKey, LiveMessage message, string text)
    {
        if (message.RawTicks == 0) return false;
        if (!_seenByConversation.TryGetValue(conversationKey, out var seen))
        {
            // Message keys compare ordinally, even though conversation keys ignore case.
            seen = new HashSet<string>(StringComparer.Ordinal);
            _seenByConversation[conversationKey] = seen;
        }

        // The same sender, ticks and text within one conversation count as one message.
        var key = message.SenderUserId + "|" + message.RawTicks + "|" + text;
        return !seen.Add(key);
    }

    // Called when a conversation ends so its dedup memory does not accumulate
    // across sessions for the life of the process.
    public void Forget(string conversationKey) => _seenByConversation.Remove(conversationKey);
}

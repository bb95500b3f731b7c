/*
 * Connects the agent workspace to a live desk session, keeps that connection alive, and turns
 * server events into workspace state. AttachLiveSession creates the agent client and subscribes to
 * its events, and every handler is routed through OnUi so it runs on the dispatcher thread.
 * ConnectLive, ScheduleReconnect and HandleLiveConnectionState share the _liveBusy,
 * _userDisconnected, _reconnectScheduled and _reconnectAttempts fields to run retries with a
 * growing delay, and a user disconnect or a sign-in elsewhere stops them. Offline messages, chat
 * records and AI presence are filled from server callbacks, and AI presence is cached per visitor
 * with a time limit. The legacy reply helpers expand "/shortcut" replies and the %%USER%% and
 * %%OPERATOR%% tokens.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;

namespace RalmeMex.WinUI3.ViewModels;

public sealed partial class AgentWorkspaceViewModel : ObservableObject
{
    /// <summary>
    /// Returns the text to send for a typed reply and sets usedShortcut only when a preset matched.
    /// A reply that does not start with "/", is only "/", or matches no preset goes through token
    /// replacement unchanged. For example, "/ Thanks " gives shortcutOrName "Thanks" and
    /// normalizedShortcut "/Thanks", which can match either a preset shortcut or a preset name.
    /// </summary>
    private string ExpandLegacyShortcut(string reply, out bool usedShortcut)
    {
        usedShortcut = false;

        if (!reply.StartsWith("/", StringComparison.Ordinal))
        {
            return ApplyLegacyReplyTokens(reply);
        }

        // Drops the leading slash. Preset names are compared against this unslashed text, and
        // shortcuts are compared against its normalized form.
        var shortcutOrName = reply[1..].Trim();
        if (string.IsNullOrWhiteSpace(shortcutOrName))
        {
            return ApplyLegacyReplyTokens(reply);
        }

        var normalizedShortcut = NormalizeShortcut(shortcutOrName);
        // The presets are searched in reverse order, so when several presets share a shortcut or
        // name, the one listed last wins.
        var matched = ReplyPresets
            .Reverse()
            .FirstOrDefault(item =>
                string.Equals(item.Shortcut, normalizedShortcut, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Name, shortcutOrName, StringComparison.OrdinalIgnoreCase));

        if (matched is null)
        {
            return ApplyLegacyReplyTokens(reply);
        }

        usedShortcut = true;
        return ApplyLegacyReplyTokens(matched.Text);
    }

    private string ApplyLegacyReplyTokens(string reply)
    {
        // The conversation's customer name takes priority over the selected visitor's name. Any
        // name starting with "Guest" is blanked, so "Hi %%USER%%!" for "Guest_12" becomes "Hi !"
        // rather than showing a generated guest label.
        var rawCustomerName = SelectedConversation?.CustomerName ?? SelectedVisitor?.Name ?? string.Empty;
        var customerName = rawCustomerName.StartsWith("Guest", StringComparison.OrdinalIgnoreCase)
            ? string.Empty
            : rawCustomerName;
        // Tokens are replaced case-insensitively, and the whole result is trimmed at the end. A
        // preset ending in "%%USER%%" for a guest therefore loses its trailing space as well.
        return reply
            .Replace("%%USER%%", customerName, StringComparison.OrdinalIgnoreCase)
            .Replace("%%OPERATOR%%", CurrentAgentName, StringComparison.OrdinalIgnoreCase)
            .Trim();
    }

    private static string ConvertLegacyReplyToPlainText(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        // Line breaks and block-closing tags must become newlines before every other tag is
        // stripped, or the line structure would be lost. Decoding comes after stripping, so an
        // encoded "&lt;b&gt;" survives as literal text instead of being removed as a tag.
        var plain = HtmlBreakRegex.Replace(value, Environment.NewLine);
        plain = HtmlBlockCloseRegex.Replace(plain, Environment.NewLine);
        plain = HtmlTagRegex.Replace(plain, string.Empty);
        plain = System.Net.WebUtility.HtmlDecode(plain);
        // CRLF and lone CR are both folded to LF, so the single split on '\n' below handles text
        // from any source.
        plain = plain.Replace("\r\n", "\n", StringComparison.Ordinal).Replace("\r", "\n", StringComparison.Ordinal);

        // Each line is trimmed and blank lines are dropped, which collapses runs of breaks from
        // stacked tags. For example, "a\n\n  b  " becomes "a", a newline, then "b".
        var lines = plain
            .Split('\n', StringSplitOptions.TrimEntries)
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .ToArray();

        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Adds a leading "/" when it is missing, so "thanks" and " /thanks " both become "/thanks".
    /// Blank input gives an empty string, which matches no preset shortcut that has text.
    /// </summary>
    private static string NormalizeShortcut(string shortcut)
    {
        if (string.IsNullOrWhiteSpace(shortcut))
        {
            return string.Empty;
        }

        var trimmed = shortcut.Trim();
        return trimmed.StartsWith("/", StringComparison.Ordinal) ? trimmed : "/" + trimmed;
    }

    private static bool TryNormalizePushUrl(string url, out string normalizedUrl)
    {
        normalizedUrl = string.Empty;
        if (string.IsNullOrWhiteSpace(url))
        {
            return false;
        }

        var candidate = url.Trim();
        // A prefix is added only when the text fails to parse and has no "://". Text that already
        // parses with another scheme is kept as is and then rejected by the scheme check below.
        if (!Uri.TryCreate(candidate, UriKind.Absolute, out var uri) &&
            !candidate.Contains("://", StringComparison.Ordinal))
        {
            // If the prefixed form also fails, uri stays null and the method returns false.
            Uri.TryCreate("https://" + candidate, UriKind.Absolute, out uri);
        }

        if (uri is null ||
            (!uri.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) &&
             !uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        normalizedUrl = uri.ToString();
        return true;
    }

    private static string? FindLegacyCannedAssetFile()
    {
        // The per-user local application data copy takes precedence over any copy found next to
        // the application.
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var localPath = System.IO.Path.Combine(localAppData, "RalmeMex", "canned.xml");
        if (System.IO.File.Exists(localPath))
        {
            return localPath;
        }

        return FindLegacyAssetFile("canned.xml");
    }

    private static string? FindLegacyAssetFile(string filename)
    {
        // Walks from the application directory up to the drive root and returns the first
        // "RalmeMex" subfolder holding the file. Returns null if none does.
        var current = new System.IO.DirectoryInfo(AppContext.BaseDirectory);
        while (current is not null)
        {
            var candidate = System.IO.Path.Combine(current.FullName, "RalmeMex", filename);
            if (System.IO.File.Exists(candidate))
            {
                return candidate;
            }

            current = current.Parent;
        }

        return null;
    }

    /// <summary>
    /// Raises change notifications for the three studio summary properties together, so callers
    /// only need one call.
    /// </summary>
    private void RaiseConversationStudioSummaryProperties()
    {
        RaisePropertyChanged(nameof(ConversationStudioSummary));
        RaisePropertyChanged(nameof(SelectedTransferTargetSummary));
        RaisePropertyChanged(nameof(CoBrowseSessionSummary));
    }

    /// <summary>
    /// With no search text, the filtered view is the active collection itself, so new messages show
    /// up live. With a query, it is a copy taken at the time of the call and does not update on its
    /// own.
    /// </summary>
    private void ApplyTranscriptFilter()
    {
        if (string.IsNullOrWhiteSpace(TranscriptSearchText))
        {
            FilteredConversationMessages = ActiveConversationMessages;
            return;
        }

        var query = TranscriptSearchText.Trim();
        // A message matches when its author, text or meta contains the trimmed query, with case
        // ignored.
        FilteredConversationMessages = new ObservableCollection<ConversationMessage>(
            ActiveConversationMessages.Where(message =>
                ContainsIgnoreCase(message.Author, query) ||
                ContainsIgnoreCase(message.Text, query) ||
                ContainsIgnoreCase(message.Meta, query)));
    }

    public bool IsLiveSessionAttached => _liveSession is not null;

    public event Action? IncomingMessageAlert;

    /// <summary>
    /// Each call replaces the session, dispatcher and agent client, and subscribes the handlers on
    /// the new client. Clearing _sessionEventsHooked makes the next chat-record load hook the new
    /// client's session events. The final ConnectLive call starts the connection straight away.
    /// </summary>
    public void AttachLiveSession(LiveSession session, DispatcherQueue dispatcher)
    {
        _liveSession = session;
        _dispatcher = dispatcher;
        _agentClient = session.CreateAgentClient();
        _sessionEventsHooked = false;

        // Client events can arrive on any thread, so each handler is queued through OnUi before it
        // touches bound properties.
        _agentClient.ConnectionStateChanged += (state, detail) => OnUi(() => HandleLiveConnectionState(state, detail));
        _agentClient.MyInfoUpdated += info => OnUi(() => HandleLiveMyInfo(info));
        _agentClient.RosterChanged += () => OnUi(RebuildFromLiveRoster);
        _agentClient.DepartmentTreeUpdated += () => OnUi(RebuildLiveDepartments);
        _agentClient.FeedbackEvent += (feedback, mode) => OnUi(() => HandleLiveFeedback(feedback, mode));
        _agentClient.SystemMessage += (severity, arg0, arg1) => OnUi(() => HandleLiveSystemMessage(severity, arg0, arg1));
        _agentClient.MessageReceived += message => OnUi(() => HandleAgentChannelMessage(message));

        // This flag keeps repeated attaches from adding a second CollectionChanged handler to the
        // same offline message list.
        if (!_offlineLabelHooked)
        {
            _offlineLabelHooked = true;
            OfflineMessages.CollectionChanged += (_, _) => RaisePropertyChanged(nameof(LegacyOfflineMessagesLabel));
        }

        // The timers are created only once, on the first dispatcher given. Later attaches keep the
        // existing timers: a 2-second typing expiry and a 1-second duration tick.
        if (_typingExpiryTimer is null)
        {
            _typingExpiryTimer = dispatcher.CreateTimer();
            _typingExpiryTimer.Interval = TimeSpan.FromSeconds(2);
            _typingExpiryTimer.Tick += (_, _) => ExpireStaleTyping();
            _typingExpiryTimer.Start();
        }

        if (_durationTickTimer is null)
        {
            _durationTickTimer = dispatcher.CreateTimer();
            _durationTickTimer.Interval = TimeSpan.FromSeconds(1);
            _durationTickTimer.Tick += (_, _) => TickVisitorDurations();
            _durationTickTimer.Start();
        }

        ConnectLive();
    }

    /// <summary>
    /// Runs every second and refreshes wait displays for every conversation. Visitor durations are
    /// refreshed only when there are between 1 and 66 visitors, so a long list skips per-second
    /// updates.
    /// </summary>
    private void TickVisitorDurations()
    {
        var now = DateTimeOffset.Now;
        foreach (var preview in _allConversations)
        {
            preview.RefreshWaitDisplay(now);
        }

        if (_allVisitors.Count == 0 || _allVisitors.Count > 66)
        {
            return;
        }

        foreach (var visitor in _allVisitors)
        {
            // A BeginTime still at its default means no start time is known, so that visitor's
            // duration is left as it is.
            if (visitor.BeginTime != default)
            {
                visitor.Duration = FormatDuration(visitor.BeginTime);
            }
        }
    }

    private void OnUi(Action action)
    {
        // The action runs inline before any dispatcher is attached or when the caller is already
        // on the UI thread. Otherwise it is queued to the dispatcher.
        if (_dispatcher is null || _dispatcher.HasThreadAccess)
        {
            action();
        }
        else
        {
            _dispatcher.TryEnqueue(() => action());
        }
    }

    /// <summary>
    /// "Appear offline" still connects with ONLINE status, but sets the appear-offline flag. A null
    /// or unrecognized presence falls back to plain ONLINE.
    /// </summary>
    private static (string status, bool appearOffline) MapPresenceToOnlineStatus(string? presence)
        => presence switch
        {
            "Away" => ("AWAY", false),
            "Busy" => ("BUSY", false),
            "Appear offline" => ("ONLINE", true),
            _ => ("ONLINE", false)
        };

    /// <summary>
    /// Schedules at most one pending retry. Nothing is scheduled after a user disconnect or before
    /// a client exists.
    /// </summary>
    private void ScheduleReconnect(string reason)
    {
        if (_userDisconnected || _reconnectScheduled || _agentClient is null)
        {
            return;
        }

        _reconnectScheduled = true;
        _reconnectAttempts++;
        // The delay grows by 5 seconds per attempt and is capped at 60: attempt 1 waits 5s,
        // attempt 3 waits 15s, and attempt 12 and later wait 60s. The counter goes back to zero on
        // READY and on a user disconnect.
        var delaySeconds = Math.Min(60, 5 * _reconnectAttempts);
        ConnectionState = "Reconnecting";
        WorkspaceBanner = $"Live desk connection lost ({reason}). Reconnecting in {delaySeconds}s (attempt {_reconnectAttempts}) ...";
        AddActivity("Reconnect scheduled", $"Attempt {_reconnectAttempts} in {delaySeconds}s after: {Truncate(reason, 80)}");

        // The wait runs off the UI thread. The flag reset and the reconnect then go back through
        // OnUi, so they do not race UI-thread reads.
        _ = Task.Run(async () =>
        {
            await Task.Delay(TimeSpan.FromSeconds(delaySeconds));
            OnUi(() =>
            {
                _reconnectScheduled = false;
                ConnectLive();
            });
        });
    }

    /// <summary>
    /// _liveBusy stops overlapping connect and disconnect calls, and a call made while busy simply
    /// returns. Clearing _userDisconnected here lets automatic reconnects resume after the user
    /// connects again.
    /// </summary>
    private async void ConnectLive()
    {
        if (_agentClient is null || _liveBusy)
        {
            return;
        }

        _userDisconnected = false;
        _rosterPrimed = false;
        _liveBusy = true;
        ConnectionState = "Connecting";
        WorkspaceBanner = "Connecting to the live RalmeMex desk ...";
        try
        {
            // The appear-offline choice is kept in _connectedAppearOffline so other code can see
            // what this connection used.
            var (status, appearOffline) = MapPresenceToOnlineStatus(SelectedPresence);
            _connectedAppearOffline = appearOffline;
            await _agentClient.ConnectAsync(status, appearOffline);
        }
        catch (Exception ex)
        {
            IsConnected = false;
            ConnectionState = "Disconnected";
            // The client's own last error is preferred over the exception message for the banner
            // and the retry reason.
            var detail = _agentClient?.LastConnectionError ?? ex.Message;
            WorkspaceBanner = "Could not connect to the live desk: " + detail;
            // A failure caused by the account signing in elsewhere is not retried, because
            // retrying would just contend with the other sign-in.
            if (!detail.Contains("ANOTHERLOGIN", StringComparison.OrdinalIgnoreCase))
            {
                ScheduleReconnect(detail);
            }
        }
        finally { _liveBusy = false; }
    }

    /// <summary>
    /// _userDisconnected is set before the busy check, so it blocks further ScheduleReconnect calls
    /// even when this call returns early.
    /// </summary>
    private async void DisconnectLive()
    {
        _userDisconnected = true;
        _reconnectAttempts = 0;
        if (_agentClient is null || _liveBusy)
        {
            return;
        }

        _liveBusy = true;
        try
        {
            // Per-session clients are disconnected first, then the agent client. The list is
            // copied with ToList so the dictionary can be cleared afterwards, and errors during
            // teardown are swallowed.
            foreach (var client in _sessionClients.Values.ToList())
            {
                await client.DisconnectAsync();
            }

            _sessionClients.Clear();
            await _agentClient.DisconnectAsync();
        }
        catch { }
        finally { _liveBusy = false; }
    }

    private void HandleLiveConnectionState(string state, string detail)
    {
        switch (state)
        {
            case "CONNECTING":
                ConnectionState = "Connecting";
                break;
            // READY resets the retry counter, rebuilds the workspace, and reloads server canned
            // templates.
            case "READY":
                IsConnected = true;
                _reconnectAttempts = 0;
                RebuildWorkspaceState();
                WorkspaceBanner = "Connected to the live desk. Visitors and chats update in real time.";
                AddActivity("Desk connected", "The live RalmeMex connection is up.");
                LoadServerCannedTemplates();
                RaisePropertyChanged(nameof(TriggersDisabled));
                break;
            // DISCONNECT only marks the desk offline. No retry is scheduled from here.
            case "DISCONNECT":
                IsConnected = false;
                RebuildWorkspaceState();
                break;
            case "RETRY":
                ConnectionState = "Reconnecting";
                break;
            // Both states set _userDisconnected, so ScheduleReconnect ignores later failures until
            // the user connects again.
            case "ANOTHERLOGIN":
            case "REJECTED":
                IsConnected = false;
                _userDisconnected = true;
                RebuildWorkspaceState();
                WorkspaceBanner = "This agent account signed in somewhere else. The desk connection was closed.";
                AddActivity("Signed in elsewhere", "The live connection ended because the account logged in at another place.");
                break;
            // Any other state is treated as a fault: the state text, plus any detail, goes to the
            // banner, and a retry is scheduled with the state as its reason.
            default:
                IsConnected = false;
                RebuildWorkspaceState();
                WorkspaceBanner = "Live desk connection problem: " + state + (string.IsNullOrEmpty(detail) ? string.Empty : " - " + detail);
                ScheduleReconnect(state);
                break;
        }
    }

    private void HandleLiveMyInfo(LiveAgent info)
    {
        // The stored user id is what chat-record loading and operator-side detection rely on.
        // Until it arrives, LoadAgentChatRecords returns false.
        _myAgentUserId = info.UserId;
        RaisePropertyChanged(nameof(TriggersDisabled));
        // A blank name or the "Loading" placeholder does not overwrite the current agent name.
        if (!string.IsNullOrWhiteSpace(info.DisplayName) && info.DisplayName != "Loading")
        {
            CurrentAgentName = info.DisplayName;
        }

        // When the server reports a different saved column layout than the last
        // one this device applied, hand it up through VisitorColumnLayoutRoamed.
        if (info.PrivateProperties.TryGetValue(VisitorColumnLayoutProperty, out var roamed) &&
            !string.IsNullOrWhiteSpace(roamed) &&
            !string.Equals(roamed, _lastRoamedColumnLayout, StringComparison.Ordinal))
        {
            // Recording the value first means the same layout is raised only once, even when the
            // server repeats it.
            _lastRoamedColumnLayout = roamed;
            VisitorColumnLayoutRoamed?.Invoke(roamed);
        }
    }

    public event Action<string>? VisitorColumnLayoutRoamed;

    /// <summary>
    /// Stores the saved column layout on the agent's private data so it
    /// follows the account onto any other device's next connect.
    /// </summary>
    public void SaveVisitorColumnLayoutToServer(string? spec)
    {
        // Recording the spec before sending means that when this device's own layout comes back
        // through HandleLiveMyInfo, it matches and is not raised again. Errors from the client are
        // ignored.
        _lastRoamedColumnLayout = spec;
        try
        {
            _agentClient?.SetPrivateProperty(VisitorColumnLayoutProperty, spec ?? string.Empty);
        }
        catch
        {
        }
    }

    private void HandleLiveSystemMessage(string severity, string arg0, string arg1)
    {
        // Plain text in arg0 is preferred. Otherwise arg1 is used with its HTML stripped, and a
        // message that is empty after trimming is dropped.
        var text = string.IsNullOrWhiteSpace(arg0) ? StripHtml(arg1) : arg0;
        text = text.Trim();
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        var announcement = string.Equals(severity, "ANNOUNCEMENT", StringComparison.OrdinalIgnoreCase);
        // Every message goes to the activity log under a title built from its severity, so
        // "WARNING" gives "Server warning". Only ANNOUNCEMENT and ALERT also update the banner and
        // raise a desktop alert with the text truncated to 160 characters.
        AddActivity(announcement ? "Announcement" : "Server " + severity.ToLowerInvariant(), text);
        if (announcement || string.Equals(severity, "ALERT", StringComparison.OrdinalIgnoreCase))
        {
            WorkspaceBanner = (announcement ? "Announcement: " : "Alert: ") + text;
            DeskAlerts.Alert(announcement ? "Team announcement" : "Server alert", Truncate(text, 160), NotificationsEnabled, SoundEnabled);
        }
    }

    public bool SendAgentAnnouncement(string text)
    {
        text = (text ?? string.Empty).Trim();
        // Returns false without a message when there is no connected client or the text is empty.
        // A non-administrator gets a banner explanation instead.
        if (_agentClient is null || !_agentClient.IsConnected || text.Length == 0)
        {
            return false;
        }

        if (!IsAdminAgent)
        {
            WorkspaceBanner = "Only an administrator account can send announcements.";
            return false;
        }

        // The text is encoded before each line break ("\r" from a text box) becomes "<br/>", so user
        // markup is shown literally while line breaks survive. The plain and HTML forms are both sent.
        var html = System.Net.WebUtility.HtmlEncode(text).ReplaceLineEndings("<br/>");
        _agentClient.SendAnnouncement(text, html);
        WorkspaceBanner = "Announcement sent to every connected agent.";
        AddActivity("Announcement sent", Truncate(text, 100));
        return true;
    }

    private void HandleLiveFeedback(LiveFeedback feedback, string mode)
    {
        // DELETE removes the item with the same feedback id, if there is one, and adds nothing.
        if (mode == "DELETE")
        {
            var removed = OfflineMessages.FirstOrDefault(item => item.FeedbackId == feedback.FeedbackId);
            if (removed is not null) OfflineMessages.Remove(removed);
            return;
        }

        // The page URL is shown in the Department field, and a missing title becomes "Offline
        // message #42" for id 42. A staff comment is appended under the content.
        var item = new OfflineMessageItem
        {
            FeedbackId = feedback.FeedbackId,
            VisitorName = string.IsNullOrWhiteSpace(feedback.Name) ? feedback.DisplayName : feedback.Name,
            Email = feedback.Email,
            Department = feedback.PageUrl,
            Subject = string.IsNullOrWhiteSpace(feedback.Title) ? "Offline message #" + feedback.FeedbackId : feedback.Title,
            Preview = string.IsNullOrWhiteSpace(feedback.Comment)
                ? feedback.Content
                : feedback.Content + Environment.NewLine + Environment.NewLine + "Comment (" + feedback.CommentBy + "): " + feedback.Comment,
            ReceivedAt = feedback.FbTime.ToString("g"),
            IsRead = mode == "HISTORY"
        };

        // An existing item with the same id is replaced, and the new one is placed at the top.
        // Updates therefore never leave duplicates in the list.
        var existing = OfflineMessages.FirstOrDefault(current => current.FeedbackId == feedback.FeedbackId);
        if (existing is not null) OfflineMessages.Remove(existing);
        OfflineMessages.Insert(0, item);

        // Only newly arrived messages are written to the activity log, not history or updates.
        if (mode == "NEW")
        {
            AddActivity("Offline message", item.VisitorName + ": " + Truncate(item.Preview, 72));
        }
    }

    public void LoadOfflineMessageHistory()
    {
        _agentClient?.LoadFeedbackHistory();
    }

    private void EnsureSessionHistoryHooked()
    {
        // The session events are subscribed once per agent client, so repeated loads do not add
        // duplicate handlers.
        if (_sessionEventsHooked || _agentClient is null)
        {
            return;
        }

        _sessionEventsHooked = true;
        _agentClient.SessionHistoryEvent += (session, mode) =>
            OnUi(() =>
            {
                // START clears the list so each load shows only its own batch. Only NEW events
                // with a session add a row.
                if (mode == "START")
                {
                    ChatRecordSessions.Clear();
                    return;
                }

                if (mode == "NEW" && session is not null)
                {
                    ChatRecordSessions.Add(new ChatRecordSession
                    {
                        SessionId = session.SessionId,
                        Begin = session.BeginTime,
                        IpAddress = session.IPAddress,
                        Culture = session.Culture,
                        VisitorName = session.DisplayName,
                        AgentUserId = session.AgentUserId,
                        StartedLabel = session.BeginTime.ToString("g"),
                        DurationLabel = FormatDurationSpan(session.ActiveTime - session.BeginTime),
                        Location = session.Location,
                        Platform = string.Join("/", new[] { session.Culture, session.Platform, session.Browser }.Where(part => !string.IsNullOrWhiteSpace(part))),
                        Email = session.Email,
                        Question = session.Question,
                        PageUrl = session.PageUrl
                    });
                }
            });

        _agentClient.SessionMessageEvent += (message, mode) =>
            OnUi(() =>
            {
                if (mode == "START")
                {
                    ChatRecordMessages.Clear();
                    return;
                }

                if (mode == "NEW" && message is not null)
                {
                    // Plain text is preferred, with stripped HTML as a fallback. Messages that end
                    // up empty are skipped.
                    var text = string.IsNullOrWhiteSpace(message.Text) ? StripHtml(message.Html) : message.Text;
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return;
                    }

                    // A message counts as the operator's only when its sender matches this agent's
                    // own id. While that id is unknown, every message shows on the visitor side.
                    var operatorSide = !string.IsNullOrEmpty(_myAgentUserId) &&
                        string.Equals(message.SenderUserId, _myAgentUserId, StringComparison.OrdinalIgnoreCase);
                    ChatRecordMessages.Add(CreateTranscriptMessage(
                        string.IsNullOrWhiteSpace(message.SenderName) ? "System" : message.SenderName,
                        text,
                        message.ClientTime.ToString("g"),
                        operatorSide));
                }
            });
    }

    private static string FormatDurationSpan(TimeSpan span)
    {
        // Negative spans are clamped to zero. Then 90 seconds gives "1m 30s", 1.5 hours gives "1h
        // 30m", and 26 hours gives "26h 0m".
        if (span < TimeSpan.Zero)
        {
            span = TimeSpan.Zero;
        }

        return span.TotalHours >= 1
            ? $"{(int)span.TotalHours}h {span.Minutes}m"
            : $"{span.Minutes}m {span.Seconds}s";
    }

    public bool LoadAgentChatRecords()
    {
        // This also needs the agent's own user id, which only arrives through HandleLiveMyInfo.
        if (_agentClient is null || !_agentClient.IsConnected || string.IsNullOrEmpty(_myAgentUserId))
        {
            return false;
        }

        // The events must be hooked before the load request, so the START and NEW callbacks have a
        // handler to fill ChatRecordSessions.
        EnsureSessionHistoryHooked();
        _agentClient.LoadAgentSessions(_myAgentUserId);
        return true;
    }

    public bool LoadVisitorChatRecords(string customerUserId)
    {
        if (_agentClient is null || !_agentClient.IsConnected || string.IsNullOrEmpty(customerUserId))
        {
            return false;
        }

        EnsureSessionHistoryHooked();
        _agentClient.LoadCustomerSessions(customerUserId);
        return true;
    }

    public bool LoadChatRecordMessages(ChatRecordSession session)
    {
        if (_agentClient is null || !_agentClient.IsConnected)
        {
            return false;
        }

        EnsureSessionHistoryHooked();
        _agentClient.LoadSessionMessages(session.SessionId);
        return true;
    }

    public bool EmailChatRecordTranscript(string email, ChatRecordSession session)
    {
        if (_agentClient is null || !_agentClient.IsConnected || string.IsNullOrWhiteSpace(email))
        {
            return false;
        }

        // The trimmed address is used both for the request and in the activity log entry.
        _agentClient.SendSessionTranscriptMail(email.Trim(), session.SessionId);
        AddActivity("Transcript emailed", $"Session #{session.SessionId} transcript sent to {email.Trim()}.");
        return true;
    }

    private static SolidColorBrush StatusToBrush(string status)
    {
        // Each status group maps to a fixed opaque color. Statuses that are not listed share the
        // default color.
        var (r, g, b) = status switch
        {
            "SERVICE" or "GOSERVICE" => (24, 155, 80),
            "WAIT" => (217, 119, 6),
            "INVITE" or "SERVERINVITE" => (122, 82, 199),
            "NOASK" => (138, 138, 138),
            _ => (46, 94, 158)
        };
        return new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(255, (byte)r, (byte)g, (byte)b));
    }

    // ----- AI assistant in-conversation presence ---------------------------

    private bool IsAiActive(string userId) =>
        _aiPresence.TryGetValue(userId, out var state) && state.Item1;

    /// <summary>
    /// Builds the place name the AI assistant runs under for a visitor:
    /// "SupportSession:Guest:" followed by the identity without a "Guest_" or "Guest:" prefix.
    /// </summary>
    private static string BuildAiPlaceName(string userId)
    {
        // Both prefixes are six characters long, so one Substring strips either. "Guest_abc" and
        // "Guest:abc" both give "SupportSession:Guest:abc", while "user1" gives
        // "SupportSession:Guest:user1".
        var stateless = userId.StartsWith("Guest_", StringComparison.OrdinalIgnoreCase)
                     || userId.StartsWith("Guest:", StringComparison.OrdinalIgnoreCase)
            ? userId.Substring("Guest_".Length)
            : userId;
        return "SupportSession:Guest:" + stateless;
    }

    private void QueryAiPresence(string userId)
    {
        // The pending set allows only one probe per visitor at a time. A cached result younger
        // than AiPresenceTtl also suppresses a new probe.
        if (ConsoleService is null || _aiPresencePending.Contains(userId))
        {
            return;
        }

        if (_aiPresence.TryGetValue(userId, out var cached) && DateTime.UtcNow - cached.Item2 < AiPresenceTtl)
        {
            return;
        }

        _aiPresencePending.Add(userId);
        // Fire and forget; the result is applied back on the UI thread.
        _ = QueryAiPresenceCoreAsync(userId);
    }

    private async Task QueryAiPresenceCoreAsync(string userId)
    {
        var active = false;
        try
        {
            // ConfigureAwait(false) means the code after the await may run off the UI thread. That
            // is why the result is applied through OnUi below.
            var info = await ConsoleService!
                .InvokeAsync("GetAiHandoffInfo", BuildAiPlaceName(userId))
                .ConfigureAwait(false);
            // Any of three key spellings set to true counts as active. A non-dictionary result, a
            // missing key or a thrown error all count as inactive, and that inactive result is
            // cached for the time limit too.
            if (info is Dictionary<string, object?> map
                && ((map.TryGetValue("aiActive", out var v1) && v1 is bool b1 && b1)
                    || (map.TryGetValue("AiActive", out var v2) && v2 is bool b2 && b2)
                    || (map.TryGetValue("IsAiActive", out var v3) && v3 is bool b3 && b3)))
            {
                active = true;
            }
        }
        catch (Exception ex)
        {
            Diagnostics.Log("AI presence probe failed for " + userId + ": " + ex.Message);
        }

        // Re-render when the result flips the chip, on the UI thread so the
        // derived Visitors/Conversations rebuild is safe.
        OnUi(() =>
        {
            // A visitor with no earlier entry counts as inactive, so a first probe triggers a
            // roster rebuild only when the AI is active.
            var changed = (_aiPresence.TryGetValue(userId, out var prev) && prev.Item1) != active;
            _aiPresence[userId] = (active, DateTime.UtcNow);
            _aiPresencePending.Remove(userId);
            if (changed)
            {
                Diagnostics.Log("AI presence changed for " + userId + ": active=" + active);
                RebuildFromLiveRoster();
            }
        });
    }

    /// <summary>
    /// Asks the console service to take the visitor's conversation over from the
    /// AI assistant and reports the outcome in the workspace banner.
    /// </summary>
    public async void RequestAiTakeOver(VisitorSummary visitor)
    {
        if (ConsoleService is null || string.IsNullOrEmpty(visitor.UserId))
        {
            return;
        }

        var place = BuildAiPlaceName(visitor.UserId);
        object? result;
        try
        {
            // Only a dictionary with "ok" set to true counts as success. The cached presence is
            // then set to inactive right away, so the roster stops showing the AI without waiting
            // for a new probe.
            result = await ConsoleService.InvokeAsync("TakeOverAiSession", place);
            if (result is Dictionary<string, object?> resultMap
                && resultMap.TryGetValue("ok", out var okValue)
                && okValue is bool ok
                && ok)
            {
                OnUi(() =>
                {
                    WorkspaceBanner = "You took over " + visitor.Name + " from the AI. The conversation opens as the session hands off.";
                    AddActivity("AI take-over", visitor.Name + " is now handled by " + CurrentAgentName + ".");
                    _aiPresence[visitor.UserId] = (false, DateTime.UtcNow);
                    RebuildFromLiveRoster();
                });
                return;
            }

            OnUi(() =>
            {
                // The server's "error" entry is shown when there is one. Otherwise a generic
                // failure text is used.
                var error = (result as Dictionary<string, object?>) is { } errorMap
                    && errorMap.TryGetValue("error", out var errorValue)
                        ? Convert.ToString(errorValue) ?? "Take-over failed."
                        : "Take-over failed.";
                WorkspaceBanner = "AI take-over: " + error;
            });
        }
        catch (Exception ex)
        {
            OnUi(() => { WorkspaceBanner = "AI take-over failed: " + ex.Message; });
        }
    }

    private void TrackPageNavigation(LiveCustomer customer)
    {
        // Records each conversation's last seen page and adds a system line to the transcript when
        // it changes.
        if (string.IsNullOrWhiteSpace(customer.Url))
        {
            return;
        }

        var stillListed = _allConversations.Any(item =>
            string.Equals(item.UserId, customer.UserId, StringComparison.OrdinalIgnoreCase));
        // The entry is dropped once the conversation is no longer listed. A conversation that
        // returns later starts fresh, without a navigation line for its first page.
        if (!stillListed)
        {
            _lastPageByConversation.Remove(customer.UserId);
            return;
        }

        // The first URL seen is only stored, so opening a chat does not produce a navigation line.
        if (!_lastPageByConversation.TryGetValue(customer.UserId, out var previous))
        {
            _lastPageByConversation[customer.UserId] = customer.Url;
            return;
        }

        if (string.Equals(previous, customer.Url, StringComparison.Ordinal))
        {
            return;
        }

        _lastPageByConversation[customer.UserId] = customer.Url;
        // The line reads "→ Visitor opened" plus the page path, stamped with the local time as
        // HH:mm, and is shown on the visitor side.
        GetTranscriptByKey(customer.UserId).Add(CreateTranscriptMessage("System", "→ " + UiText.T("msg.visitoropened", "Visitor opened") + " " + ExtractPagePath(customer.Url), DateTime.Now.ToString("HH:mm"), false));
    }

    private static bool IsVisitorAway(LiveCustomer customer)
    {
        // A visitor counts as away after more than 300 seconds without activity, so 301 seconds
        // idle is away and 120 seconds is not. A last-activity time later than now also counts as
        // away.
        var idleSeconds = (DateTime.Now - customer.ActiveTime).TotalSeconds;
        return idleSeconds < 0 || idleSeconds > 300;
    }
}

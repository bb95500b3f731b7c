using System.Net;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;

namespace RalmeMex.WinUI3.ViewModels;

/// <summary>
/// The live members the windows and the other pieces call: incoming chat, typing, the agents chat,
/// visitor notes, canned responses on the main site, offline-message actions and desk switches.
/// </summary>
public sealed partial class AgentWorkspaceViewModel
{
    private const string CannedXmlFileName = "canned.xml";
    private string? _composerFontStyle;
    private string _unlockPinDraft = string.Empty;

    /// <summary>The consoleajax service of the attached session; null until one is attached.</summary>
    private ConsoleAjaxClient? ConsoleService => _consoleService ??= _liveSession is null ? null : new ConsoleAjaxClient(_liveSession);

    /// <summary>Inline CSS the composer's font controls give each reply (e.g. "color:#C00;font-size:16px"), or null.</summary>
    public string? ComposerFontStyle
    {
        get => _composerFontStyle;
        set => SetProperty(ref _composerFontStyle, value);
    }

    /// <summary>Browsing visitors are left out by the server (HideVisitCustomer) while this is on.</summary>
    public bool HideBrowsingVisitors
    {
        get => _hideBrowsingVisitors;
        set
        {
            if (SetProperty(ref _hideBrowsingVisitors, value))
            {
                _agentClient?.SetHideVisitCustomers(value);
            }
        }
    }

    /// <summary>The site's proactive chat triggers are off for this agent: its private property DISABLETRIGGER is "1".</summary>
    public bool TriggersDisabled =>
        _agentClient?.MyInfo is { } me && me.PrivateProperties.TryGetValue("DISABLETRIGGER", out var value) && value == "1";

    public string VisitorNoteText
    {
        get => _visitorNoteText;
        set => SetProperty(ref _visitorNoteText, value ?? string.Empty);
    }

    public string VisitorNoteStatus
    {
        get => _visitorNoteStatus;
        private set => SetProperty(ref _visitorNoteStatus, value);
    }

    /// <summary>What the agent typed to unlock the workspace; the agent's password unlocks it.</summary>
    public string UnlockPinDraft
    {
        get => _unlockPinDraft;
        set => SetProperty(ref _unlockPinDraft, value ?? string.Empty);
    }

    public bool UnlockWithPin()
    {
        var matches = _agentPassword.Length > 0 && string.Equals(UnlockPinDraft, _agentPassword, StringComparison.Ordinal);
        UnlockPinDraft = string.Empty;
        if (matches)
        {
            UnlockWorkspace();
        }

        return matches;
    }

    /// <summary>
    /// Switches the site's proactive chat triggers off or back on. The server echoes the property
    /// in the agent's info, which TriggersDisabled reads.
    /// </summary>
    public bool ToggleTriggers()
    {
        if (_agentClient is null || !_agentClient.IsConnected)
        {
            return false;
        }

        var disable = !TriggersDisabled;
        _agentClient.SetPrivateProperty("DISABLETRIGGER", disable ? "1" : "0");
        AddActivity(disable ? "Triggers disabled" : "Triggers enabled", "Proactive chat invitations are " + (disable ? "off." : "on again."));
        return true;
    }

    /// <summary>A message to every agent on the agents chat (a USER_MESSAGE on the agent place).</summary>
    public bool SendAgentChatMessage(string text)
    {
        text = (text ?? string.Empty).Trim();
        if (_agentClient is null || !_agentClient.IsConnected || text.Length == 0)
        {
            return false;
        }

        _agentClient.SendMessage(text, WebUtility.HtmlEncode(text).Replace("\n", "<br/>", StringComparison.Ordinal));
        return true;
    }

    /// <summary>
    /// The caller's link of a new voice or video call (webrtc-call.aspx on the subsite); the
    /// visitor's link goes to the visitor in the conversation. Null when the channel is not up.
    /// </summary>
    public string? StartWebRtcCall(ConversationPreview conversation, bool video)
    {
        if (_liveSession is null || EnsureSessionClient(conversation.UserId) is not { IsConnected: true } client)
        {
            return null;
        }

        var mode = video ? "video" : "voice";
        var callUrl = _liveSession.LiveChatBaseUrl + "webrtc-call.aspx?call_id=c-" + Guid.NewGuid().ToString("N")[..18] + "&mode=" + mode;
        var visitorUrl = callUrl + "&role=callee&remote=Operator";
        client.SendMessage((video ? "Video call: " : "Voice call: ") + visitorUrl, "<a href=\"" + WebUtility.HtmlEncode(visitorUrl) + "\" target=\"_blank\">Join the " + mode + " call</a>");
        AddActivity("Call started", $"{conversation.CustomerName}: {mode} call link sent.");
        return callUrl + "&role=caller&remote=Visitor";
    }

    public bool DeleteOfflineMessage(OfflineMessageItem item)
    {
        if (_agentClient is null || !_agentClient.IsConnected)
        {
            return false;
        }

        // The server answers with a FEEDBACK DELETE event, which removes the item from the list.
        _agentClient.DeleteFeedback(item.FeedbackId);
        return true;
    }

    public bool CommentOfflineMessage(OfflineMessageItem item, string comment)
    {
        comment = (comment ?? string.Empty).Trim();
        if (_agentClient is null || !_agentClient.IsConnected || comment.Length == 0)
        {
            return false;
        }

        _agentClient.SetFeedbackComment(item.FeedbackId, comment);
        return true;
    }

    /// <summary>The site's canned responses (canned.xml on the main site, kept per agent); empty when none is saved.</summary>
    public async Task<string> LoadCannedXmlAsync()
    {
        var session = _liveSession ?? throw new InvalidOperationException("The desk is not signed in.");
        return await MainSite(session).LoadXmlFileAsync(session.Hccid, session.AgentLoginName, _agentPassword, CannedXmlFileName) ?? string.Empty;
    }

    public async Task SaveCannedXmlAsync(string xml)
    {
        var session = _liveSession ?? throw new InvalidOperationException("The desk is not signed in.");
        await MainSite(session).SaveXmlFileAsync(session.Hccid, session.AgentLoginName, _agentPassword, CannedXmlFileName, xml);
    }

    private static MainSiteDirectoryService MainSite(LiveSession session) => new(session.Http, LiveLoginService.MainSiteUrl);

    /// <summary>
    /// Adds the site's templates (consoleajax LoadTemplates: name to text) to the quick replies, as
    /// the local canned file's are added; "/name" sends one.
    /// </summary>
    private async void LoadServerCannedTemplates()
    {
        try
        {
            if (ConsoleService is not { } service || await service.LoadTemplatesAsync() is not { } templates)
            {
                return;
            }

            foreach (var (name, text) in templates)
            {
                AddReplyPreset(name, ConvertLegacyReplyToPlainText(Convert.ToString(text) ?? string.Empty), string.Empty);
            }
        }
        catch (Exception ex)
        {
            Diagnostics.Log("Server canned responses not loaded: " + ex.Message);
        }
    }

    /// <summary>
    /// Signs in again with the password when no live session is attached, and attaches the new
    /// one; null when the sign-in fails.
    /// </summary>
    public async Task<LiveSession?> EnsureSessionAsync(string password)
    {
        if (_liveSession is not null)
        {
            return _liveSession;
        }

        if (_dispatcher is null)
        {
            return null;
        }

        try
        {
            var session = await LiveLoginService.LoginAsync(RalmeMexId, CurrentAgentName, password);
            _agentPassword = password;
            AttachLiveSession(session, _dispatcher);
            return session;
        }
        catch (Exception ex)
        {
            WorkspaceBanner = "Sign-in failed: " + ex.Message;
            return null;
        }
    }

    /// <summary>Looks the selected visitor up again: reverse DNS of the address and the AI assistant's presence.</summary>
    public Task ScanSelectedAsync()
    {
        if (SelectedVisitor is { } visitor)
        {
            ResolveVisitorDns(visitor);
            QueryAiPresence(visitor.UserId);
        }

        return Task.CompletedTask;
    }

    public async void SaveVisitorNote()
    {
        var key = _visitorNoteKey;
        if (string.IsNullOrEmpty(key) || ConsoleService is not { } service)
        {
            VisitorNoteStatus = "Select a visitor on a connected desk first.";
            return;
        }

        VisitorNoteStatus = "Saving ...";
        try
        {
            VisitorNoteStatus = await _visitorNotes.SaveAsync(service, key, VisitorNoteText) ? "Saved." : "The server did not save the note.";
        }
        catch (Exception ex)
        {
            VisitorNoteStatus = "Not saved: " + ex.Message;
        }
    }

    private async void LoadVisitorNoteForSelected()
    {
        var key = SelectedVisitor?.UserId ?? string.Empty;
        // The roster refresh calls this too: while the same visitor stays selected, what the agent
        // is typing is kept.
        if (key == _visitorNoteKey)
        {
            return;
        }

        _visitorNoteKey = key;
        VisitorNoteStatus = string.Empty;
        if (_visitorNotes.TryGetCached(key, out var cached) || key.Length == 0 || ConsoleService is not { } service)
        {
            VisitorNoteText = cached ?? string.Empty;
            return;
        }

        VisitorNoteText = string.Empty;
        try
        {
            var text = await _visitorNotes.LoadAsync(service, key);
            // Another visitor may have been selected while the note loaded.
            if (_visitorNoteKey == key)
            {
                VisitorNoteText = text;
            }
        }
        catch (Exception ex)
        {
            VisitorNoteStatus = "Note not loaded: " + ex.Message;
        }
    }

    private bool LiveSendMessage(ConversationPreview conversation, string text, string? fontStyle)
    {
        if (EnsureSessionClient(conversation.UserId) is not { IsConnected: true } client)
        {
            return false;
        }

        var html = WebUtility.HtmlEncode(text).ReplaceLineEndings("<br/>");
        if (!string.IsNullOrEmpty(fontStyle))
        {
            html = "<span style=\"" + WebUtility.HtmlEncode(fontStyle) + "\">" + html + "</span>";
        }

        client.SendMessage(text, html);
        return true;
    }

    private void PersistSessionMetadata(ConversationPreview conversation, string tags, string notes)
    {
        if (ConsoleService is not { } service)
        {
            return;
        }

        _ = int.TryParse(conversation.SessionId, out var sessionId);
        service.SaveSessionInfoAsync(sessionId, conversation.UserId, tags, notes).ContinueWith(
            task => Diagnostics.Log("SaveSessionInfo failed: " + task.Exception?.GetBaseException().Message),
            TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>Agents chat and private messages arrive on the agent place.</summary>
    private void HandleAgentChannelMessage(LiveMessage message)
    {
        var text = string.IsNullOrWhiteSpace(message.Text) ? StripHtml(message.Html) : message.Text;
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        var mine = !string.IsNullOrEmpty(_myAgentUserId) && string.Equals(message.SenderUserId, _myAgentUserId, StringComparison.OrdinalIgnoreCase);
        var author = string.IsNullOrWhiteSpace(message.SenderName) ? "System" : message.SenderName;
        AgentChatMessages.Add(CreateTranscriptMessage(message.Whisper ? author + " (private)" : author, text, message.ClientTime.ToString("HH:mm"), mine));
        if (!mine && !message.IsHistorical && message.Whisper)
        {
            DeskAlerts.Alert("Private message from " + author, Truncate(text, 160), NotificationsEnabled, SoundEnabled);
        }
    }

    private void HandleSessionMessage(string customerUserId, LiveMessage message)
    {
        var text = string.IsNullOrWhiteSpace(message.Text) ? StripHtml(message.Html) : message.Text;
        if (string.IsNullOrWhiteSpace(text) || _sessionMessageLog.IsDuplicate(customerUserId, message, text))
        {
            return;
        }

        var conversation = _allConversations.FirstOrDefault(item => string.Equals(item.UserId, customerUserId, StringComparison.OrdinalIgnoreCase));
        // The visitor writes under the conversation's user id, agents under theirs; system lines have none.
        var fromVisitor = AgentIdsMatch(message.SenderUserId, customerUserId);
        var fromAgent = !fromVisitor && !string.IsNullOrEmpty(message.SenderUserId);
        // This console's own reply is already in the transcript (SendReply); the server's copy is dropped.
        if (fromAgent && AgentIdsMatch(message.SenderUserId, _myAgentUserId) && ConsumePendingOwnEcho(customerUserId, text))
        {
            return;
        }

        var author = string.IsNullOrWhiteSpace(message.SenderName) ? (fromAgent ? "Agent" : fromVisitor ? "Visitor" : "System") : message.SenderName;
        // Transcripts are keyed by the visitor's user id (ConversationKey), listed conversation or not.
        GetTranscriptByKey(customerUserId).Add(CreateTranscriptMessage(message.Whisper ? author + " (whisper)" : author, text, message.ClientTime.ToString("HH:mm"), fromAgent));
        if (conversation is null)
        {
            return;
        }

        conversation.LastMessage = text;
        if (!fromVisitor || message.IsHistorical)
        {
            return;
        }

        ClearTyping(customerUserId);
        conversation.AwaitingReplySince ??= DateTimeOffset.Now;
        if (!ReferenceEquals(conversation, SelectedConversation))
        {
            conversation.UnreadCount++;
        }

        IncomingMessageAlert?.Invoke();
        DeskAlerts.Alert(conversation.CustomerName, Truncate(text, 160), NotificationsEnabled, SoundEnabled);
        UpdateFocusedConversation();
    }

    private void HandleSessionTyping(string customerUserId, string senderGuid)
    {
        _typingCustomers[customerUserId] = senderGuid;
        _typingSeen[customerUserId] = DateTime.Now;
        SetConversationTyping(customerUserId, true);
    }

    private void ExpireStaleTyping()
    {
        var now = DateTime.Now;
        foreach (var customerUserId in _typingSeen.Where(entry => now - entry.Value > TypingExpiry).Select(entry => entry.Key).ToList())
        {
            ClearTyping(customerUserId);
        }
    }

    private void ClearTyping(string customerUserId)
    {
        _typingSeen.Remove(customerUserId);
        if (_typingCustomers.Remove(customerUserId))
        {
            SetConversationTyping(customerUserId, false);
        }
    }

    private void SetConversationTyping(string customerUserId, bool typing)
    {
        var conversation = _allConversations.FirstOrDefault(item => string.Equals(item.UserId, customerUserId, StringComparison.OrdinalIgnoreCase));
        if (conversation is not null)
        {
            conversation.IsTyping = typing;
        }

        SyncTypingBannerForSelection();
        ApplySessionCadence();
    }

    private void SyncTypingBannerForSelection()
    {
        TypingIndicator = SelectedConversation is { IsTyping: true } conversation
            ? $"{conversation.CustomerName} is typing a message..."
            : "No one is typing right now.";
    }

    /// <summary>The text of an HTML message: line breaks kept, tags dropped, entities decoded.</summary>
    private static string StripHtml(string? html)
    {
        if (string.IsNullOrEmpty(html))
        {
            return string.Empty;
        }

        var text = HtmlBlockCloseRegex.Replace(HtmlBreakRegex.Replace(html, "\n"), "\n");
        return WebUtility.HtmlDecode(HtmlTagRegex.Replace(text, string.Empty)).Trim();
    }
}

/*
 * Agent-facing commands for the workspace view model. Each public method checks that a
 * conversation, visitor or draft is present, and on failure it only sets WorkspaceBanner and
 * returns. Otherwise it changes the selected ConversationPreview or visitor model, or the
 * per-conversation dictionaries keyed by ConversationKey, appends a System or agent message to the
 * transcript, refreshes the derived views, and records the result in WorkspaceBanner and through
 * AddActivity. Methods that touch the remote channel branch on IsLiveSessionAttached, and a failed
 * live call stops the command before any local change. Co-browse state is shared between
 * PushSelectedUrl, ResendCoBrowseSession and StopCoBrowseSession through _pushUrlDrafts and
 * _coBrowseSessionStates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;

namespace RalmeMex.WinUI3.ViewModels;

public sealed partial class AgentWorkspaceViewModel
{
    /// <summary>
    /// Calls ShutdownLive before clearing the pin, background, lock and connection flags. The
    /// transfer-target list and workspace state are then rebuilt, so they reflect the disconnected
    /// desk.
    /// </summary>
    public void LogOff()
    {
        ShutdownLive();
        AlwaysOnTopEnabled = false;
        BackgroundModeEnabled = false;
        IsWorkspaceLocked = false;
        IsConnected = false;
        // The presence goes straight into its backing field, so the SelectedPresence notification
        // is raised by hand. The label and lock-visibility notifications are also raised here,
        // after the flags above have changed.
        _selectedPresence = "Appear offline";
        RaisePropertyChanged(nameof(SelectedPresence));
        RaisePropertyChanged(nameof(PinWindowButtonLabel));
        RaisePropertyChanged(nameof(BackgroundButtonLabel));
        RaisePropertyChanged(nameof(LockButtonLabel));
        RaisePropertyChanged(nameof(WorkspaceLockVisibility));
        RefreshCurrentAgentTransferTarget();
        RebuildWorkspaceState();
        WorkspaceBanner = "The agent was logged off. The desk remains open in review mode until you reconnect.";
        AddActivity("Agent logged off", "The shift was signed out and the desktop console returned to review mode.");
    }

    /// <summary>
    /// Does nothing if the request is no longer in Queue. Nothing is removed from Queue here, and
    /// the banner only reports that the accept has started.
    /// </summary>
    public void AcceptQueueRequest(QueueRequest request)
    {
        if (!Queue.Contains(request))
        {
            return;
        }

        // A false result from LiveAcceptCustomer is reported as a disconnected desk, and no
        // activity is logged.
        if (!LiveAcceptCustomer(request.UserId))
        {
            WorkspaceBanner = "The desk is not connected. Connect before accepting queue requests.";
            return;
        }

        WorkspaceBanner = "Accepting " + request.VisitorName + " ...";
        AddActivity("Queue accepted", request.VisitorName + " was accepted after waiting " + request.WaitTime + ".");
    }

    /// <summary>
    /// Matches only by display name, and the first match wins if names repeat. The filtered list is
    /// searched first, then the full list; if neither has the name, the selection becomes null.
    /// </summary>
    public void InspectQueueRequest(QueueRequest request)
    {
        SelectedVisitor = FilteredVisitors.FirstOrDefault(item => item.Name == request.VisitorName)
            ?? _allVisitors.FirstOrDefault(item => item.Name == request.VisitorName);

        SelectedConversation = FilteredConversations.FirstOrDefault(item => item.CustomerName == request.VisitorName)
            ?? _allConversations.FirstOrDefault(item => item.CustomerName == request.VisitorName);

        WorkspaceBanner = "Reviewing " + request.VisitorName + " before accepting the request.";
        AddActivity("Queue inspected", request.VisitorName + " was opened in the inspector from the waiting queue.");
    }

    /// <summary>
    /// Sets the current agent as owner and changes the stage. The focused view and collections are
    /// then refreshed, so lists show the new owner.
    /// </summary>
    public void HighlightSelectedConversation()
    {
        if (SelectedConversation is null)
        {
            WorkspaceBanner = "Select a conversation first to assign an owner.";
            return;
        }

        SelectedConversation.AgentName = CurrentAgentName;
        SelectedConversation.Stage = "Owner assigned";
        UpdateFocusedConversation();
        RefreshWorkspaceCollections();
        WorkspaceBanner = SelectedConversation.CustomerName + " is now assigned to " + CurrentAgentName + " in the desktop console.";
        AddActivity("Conversation assigned", SelectedConversation.CustomerName + " is now marked as owned by " + CurrentAgentName + ".");
    }

    /// <summary>
    /// The visitor is tagged and, if a conversation has the same customer name, that conversation
    /// is moved to a follow-up stage as well.
    /// </summary>
    public void FlagSelectedVisitor()
    {
        if (SelectedVisitor is null)
        {
            WorkspaceBanner = "Select a visitor first to mark for follow-up.";
            return;
        }

        // The case-insensitive prefix check stops repeated flagging from stacking the prefix. For
        // example, "Billing" becomes "Follow-up flagged: Billing", and a second call leaves it
        // unchanged.
        if (!SelectedVisitor.Intent.StartsWith("Follow-up flagged:", StringComparison.OrdinalIgnoreCase))
        {
            SelectedVisitor.Intent = "Follow-up flagged: " + SelectedVisitor.Intent;
        }

        // Finds the conversation by customer name equal to the visitor name. If none matches, only
        // the visitor's intent changes.
        var conversation = _allConversations.FirstOrDefault(item => item.CustomerName == SelectedVisitor.Name);
        if (conversation is not null)
        {
            conversation.Sentiment = "Follow-up required";
            conversation.Stage = "Follow-up";
        }

        UpdateFocusedVisitor();
        RefreshWorkspaceCollections();
        WorkspaceBanner = SelectedVisitor.Name + " was marked for follow-up in the visitor inspector.";
        AddActivity("Visitor flagged", SelectedVisitor.Name + " was added to the follow-up list.");
    }

    /// <summary>
    /// Keeps one internal note per conversation. Saving again replaces the earlier note under the
    /// same key.
    /// </summary>
    public void SaveInternalNote()
    {
        if (SelectedConversation is null)
        {
            WorkspaceBanner = "Select a conversation first before saving an internal note.";
            return;
        }

        if (string.IsNullOrWhiteSpace(InternalNoteDraft))
        {
            WorkspaceBanner = "Write an internal note before saving it.";
            return;
        }

        var note = InternalNoteDraft.Trim();
        _internalNotes[ConversationKey(SelectedConversation)] = note;
        FocusedConversationInternalNote = "Internal note: " + note;
        InternalNoteDraft = string.Empty;
        WorkspaceBanner = "Saved an internal note for " + SelectedConversation.CustomerName + ".";
        // The activity feed shows the note shortened to 72 characters, while the full trimmed text
        // stays in _internalNotes.
        AddActivity("Internal note saved", SelectedConversation.CustomerName + ": " + Truncate(note, 72));
    }

    /// <summary>
    /// RefreshWebWorkspace compares the mode with the exact string "Visitor map", so this literal
    /// must match it.
    /// </summary>
    public void ShowVisitorMap()
    {
        SelectedWebWorkspaceMode = "Visitor map";
        RefreshWebWorkspace();
        WorkspaceBanner = SelectedVisitor is null
            ? "Select a visitor to load the map preview."
            : "Showing the visitor map for " + SelectedVisitor.Name + ".";
    }

    /// <summary>
    /// Any mode other than "Visitor map" takes the co-browse branch in RefreshWebWorkspace.
    /// </summary>
    public void ShowCoBrowsePreview()
    {
        SelectedWebWorkspaceMode = "Co-browse preview";
        RefreshWebWorkspace();
        WorkspaceBanner = SelectedVisitor is null
            ? "Select a visitor to load the co-browse preview."
            : "Showing the co-browse preview for " + SelectedVisitor.Name + ".";
    }

    /// <summary>
    /// Rebuilds the embedded web panel from SelectedVisitor and SelectedWebWorkspaceMode. It has
    /// three outcomes: no visitor clears the URI, map mode loads a map URI built from the visitor's
    /// location, and any other mode loads the co-browse preview URI.
    /// </summary>
    private void RefreshWebWorkspace()
    {
        // Without a visitor, ActiveWebUri is set to null. Only the title still depends on the
        // mode.
        if (SelectedVisitor is null)
        {
            ActiveWebUri = null;
            WebWorkspaceTitle = SelectedWebWorkspaceMode == "Visitor map"
                ? "Visitor map preview"
                : "Co-browse preview";
            WebWorkspaceSubtitle = "Select a live visitor to load a native WebView2 preview.";
            WebWorkspaceAddress = "No active web preview";
            WebWorkspaceWarning = string.Empty;
            // Every branch raises WebWorkspaceWarningVisibility by hand after writing the warning
            // text.
            RaisePropertyChanged(nameof(WebWorkspaceWarningVisibility));
            return;
        }

        if (SelectedWebWorkspaceMode == "Visitor map")
        {
            var mapUri = BuildMapUri(SelectedVisitor.Location);
            ActiveWebUri = mapUri;
            WebWorkspaceTitle = "Map for " + SelectedVisitor.Name;
            WebWorkspaceSubtitle = $"{SelectedVisitor.Location} | {SelectedVisitor.Department} | {SelectedVisitor.Status}";
            WebWorkspaceAddress = mapUri.ToString();
            WebWorkspaceWarning = string.Empty;
            RaisePropertyChanged(nameof(WebWorkspaceWarningVisibility));
            return;
        }

        var previewUri = BuildPreviewUri(SelectedVisitor);
        ActiveWebUri = previewUri;
        WebWorkspaceTitle = "Co-browse preview for " + SelectedVisitor.Name;
        WebWorkspaceSubtitle = $"{SelectedVisitor.Page} | {SelectedVisitor.Department} | {SelectedVisitor.Duration}";
        WebWorkspaceAddress = previewUri.ToString();
        // The warning is empty only for an https scheme, compared case-insensitively. An http
        // preview URI gets the downgrade warning.
        WebWorkspaceWarning = previewUri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
            ? string.Empty
            : "The co-browse preview is not using HTTPS, so some visitor browsers may block or downgrade the pushed page.";
        RaisePropertyChanged(nameof(WebWorkspaceWarningVisibility));
    }

    /// <summary>
    /// Replaces the whole composer draft rather than appending to it. The hint mentions the
    /// preset's shortcut only when one is set.
    /// </summary>
    public void UseReplyPreset(SavedReply preset)
    {
        if (SelectedConversation is null)
        {
            WorkspaceBanner = "Choose a conversation before loading a quick reply.";
            return;
        }

        ComposerText = preset.Text;
        ComposerAssistHint = string.IsNullOrWhiteSpace(preset.Shortcut)
            ? "Loaded quick reply \"" + preset.Name + "\"."
            : $"Loaded legacy shortcut {preset.Shortcut} for \"{preset.Name}\".";
        WorkspaceBanner = "Loaded a quick reply for " + SelectedConversation.CustomerName + ".";
    }

    /// <summary>
    /// A whitespace-only draft is replaced by the emoji. Otherwise the emoji is appended after a
    /// single space, so "Thanks" becomes "Thanks :)".
    /// </summary>
    public void InsertEmoji(string emoji)
    {
        ComposerText = string.IsNullOrWhiteSpace(ComposerText)
            ? emoji
            : ComposerText + " " + emoji;
        ComposerAssistHint = "Inserted " + emoji + " into the reply draft.";
    }

    /// <summary>
    /// Wraps the entire draft, not a text selection. With an empty draft and prefix and suffix
    /// "**", the result is "**reply text**".
    /// </summary>
    public void WrapComposerSelection(string prefix, string suffix)
    {
        if (string.IsNullOrWhiteSpace(ComposerText))
        {
            ComposerText = prefix + "reply text" + suffix;
        }
        else
        {
            ComposerText = prefix + ComposerText + suffix;
        }

        ComposerAssistHint = "Applied formatting to the draft reply.";
    }

    public void ClearComposer()
    {
        ComposerText = string.Empty;
        ComposerAssistHint = "Cleared the draft reply.";
    }

    /// <summary>
    /// Needs both a conversation and a visitor, because the pushed URL is stored on the visitor and
    /// the preview is built from the visitor.
    /// </summary>
    public void PushSelectedUrl()
    {
        if (SelectedConversation is null || SelectedVisitor is null)
        {
            WorkspaceBanner = "Choose a live conversation before pushing a URL.";
            return;
        }

        if (string.IsNullOrWhiteSpace(PushUrlDraft))
        {
            WorkspaceBanner = "Paste or load a URL before starting co-browse.";
            return;
        }

        // TryNormalizePushUrl decides validity. Only its normalized output is stored and shown
        // from here on.
        if (!TryNormalizePushUrl(PushUrlDraft, out var normalizedUrl))
        {
            WorkspaceBanner = "Enter a full HTTP or HTTPS URL before starting co-browse.";
            return;
        }

        // The URL and an active flag are stored under the conversation key, so later resend and
        // stop calls can find this session.
        _pushUrlDrafts[ConversationKey(SelectedConversation)] = normalizedUrl;
        _coBrowseSessionStates[ConversationKey(SelectedConversation)] = true;
        PushUrlDraft = normalizedUrl;
        // The visitor's BrowseUrl is set before the preview panel is rebuilt by
        // ShowCoBrowsePreview.
        SelectedVisitor.BrowseUrl = normalizedUrl;
        ShowCoBrowsePreview();
        GetTranscript(SelectedConversation).Add(CreateTranscriptMessage("System", "Co-browse updated to " + normalizedUrl, "Push URL", false));
        TranscriptStatus = "Co-browse is now pointing to " + normalizedUrl;
        RefreshConversationStudio();
        WorkspaceBanner = "Started co-browse for " + SelectedConversation.CustomerName + ".";
        AddActivity("Push URL updated", SelectedConversation.CustomerName + ": " + normalizedUrl);
    }

    /// <summary>
    /// Only fills the draft field; no check is made here. The URL is validated when it is pushed or
    /// inserted into a reply.
    /// </summary>
    public void UseSavedUrl(SavedUrl savedUrl)
    {
        PushUrlDraft = savedUrl.Url;
        WorkspaceBanner = "Loaded saved URL \"" + savedUrl.Title + "\" into the co-browse field.";
    }

    public void InsertPushUrlIntoReply()
    {
        if (SelectedConversation is null)
        {
            WorkspaceBanner = "Choose a conversation before inserting a link into the reply.";
            return;
        }

        // A blank draft also fails normalization, so it is covered by this single check.
        if (!TryNormalizePushUrl(PushUrlDraft, out var normalizedUrl))
        {
            WorkspaceBanner = "Paste or load a valid URL before inserting it into the reply.";
            return;
        }

        // Looks for a saved URL equal to the normalized value, ignoring case. Its title is used as
        // a label only when it is not blank.
        var matchingSavedUrl = SavedUrls.FirstOrDefault(item => string.Equals(item.Url, normalizedUrl, StringComparison.OrdinalIgnoreCase));
        var insertion = matchingSavedUrl is null || string.IsNullOrWhiteSpace(matchingSavedUrl.Title)
            ? normalizedUrl
            : matchingSavedUrl.Title + ": " + normalizedUrl;

        // An existing draft keeps its text, and the link goes on a new line below it.
        ComposerText = string.IsNullOrWhiteSpace(ComposerText)
            ? insertion
            : ComposerText + Environment.NewLine + insertion;
        ComposerAssistHint = matchingSavedUrl is null
            ? "Inserted the current URL into the reply draft."
            : "Inserted saved link \"" + matchingSavedUrl.Title + "\" into the reply draft.";
        WorkspaceBanner = "Link is ready to send to " + SelectedConversation.CustomerName + ".";
    }

    /// <summary>
    /// Repeats the push using the visitor's current BrowseUrl, or the draft field if that is blank.
    /// It then writes the same state as PushSelectedUrl.
    /// </summary>
    public void ResendCoBrowseSession()
    {
        if (SelectedConversation is null || SelectedVisitor is null)
        {
            WorkspaceBanner = "Choose a live conversation before resending co-browse.";
            return;
        }

        if (!TryNormalizePushUrl(string.IsNullOrWhiteSpace(SelectedVisitor.BrowseUrl) ? PushUrlDraft : SelectedVisitor.BrowseUrl, out var normalizedUrl))
        {
            WorkspaceBanner = "Start co-browse with a valid URL before resending it.";
            return;
        }

        _pushUrlDrafts[ConversationKey(SelectedConversation)] = normalizedUrl;
        _coBrowseSessionStates[ConversationKey(SelectedConversation)] = true;
        PushUrlDraft = normalizedUrl;
        SelectedVisitor.BrowseUrl = normalizedUrl;
        ShowCoBrowsePreview();
        GetTranscript(SelectedConversation).Add(CreateTranscriptMessage("System", "Co-browse session re-sent for " + normalizedUrl, "Push URL", false));
        TranscriptStatus = "Re-sent co-browse for " + SelectedConversation.CustomerName + ".";
        RefreshConversationStudio();
        WorkspaceBanner = "Re-sent co-browse for " + SelectedConversation.CustomerName + ".";
        AddActivity("Push URL re-sent", SelectedConversation.CustomerName + ": " + normalizedUrl);
    }

    /// <summary>
    /// Needs only a conversation, because the active flag is stored by conversation key. The
    /// visitor's URL is cleared only if a visitor is selected.
    /// </summary>
    public void StopCoBrowseSession()
    {
        if (SelectedConversation is null)
        {
            WorkspaceBanner = "Choose a live conversation before stopping co-browse.";
            return;
        }

        var key = ConversationKey(SelectedConversation);
        // A conversation with no entry counts as idle, the same as one whose flag is false.
        if (!_coBrowseSessionStates.TryGetValue(key, out var isActive) || !isActive)
        {
            WorkspaceBanner = "Co-browse is already idle for " + SelectedConversation.CustomerName + ".";
            return;
        }

        _coBrowseSessionStates[key] = false;
        if (SelectedVisitor is not null)
        {
            SelectedVisitor.BrowseUrl = string.Empty;
        }

        // Calls RefreshWebWorkspace directly, so the web panel keeps its current mode and rebuilds
        // from the cleared URL.
        RefreshWebWorkspace();
        RefreshConversationStudio();
        GetTranscript(SelectedConversation).Add(CreateTranscriptMessage("System", "Co-browse session stopped.", "Push URL", false));
        TranscriptStatus = "Stopped co-browse for " + SelectedConversation.CustomerName + ".";
        WorkspaceBanner = "Stopped co-browse for " + SelectedConversation.CustomerName + ".";
        AddActivity("Push URL stopped", SelectedConversation.CustomerName + " co-browse session ended.");
    }

    /// <summary>
    /// Stores the trimmed tag and note drafts under the conversation key, syncs the note into the
    /// session note items, and persists remotely only when a live session is attached.
    /// </summary>
    public void SaveSessionMetadata()
    {
        if (SelectedConversation is null)
        {
            WorkspaceBanner = "Choose a conversation before saving tags or notes.";
            return;
        }

        var conversationKey = ConversationKey(SelectedConversation);
        _sessionTags[conversationKey] = SessionTagDraft.Trim();
        _sessionNotes[conversationKey] = SessionNoteDraft.Trim();
        SyncQuickNoteIntoSessionNoteItems(conversationKey);

        if (IsLiveSessionAttached)
        {
            PersistSessionMetadata(SelectedConversation, SessionTagDraft.Trim(), SessionNoteDraft.Trim());
        }

        // Messages here show the conversation key rather than the customer name.
        TranscriptStatus = "Saved tags and notes for " + conversationKey + ".";
        UpdateConversationFacts();
        WorkspaceBanner = "Saved tags and notes for " + conversationKey + ".";
        AddActivity("Tags and notes saved", conversationKey + ": " + Truncate(SessionNoteDraft.Trim(), 60));
    }

    /// <summary>
    /// Without a selection, returns a new empty collection that is not stored, so anything added to
    /// it is not kept.
    /// </summary>
    public ObservableCollection<SessionNoteItem> GetSessionNotesForSelectedConversation()
    {
        if (SelectedConversation is null)
        {
            return new ObservableCollection<SessionNoteItem>();
        }

        return EnsureSessionNoteItems(ConversationKey(SelectedConversation));
    }

    /// <summary>
    /// Without a selection, returns a detached item that belongs to no conversation.
    /// </summary>
    public SessionNoteItem CreateSessionNoteForSelectedConversation()
    {
        if (SelectedConversation is null)
        {
            return new SessionNoteItem();
        }

        var conversationKey = ConversationKey(SelectedConversation);
        var notes = EnsureSessionNoteItems(conversationKey);
        // The title number comes from the count before the insert. With two existing notes, the
        // new one is "Note 3", and it is placed first.
        var note = new SessionNoteItem
        {
            Title = $"Note {notes.Count + 1}",
            Content = string.Empty,
            UpdatedLabel = $"Updated {DateTime.Now:g}"
        };
        notes.Insert(0, note);
        UpdateSessionNotesSummaryFromItems(conversationKey);
        return note;
    }

    /// <summary>
    /// A note that is not in the conversation's collection is ignored, and the summary is left
    /// unchanged.
    /// </summary>
    public void DeleteSessionNoteForSelectedConversation(SessionNoteItem note)
    {
        if (SelectedConversation is null)
        {
            return;
        }

        var conversationKey = ConversationKey(SelectedConversation);
        if (!EnsureSessionNoteItems(conversationKey).Remove(note))
        {
            return;
        }

        UpdateSessionNotesSummaryFromItems(conversationKey);
    }

    /// <summary>
    /// Normalizes the existing items in place. Blank titles become "Untitled note", null content
    /// becomes empty, and every note gets the same timestamp. Notes with empty content are kept.
    /// </summary>
    public void SaveSessionNotesFromManager()
    {
        if (SelectedConversation is null)
        {
            WorkspaceBanner = "Choose a conversation before saving session notes.";
            return;
        }

        var conversationKey = ConversationKey(SelectedConversation);
        var notes = EnsureSessionNoteItems(conversationKey);
        var updatedLabel = $"Updated {DateTime.Now:g}";

        foreach (var note in notes)
        {
            note.Title = string.IsNullOrWhiteSpace(note.Title) ? "Untitled note" : note.Title.Trim();
            note.Content = note.Content?.Trim() ?? string.Empty;
            note.UpdatedLabel = updatedLabel;
        }

        UpdateSessionNotesSummaryFromItems(conversationKey);
        TranscriptStatus = $"Saved {notes.Count} session note(s) for {SelectedConversation.CustomerName}.";
        WorkspaceBanner = "Saved customer notes for " + SelectedConversation.CustomerName + ".";
        AddActivity("Customer notes updated", SelectedConversation.CustomerName + ": " + BuildSessionNotesSummary(conversationKey));
    }

    /// <summary>
    /// Builds new items instead of editing the ones passed in, and drops any note whose trimmed
    /// content is blank. A note's existing UpdatedLabel is kept, and only a blank one gets the
    /// current time.
    /// </summary>
    public void ReplaceSessionNotesForSelectedConversation(IEnumerable<SessionNoteItem> notes)
    {
        if (SelectedConversation is null)
        {
            WorkspaceBanner = "Choose a conversation before saving session notes.";
            return;
        }

        var conversationKey = ConversationKey(SelectedConversation);
        var normalizedNotes = new ObservableCollection<SessionNoteItem>();
        var updatedLabel = $"Updated {DateTime.Now:g}";

        foreach (var note in notes)
        {
            var title = string.IsNullOrWhiteSpace(note.Title) ? "Untitled note" : note.Title.Trim();
            var content = note.Content?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(content))
            {
                continue;
            }

            normalizedNotes.Add(new SessionNoteItem
            {
                Title = title,
                Content = content,
                UpdatedLabel = string.IsNullOrWhiteSpace(note.UpdatedLabel) ? updatedLabel : note.UpdatedLabel
            });
        }

        // Replaces the stored collection. A collection returned earlier by
        // GetSessionNotesForSelectedConversation is no longer the one stored for this key.
        _sessionNoteItems[conversationKey] = normalizedNotes;
        UpdateSessionNotesSummaryFromItems(conversationKey);
        TranscriptStatus = $"Saved {normalizedNotes.Count} session note(s) for {SelectedConversation.CustomerName}.";
        WorkspaceBanner = "Saved customer notes for " + SelectedConversation.CustomerName + ".";
        AddActivity("Customer notes updated", conversationKey + ": " + BuildSessionNotesSummary(conversationKey));
    }

    public void SendNudge()
    {
        if (SelectedConversation is null)
        {
            WorkspaceBanner = "Choose a conversation before sending a nudge.";
            return;
        }

        // When offline, the nudge is only recorded in the transcript. When live, a failed send
        // stops the command before the transcript changes.
        if (IsLiveSessionAttached && !LiveSendNudge(SelectedConversation))
        {
            WorkspaceBanner = "The conversation channel is not connected yet. Try again in a moment.";
            return;
        }

        GetTranscript(SelectedConversation).Add(CreateTranscriptMessage("System", "Agent sent a nudge to bring the visitor back to the conversation.", "Nudge", false));
        TranscriptStatus = "Nudge sent to " + SelectedConversation.CustomerName + ".";
        RefreshConversationStudio();
        WorkspaceBanner = "Sent a nudge to " + SelectedConversation.CustomerName + ".";
        AddActivity("Nudge sent", SelectedConversation.CustomerName + " received a nudge.");
    }

    /// <summary>
    /// Checks run in order: a conversation, a non-blank path, an existing file, then the size
    /// limit. Only then is the file sent live or recorded locally.
    /// </summary>
    public void AttachDraftFile()
    {
        if (SelectedConversation is null)
        {
            WorkspaceBanner = "Choose a conversation before attaching a file.";
            return;
        }

        if (string.IsNullOrWhiteSpace(AttachmentPathDraft))
        {
            WorkspaceBanner = "Paste a file path before attaching it to the conversation.";
            return;
        }

        var path = AttachmentPathDraft.Trim();
        if (!File.Exists(path))
        {
            WorkspaceBanner = "The attachment path does not exist: " + path;
            return;
        }

        var fileInfo = new FileInfo(path);
        // The limit is shown in MB rounded to one decimal. A limit of 1,572,864 bytes shows as
        // "1.5", and 5,242,880 bytes shows as "5".
        if (fileInfo.Length > MaxAttachmentSizeBytes)
        {
            var limitMb = System.Math.Round(MaxAttachmentSizeBytes / 1024d / 1024d, 1);
            TranscriptStatus = $"Legacy attachment limit is {limitMb:0.#} MB. {fileInfo.Name} is too large to send from the WinUI desk.";
            WorkspaceBanner = $"Attachment is larger than the legacy {limitMb:0.#} MB limit: {fileInfo.Name}.";
            return;
        }

        // The live upload runs without being awaited, so this method returns at once. The draft is
        // cleared later, and only on success.
        if (IsLiveSessionAttached)
        {
            SendAttachmentLive(SelectedConversation, path, fileInfo);
            return;
        }

        // The KB figure uses integer division, so a 1,500-byte file shows as 1 KB and anything
        // under 1,024 bytes shows as 0 KB.
        GetTranscript(SelectedConversation).Add(CreateTranscriptMessage(CurrentAgentName, $"Shared file: {fileInfo.Name} ({fileInfo.Length / 1024} KB)", "File share", true));
        TranscriptStatus = $"Attached {fileInfo.Name} to {SelectedConversation.CustomerName}.";
        AttachmentPathDraft = string.Empty;
        RefreshConversationStudio();
        WorkspaceBanner = $"Attached {fileInfo.Name} to {SelectedConversation.CustomerName}.";
        AddActivity("File attached", SelectedConversation.CustomerName + ": " + fileInfo.Name);
    }

    /// <summary>
    /// The status is updated before the upload is awaited. A non-null error string means failure,
    /// and the path draft is kept so the user can retry. A successful upload adds no transcript
    /// line here.
    /// </summary>
    private async void SendAttachmentLive(ConversationPreview conversation, string path, FileInfo fileInfo)
    {
        TranscriptStatus = "Uploading " + fileInfo.Name + " ...";
        var error = await UploadFileToConversationAsync(conversation, path);
        if (error is not null)
        {
            TranscriptStatus = "Upload failed: " + error;
            WorkspaceBanner = "Could not send " + fileInfo.Name + ": " + error;
            return;
        }

        AttachmentPathDraft = string.Empty;
        TranscriptStatus = $"Sent {fileInfo.Name} ({fileInfo.Length / 1024} KB) to {conversation.CustomerName}.";
        WorkspaceBanner = $"Sent {fileInfo.Name} to {conversation.CustomerName}.";
    }

    /// <summary>
    /// Writes the transcript lines to a text file in a RalmeMexWinUI3 folder under Documents. It
    /// returns the path, or null when no conversation is selected.
    /// </summary>
    public string? SaveTranscript()
    {
        if (SelectedConversation is null)
        {
            WorkspaceBanner = "Choose a conversation before saving a transcript.";
            return null;
        }

        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RalmeMexWinUI3");
        Directory.CreateDirectory(folder);

        // Each character that is invalid in file names becomes '_', so "A/B" gives a file name
        // starting with "A_B-".
        var safeName = string.Concat(SelectedConversation.CustomerName.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch));
        var filePath = Path.Combine(folder, $"{safeName}-{DateTime.Now:yyyyMMdd-HHmmss}.txt");

        var lines = TranscriptExport.BuildLines(GetTranscript(SelectedConversation));

        File.WriteAllLines(filePath, lines);
        TranscriptStatus = "Saved transcript to " + filePath;
        WorkspaceBanner = "Saved the transcript for " + SelectedConversation.CustomerName + ".";
        AddActivity("Transcript saved", SelectedConversation.CustomerName + " transcript exported to " + filePath);
        return filePath;
    }

    public string? BuildTranscriptClipboardText()
    {
        if (SelectedConversation is null)
        {
            WorkspaceBanner = "Choose a conversation before copying its transcript.";
            return null;
        }

        var title = $"Transcript — {SelectedConversation.CustomerName} ({DateTime.Now:g})";
        var text = TranscriptExport.BuildPlainText(GetTranscript(SelectedConversation), title);

        TranscriptStatus = "Transcript copied to the clipboard.";
        AddActivity("Transcript copied", SelectedConversation.CustomerName + " transcript copied to the clipboard.");
        return text;
    }

    /// <summary>
    /// Saves the transcript file first and builds a mailto URI that points to it; the caller
    /// launches it. A null save result stops here.
    /// </summary>
    public string? ShareTranscriptByEmail()
    {
        if (SelectedConversation is null)
        {
            WorkspaceBanner = "Choose a conversation before preparing transcript email.";
            return null;
        }

        var transcriptPath = SaveTranscript();
        if (string.IsNullOrWhiteSpace(transcriptPath))
        {
            return null;
        }

        // The recipient comes from the email draft, then the selected visitor's email. If both are
        // missing, the URI has no address.
        var recipient = !string.IsNullOrWhiteSpace(TranscriptEmailDraft)
            ? TranscriptEmailDraft.Trim()
            : SelectedVisitor?.Email ?? string.Empty;

        // UrlEncoder escapes spaces and line breaks, so the subject and body stay valid inside the
        // mailto query.
        var subject = UrlEncoder.Default.Encode("Transcript for " + SelectedConversation.CustomerName);
        var body = UrlEncoder.Default.Encode(
            $"Transcript saved to:{Environment.NewLine}{transcriptPath}{Environment.NewLine}{Environment.NewLine}Attach or forward it from your mail client.");
        var uri = string.IsNullOrWhiteSpace(recipient)
            ? $"mailto:?subject={subject}&body={body}"
            : $"mailto:{recipient}?subject={subject}&body={body}";

        TranscriptStatus = "Prepared transcript email draft for " + SelectedConversation.CustomerName + ".";
        return uri;
    }

    /// <summary>
    /// Trims the draft and expands any legacy shortcut. It then sends live or records the reply
    /// locally, and resets the conversation's reply state.
    /// </summary>
    public void SendReply()
    {
        if (SelectedConversation is null)
        {
            WorkspaceBanner = "Choose a conversation before sending a reply.";
            return;
        }

        if (string.IsNullOrWhiteSpace(ComposerText))
        {
            WorkspaceBanner = "Write a reply or load a quick reply before sending.";
            return;
        }

        var text = ComposerText.Trim();
        var resolvedText = ExpandLegacyShortcut(text, out var usedShortcut);

        if (IsLiveSessionAttached)
        {
            // If the live send fails, the method returns before the composer or the stored draft
            // is cleared, so the text is kept for a retry.
            if (!LiveSendMessage(SelectedConversation, resolvedText, ComposerFontStyle))
            {
                WorkspaceBanner = "The conversation channel is not connected yet. Try again in a moment.";
                return;
            }

            RegisterPendingOwnEcho(SelectedConversation.UserId, resolvedText);
            // A live reply is labelled with the local time "HH:mm". An offline reply is labelled
            // as a plain or shortcut reply instead.
            GetTranscript(SelectedConversation).Add(CreateTranscriptMessage(CurrentAgentName, resolvedText, DateTime.Now.ToString("HH:mm"), true));
        }
        else
        {
            GetTranscript(SelectedConversation).Add(CreateTranscriptMessage(CurrentAgentName, resolvedText, usedShortcut ? "Agent reply | canned shortcut" : "Agent reply", true));
        }

        SelectedConversation.LastMessage = resolvedText;
        SelectedConversation.Sentiment = AiAssistEnabled ? "AI assisted" : "Responded";
        SelectedConversation.UnreadCount = 0;
        SelectedConversation.IsTyping = false;
        SelectedConversation.AwaitingReplySince = null;
        ComposerText = string.Empty;
        // The saved draft for this conversation is removed and the draft store persisted, so the
        // sent text does not come back as a draft.
        _conversationDrafts.Remove(ConversationKey(SelectedConversation));
        DraftStore.Persist(_conversationDrafts);
        ComposerAssistHint = usedShortcut
            ? "Legacy canned shortcut expanded and sent. The composer is ready for the next message."
            : "Reply sent. The composer is ready for the next message.";
        UpdateFocusedConversation();
        RefreshConversationStudio();
        RefreshWorkspaceCollections();
        RaiseConversationStudioSummaryProperties();
        WorkspaceBanner = "Sent a reply to " + SelectedConversation.CustomerName + ".";
        AddActivity("Reply sent", SelectedConversation.CustomerName + ": " + Truncate(resolvedText, 72));
    }

    /// <summary>
    /// Compares by user id when live and both ids are known. Otherwise it falls back to a
    /// case-insensitive name match against CurrentAgentName.
    /// </summary>
    private bool IsTransferTargetSelf(TransferTarget target)
    {
        if (IsLiveSessionAttached && !string.IsNullOrEmpty(target.UserId) && !string.IsNullOrEmpty(_myAgentUserId))
        {
            return string.Equals(target.UserId, _myAgentUserId, StringComparison.OrdinalIgnoreCase);
        }

        return string.Equals(target.Name, CurrentAgentName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks run in order: a conversation, then a target, then that the target is not the current
    /// agent. A failed live transfer stops the method before any local change.
    /// </summary>
    public void TransferSelectedConversation()
    {
        if (SelectedConversation is null)
        {
            WorkspaceBanner = "Choose a conversation before transferring it.";
            return;
        }

        if (SelectedTransferTarget is null)
        {
            WorkspaceBanner = "Choose a transfer target agent first.";
            return;
        }

        if (IsTransferTargetSelf(SelectedTransferTarget))
        {
            WorkspaceBanner = "You are already handling this conversation — pick a different agent to transfer to.";
            return;
        }

        // The target name is read once here and reused in the transcript, banner and activity text
        // below.
        var targetName = SelectedTransferTarget.Name;

        if (IsLiveSessionAttached)
        {
            if (!LiveTransfer(SelectedConversation, SelectedTransferTarget))
            {
                WorkspaceBanner = "The desk is not connected. Connect before transferring conversations.";
                return;
            }
        }

        // These local changes are made in both live and offline mode, once the live transfer, if
        // any, has succeeded.
        SelectedConversation.Stage = "Transferred";
        SelectedConversation.Sentiment = "Handoff in progress";
        SelectedConversation.UnreadCount = 0;
        SelectedConversation.IsTyping = false;
        GetTranscript(SelectedConversation).Add(CreateTranscriptMessage("System", "Conversation transferred to " + targetName + " for the next handoff.", "System event", false));
        UpdateFocusedConversation();
        RefreshConversationStudio();
        RefreshWorkspaceCollections();
        RaiseConversationStudioSummaryProperties();
        WorkspaceBanner = SelectedConversation.CustomerName + " was transferred to " + targetName + ".";
        AddActivity("Conversation transferred", SelectedConversation.CustomerName + " is waiting for the next agent handoff with " + targetName + ".");
    }
}

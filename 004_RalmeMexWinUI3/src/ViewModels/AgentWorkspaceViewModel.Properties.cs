/*
 * Partial view-model members that hold the agent desk's bindable state: conversation and visitor
 * selection, composer and co-browse drafts, connection and proxy options, desk toggles, and window
 * and lock modes. Most setters follow one pattern: they normalize the value, let SetProperty
 * compare it, and return early when nothing changed. Only on a real change do they raise dependent
 * notifications or call rebuild helpers such as RefreshWorkspaceCollections or
 * RebuildOperationsCenter. Per-conversation drafts live in dictionaries keyed by ConversationKey,
 * so switching conversations keeps each draft. Activity entries for toggles are written only once
 * _isInitialized is set, so start-up assignments stay out of the log.
 */
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;

namespace RalmeMex.WinUI3.ViewModels;

public sealed partial class AgentWorkspaceViewModel : ObservableObject
{
    public ObservableCollection<ConversationMessage> FilteredConversationMessages
    {
        get => _filteredConversationMessages;
        private set => SetProperty(ref _filteredConversationMessages, value);
    }

    public string ConversationWorkspaceTitle
    {
        get => _conversationWorkspaceTitle;
        private set => SetProperty(ref _conversationWorkspaceTitle, value);
    }

    public string ConversationWorkspaceSubtitle
    {
        get => _conversationWorkspaceSubtitle;
        private set => SetProperty(ref _conversationWorkspaceSubtitle, value);
    }

    public string ConversationParticipantsSummary
    {
        get => _conversationParticipantsSummary;
        private set => SetProperty(ref _conversationParticipantsSummary, value);
    }

    public string ConversationRoutingSummary
    {
        get => _conversationRoutingSummary;
        private set => SetProperty(ref _conversationRoutingSummary, value);
    }

    /// <summary>
    /// Computed on every read from three collection counts. For example, 12 messages, 3 pages and 5
    /// presets give "12 messages | 3 pages | 5 replies".
    /// </summary>
    public string ConversationStudioSummary => $"{ActiveConversationMessages.Count} messages | {SessionPages.Count} pages | {ReplyPresets.Count} replies";

    /// <summary>
    /// Picks the draft for the selected conversation from _pushUrlDrafts and falls back to the
    /// shared PushUrlDraft when that conversation has no entry. While co-browse is active, the
    /// visitor's BrowseUrl wins over the draft. For example, an active session with BrowseUrl
    /// "/pricing" reads "Co-browse is active on /pricing". An idle session with draft "/help" reads
    /// "Ready to push /help".
    /// </summary>
    public string CoBrowseSessionSummary
    {
        get
        {
            if (SelectedConversation is null)
            {
                return "Co-browse is idle until a conversation is selected.";
            }

            var conversationKey = ConversationKey(SelectedConversation);
            var currentDraft = _pushUrlDrafts.TryGetValue(conversationKey, out var draft)
                ? draft
                : PushUrlDraft;
            // A missing key counts as inactive, just like a stored false.
            if (_coBrowseSessionStates.TryGetValue(conversationKey, out var active) && active)
            {
                var remembered = string.IsNullOrWhiteSpace(SelectedVisitor?.BrowseUrl)
                    ? currentDraft
                    : SelectedVisitor!.BrowseUrl;
                return string.IsNullOrWhiteSpace(remembered)
                    ? "Co-browse is active for this conversation."
                    : "Co-browse is active on " + remembered;
            }

            return string.IsNullOrWhiteSpace(currentDraft)
                ? "Co-browse is idle. Paste a page or load a saved URL to start."
                : "Ready to push " + currentDraft;
        }
    }

    public string ShortcutHelperText => "Shortcuts start with / and match legacy canned replies while you type.";

    /// <summary>
    /// Derived from the suggestion count. RefreshComposerShortcutSuggestions, called from the
    /// ComposerText setter, keeps that count current.
    /// </summary>
    public Visibility ComposerShortcutSuggestionsVisibility => ComposerShortcutSuggestions.Count > 0
        ? Visibility.Visible
        : Visibility.Collapsed;

    /// <summary>
    /// Null is stored as an empty string. An unchanged value returns before anything is persisted,
    /// so re-assigning the same text does not rewrite the draft store or send a typing signal.
    /// </summary>
    public string ComposerText
    {
        get => _composerText;
        set
        {
            var normalized = value ?? string.Empty;
            if (!SetProperty(ref _composerText, normalized))
            {
                return;
            }

            if (SelectedConversation is not null)
            {
                // The draft is saved under the current conversation's key, and the whole
                // dictionary is persisted on every keystroke that changes the text.
                _conversationDrafts[ConversationKey(SelectedConversation)] = normalized;
                DraftStore.Persist(_conversationDrafts);
                // Clearing the box does not send a typing notification; only non-empty text does.
                if (!string.IsNullOrEmpty(normalized))
                {
                    LiveNotifyTyping();
                }
            }
            // Runs even with no conversation selected, so slash-shortcut suggestions follow the
            // text in every case.
            RefreshComposerShortcutSuggestions();
        }
    }

    /// <summary>
    /// Stores the URL per conversation when one is selected. It then raises CoBrowseSessionSummary
    /// because that summary reads this draft.
    /// </summary>
    public string PushUrlDraft
    {
        get => _pushUrlDraft;
        set
        {
            var normalized = value ?? string.Empty;
            if (!SetProperty(ref _pushUrlDraft, normalized))
            {
                return;
            }

            if (SelectedConversation is not null)
            {
                _pushUrlDrafts[ConversationKey(SelectedConversation)] = normalized;
            }
            RaisePropertyChanged(nameof(CoBrowseSessionSummary));
        }
    }

    public string SessionTagDraft
    {
        get => _sessionTagDraft;
        set => SetProperty(ref _sessionTagDraft, value ?? string.Empty);
    }

    public string SessionNoteDraft
    {
        get => _sessionNoteDraft;
        set => SetProperty(ref _sessionNoteDraft, value ?? string.Empty);
    }

    public string AttachmentPathDraft
    {
        get => _attachmentPathDraft;
        set => SetProperty(ref _attachmentPathDraft, value ?? string.Empty);
    }

    public string TranscriptEmailDraft
    {
        get => _transcriptEmailDraft;
        set => SetProperty(ref _transcriptEmailDraft, value ?? string.Empty);
    }

    /// <summary>
    /// A real change re-runs ApplyTranscriptFilter. Setting the same text again leaves the filtered
    /// list as it is.
    /// </summary>
    public string TranscriptSearchText
    {
        get => _transcriptSearchText;
        set
        {
            var normalized = value ?? string.Empty;
            if (!SetProperty(ref _transcriptSearchText, normalized))
            {
                return;
            }

            ApplyTranscriptFilter();
        }
    }

    public string TranscriptStatus
    {
        get => _transcriptStatus;
        private set => SetProperty(ref _transcriptStatus, value);
    }

    public string ComposerAssistHint
    {
        get => _composerAssistHint;
        private set => SetProperty(ref _composerAssistHint, value);
    }

    public string TypingIndicator
    {
        get => _typingIndicator;
        private set => SetProperty(ref _typingIndicator, value);
    }

    /// <summary>
    /// On change it also raises SelectedTransferTargetSummary, which formats name, department and
    /// status, or gives a placeholder when null.
    /// </summary>
    public TransferTarget? SelectedTransferTarget
    {
        get => _selectedTransferTarget;
        set
        {
            if (!SetProperty(ref _selectedTransferTarget, value))
            {
                return;
            }

            RaisePropertyChanged(nameof(SelectedTransferTargetSummary));
        }
    }

    public string SelectedTransferTargetSummary => SelectedTransferTarget is null
        ? "No transfer target selected."
        : $"{SelectedTransferTarget.Name} | {SelectedTransferTarget.Department} | {SelectedTransferTarget.Status}";

    public Visibility ConversationWorkspacePlaceholderVisibility => SelectedConversation is null
        ? Visibility.Visible
        : Visibility.Collapsed;

    /// <summary>
    /// The value is trimmed before comparison, so "  acme " after "acme" counts as no change and
    /// skips the refresh. The banner and activity entry are written only after initialization.
    /// </summary>
    public string VisitorFilterText
    {
        get => _visitorFilterText;
        set
        {
            var normalized = value?.Trim() ?? string.Empty;
            if (!SetProperty(ref _visitorFilterText, normalized))
            {
                return;
            }

            RefreshWorkspaceCollections();
            if (_isInitialized)
            {
                WorkspaceBanner = string.IsNullOrWhiteSpace(normalized)
                    ? "Showing the full visitor and conversation workspace."
                    : $"Filtered workspace by \"{normalized}\".";
                AddActivity("Visitor search updated", string.IsNullOrWhiteSpace(normalized)
                    ? "Visitor search was cleared."
                    : $"Desk search is filtering by \"{normalized}\".");
            }
        }
    }

    public string OperationsSummary
    {
        get => _operationsSummary;
        private set => SetProperty(ref _operationsSummary, value);
    }

    public string DeskHealthTitle
    {
        get => _deskHealthTitle;
        private set => SetProperty(ref _deskHealthTitle, value);
    }

    public string DeskHealthMessage
    {
        get => _deskHealthMessage;
        private set => SetProperty(ref _deskHealthMessage, value);
    }

    public InfoBarSeverity DeskHealthSeverity
    {
        get => _deskHealthSeverity;
        private set => SetProperty(ref _deskHealthSeverity, value);
    }

    public string PlaybookTitle
    {
        get => _playbookTitle;
        private set => SetProperty(ref _playbookTitle, value);
    }

    public string PlaybookMessage
    {
        get => _playbookMessage;
        private set => SetProperty(ref _playbookMessage, value);
    }

    /// <summary>
    /// Each change rebuilds the operations center. The activity entry is written only after
    /// initialization, so loading saved preferences at start-up does not log anything.
    /// </summary>
    public bool NotificationsEnabled
    {
        get => _notificationsEnabled;
        set
        {
            if (!SetProperty(ref _notificationsEnabled, value))
            {
                return;
            }

            RebuildOperationsCenter();
            if (_isInitialized)
            {
                AddActivity("Notifications updated", value ? "Notifications are enabled." : "Notifications were muted for the current shift.");
            }
        }
    }

    /// <summary>
    /// The connection fields below have private setters and change only through ApplyLoginContext
    /// or TryApplyConnectionOptions. Each change raises ConnectionOptionsSummary.
    /// </summary>
    public bool SecureConnectionEnabled
    {
        get => _secureConnectionEnabled;
        private set
        {
            if (!SetProperty(ref _secureConnectionEnabled, value))
            {
                return;
            }

            RaisePropertyChanged(nameof(ConnectionOptionsSummary));
        }
    }

    public string RalmeMexId
    {
        get => _ralmeMexId;
        private set
        {
            if (!SetProperty(ref _ralmeMexId, value ?? string.Empty))
            {
                return;
            }

            RaisePropertyChanged(nameof(ConnectionOptionsSummary));
        }
    }

    public bool WebSocketEnabled
    {
        get => _webSocketEnabled;
        private set
        {
            if (!SetProperty(ref _webSocketEnabled, value))
            {
                return;
            }

            RaisePropertyChanged(nameof(ConnectionOptionsSummary));
        }
    }

    public bool UseCustomProxy
    {
        get => _useCustomProxy;
        private set
        {
            if (!SetProperty(ref _useCustomProxy, value))
            {
                return;
            }

            RaisePropertyChanged(nameof(ConnectionOptionsSummary));
        }
    }

    public string ProxyHost
    {
        get => _proxyHost;
        private set
        {
            if (!SetProperty(ref _proxyHost, value ?? string.Empty))
            {
                return;
            }

            RaisePropertyChanged(nameof(ConnectionOptionsSummary));
        }
    }

    public string ProxyPort
    {
        get => _proxyPort;
        private set
        {
            if (!SetProperty(ref _proxyPort, value ?? string.Empty))
            {
                return;
            }

            RaisePropertyChanged(nameof(ConnectionOptionsSummary));
        }
    }

    /// <summary>
    /// These three proxy credential setters raise only their own property, not
    /// ConnectionOptionsSummary.
    /// </summary>
    public string ProxyUserName
    {
        get => _proxyUserName;
        private set
        {
            SetProperty(ref _proxyUserName, value ?? string.Empty);
        }
    }

    public string ProxyPassword
    {
        get => _proxyPassword;
        private set
        {
            SetProperty(ref _proxyPassword, value ?? string.Empty);
        }
    }

    public string ProxyDomain
    {
        get => _proxyDomain;
        private set
        {
            SetProperty(ref _proxyDomain, value ?? string.Empty);
        }
    }

    /// <summary>
    /// Follows the same pattern as NotificationsEnabled: it rebuilds the operations center, and
    /// logs only once initialized.
    /// </summary>
    public bool SoundEnabled
    {
        get => _soundEnabled;
        set
        {
            if (!SetProperty(ref _soundEnabled, value))
            {
                return;
            }

            RebuildOperationsCenter();
            if (_isInitialized)
            {
                AddActivity("Sound updated", value ? "Chat sounds are enabled." : "Chat sounds were muted.");
            }
        }
    }

    public bool AiAssistEnabled
    {
        get => _aiAssistEnabled;
        set
        {
            if (!SetProperty(ref _aiAssistEnabled, value))
            {
                return;
            }

            RebuildOperationsCenter();
            if (_isInitialized)
            {
                AddActivity("AI assist updated", value ? "AI drafting is visible in the workspace shell." : "AI drafting was turned off.");
            }
        }
    }

    /// <summary>
    /// LockWorkspace also sets this to true, and this setter then logs its own activity entry.
    /// </summary>
    public bool FocusModeEnabled
    {
        get => _focusModeEnabled;
        set
        {
            if (!SetProperty(ref _focusModeEnabled, value))
            {
                return;
            }

            RebuildOperationsCenter();
            if (_isInitialized)
            {
                AddActivity("Focus mode updated", value ? "Inspector focus mode is on." : "Inspector focus mode is off.");
            }
        }
    }

    /// <summary>
    /// These two flags change only through SetAlwaysOnTop and SetBackgroundMode, which add the
    /// banner, activity and label updates.
    /// </summary>
    public bool AlwaysOnTopEnabled
    {
        get => _alwaysOnTopEnabled;
        private set => SetProperty(ref _alwaysOnTopEnabled, value);
    }

    public bool BackgroundModeEnabled
    {
        get => _backgroundModeEnabled;
        private set => SetProperty(ref _backgroundModeEnabled, value);
    }

    /// <summary>
    /// Changed only by LockWorkspace and UnlockWorkspace. Those methods raise
    /// WorkspaceLockVisibility themselves, because this setter does not.
    /// </summary>
    public bool IsWorkspaceLocked
    {
        get => _isWorkspaceLocked;
        private set => SetProperty(ref _isWorkspaceLocked, value);
    }

    public Visibility WorkspaceLockVisibility => IsWorkspaceLocked ? Visibility.Visible : Visibility.Collapsed;

    public string InternalNoteDraft
    {
        get => _internalNoteDraft;
        set => SetProperty(ref _internalNoteDraft, value);
    }

    /// <summary>
    /// On change it updates the focused-visitor fields, then aligns the conversation selection,
    /// then refreshes the web pane for the new visitor. If the sync assigns a value that is already
    /// held, SetProperty reports no change and that setter returns early.
    /// </summary>
    public VisitorSummary? SelectedVisitor
    {
        get => _selectedVisitor;
        set
        {
            if (!SetProperty(ref _selectedVisitor, value))
            {
                return;
            }

            UpdateFocusedVisitor();
            SynchronizeConversationSelectionFromVisitor();
            RefreshWebWorkspace();
        }
    }

    public ConversationPreview? SelectedConversation
    {
        get => _selectedConversation;
        set
        {
            if (!SetProperty(ref _selectedConversation, value))
            {
                return;
            }

            // Selecting a conversation marks it read by zeroing its unread count before the
            // focused fields and studio are rebuilt.
            if (_selectedConversation is not null)
            {
                _selectedConversation.UnreadCount = 0;
            }

            // The order matters: the focused fields come first, then the visitor selection is
            // aligned, then the studio, typing banner and session cadence are rebuilt. Placeholder
            // visibility is raised last.
            UpdateFocusedConversation();
            SynchronizeVisitorSelectionFromConversation();
            RefreshConversationStudio();
            SyncTypingBannerForSelection();
            ApplySessionCadence();
            RaisePropertyChanged(nameof(ConversationWorkspacePlaceholderVisibility));
        }
    }

    public string FocusedVisitorName
    {
        get => _focusedVisitorName;
        private set => SetProperty(ref _focusedVisitorName, value);
    }

    public string FocusedVisitorSummary
    {
        get => _focusedVisitorSummary;
        private set => SetProperty(ref _focusedVisitorSummary, value);
    }

    /// <summary>
    /// Flag visibility depends on whether an image is set, so it is raised only when the image
    /// actually changes.
    /// </summary>
    public BitmapImage? FocusedVisitorFlagImage
    {
        get => _focusedVisitorFlagImage;
        private set
        {
            if (SetProperty(ref _focusedVisitorFlagImage, value))
            {
                RaisePropertyChanged(nameof(FocusedVisitorFlagVisibility));
            }
        }
    }

    public Visibility FocusedVisitorFlagVisibility => FocusedVisitorFlagImage is null
        ? Visibility.Collapsed
        : Visibility.Visible;

    public string FocusedVisitorPage
    {
        get => _focusedVisitorPage;
        private set => SetProperty(ref _focusedVisitorPage, value);
    }

    public string FocusedVisitorReferrer
    {
        get => _focusedVisitorReferrer;
        private set => SetProperty(ref _focusedVisitorReferrer, value);
    }

    public string FocusedVisitorIntent
    {
        get => _focusedVisitorIntent;
        private set => SetProperty(ref _focusedVisitorIntent, value);
    }

    public string FocusedVisitorEmail
    {
        get => _focusedVisitorEmail;
        private set => SetProperty(ref _focusedVisitorEmail, value);
    }

    public string FocusedConversationName
    {
        get => _focusedConversationName;
        private set => SetProperty(ref _focusedConversationName, value);
    }

    public string FocusedConversationSummary
    {
        get => _focusedConversationSummary;
        private set => SetProperty(ref _focusedConversationSummary, value);
    }

    public string FocusedConversationMessage
    {
        get => _focusedConversationMessage;
        private set => SetProperty(ref _focusedConversationMessage, value);
    }

    public string FocusedConversationOwner
    {
        get => _focusedConversationOwner;
        private set => SetProperty(ref _focusedConversationOwner, value);
    }

    public string FocusedConversationSentiment
    {
        get => _focusedConversationSentiment;
        private set => SetProperty(ref _focusedConversationSentiment, value);
    }

    public string FocusedConversationInternalNote
    {
        get => _focusedConversationInternalNote;
        private set => SetProperty(ref _focusedConversationInternalNote, value);
    }

    public string SelectedWebWorkspaceMode
    {
        get => _selectedWebWorkspaceMode;
        private set => SetProperty(ref _selectedWebWorkspaceMode, value);
    }

    public string WebWorkspaceTitle
    {
        get => _webWorkspaceTitle;
        private set => SetProperty(ref _webWorkspaceTitle, value);
    }

    public string WebWorkspaceSubtitle
    {
        get => _webWorkspaceSubtitle;
        private set => SetProperty(ref _webWorkspaceSubtitle, value);
    }

    public string WebWorkspaceAddress
    {
        get => _webWorkspaceAddress;
        private set => SetProperty(ref _webWorkspaceAddress, value);
    }

    public string WebWorkspaceWarning
    {
        get => _webWorkspaceWarning;
        private set => SetProperty(ref _webWorkspaceWarning, value);
    }

    public Visibility WebWorkspaceWarningVisibility => string.IsNullOrWhiteSpace(WebWorkspaceWarning)
        ? Visibility.Collapsed
        : Visibility.Visible;

    public Visibility WebWorkspacePlaceholderVisibility => ActiveWebUri is null
        ? Visibility.Visible
        : Visibility.Collapsed;

    /// <summary>
    /// A change raises WebWorkspacePlaceholderVisibility, which shows the placeholder while no URI
    /// is set.
    /// </summary>
    public Uri? ActiveWebUri
    {
        get => _activeWebUri;
        private set
        {
            if (!SetProperty(ref _activeWebUri, value))
            {
                return;
            }

            RaisePropertyChanged(nameof(WebWorkspacePlaceholderVisibility));
        }
    }

    /// <summary>
    /// Works only when a live session is attached. Disconnecting sets IsConnected to false and
    /// rebuilds state before calling DisconnectLive, so the UI shows the disconnected state first.
    /// Connecting only calls ConnectLive. Without a session, only the banner changes.
    /// </summary>
    public void ToggleConnection()
    {
        if (IsLiveSessionAttached)
        {
            if (IsConnected)
            {
                IsConnected = false;
                RebuildWorkspaceState();
                WorkspaceBanner = "Disconnecting from the live desk ...";
                AddActivity("Agent console disconnecting", "The live desk connection is being closed.");
                DisconnectLive();
            }
            else
            {
                ConnectLive();
            }

            return;
        }

        WorkspaceBanner = "No live session. Log off and sign in again to connect.";
    }

    /// <summary>
    /// A null context is ignored. Normalize runs on the Clone result, not on loginContext itself.
    /// </summary>
    public void ApplyLoginContext(LoginContext loginContext)
    {
        if (loginContext is null)
        {
            return;
        }

        var snapshot = loginContext.Clone();
        snapshot.Normalize();
        // The old name is captured before it is overwritten so that UpdateCurrentAgentReferences
        // can find entries under the previous name.
        var previousAgentName = CurrentAgentName;
        CurrentAgentName = string.IsNullOrWhiteSpace(snapshot.AgentName) ? DefaultAgentName : snapshot.AgentName;
        RalmeMexId = snapshot.RalmeMexId;
        _agentPassword = snapshot.Password;
        SecureConnectionEnabled = snapshot.SecureConnectionEnabled;
        WebSocketEnabled = snapshot.WebSocketEnabled;
        UseCustomProxy = snapshot.UseCustomProxy;
        // When custom proxy is off, every proxy field is cleared, so stale host or credential
        // values are not kept.
        ProxyHost = snapshot.UseCustomProxy ? snapshot.ProxyHost : string.Empty;
        ProxyPort = snapshot.UseCustomProxy ? snapshot.ProxyPort : string.Empty;
        ProxyUserName = snapshot.UseCustomProxy ? snapshot.ProxyUserName : string.Empty;
        ProxyPassword = snapshot.UseCustomProxy ? snapshot.ProxyPassword : string.Empty;
        ProxyDomain = snapshot.UseCustomProxy ? snapshot.ProxyDomain : string.Empty;
        // Writes the backing field directly instead of using the SelectedPresence setter, then
        // raises its notification by hand.
        _selectedPresence = LoginContext.NormalizePresence(snapshot.Presence);
        RaisePropertyChanged(nameof(SelectedPresence));
        UpdateCurrentAgentReferences(previousAgentName);
        RefreshWorkspaceCollections();
        RebuildWorkspaceState();
        WorkspaceBanner = string.IsNullOrWhiteSpace(RalmeMexId)
            ? $"{CurrentAgentName} signed in to the RalmeMex desk."
            : $"{CurrentAgentName} signed in to desk {RalmeMexId}.";
        AddActivity(
            "Agent signed in",
            string.IsNullOrWhiteSpace(RalmeMexId)
                ? $"{CurrentAgentName} signed in with {SelectedPresence} presence."
                : $"{CurrentAgentName} signed in to desk {RalmeMexId} with {SelectedPresence} presence.");
    }

    /// <summary>
    /// Every check runs before any property is assigned, so a failed call returns false with a
    /// message and leaves all current options unchanged. An empty desk ID is accepted. When custom
    /// proxy is off, proxy inputs are not validated and are later stored as empty.
    /// </summary>
    public bool TryApplyConnectionOptions(string ralmeMexId, bool secureConnectionEnabled, bool webSocketEnabled, bool useCustomProxy, string proxyHost, string proxyPort, string proxyUserName, string proxyPassword, string proxyDomain, out string validationMessage)
    {
        validationMessage = string.Empty;

        var normalizedDeskId = ralmeMexId?.Trim() ?? string.Empty;
        var normalizedProxyHost = proxyHost?.Trim() ?? string.Empty;
        var normalizedProxyPort = proxyPort?.Trim() ?? string.Empty;
        var normalizedProxyUserName = proxyUserName?.Trim() ?? string.Empty;
        var normalizedProxyPassword = proxyPassword ?? string.Empty;
        var normalizedProxyDomain = proxyDomain?.Trim() ?? string.Empty;

        // A non-empty ID must be made only of characters that char.IsDigit accepts, so "1204"
        // passes and "12a4" fails.
        if (!string.IsNullOrWhiteSpace(normalizedDeskId) && !normalizedDeskId.All(char.IsDigit))
        {
            validationMessage = "RalmeMex ID should contain digits only.";
            return false;
        }

        if (useCustomProxy)
        {
            if (string.IsNullOrWhiteSpace(normalizedProxyHost))
            {
                validationMessage = "Please type a proxy address.";
                return false;
            }

            if (string.IsNullOrWhiteSpace(normalizedProxyPort))
            {
                validationMessage = "Please type a proxy port.";
                return false;
            }

            // The parsed number is used for the checks below, but the trimmed string is what gets
            // stored. For example, "08080" is checked as 8080 and saved as "08080".
            if (!int.TryParse(normalizedProxyPort, out var proxyPortNumber))
            {
                validationMessage = "Proxy port number is not valid.";
                return false;
            }

            // The validation message names these two values as VPN ports, and both are rejected.
            if (proxyPortNumber == 1701 || proxyPortNumber == 1723)
            {
                validationMessage = $"{proxyPortNumber} is a VPN port. RalmeMex desktop only supports HTTP proxy settings in this flow.";
                return false;
            }

            if (!Uri.TryCreate($"http://{normalizedProxyHost}:{proxyPortNumber}/", UriKind.Absolute, out _))
            {
                validationMessage = "The proxy setting is not valid.";
                return false;
            }
        }

        // Assignment goes through the private setters, so each real change raises
        // ConnectionOptionsSummary.
        RalmeMexId = normalizedDeskId;
        SecureConnectionEnabled = secureConnectionEnabled;
        WebSocketEnabled = webSocketEnabled;
        UseCustomProxy = useCustomProxy;
        ProxyHost = useCustomProxy ? normalizedProxyHost : string.Empty;
        ProxyPort = useCustomProxy ? normalizedProxyPort : string.Empty;
        ProxyUserName = useCustomProxy ? normalizedProxyUserName : string.Empty;
        ProxyPassword = useCustomProxy ? normalizedProxyPassword : string.Empty;
        ProxyDomain = useCustomProxy ? normalizedProxyDomain : string.Empty;

        var deskLabel = string.IsNullOrWhiteSpace(RalmeMexId) ? "Desk ID not set" : $"Desk {RalmeMexId}";
        // The banner shows host:port only in proxy mode and otherwise reports direct network
        // access.
        WorkspaceBanner = useCustomProxy
            ? $"Connection options saved. {deskLabel}, chat SSL {(secureConnectionEnabled ? "on" : "off")}, WebSocket {(webSocketEnabled ? "on" : "off")}, proxy {ProxyHost}:{ProxyPort}."
            : $"Connection options saved. {deskLabel}, chat SSL {(secureConnectionEnabled ? "on" : "off")} and WebSocket {(webSocketEnabled ? "on" : "off")} with direct network access.";
        RaiseLegacyShellPropertyChanges();
        AddActivity(
            "Connection options updated",
            useCustomProxy
                ? $"{deskLabel}, secure chat {(secureConnectionEnabled ? "enabled" : "disabled")}, WebSocket {(webSocketEnabled ? "enabled" : "disabled")}, custom proxy {ProxyHost}:{ProxyPort}."
                : $"{deskLabel}, secure chat {(secureConnectionEnabled ? "enabled" : "disabled")} and WebSocket {(webSocketEnabled ? "enabled" : "disabled")} without a custom proxy.");

        return true;
    }

    /// <summary>
    /// Values not in PresenceOptions are ignored without any message.
    /// </summary>
    public void SetPresence(string presence)
    {
        if (!PresenceOptions.Contains(presence))
        {
            return;
        }

        SelectedPresence = presence;
    }

    /// <summary>
    /// Writes the backing fields directly so the VisitorFilterText setter's refresh and logging do
    /// not run. It then raises the three notifications and refreshes the collections once.
    /// TeamViews and WorkloadFilters must each have at least one entry.
    /// </summary>
    public void ResetWorkspaceFilters()
    {
        _visitorFilterText = string.Empty;
        _selectedTeamView = TeamViews[0];
        _selectedWorkloadFilter = WorkloadFilters[0];

        RaisePropertyChanged(nameof(VisitorFilterText));
        RaisePropertyChanged(nameof(SelectedTeamView));
        RaisePropertyChanged(nameof(SelectedWorkloadFilter));
        RefreshWorkspaceCollections();
        WorkspaceBanner = "Desk filters were reset to the default workspace view.";
        if (_isInitialized)
        {
            AddActivity("Workspace reset", "Desk filters were restored to the default view.");
        }
    }

    /// <summary>
    /// Switches to the support team with the waiting filter and turns on notifications and focus
    /// mode through their setters. Each setter rebuilds the operations center and logs only if its
    /// value actually changed. The banner is assigned after the view change.
    /// </summary>
    public void StartQueueSweep()
    {
        SetWorkspaceView("Support", WaitingFilterLabel);
        NotificationsEnabled = true;
        FocusModeEnabled = true;
        WorkspaceBanner = "Queue triage is staged for support. Waiting requests are now front and center.";
        AddActivity("Queue sweep started", "The desk shifted into a support-first waiting view.");
    }

    /// <summary>
    /// Same staging pattern: all teams with the active filter, plus AI assist and focus mode.
    /// </summary>
    public void PrepareHybridDesk()
    {
        SetWorkspaceView(AllTeamsLabel, ActiveFilterLabel);
        AiAssistEnabled = true;
        FocusModeEnabled = true;
        WorkspaceBanner = "Hybrid desk mode is ready. AI drafting and live takeovers are visible in the console.";
        AddActivity("Hybrid desk prepared", "AI assist and active-chat routing were staged for hybrid operations.");
    }

    /// <summary>
    /// All teams with the follow-up filter and notifications on. Focus mode is left as it is.
    /// </summary>
    public void ReviewFollowUps()
    {
        SetWorkspaceView(AllTeamsLabel, FollowUpFilterLabel);
        NotificationsEnabled = true;
        WorkspaceBanner = "Follow-up review is open. Retention and flagged conversations are isolated for the shift.";
        AddActivity("Follow-up review opened", "The desk switched to follow-up and retention work.");
    }

    /// <summary>
    /// Applies each toggle through its setter, so only changed values rebuild or log. The sound
    /// flag is also copied to DeskAlerts. The banner changes only when announce is true, which is
    /// not the default.
    /// </summary>
    public void ApplyPreferences(bool notifications, bool sound, bool autoAccept, bool aiAssist, bool announce = false)
    {
        NotificationsEnabled = notifications;
        SoundEnabled = sound;
        AutoAcceptEnabled = autoAccept;
        AiAssistEnabled = aiAssist;
        DeskAlerts.SoundEnabled = sound;

        if (announce)
        {
            WorkspaceBanner = "Preferences saved.";
        }
    }

    /// <summary>
    /// Flips the flag and then reads it back, so the banner and activity describe the new state.
    /// The button label is raised afterward.
    /// </summary>
    public void ToggleAutoAccept()
    {
        AutoAcceptEnabled = !AutoAcceptEnabled;
        WorkspaceBanner = AutoAcceptEnabled
            ? "Auto Accept is armed for the next waiting request in the classic queue."
            : "Auto Accept was turned off. Queue accepts are manual again.";
        AddActivity(
            AutoAcceptEnabled ? "Auto Accept enabled" : "Auto Accept disabled",
            AutoAcceptEnabled
                ? "The queue will auto-route the next waiting visitor into the desktop console."
                : "Queue routing was returned to manual accepts.");
        RaisePropertyChanged(nameof(AutoAcceptButtonLabel));
    }

    /// <summary>
    /// Returns early when the state already matches, so no duplicate banner or activity entry is
    /// written.
    /// </summary>
    public void SetAlwaysOnTop(bool enabled)
    {
        if (AlwaysOnTopEnabled == enabled)
        {
            return;
        }

        AlwaysOnTopEnabled = enabled;
        WorkspaceBanner = enabled
            ? "The desk is pinned on top so active chats stay visible."
            : "The desk returned to normal window mode.";
        AddActivity(
            enabled ? "Window pinned" : "Window unpinned",
            enabled
                ? "Always-on-top mode was enabled for the desktop console."
                : "Always-on-top mode was turned off.");
        RebuildOperationsCenter();
        RaisePropertyChanged(nameof(PinWindowButtonLabel));
    }

    /// <summary>
    /// Same guard-then-announce pattern as SetAlwaysOnTop, and it refreshes BackgroundButtonLabel.
    /// </summary>
    public void SetBackgroundMode(bool enabled)
    {
        if (BackgroundModeEnabled == enabled)
        {
            return;
        }

        BackgroundModeEnabled = enabled;
        WorkspaceBanner = enabled
            ? "The desk was sent to the background. Restore it from the taskbar to continue the shift."
            : "The desk returned from background mode and is ready again.";
        AddActivity(
            enabled ? "Background mode enabled" : "Background mode cleared",
            enabled
                ? "The desktop console was minimized so the shift can keep running in the background."
                : "The desktop console was brought back into the foreground.");
        RebuildOperationsCenter();
        RaisePropertyChanged(nameof(BackgroundButtonLabel));
    }

    /// <summary>
    /// Does nothing if already locked. Locking also turns on focus mode through its setter, and it
    /// raises the lock label and overlay visibility by hand because the IsWorkspaceLocked setter
    /// does not.
    /// </summary>
    public void LockWorkspace()
    {
        if (IsWorkspaceLocked)
        {
            return;
        }

        IsWorkspaceLocked = true;
        FocusModeEnabled = true;
        WorkspaceBanner = "The workspace is locked. Unlock it before accepting or reviewing more chats.";
        AddActivity("Workspace locked", "The desktop client is holding the current session until it is unlocked.");
        RebuildOperationsCenter();
        RaisePropertyChanged(nameof(LockButtonLabel));
        RaisePropertyChanged(nameof(WorkspaceLockVisibility));
    }

    /// <summary>
    /// Does nothing if not locked. Unlocking leaves focus mode on, since only locking changes it.
    /// </summary>
    public void UnlockWorkspace()
    {
        if (!IsWorkspaceLocked)
        {
            return;
        }

        IsWorkspaceLocked = false;
        WorkspaceBanner = "The workspace was unlocked and desk controls are active again.";
        AddActivity("Workspace unlocked", "The desktop client returned to the active shift.");
        RebuildOperationsCenter();
        RaisePropertyChanged(nameof(LockButtonLabel));
        RaisePropertyChanged(nameof(WorkspaceLockVisibility));
    }
}

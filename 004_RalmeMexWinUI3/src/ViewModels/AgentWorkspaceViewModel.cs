/*
 * Holds the state of the agent desk window that the UI binds to: the metric cards, the option
 * lists, the filtered collections, the selections and the labels for status, connection and
 * licence. The constructor creates the four metric cards and the option lists, and selects the
 * first entry of each list through the backing fields. It then runs LoadSavedConversationAssets,
 * RebuildWorkspaceState, RefreshWorkspaceCollections and RefreshWebWorkspace in that order, and
 * sets _isInitialized last. The presence, team and workload setters store the new value through
 * SetProperty and then refresh dependent state. They post banner and activity entries only once
 * _isInitialized is true. The country filter list is rebuilt from the country part of each visitor
 * location in _allVisitors.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Windows.Storage.Pickers;
using Microsoft.UI.Xaml;
using Windows.Storage;
using System.Net.Http;
using System.Text.Json;
using RtbClass = Microsoft.UI.Xaml.Controls.RichTextBlock;
using Microsoft.UI.Dispatching;

namespace RalmeMex.WinUI3.ViewModels;

public sealed partial class AgentWorkspaceViewModel : ObservableObject
{
    /// <summary>
    /// The label constants serve both as the first entries of the option lists and as the initial
    /// selections. The same instance therefore appears in the list and in the selected field.
    /// </summary>
    private const string AllTeamsLabel = "All teams";
    private const string AllTrafficLabel = "All desk traffic";
    private const string WaitingFilterLabel = "Waiting and queued";
    private const string ActiveFilterLabel = "Active conversations";
    private const string FollowUpFilterLabel = "Follow-up review";
    /// <summary>
    /// DefaultAgentName is the initial value of _currentAgentName, so CurrentAgentName is never
    /// empty before an agent name is set.
    /// </summary>
    private const string DefaultAgentName = "Adam";

    /// <summary>
    /// The limit is 3,000,000 bytes in decimal, which is about 2.86 MiB rather than 3 MiB.
    /// </summary>
    private const long MaxAttachmentSizeBytes = 3_000_000;
    /// <summary>
    /// _allVisitors is the full visitor set. RefreshCountryFilters takes its country options from
    /// the Location of each entry here, so the options follow this list and not the filtered one.
    /// </summary>
    private readonly List<VisitorSummary> _allVisitors = new();
    private readonly List<ConversationPreview> _allConversations = new();
    /// <summary>
    /// The four metric fields refer to the same instances that the constructor places into Metrics.
    /// Changing a card through one of these fields changes the item the UI shows, without touching
    /// the collection itself.
    /// </summary>
    private readonly DashboardMetric _visitorsMetric;
    private readonly DashboardMetric _queueMetric;
    private readonly DashboardMetric _conversationsMetric;
    private readonly DashboardMetric _migrationMetric;
    private bool _isConnected;
    /// <summary>
    /// _isInitialized stays false until the last line of the constructor. This lets the setters
    /// skip banners, activity entries and live presence calls while defaults are being assigned.
    /// </summary>
    private bool _isInitialized;
    private bool _isSynchronizingSelection;
    private bool _aiAssistEnabled;
    private bool _alwaysOnTopEnabled;
    private bool _backgroundModeEnabled;
    private bool _isWorkspaceLocked;
    private bool _autoAcceptEnabled;
    private bool _useCustomProxy;
    private Brush _connectionAccentBrush;
    private VisitorSummary? _selectedVisitor;
    private ConversationPreview? _selectedConversation;
    private InfoBarSeverity _deskHealthSeverity;
    private TransferTarget? _selectedTransferTarget;
    private Uri? _activeWebUri;
    private const string AllCountriesLabel = "All countries";
    private BitmapImage? _focusedVisitorFlagImage;
    private bool _visitorSortDescending;
    private LiveSession? _liveSession;
    private AgentChatClient? _agentClient;
    private DispatcherQueue? _dispatcher;
    private bool _liveBusy;
    private DispatcherQueueTimer? _typingExpiryTimer;
    private bool _rosterPrimed;
    private bool _connectedAppearOffline;
    private bool _offlineLabelHooked;
    private DispatcherQueueTimer? _durationTickTimer;
    private bool _userDisconnected;
    private int _reconnectAttempts;
    private bool _reconnectScheduled;
    // Column layout roaming key
    private const string VisitorColumnLayoutProperty = "WinUI3VisitorColumnLayout";
    private string? _lastRoamedColumnLayout;
    private bool _sessionEventsHooked;
    /// <summary>
    /// These are cadence values in milliseconds. They drop from 500 to 250 to 150 as the names move
    /// from default to focused to focused with typing.
    /// </summary>
    private const int CadenceDefaultMs = 500;
    private const int CadenceFocusedMs = 250;
    private const int CadenceFocusedTypingMs = 150;
    private ConsoleAjaxClient? _consoleService;
    private bool _hideBrowsingVisitors;
    /// <summary>
    /// All keyed maps and sets here use OrdinalIgnoreCase. Keys that differ only in letter case
    /// therefore share one entry.
    /// </summary>
    private readonly Dictionary<string, string> _internalNotes = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, ObservableCollection<ConversationMessage>> _conversationTranscripts = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Field initializers run before the constructor body, so saved drafts are already loaded when
    /// LoadSavedConversationAssets runs. This dictionary uses whatever comparer DraftStore.Load
    /// gives it, not necessarily OrdinalIgnoreCase.
    /// </summary>
    private readonly Dictionary<string, string> _conversationDrafts = DraftStore.Load();
    private readonly Dictionary<string, string> _pushUrlDrafts = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, bool> _coBrowseSessionStates = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _sessionTags = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _sessionNotes = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, ObservableCollection<SessionNoteItem>> _sessionNoteItems = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, ObservableCollection<ConversationPageVisit>> _conversationPageHistory = new(StringComparer.OrdinalIgnoreCase);
    private bool _notificationsEnabled = true;
    private bool _soundEnabled = true;
    private bool _focusModeEnabled = true;
    private bool _secureConnectionEnabled = true;
    private bool _webSocketEnabled = true;
    private string _ralmeMexId = string.Empty;
    private string _currentAgentName = DefaultAgentName;
    private string _selectedPresence = string.Empty;
    private string _proxyHost = string.Empty;
    private string _proxyPort = string.Empty;
    private string _proxyUserName = string.Empty;
    private string _proxyPassword = string.Empty;
    private string _proxyDomain = string.Empty;
    private string _selectedTeamView = AllTeamsLabel;
    private string _selectedWorkloadFilter = AllTrafficLabel;
    private string _statusSummary = string.Empty;
    private string _connectionState = string.Empty;
    private string _workspaceSubtitle = string.Empty;
    private string _workspaceBanner = string.Empty;
    private string _footerNote = string.Empty;
    private string _visitorFilterText = string.Empty;
    /// <summary>
    /// The first entry, AllCountriesLabel, is permanent. RefreshCountryFilters removes and re-adds
    /// only the entries after it.
    /// </summary>
    public ObservableCollection<string> CountryFilters { get; } = new(new[] { AllCountriesLabel });
    private string _selectedCountryFilter = AllCountriesLabel;
    private string _visitorSortColumn = string.Empty;
    private string _selectedStatusPill = "all";
    private string _operationsSummary = string.Empty;
    private string _deskHealthTitle = string.Empty;
    private string _deskHealthMessage = string.Empty;
    private string _internalNoteDraft = string.Empty;
    private string _playbookTitle = string.Empty;
    private string _playbookMessage = string.Empty;
    private string _focusedVisitorName = "No visitor selected";
    private string _focusedVisitorSummary = "Choose a live visitor to inspect session details.";
    private string _focusedVisitorPage = "No active page";
    private string _focusedVisitorReferrer = "Referrer will appear here.";
    private string _focusedVisitorIntent = "Intent signals will appear once a visitor is selected.";
    private string _focusedVisitorEmail = "No email captured yet";
    private string _focusedConversationName = "No chat selected";
    private string _focusedConversationSummary = "Open conversations appear here with owner and stage context.";
    private string _focusedConversationMessage = "Conversation preview is waiting for a selected chat.";
    private string _focusedConversationOwner = "No owner";
    private string _focusedConversationSentiment = "No sentiment";
    private string _focusedConversationInternalNote = "No internal note yet.";
    private string _selectedWebWorkspaceMode = "Visitor map";
    private string _webWorkspaceTitle = "Visitor map preview";
    private string _webWorkspaceSubtitle = "Select a live visitor to load a native WebView2 preview.";
    private string _webWorkspaceAddress = "No active web preview";
    private string _webWorkspaceWarning = string.Empty;
    private string _composerText = string.Empty;
    private string _conversationWorkspaceTitle = "Select a conversation";
    private string _conversationWorkspaceSubtitle = "The native WinUI conversation studio loads when you pick a chat.";
    private string _conversationParticipantsSummary = "No participants";
    private string _conversationRoutingSummary = "Routing details will appear here.";
    private string _pushUrlDraft = string.Empty;
    private string _sessionTagDraft = string.Empty;
    private string _sessionNoteDraft = string.Empty;
    private string _attachmentPathDraft = string.Empty;
    private string _transcriptEmailDraft = string.Empty;
    private string _transcriptSearchText = string.Empty;
    private string _transcriptStatus = "Transcript tools are ready.";
    private string _composerAssistHint = "Use quick replies, emoji, or rich text shortcuts before sending.";
    private string _typingIndicator = "No one is typing right now.";
    /// <summary>
    /// ActiveConversationMessages exposes this field through SetProperty. Assigning a different
    /// collection instance raises a change notification, while edits inside the collection raise
    /// only the collection's own events.
    /// </summary>
    private ObservableCollection<ConversationMessage> _activeConversationMessages = new();   // live chat transcript
    private ObservableCollection<ConversationMessage> _filteredConversationMessages = new();
    public ObservableCollection<ConversationFact> VisitorFacts { get; } = new();
    public ObservableCollection<ConversationPageVisit> VisitorPages { get; } = new();
    // Login account
    private string _agentPassword = string.Empty;
    private string _myAgentUserId = string.Empty;

    // Live multi-session: sid → persistent chat client per open conversation
    private readonly Dictionary<string, AgentChatClient> _sessionClients = new(StringComparer.OrdinalIgnoreCase);
    private readonly SessionMessageLog _sessionMessageLog = new();
    private readonly Dictionary<string, string> _typingCustomers = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, DateTime> _typingSeen = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _autoAcceptAttempted = new(StringComparer.OrdinalIgnoreCase);
    public ObservableCollection<OfflineMessageItem> OfflineMessages { get; } = new();
    public ObservableCollection<ChatRecordSession> ChatRecordSessions { get; } = new();
    public ObservableCollection<ConversationMessage> ChatRecordMessages { get; } = new();
    //AI-status 
    private readonly Dictionary<string, (bool Enabled, DateTime Fetched)> _aiPresence = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _aiPresencePending = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _lastPageByConversation = new(StringComparer.OrdinalIgnoreCase);
    public ObservableCollection<AgentTreeEntry> AgentTree { get; } = new();
    /// <summary>
    /// Each key holds a list of message texts with their send times, kept as pairs.
    /// </summary>
    private readonly Dictionary<string, List<(string Text, DateTime Sent)>> _pendingOwnEchoes = new(StringComparer.OrdinalIgnoreCase);
    public ObservableCollection<ConversationMessage> AgentChatMessages { get; } = new();
    private string _visitorNoteKey = string.Empty;
    private string _visitorNoteText = string.Empty;
    private string _visitorNoteStatus = string.Empty;
    private readonly VisitorNoteStore _visitorNotes = new();

    /// <summary>
    /// The constructor fills every get-only collection before any method that reads them runs.
    /// LoadSavedConversationAssets and the later refresh calls depend on that order.
    /// </summary>
    public AgentWorkspaceViewModel()
    {
        WorkspaceTitle = "RalmeMex agent workspace";
        // The accent brush starts with the same RGB values as the visitors metric card created
        // below.
        _connectionAccentBrush = CreateBrush(24, 183, 160);

        _visitorsMetric = CreateMetric("Visitors online", "0", "Connect to load live traffic", "Active sessions being monitored across the network.", "\uE8BD", 24, 183, 160);
        _queueMetric = CreateMetric("Requests waiting", "0", "Queue is clear", "Priority queue for customers who still need an agent.", "\uE7ED", 243, 165, 61);
        _conversationsMetric = CreateMetric("Active chats", "0", "No live conversations yet", "Live conversations already assigned to the desktop team.", "\uE8F2", 15, 111, 219);
        _migrationMetric = CreateMetric("Agents online", "0", "Waiting for the live roster", "Agents currently signed in to this RalmeMex desk.", "\uE716", 122, 82, 199);
        // Metrics holds the four field instances directly. Its order fixes the card order:
        // visitors, queue, active chats, agents online.
        Metrics = new ObservableCollection<DashboardMetric>
        {
            _visitorsMetric,
            _queueMetric,
            _conversationsMetric,
            _migrationMetric
        };

        PresenceOptions = new ObservableCollection<string>
        {
            "Online",
            "Away",
            "Busy",
            "Appear offline"
        };
        TeamViews = new ObservableCollection<string>
        {
            AllTeamsLabel,
            "Sales",
            "Support",
            "Billing"
        };
        WorkloadFilters = new ObservableCollection<string>
        {
            AllTrafficLabel,
            WaitingFilterLabel,
            ActiveFilterLabel,
            FollowUpFilterLabel
        };

        Departments = new ObservableCollection<DepartmentSummary>();
        Queue = new ObservableCollection<QueueRequest>();
        _allVisitors = new List<VisitorSummary>();
        _allConversations = new List<ConversationPreview>();
        FilteredVisitors = new ObservableCollection<VisitorSummary>();
        FilteredConversations = new ObservableCollection<ConversationPreview>();
        OperationsAlerts = new ObservableCollection<OperationsAlert>();
        ReplyPresets = new ObservableCollection<SavedReply>();
        ComposerShortcutSuggestions = new ObservableCollection<SavedReply>();
        SavedUrls = new ObservableCollection<SavedUrl>();
        TransferTargets = new ObservableCollection<TransferTarget>();
        ConversationFacts = new ObservableCollection<ConversationFact>();
        SessionPages = new ObservableCollection<ConversationPageVisit>();
        MigrationHotspots = new ObservableCollection<MigrationHotspot>();
        ActivityFeed = new ObservableCollection<ActivityFeedItem>();
        // The selections are written to the backing fields, not the properties. This keeps the
        // setters from calling LiveSetPresence or RefreshWorkspaceCollections while the
        // collections are still empty.
        _selectedPresence = PresenceOptions[0];
        _selectedTeamView = TeamViews[0];
        _selectedWorkloadFilter = WorkloadFilters[0];
        _selectedTransferTarget = null;

        // Saved assets load first, then workspace state is rebuilt from them, then the filtered
        // collections are refreshed from that state.
        LoadSavedConversationAssets();
        RebuildWorkspaceState();
        RefreshWorkspaceCollections();

        // The banner is assigned through its property here, so bindings get the connect prompt
        // that replaces any text set earlier.
        WorkspaceBanner = "Connect to the live desk to load visitors, the waiting queue, and conversations.";
        RefreshWebWorkspace();

        // Setting _isInitialized last means every setter reached during construction behaved as a
        // silent default assignment.
        _isInitialized = true;
    }

    #region Public workspace state

    public string WorkspaceTitle { get; }

    public string WorkspaceSubtitle
    {
        get => _workspaceSubtitle;
        private set => SetProperty(ref _workspaceSubtitle, value);
    }

    public string WorkspaceBanner
    {
        get => _workspaceBanner;
        private set => SetProperty(ref _workspaceBanner, value);
    }

    /// <summary>Surface a transient status line in the banner without persisting it.</summary>
    public void AnnounceBanner(string message)
    {
        // A null, empty or whitespace-only message is ignored, and the previous banner text stays.
        if (!string.IsNullOrWhiteSpace(message)) WorkspaceBanner = message;
    }

    public string StatusSummary
    {
        get => _statusSummary;
        private set => SetProperty(ref _statusSummary, value);
    }

    public string FooterNote
    {
        get => _footerNote;
        private set => SetProperty(ref _footerNote, value);
    }

    public string ConnectionState
    {
        get => _connectionState;
        private set => SetProperty(ref _connectionState, value);
    }

    public string CurrentAgentName
    {
        get => _currentAgentName;
        private set => SetProperty(ref _currentAgentName, value);
    }

    public Brush ConnectionAccentBrush
    {
        get => _connectionAccentBrush;
        private set => SetProperty(ref _connectionAccentBrush, value);
    }

    public bool IsConnected
    {
        get => _isConnected;
        private set => SetProperty(ref _isConnected, value);
    }

    public bool AutoAcceptEnabled
    {
        get => _autoAcceptEnabled;
        private set => SetProperty(ref _autoAcceptEnabled, value);
    }

    /// <summary>
    /// Each of these button labels is recomputed from its flag on every read and has no field of
    /// its own.
    /// </summary>
    public string ConnectButtonLabel => IsConnected ? "Disconnect" : "Connect";

    public string LegacyConnectButtonLabel => IsConnected ? "Disconnect" : "Connect Now";

    public string AutoAcceptButtonLabel => AutoAcceptEnabled ? "Auto Accept On" : "Auto Accept";

    public string PinWindowButtonLabel => AlwaysOnTopEnabled ? "Topmost on" : "Pin window";

    public string BackgroundButtonLabel => BackgroundModeEnabled ? "Resume desk" : "Run in background";

    public string LockButtonLabel => IsWorkspaceLocked ? "Locked" : "Lock desk";

    /// <summary>
    /// The summary is built on each read from the desk ID, the HTTPS and WebSocket flags and the
    /// proxy settings. For example, desk "D1", HTTPS on, WebSocket off and a proxy at host "p" with
    /// port "8080" give "Desk D1 | HTTPS chat enabled | WebSocket disabled | Proxy p:8080".
    /// </summary>
    public string ConnectionOptionsSummary
    {
        get
        {
            var deskSummary = string.IsNullOrWhiteSpace(RalmeMexId) ? "Desk ID not set" : $"Desk {RalmeMexId}";
            var security = SecureConnectionEnabled ? "HTTPS chat enabled" : "HTTPS chat disabled";
            var socket = WebSocketEnabled ? "WebSocket enabled" : "WebSocket disabled";

            // When no custom proxy is used, the host and port are not read at all, even if they
            // still hold values.
            if (!UseCustomProxy)
                return $"{deskSummary} | {security} | {socket} | Proxy off";

            var proxySummary = string.IsNullOrWhiteSpace(ProxyHost) ? "Proxy address missing" : $"{ProxyHost}:{ProxyPort}";
            return $"{deskSummary} | {security} | {socket} | Proxy {proxySummary}";
        }
    }

    public string AboutConsoleName => "RalmeMex Console";

    public string AboutVersion => "Version: " + AppInfo.CurrentVersion + " desktop client";

    public string AboutDeveloper => "Developed by: LorriVex Components Inc";

    /// <summary>
    /// The end year comes from the local clock at the moment of each read.
    /// </summary>
    public string AboutCopyright => $"Copyright (c) LorriVex Components Inc. 2003-{DateTime.Now.Year}";

    public string CompanyWebsite => "https://www.lorrivex.com";

    public string LicenseHeadline => "License Information";

    public string LicenseBody => "This desktop client connects to the RalmeMex console using your existing licensed account, desk configuration, and connection settings.";

    /// <summary>
    /// When a desk ID is set, it is appended after the connection state. For example, state
    /// "Connected" with ID "D1" gives "Connected | Desk D1", where the word "Desk" comes from
    /// UiText.T.
    /// </summary>
    public string LegacyConnectionLabel
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(RalmeMexId))
                return $"{ConnectionState} | {UiText.T("lbl.desk", "Desk")} {RalmeMexId}";

            return ConnectionState;
        }
    }

    /// <summary>
    /// The label counts FilteredVisitors, not _allVisitors, so it follows the active team, workload
    /// and country filters.
    /// </summary>
    public string LegacyVisitorsLabel => string.Format(UiText.T("lbl.visitorsn", "Visitors: {0}"), FilteredVisitors.Count);

    /// <summary>
    /// Only a count of exactly 1 uses the singular text. A count of 0 takes the plural form, "0
    /// waiting requests".
    /// </summary>
    public string LegacyQueueLabel => Queue.Count == 1 ? UiText.T("lbl.waiting1", "1 waiting request") : string.Format(UiText.T("lbl.waitingn", "{0} waiting requests"), Queue.Count);

    public string LegacyOfflineMessagesLabel => string.Format(UiText.T("lbl.offlinemsgsn", "Offline Messages: {0}"), OfflineMessages.Count);

    public string LegacyLicenseLabel
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(RalmeMexId))
                return "License | " + UiText.T("lbl.desk", "Desk") + " " + RalmeMexId;

            return "License Information";
        }
    }

    /// <summary>
    /// There are three outcomes: a custom proxy with a host shows "Proxy host:port", a custom proxy
    /// without a host shows "Proxy configured", and otherwise the text is the direct network label.
    /// </summary>
    public string LegacyNetworkLabel
    {
        get
        {
            if (UseCustomProxy)
            {
                if (!string.IsNullOrWhiteSpace(ProxyHost))
                    return "Proxy " + ProxyHost + ":" + ProxyPort;

                return "Proxy configured";
            }

            return UiText.T("lbl.directnetwork", "Direct network");
        }
    }

    public ObservableCollection<string> PresenceOptions { get; }

    /// <summary>
    /// SetProperty returns false when the value is unchanged. Picking the current presence again
    /// therefore sends nothing to the live desk and posts no banner.
    /// </summary>
    public string SelectedPresence
    {
        get => _selectedPresence;
        set
        {
            if (!SetProperty(ref _selectedPresence, value))
                return;

            // The current agent's transfer target is refreshed on every real change, including
            // during construction, before the initialization check.
            RefreshCurrentAgentTransferTarget(null);

            if (_isInitialized)
            {
                // After initialization, a change pushes the new presence to the live desk first,
                // then updates the banner and activity feed, and finally rebuilds the operations
                // center.
                LiveSetPresence(value);
                WorkspaceBanner = $"Presence changed to {value}. Routing rules stay in sync with the live desk.";
                AddActivity("Presence updated", $"Agent presence switched to {value}.");
                RebuildOperationsCenter();
            }
        }
    }

    public ObservableCollection<string> TeamViews { get; }

    public string SelectedTeamView
    {
        get => _selectedTeamView;
        set
        {
            // A null or empty team is ignored and the previous team stays selected. A real change
            // always refreshes the collections, but posts a banner only after initialization.
            if (string.IsNullOrEmpty(value))
                return;
            if (!SetProperty(ref _selectedTeamView, value))
                return;

            RefreshWorkspaceCollections();

            if (_isInitialized)
            {
                WorkspaceBanner = $"Showing {value} in the RalmeMex desk.";
                AddActivity("Team filter updated", $"Team scope switched to {value}.");
            }
        }
    }

    public ObservableCollection<string> WorkloadFilters { get; }

    public string SelectedWorkloadFilter
    {
        get => _selectedWorkloadFilter;
        set
        {
            // Unlike the team and country setters, this setter has no empty-value guard, so null
            // or empty is stored and the collections are refreshed with it.
            if (!SetProperty(ref _selectedWorkloadFilter, value))
                return;

            RefreshWorkspaceCollections();

            if (_isInitialized)
            {
                WorkspaceBanner = $"Workload view changed to {value}.";
                AddActivity("Workload filter updated", $"Desk scope switched to {value}.");
            }
        }
    }

    public ObservableCollection<DashboardMetric> Metrics { get; }

    public ObservableCollection<DepartmentSummary> Departments { get; }

    public ObservableCollection<QueueRequest> Queue { get; }

    public ObservableCollection<VisitorSummary> FilteredVisitors { get; }

    public ObservableCollection<ConversationPreview> FilteredConversations { get; }

    public ObservableCollection<MigrationHotspot> MigrationHotspots { get; }

    public ObservableCollection<ActivityFeedItem> ActivityFeed { get; }

    public ObservableCollection<OperationsAlert> OperationsAlerts { get; }

    public ObservableCollection<SavedReply> ReplyPresets { get; }

    public ObservableCollection<SavedReply> ComposerShortcutSuggestions { get; }

    public ObservableCollection<SavedUrl> SavedUrls { get; }

    public ObservableCollection<TransferTarget> TransferTargets { get; }

    public ObservableCollection<ConversationFact> ConversationFacts { get; }

    public ObservableCollection<ConversationPageVisit> SessionPages { get; }

    public ObservableCollection<ConversationMessage> ActiveConversationMessages { get => _activeConversationMessages; private set => SetProperty(ref _activeConversationMessages, value); }

    /// <summary>
    /// A null or empty country is ignored. The collections are refreshed only when SetProperty
    /// reports an actual change.
    /// </summary>
    public string SelectedCountryFilter
    {
        get => _selectedCountryFilter;
        set
        {
            if (string.IsNullOrEmpty(value)) return;
            if (SetProperty(ref _selectedCountryFilter, value)) RefreshWorkspaceCollections();
        }
    }

    /// <summary>Rebuild the country filter options from the distinct countries in the current visitor set.</summary>
    private void RefreshCountryFilters()
    {
        var countries = _allVisitors
            .Select(item =>
            {
                var location = item.Location;
                var comma = location.LastIndexOf(',');
                return (comma >= 0 ? location.Substring(comma + 1) : location).Trim();
            })
            .Where(item => !string.IsNullOrWhiteSpace(item))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(item => item, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // The current selection is saved before the list is rebuilt, so it can be restored if that
        // country is still present.
        var previous = _selectedCountryFilter;
        // Removing from the end down to index 1 avoids shifting the positions of items not yet
        // removed. It also keeps the "All countries" entry at index 0.
        for (var i = CountryFilters.Count - 1; i >= 1; i--)
            CountryFilters.RemoveAt(i);
        foreach (var country in countries)
            CountryFilters.Add(country);

        // The selection falls back to "All countries" when the previous country has gone. Contains
        // uses exact string equality, so a spelling that differs only in case also falls back. The
        // backing field is set directly so that RefreshWorkspaceCollections is not triggered again
        // from here.
        _selectedCountryFilter = CountryFilters.Contains(previous) ? previous : AllCountriesLabel;
        // The change is raised by hand, after the list has been rebuilt, so that bound controls
        // pick up the restored or reset selection against the new options.
        RaisePropertyChanged(nameof(SelectedCountryFilter));
    }

    #endregion
}

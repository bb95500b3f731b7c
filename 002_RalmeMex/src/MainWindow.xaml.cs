using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using RalmeMex.Helpers;
using RalmeMex.ViewModels;
using RalmeMex.Views.Controls;
using RalmeMex.Views.Dialogs;
using RalmeMex.Views.Windows;
using Windows.System;

namespace RalmeMex
{
    public sealed partial class MainWindow : Window
    {
        private bool _isSplitterDragging;
        private bool _isClosing;
        private string _lastConnectionStatus = "";
        private bool _consoleInitialSyncDone;
        private DispatcherTimer? _consoleSyncTimer;
        private readonly ViewModels.MainViewModel _viewModel;
        private Helpers.IdlePolicyHelper? _idleHelper;
        private string? _statusBeforeAutoAway;
        private DispatcherTimer? _bannerHideTimer;
        private bool _userRequestedExit;
        private bool _trayHintShown;
        private bool _isRightSplitterDragging;
        private bool _isLocked;
        private int _unseenNotifications;
        private double _rightSplitterDragStartY;
        private double _rightSplitterDragStartHeight;

        public MainWindow(ChatClient client)
        {
            this.InitializeComponent();

            // Apply Mica backdrop
            SystemBackdrop = new Microsoft.UI.Xaml.Media.MicaBackdrop();
            ThemeHelper.Initialize(this);

            // Extend content into title bar with custom region
            ExtendsContentIntoTitleBar = true;
            SetTitleBar(AppTitleBar);

            Closed += MainWindow_Closed;

            // Set title
            Title = $"RalmeMex";

            // Create ViewModel and wire up the managed ChatClient
            _viewModel = new MainViewModel(Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());
            _viewModel.Initialize(client);
            _viewModel.StateChanged += OnViewModelStateChanged;

            // Attach ViewModel to child controls
            AgentTreeCtrl.SetViewModel(_viewModel);
            VisitorQueueCtrl.SetViewModel(_viewModel);
            StatusBarCtrl.SetViewModel(_viewModel);
            CustomerListCtrl.SetViewModel(_viewModel);
            ChatTabCtrl.AttachViewModel(_viewModel);
            ChatTabCtrl.LogSystemEvent("Console started; connecting to server...");
            _viewModel.ChatEventReceived += OnChatEventForSystemTab;
            _viewModel.CustomerAccepted += OnCustomerAccepted;
            _viewModel.CustomerChatRequested += OnCustomerChatRequested;
            _viewModel.WhisperMessageReceived += OnWhisperMessageReceived;
            _viewModel.MessageReceived += OnAgentRoomMessageReceived;

            // Wire up notifications panel
            NotificationPanelCtrl.Notifications = _viewModel.Notifications;
            // The bell's badge counts the notifications that came since the panel was last opened.
            _viewModel.Notifications.CollectionChanged += OnNotificationsChanged;
            NotificationBellButton.Flyout.Opened += (_, _) =>
            {
                _unseenNotifications = 0;
                OnNotificationsChanged(null, null);
            };

            // Waiting visitors are reminded of until they leave the queue.
            WaitingVisitorReminder.Initialize(DispatcherQueue);
            _viewModel.QueueItems.CollectionChanged += OnQueueChanged;

            // Initialize notification helper with XamlRoot for InfoBar display
            NotificationHelper.Initialize(this);

            // Initialize tray icon (minimize to tray + left-click toggle)
            TrayIconHelper.Initialize(this);
            TrayIconHelper.StatusChanged += OnTrayStatusChanged;

            // Intercept the window X button + Alt+F4 so closing the window
            // merely hides it to the tray. Log Off and the tray menu's
            // "Exit" item set _userRequestedExit first to let the close go through.
            AppWindow.Closing += OnAppWindowClosing;

            // Initialize idle policy helper
            _idleHelper = new IdlePolicyHelper();
            _idleHelper.LoadFromSettings();
            _idleHelper.IdleAway += OnIdleAway;
            _idleHelper.ActivityResumed += OnIdleActivityResumed;
            _idleHelper.IdleLock += OnIdleLock;
            _idleHelper.IdleDisconnect += OnIdleDisconnect;
            _idleHelper.IdleLogout += OnIdleLogout;
            _idleHelper.Start();

            // Start connection (sets OnlineStatus to READY inside Connect)
            _viewModel.Connect();

            // Check for updates after a short delay (3 seconds)
            _ = Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread().TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Normal, async () =>
            {
                try
                {
                    await System.Threading.Tasks.Task.Delay(3000);
                    await AutoUpdateHelper.CheckForUpdateAsync(this);
                }
                catch { }
            });
        }

        private void OnTrayStatusChanged(string status)
        {
            // Called when user clicks a status option in the tray right-click menu.
            // Use the ViewModel's SetOnlineStatus method to properly update UI.
            _viewModel.SetOnlineStatus(status);
        }

        /// <summary>
        /// Triggered when ViewModel properties change - updates title bar and status.
        /// </summary>
        private void OnViewModelStateChanged()
        {
            Title = $"RalmeMex - {_viewModel.AgentName} ({_viewModel.ConnectionStatus})";

            // Update legacy command bar status (hidden by default)
            CommandBarStatusText.Text = _viewModel.OnlineStatus;
            CommandBarInfoText.Text = _viewModel.ConnectionStatus == "Connected"
                ? $"{_viewModel.AgentName} - {_viewModel.VisitorCount} visitors"
                : _viewModel.ConnectionStatus;

            // Update title bar status indicator
            var statusBrush = GetStatusBrush(_viewModel.OnlineStatus);
            CommandBarStatusDot.Fill = statusBrush;
            TitleBarStatusIndicator.Fill = statusBrush;
            ToolTipService.SetToolTip(TitleBarStatusIndicator, _viewModel.OnlineStatus);

            // Update Connect/Disconnect button text
            var isConnected = _viewModel.ConnectionStatus == "Connected";
            ConnectButtonText.Text = isConnected ? "Disconnect" : "Connect";
            ConnectButtonIcon.Glyph = isConnected ? "\uE8CD" : "\uE71B"; // Disconnect/Plug icons

            UpdateConnectionBanner();
        }

        /// <summary>
        /// Show/hide the prominent in-window connection-status banner based on
        /// the current connection state AND whether we just transitioned from
        /// disconnected → connected. A green "Connected" flash pops for ~3 s
        /// whenever the SDK's sync loop brings the wire back, so the user isn't
        /// left guessing whether a fresh connect attempt succeeded.
        /// </summary>
        private void UpdateConnectionBanner()
        {
            var status = _viewModel.ConnectionStatus ?? "";
            // The flag is computed from the previous status before it is overwritten, so only a
            // change from a known non-"Connected" state to "Connected" counts. The very first
            // update has an empty previous status and never flashes, e.g. "" then "Connected"
            // shows nothing, while "Disconnected" then "Connected" flashes.
            bool transitionedToConnected = _lastConnectionStatus != ""
                                            && _lastConnectionStatus != "Connected";
            // Recorded on every call, including calls where the status did not change, so a
            // repeated "Connected" update after the flash does not flash again.
            _lastConnectionStatus = status;

            if (status == "Connected")
            {
                if (transitionedToConnected)
                {
                    // Green "back online" flash that auto-hides after 3 s.
                    // Applying RalmeMex.App.Primary-adjacent tints directly
                    // rather than a dedicated resource so the banner can be
                    // specific about the "something good just happened" state.
                    ConnectionBanner.Background = new SolidColorBrush(
                        Microsoft.UI.ColorHelper.FromArgb(255, 220, 252, 231));
                    ConnectionBanner.BorderBrush = new SolidColorBrush(
                        Microsoft.UI.ColorHelper.FromArgb(255, 34, 197, 94));
                    ConnectionBannerText.Foreground = new SolidColorBrush(
                        Microsoft.UI.ColorHelper.FromArgb(255, 20, 83, 45));
                    ConnectionBannerText.Text = "✓ Connected — you're back online.";
                    ConnectionBannerSpinner.IsActive = false;
                    ConnectionBannerSpinner.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                    ConnectionBannerDismiss.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                    ConnectionBanner.Visibility = Microsoft.UI.Xaml.Visibility.Visible;

                    // The timer is created once and reused; a second reconnect within 3 s restarts
                    // the countdown instead of stacking another Tick handler.
                    if (_bannerHideTimer == null)
                    {
                        _bannerHideTimer = new DispatcherTimer();
                        _bannerHideTimer.Tick += (_, _) =>
                        {
                            _bannerHideTimer.Stop();
                            ConnectionBanner.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                        };
                    }
                    // Stopping before setting the interval and starting restarts the 3 s window
                    // from now rather than continuing an earlier countdown.
                    _bannerHideTimer.Stop();
                    _bannerHideTimer.Interval = TimeSpan.FromSeconds(3);
                    _bannerHideTimer.Start();
                }
                else
                {
                    // Normal operation - hide the banner
                    ConnectionBanner.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                    // Stopping the timer here keeps a pending hide from firing after the banner
                    // was already hidden by normal operation.
                    _bannerHideTimer?.Stop();
                }
                return;
            }

            // Not connected — show the amber "we're offline" banner.
            _bannerHideTimer?.Stop();

            ConnectionBanner.Background = new SolidColorBrush(
                Microsoft.UI.ColorHelper.FromArgb(255, 254, 243, 199));
            ConnectionBanner.BorderBrush = new SolidColorBrush(
                Microsoft.UI.ColorHelper.FromArgb(255, 250, 204, 21));
            ConnectionBannerText.Foreground = new SolidColorBrush(
                Microsoft.UI.ColorHelper.FromArgb(255, 120, 53, 15));

            // Different copy for the two states we actually see:
            //   "Disconnected" - TCP dropped, 401-style server reset, etc.
            //   "Connecting"   - first ever login, or manual Connect after an
            //                    explicit Disconnect. Not a reconnect yet.
            ConnectionBannerText.Text = status switch
            {
                "Disconnected" => "Connection lost — trying to reconnect…",
                "Connecting" or "CONNECTING" => "Connecting to server…",
                "" => "Connection lost — trying to reconnect…",
                _ => $"{status} — waiting for the sync loop to recover…",
            };
            ConnectionBannerSpinner.IsActive = true;
            ConnectionBannerSpinner.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            // The offline banner cannot be dismissed by the user; only the "Connected" flash
            // offers the dismiss button.
            ConnectionBannerDismiss.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            ConnectionBanner.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        }

        private void ConnectionBannerDismiss_Click(object sender, RoutedEventArgs e)
        {
            ConnectionBanner.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            _bannerHideTimer?.Stop();
            // Don't clear _lastConnectionStatus — if the user dismisses and
            // then the banner comes back via a new disconnect event we want
            // the banner to re-appear.
        }

        private Brush GetStatusBrush(string status)
        {
            var key = status switch
            {
                "Ready" or "ONLINE" => "StatusOnlineBrush",
                "Away" or "AWAY" => "StatusAwayBrush",
                "Busy" or "BUSY" => "StatusBusyBrush",
                _ => "StatusOfflineBrush",
            };
            if (Application.Current.Resources.TryGetValue(key, out var res) && res is Brush b)
                return b;
            return new SolidColorBrush(Colors.Gray);
        }

        /// <summary>
        /// Returns "  (city, country)" with empty parts dropped, or "" if the
        /// IPData is incomplete. Used to append a visitor's IP-derived location
        /// to Console "visitor waiting" messages.
        /// </summary>
        private static string FormatCustomerLocation(ChatCustomer c)
        {
            try
            {
                string city = c.IPData?.City ?? "";
                string country = c.IPData?.CountryName ?? "";
                var parts = new System.Collections.Generic.List<string>(2);
                if (!string.IsNullOrWhiteSpace(city)) parts.Add(city);
                if (!string.IsNullOrWhiteSpace(country)) parts.Add(country);
                return parts.Count == 0 ? "" : "  (" + string.Join(", ", parts) + ")";
            }
            catch { return ""; }
        }

        /// <summary>
        /// Handle chat SDK events and write the corresponding
        /// human-readable message to the Console tab.
        /// </summary>
        private void OnChatEventForSystemTab(string type, string subtype, object data1, object data2)
        {
            try
            {
                switch (type)
                {
                    case "CONNECTION":
                        ChatTabCtrl.LogSystemEvent($"Connection: {subtype}");
                        // The console gate is reset on every READY, so each re-login suppresses
                        // the replayed burst again. The gate opens 3 s after READY, not after the
                        // last replayed event, since the timer is started once and never restarted
                        // by later events.
                        if (string.Equals(subtype, "READY", StringComparison.OrdinalIgnoreCase))
                        {
                            // Re-login: the SDK will replay a burst of initial ADDED
                            // events. Suppress those (each tick resets a 3 s quiet timer)
                            // then open the gate so genuine live-event log lines on
                            // CUSTOMER / FEEDBACK / ADDED / UPDATED / REMOVED flow through.
                            _consoleInitialSyncDone = false;
                            // Any earlier sync timer is stopped before a new one replaces it, so
                            // an old timer cannot open the gate early for a newer login.
                            _consoleSyncTimer?.Stop();
                            _consoleSyncTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                            _consoleSyncTimer.Tick += (s, _) =>
                            {
                                _consoleInitialSyncDone = true;
                                _consoleSyncTimer?.Stop();
                            };
                            _consoleSyncTimer.Start();
                        }
                        break;

                    case "CUSTOMER":
                        if (data1 is ChatCustomer c)
                        {
                            string name = c.DisplayName ?? "Visitor";
                            // The second argument is read as the customer's previous state; when
                            // it is missing the previous status is "", so any non-empty new status
                            // counts as a change.
                            string prevStatus = (data2 as ChatCustomer)?.Status ?? "";
                            string nowStatus = c.Status ?? "";
                            // Only status transitions are logged; an UPDATED event with the same
                            // status (case-insensitive) writes nothing, and ADDED or REMOVED
                            // customer events are not logged here at all.
                            if (subtype == "UPDATED" && !string.Equals(prevStatus, nowStatus, StringComparison.OrdinalIgnoreCase))
                            {
                                if (nowStatus == "WAIT")
                                {
                                    ChatTabCtrl.LogSystemEvent($"A visitor called {name} is waiting for live chat.");
                                }
                                else if (nowStatus == "SERVICE" || nowStatus == "GOSERVICE")
                                {
                                    string agentName = c.AgentUserName ?? "An agent";
                                    ChatTabCtrl.LogSystemEvent($"Agent {agentName} has accepted the customer {name}.");
                                    ChatTabCtrl.LogSystemEvent($"Customer {name} has joined the chat.");
                                }
                                else if ((prevStatus == "SERVICE" || prevStatus == "GOSERVICE") && (nowStatus == "VISIT" || nowStatus == "LEAVE"))
                                {
                                    ChatTabCtrl.LogSystemEvent($"Customer {name} has left the chat.");
                                }
                            }
                        }
                        break;

                    case "FEEDBACK":
                        // New feedback / ticket arrived on the server - log it
                        // so agents see "New feedback received." in the Console.
                        // Only fires for ADDED events AFTER the console has syncd
                        // (first CONNECTION/READY) so a top-of-session cache
                        // dump doesn't flood the log with history.
                        if (subtype == "ADDED" && _consoleInitialSyncDone)
                        {
                            ChatTabCtrl.LogSystemEvent("New feedback received.");
                        }
                        break;

                    case "AGENT":
                    case "USER":
                        // Joins are suppressed until the initial-sync gate opens, but REMOVED and
                        // UPDATED below are logged even during the replay burst.
                        if (subtype == "ADDED" && data1 is ChatUser u && _consoleInitialSyncDone)
                        {
                            string n = u.DisplayName ?? u.UserId ?? "Agent";
                            string sx = (u.OnlineStatus ?? "").ToUpperInvariant();
                            string suffix = sx switch { "AWAY" => " (away)", "BUSY" => " (busy)", _ => "" };
                            ChatTabCtrl.LogSystemEvent($"Agent {n}{suffix} joined the room.");
                        }
                        else if (subtype == "REMOVED" && data1 is ChatUser un)
                        {
                            string n = un.DisplayName ?? un.UserId ?? "Agent";
                            ChatTabCtrl.LogSystemEvent($"Agent {n} left the room.");
                        }
                        else if (subtype == "UPDATED" && data1 is ChatUser u2)
                        {
                            // The second argument is read as the user's previous state; a missing
                            // previous status is treated as "", so an update to any non-empty
                            // status is logged.
                            string prev = (data2 as ChatUser)?.OnlineStatus ?? "";
                            string sx = u2.OnlineStatus ?? "";
                            if (!string.Equals(prev, sx, StringComparison.OrdinalIgnoreCase))
                            {
                                string n = u2.DisplayName ?? u2.UserId ?? "Agent";
                                // An empty new status is reported as online, and any unlisted
                                // status is shown in lower case, e.g. "INVISIBLE" becomes "is
                                // invisible".
                                string verb = sx.ToUpperInvariant() switch
                                {
                                    "AWAY" => "is away",
                                    "BUSY" => "is busy",
                                    "APPEAROFFLINE" => "is offline",
                                    "ONLINE" or "" => "is online now",
                                    _ => $"is {sx.ToLowerInvariant()}"
                                };
                                ChatTabCtrl.LogSystemEvent($"Agent {n} {verb}.");
                            }
                        }
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Agent accepted a visitor from queue - open a chat tab.
        /// Also triggered when another agent takes over our visitor (ownership transfer).
        /// </summary>
        private void OnCustomerAccepted(ChatCustomer customer)
        {
            // If tab already exists (e.g., chat request auto-opened it), skip silently
            if (ChatTabCtrl.HasTabForCustomer(customer.UserId)) return;
            // Both the accept path and the request path go through CreateChatTab, and each checks
            // for an existing tab first so a customer gets at most one tab.
            CreateChatTab(customer);
        }

        /// <summary>
        /// Visitor clicked "Start Chat" - open tab so agent sees request and can Accept.
        /// </summary>
        private void OnCustomerChatRequested(ChatCustomer customer)
        {
            // A repeated chat request for a customer who already has a tab only brings that tab
            // forward rather than opening a duplicate.
            if (ChatTabCtrl.HasTabForCustomer(customer.UserId))
            {
                ChatTabCtrl.FocusTabForCustomer(customer.UserId);
                return;
            }
            // The new visitor is announced, and again while waiting, unless the options turn it off.
            if (!AppState.Settings.TryGetValue("NotifyNewVisitor", out var notify) || notify != "0")
            {
                NotificationHelper.NotifyNewCustomer(customer.DisplayName, customer.Department);
                WaitingVisitorReminder.Track(customer.UserId, customer.DisplayName, customer.Department);
            }
            CreateChatTab(customer);
        }

        /// <summary>A visitor who left the queue (taken, or gone) is reminded of no more.</summary>
        private void OnQueueChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                WaitingVisitorReminder.StopAll();
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                foreach (QueueItem item in e.OldItems!)
                    WaitingVisitorReminder.Stop(item.UserId);
        }

        private void OnNotificationsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs? e)
        {
            if (e?.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                _unseenNotifications += e.NewItems!.Count;
            // Cleared or trimmed notifications are no longer counted.
            _unseenNotifications = Math.Min(_unseenNotifications, _viewModel.Notifications.Count);
            NotificationBadge.Value = _unseenNotifications;
            NotificationBadge.Visibility = _unseenNotifications > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shared tab-creation path for both accepted + request scenarios.
        /// </summary>
        private void CreateChatTab(ChatCustomer customer)
        {
            var chatPanel = new ChatPanel();
            chatPanel.Initialize(_viewModel, customer);
            // Wire up close event so the tab panel can request closure
            chatPanel.CloseRequested += (s, e) => ChatTabCtrl.RemoveTabForCustomer(customer.UserId);
            ChatTabCtrl.AddChatTab(customer.DisplayName, chatPanel);
        }

        /// <summary>
        /// Agent-to-agent room chat arrived - if a tab exists for this agent, append;
        /// otherwise log in the Console tab (system-only behavior matches desktop SDK).
        /// </summary>
        private void OnAgentRoomMessageReceived(ChatMessage msg)
        {
            // Skip our own echoes — the originating tab already rendered the
            // message bubble when the user hit Send. Without this guard the same
            // line appears twice (once at send, once here).
            // We key off sender against the current login.
            string me = AppState.AppClient?.MyInfo?.UserId ?? "";
            // When the current login id is unknown (empty), no message is treated as an echo, so
            // nothing is dropped.
            string sender = msg?.Sender?.UserId ?? "";
            if (!string.IsNullOrEmpty(me) && string.Equals(me, sender, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string senderName = msg?.Sender?.DisplayName ?? "Agent";
            string text = msg?.Text ?? "";
            ChatTabCtrl.LogConsoleMessage(senderName, text);
        }

        /// <summary>
        /// Whisper message received from another agent - open or activate whisper window.
        /// </summary>
        private void OnWhisperMessageReceived(ChatMessage msg)
        {
            string userId = msg.Sender?.UserId ?? "";
            string senderName = msg.Sender?.DisplayName ?? "Unknown";
            // The sender's UserId keys the whisper window; a missing sender gives "" and all such
            // messages share one window.
            var window = WhisperWindow.OpenOrActivate(userId, senderName, "Online");
            // Incoming: isFromMe=false renders as gray "peer" bubble
            window.AddMessage(senderName, msg.Text ?? "", isFromMe: false);
            _viewModel.Notifications.Insert(0, new NotificationItem
            {
                Timestamp = DateTime.Now,
                Title = $"Whisper from {senderName}",
                Description = msg.Text?.Length > 50 ? msg.Text[..47] + "..." : msg.Text ?? "",
                Glyph = "\uE8BD",
                Type = NotificationType.Whisper,
            });
        }

        private void MenuConnect_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Connect();
        }

        private void MenuDisconnect_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Disconnect();
        }

        private void MenuLogOff_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so OnAppWindowClosing lets the close through instead of hiding to
            // the tray.
            _userRequestedExit = true;
            // Cleanup runs before the login window is shown, so the connection is dropped before a
            // new session can start.
            CleanupForClose();
            var app = (App)Application.Current;
            app.ReleaseMainWindow(this);
            app.ShowLoginWindow();
            // The Closed handler is detached so MainWindow_Closed does not release the window a
            // second time after ReleaseMainWindow above.
            Closed -= MainWindow_Closed;
            Close();
        }

        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            _userRequestedExit = true;
            Close();
        }

        /// <summary>
        /// AppWindow.Closing handler - intercepts the X button and Alt+F4 so
        /// the window hides to the tray instead of closing. Agents need to keep
        /// receiving chats when the user closes the main window; the tray icon
        /// right-click "Exit" item and Log Off (main menu) are the only real exits.
        /// </summary>
        private void OnAppWindowClosing(AppWindow sender, AppWindowClosingEventArgs args)
        {
            if (_userRequestedExit)
            {
                // Let it proceed to the normal Closed event (App.ReleaseMainWindow).
                return;
            }
            // Cancelling keeps the window and its connection alive; only the visible window is
            // hidden.
            args.Cancel = true;
            try
            {
                AppWindow.Hide();
            }
            catch { }
            // The tray hint is shown at most once per window instance, however many times it is
            // hidden.
            if (!_trayHintShown)
            {
                _trayHintShown = true;
                try
                {
                    NotificationHelper.ShowInApp(
                        "Still running in the tray",
                        "RalmeMex stays online in the system tray so you keep receiving chats. Right-click the tray icon to show the window or to exit.",
                        severity: InfoBarSeverity.Informational);
                }
                catch { }
            }
        }

        private void MenuStatusReady_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SetOnlineStatus("ONLINE");
        }

        private void MenuStatusAway_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SetOnlineStatus("AWAY");
        }

        private void MenuStatusBusy_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SetOnlineStatus("BUSY");
        }

        private void MenuStatusOffline_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SetOnlineStatus("APPEAROFFLINE");
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggle connect/disconnect based on current state
            if (_viewModel.ConnectionStatus == "Connected")
            {
                _viewModel.Disconnect();
            }
            else
            {
                _viewModel.Connect();
            }
        }

        // View menu handlers
        private void MenuViewSessions_Click(object sender, RoutedEventArgs e)
        {
            var win = new Views.Windows.SessionsWindow();
            win.Activate();
        }

        private void MenuFeedbacks_Click(object sender, RoutedEventArgs e)
        {
            var win = new Views.Windows.FeedbacksWindow();
            win.Activate();
        }

        private void MenuBanList_Click(object sender, RoutedEventArgs e)
        {
            var win = new Views.Windows.IgnoreWindow();
            win.Activate();
        }

        private void MenuCannedResponses_Click(object sender, RoutedEventArgs e)
        {
            var win = new Views.Windows.CannedWindow();
            win.Activate();
        }

        private void MenuSendEmail_Click(object sender, RoutedEventArgs e)
        {
            var win = new Views.Windows.SendMailWindow();
            win.Activate();
        }

        // Help menu
        private async void MenuHomepage_Click(object sender, RoutedEventArgs e)
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri(AppState.RalmeMexWebsite));
        }

        private async void MenuLicense_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Views.Dialogs.LicenseDialog
            {
                XamlRoot = Content.XamlRoot,
            };
            // Show loading state immediately; fetch will populate on success
            // or render the Logout CTA on 401/403.
            dialog.SetLoadingState(AppState.SiteId);
            dialog.Opened += async (_, _) =>
            {
                try
                {
                    var info = await MainSiteLicenseService.LoadLicenseAsync();
                    dialog.SetLicenseInfo(info);
                }
                catch (Exception ex)
                {
                    dialog.SetLoadError(AppState.SiteId, ex.Message);
                }
            };
            await dialog.ShowAsync();
        }

        private async void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            var aboutDialog = new AboutDialog
            {
                XamlRoot = Content.XamlRoot
            };
            await aboutDialog.ShowAsync();
        }

        /// <summary>
        /// Launch the user's default email client with a pre-filled beta
        /// feedback message. WinUI's Launcher.LaunchUriAsync handles the
        /// mailto: URI for us; if launching fails we fall back
        /// to a dialog explaining how to reach us another way.
        /// </summary>
        private async void MenuBetaFeedback_Click(object sender, RoutedEventArgs e)
        {
            string version = AppState.Version ?? "unknown";
            string siteId = AppState.SiteId ?? "(not signed in)";
            string os = System.Environment.OSVersion.VersionString;
            string agentName = _viewModel?.AgentName ?? "(not signed in)";
            string body =
                "Please describe what you were doing when the issue happened:\r\n\r\n\r\n" +
                "----------- auto-filled (please keep) -----------\r\n" +
                $"App: RalmeMex WinUI 3 Beta {version}\r\n" +
                $"Site ID: {siteId}\r\n" +
                $"Agent: {agentName}\r\n" +
                $"OS: {os}\r\n" +
                $"Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss zzz}\r\n";
            string subject = "WinUI3 beta feedback";
            string uri = $"mailto:support@helpdesk.example?subject={Uri.EscapeDataString(subject)}&body={Uri.EscapeDataString(body)}";
            try
            {
                await Launcher.LaunchUriAsync(new Uri(uri));
            }
            catch
            {
                var dlg = new ContentDialog
                {
                    XamlRoot = Content.XamlRoot,
                    Title = "Beta feedback",
                    Content = "Please email support@helpdesk.example with details. Unable to open mail client automatically.",
                    CloseButtonText = "OK",
                };
                await dlg.ShowAsync();
            }
        }

        private void MenuDashboard_Click(object sender, RoutedEventArgs e)
        {
            string url = AppState.LoginToSubsiteUrl("webconsole/default.aspx");
            var w = new Views.Windows.DashboardWindow();
            // Activate BEFORE NavigateTo so WebView2 init fires.
            w.Activate();  // Activate BEFORE NavigateTo so WebView2 init fires
            w.NavigateTo(url);
        }

        private void MenuSendAnnouncement_Click(object sender, RoutedEventArgs e)
        {
            var win = new Views.Windows.SendAnnouncementWindow();
            win.Activate();
        }

        private void MenuServerStatus_Click(object sender, RoutedEventArgs e)
        {
            var win = new Views.Windows.ServerStatusWindow();
            win.Activate();
        }

        private void MenuFindSessions_Click(object sender, RoutedEventArgs e)
        {
            var win = new Views.Windows.SessionsWindow();
            win.Activate();
        }

        private void MenuViewVisitors_Click(object sender, RoutedEventArgs e)
        {
            // Show visitor list in right panel
            CustomerListCtrl.Focus(FocusState.Programmatic);
        }

        private async void MenuOptions_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new AgentSettingsDialog
            {
                XamlRoot = Content.XamlRoot
            };
            await dialog.ShowAsync();
            // The idle policy takes the saved timeouts at once.
            _idleHelper?.LoadFromSettings();
        }

        private void MenuDisableTriggers_Click(object sender, RoutedEventArgs e)
        {
            bool nowDisabled = MenuDisableTriggers.IsChecked;
            // The toggle's new checked state is read after the click has flipped it and sent as
            // "1" for disabled, "0" for enabled. Nothing is sent when there is no client.
            _viewModel.Client?.PushCTSMessage("LSAGENT_COMMAND", null, "DISABLETRIGGERS", nowDisabled ? "1" : "0");
        }

        private void MainWindow_Closed(object sender, WindowEventArgs args)
        {
            // The flag set in CleanupForClose makes this a no-op after Log Off or any earlier
            // cleanup.
            if (_isClosing) return;
            CleanupForClose();
            ((App)Application.Current).ReleaseMainWindow(this);
        }

        private void CleanupForClose()
        {
            // Guarded so cleanup runs once even when both Log Off and the Closed event reach it.
            if (_isClosing) return;
            _isClosing = true;
            _viewModel.Disconnect();
            _viewModel.Shutdown();
            _idleHelper?.Stop();
            WaitingVisitorReminder.StopAll();
            TrayIconHelper.StatusChanged -= OnTrayStatusChanged;
            TrayIconHelper.Dispose();
        }

        private void Splitter_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            // No cursor change needed for column splitter
        }

        private void Splitter_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            // No cursor change needed for column splitter
        }

        private void Splitter_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            _isSplitterDragging = true;
            ((UIElement)sender).CapturePointer(e.Pointer);
            e.Handled = true;
        }

        private void Splitter_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            if (!_isSplitterDragging) return;
            var point = e.GetCurrentPoint(LeftPanel);
            double newWidth = point.Position.X;
            // Widths outside 200–600 are ignored rather than clamped, so a fast drag past a limit
            // leaves the panel at its last in-range width.
            if (newWidth >= 200 && newWidth <= 600)
                LeftPanel.Width = newWidth;
            e.Handled = true;
        }

        private void Splitter_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            _isSplitterDragging = false;
            ((UIElement)sender).ReleasePointerCapture(e.Pointer);
            e.Handled = true;
        }

        // ==================== RIGHT SPLITTER (resize Connected agents) ====================

        private void RightSplitter_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            // No cursor change
        }

        private void RightSplitter_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            // No cursor change
        }

        private void RightSplitter_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            _isRightSplitterDragging = true;
            // Positions are taken relative to the window, not the splitter, so the delta stays
            // correct while the splitter itself moves during the drag.
            _rightSplitterDragStartY = e.GetCurrentPoint(null).Position.Y;
            _rightSplitterDragStartHeight = CustomerListCtrl.ActualHeight;
            ((UIElement)sender).CapturePointer(e.Pointer);
            e.Handled = true;
        }

        private void RightSplitter_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            if (!_isRightSplitterDragging) return;

            var currentY = e.GetCurrentPoint(null).Position.Y;
            var delta = currentY - _rightSplitterDragStartY;
            var newHeight = _rightSplitterDragStartHeight + delta;

            // Min 160px to keep visible, max 640 (flips roles with agent tree)
            if (newHeight >= 160 && newHeight <= 640)
                CustomerListCtrl.Height = newHeight;
            e.Handled = true;
        }

        private void RightSplitter_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            _isRightSplitterDragging = false;
            ((UIElement)sender).ReleasePointerCapture(e.Pointer);
            e.Handled = true;
        }

        // ==================== Ctrl+Tab accelerators ====================

        private void Accel_NextTab(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            ChatTabCtrl.SelectNextTab();
            args.Handled = true;
        }

        private void Accel_PrevTab(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            ChatTabCtrl.SelectPreviousTab();
            args.Handled = true;
        }

        private void AccelJumpToTab(int n, KeyboardAcceleratorInvokedEventArgs args)
        {
            // Numbers 1–9 are passed as they are; the shortcut help says tab 1 is System.
            ChatTabCtrl.SelectTabByIndex(n);
            args.Handled = true;
        }

        private void Accel_Tab1(KeyboardAccelerator s, KeyboardAcceleratorInvokedEventArgs a) => AccelJumpToTab(1, a);
        private void Accel_Tab2(KeyboardAccelerator s, KeyboardAcceleratorInvokedEventArgs a) => AccelJumpToTab(2, a);
        private void Accel_Tab3(KeyboardAccelerator s, KeyboardAcceleratorInvokedEventArgs a) => AccelJumpToTab(3, a);
        private void Accel_Tab4(KeyboardAccelerator s, KeyboardAcceleratorInvokedEventArgs a) => AccelJumpToTab(4, a);
        private void Accel_Tab5(KeyboardAccelerator s, KeyboardAcceleratorInvokedEventArgs a) => AccelJumpToTab(5, a);
        private void Accel_Tab6(KeyboardAccelerator s, KeyboardAcceleratorInvokedEventArgs a) => AccelJumpToTab(6, a);
        private void Accel_Tab7(KeyboardAccelerator s, KeyboardAcceleratorInvokedEventArgs a) => AccelJumpToTab(7, a);
        private void Accel_Tab8(KeyboardAccelerator s, KeyboardAcceleratorInvokedEventArgs a) => AccelJumpToTab(8, a);
        private void Accel_Tab9(KeyboardAccelerator s, KeyboardAcceleratorInvokedEventArgs a) => AccelJumpToTab(9, a);

        private async void Accel_ShowHelp(KeyboardAccelerator s, KeyboardAcceleratorInvokedEventArgs a)
        {
            a.Handled = true;
            await ShowKeyboardShortcutsDialog();
        }

        /// <summary>Help → Keyboard Shortcuts menu will also fire the shortcut dialog.</summary>
        private async void MenuShortcuts_Click(object sender, RoutedEventArgs e)
        {
            await ShowKeyboardShortcutsDialog();
        }

        // ==================== IDLE POLICY HANDLERS ====================

        /// <summary>
        /// User has been idle for the away-timeout window.
        /// Auto-switch status to AWAY.
        /// </summary>
        private void OnIdleAway()
        {
            // Only act if the current status is an "available" one
            var current = (_viewModel.OnlineStatus ?? "").ToUpperInvariant();
            // Only an available status is replaced, so a manual Away, Busy or Appear Offline is
            // never overridden, and the resume handler has nothing to restore.
            if (current != "ONLINE" && current != "READY") return;

            // The exact original string is saved, so the restore on activity sets the same casing
            // back.
            _statusBeforeAutoAway = _viewModel.OnlineStatus;
            _viewModel.SetOnlineStatus("AWAY");

            ChatTabCtrl.LogSystemEvent($"Auto-away: no activity for {_idleHelper?.AwayTimeoutMinutes} minute(s).");
        }

        /// <summary>
        /// User activity resumed while auto-away was engaged. Restore prior status.
        /// </summary>
        private void OnIdleActivityResumed()
        {
            if (!string.IsNullOrEmpty(_statusBeforeAutoAway))
            {
                _viewModel.SetOnlineStatus(_statusBeforeAutoAway);
                ChatTabCtrl.LogSystemEvent($"Activity detected — restored status to {_statusBeforeAutoAway}");
                // Cleared after restoring, so further activity does not set the status again until
                // the next auto-away.
                _statusBeforeAutoAway = null;
            }
        }

        /// <summary>
        /// Idle for the lock window: the console stays covered until the agent's password is typed.
        /// </summary>
        private async void OnIdleLock()
        {
            if (_isLocked) return;
            _isLocked = true;
            ChatTabCtrl.LogSystemEvent($"Auto-lock: idle for {_idleHelper?.LockTimeoutMinutes} minute(s).");
            var dialog = new LockDialog { XamlRoot = Content.XamlRoot };
            dialog.SetLockContext(AppState.UserName, $"Locked after {_idleHelper?.LockTimeoutMinutes} minute(s) without activity. Enter your password to unlock.");
            dialog.PrimaryButtonClick += (_, args) =>
            {
                if (dialog.EnteredPassword == AppState.Password) return;
                dialog.ClearError();
                dialog.ShowError();
                args.Cancel = true;
            };
            try
            {
                // Escape closes the dialog as well; it opens again until the password is right.
                while (await dialog.ShowAsync() != ContentDialogResult.Primary) { }
            }
            catch { /* another dialog is open, or the window is gone */ }
            _isLocked = false;
        }

        /// <summary>
        /// Idle for longest window → drop the live connection but stay logged in.
        /// </summary>
        private void OnIdleDisconnect()
        {
            ChatTabCtrl.LogSystemEvent($"Auto-disconnect: idle for {_idleHelper?.DisconnectTimeoutMinutes} minute(s).");
            try { _viewModel.Disconnect(); } catch { }
        }

        /// <summary>
        /// Idle for the full logout window — last resort before forced logout.
        /// </summary>
        private void OnIdleLogout()
        {
            ChatTabCtrl.LogSystemEvent($"Auto-logout: idle for {_idleHelper?.LogoutTimeoutMinutes} minute(s).");
            try { _viewModel.Disconnect(); } catch { }
            // Close is not preceded by setting _userRequestedExit, so it goes through
            // OnAppWindowClosing like the X button.
            try { this.Close(); } catch { }
        }

        // ==================== COMMAND PALETTE ====================

        /// <summary>A single launch-able command in the palette.</summary>
        private sealed class PaletteCommand
        {
            public string Title { get; }
            public string Category { get; }
            public Action Run { get; }
            public PaletteCommand(string category, string title, Action run)
            {
                Category = category;
                Title = title;
                Run = run;
            }
            public override string ToString() => $"{Category} → {Title}";
        }

        /// <summary>
        /// Every MenuItem_Click is a plain handler; we want the palette to
        /// reach them. Build an actionable list of "Category → Title" strings
        /// keyed by what happens when you pick each item.
        /// </summary>
        private List<PaletteCommand> BuildPaletteCommands() => new()
        {
            new PaletteCommand("Connection", "Connect / Disconnect", () => { _viewModel.Connect(); }),
            new PaletteCommand("Connection", "Log off and exit", () => { MenuLogOff_Click(this, new RoutedEventArgs()); }),
            new PaletteCommand("Status", "Set status: Ready / Online", () => { _viewModel.SetOnlineStatus("ONLINE"); }),
            new PaletteCommand("Status", "Set status: Away", () => { _viewModel.SetOnlineStatus("AWAY"); }),
            new PaletteCommand("Status", "Set status: Busy", () => { _viewModel.SetOnlineStatus("BUSY"); }),
            new PaletteCommand("Status", "Set status: Appear Offline", () => { _viewModel.SetOnlineStatus("APPEAROFFLINE"); }),
            new PaletteCommand("Queue", "Accept first visitor in queue", () => { _viewModel.AcceptFirstInQueue(); }),
            new PaletteCommand("Open window", "Sessions", () => { MenuViewSessions_Click(this, new RoutedEventArgs()); }),
            new PaletteCommand("Open window", "Visitors", () => { MenuViewVisitors_Click(this, new RoutedEventArgs()); }),
            new PaletteCommand("Open window", "Feedbacks", () => { MenuFeedbacks_Click(this, new RoutedEventArgs()); }),
            new PaletteCommand("Open window", "Ban / Ignore list", () => { MenuBanList_Click(this, new RoutedEventArgs()); }),
            new PaletteCommand("Open window", "Canned responses", () => { MenuCannedResponses_Click(this, new RoutedEventArgs()); }),
            new PaletteCommand("Open window", "Find sessions", () => { MenuFindSessions_Click(this, new RoutedEventArgs()); }),
            new PaletteCommand("Open window", "Server status", () => { MenuServerStatus_Click(this, new RoutedEventArgs()); }),
            new PaletteCommand("Open window", "Send announcement", () => { MenuSendAnnouncement_Click(this, new RoutedEventArgs()); }),
            new PaletteCommand("Open window", "Agent settings", () => { _ = MenuOptions_Click_Task(); }),
            new PaletteCommand("Open in browser", "Dashboard", () => { MenuDashboard_Click(this, new RoutedEventArgs()); }),
            new PaletteCommand("Open in browser", "Homepage", () => { _ = MenuHomepage_Click_Task(); }),
            new PaletteCommand("Open in browser", "License", () => { _ = MenuLicense_Click_Task(); }),
            new PaletteCommand("Toggle", "Disable / Enable triggers", () => { MenuDisableTriggers_Click(this, new RoutedEventArgs()); }),
            new PaletteCommand("Help", "Keyboard shortcuts (F1)", () => { _ = ShowKeyboardShortcutsDialog(); }),
            new PaletteCommand("Help", "About", () => { MenuAbout_Click(this, new RoutedEventArgs()); }),
        };

        /// <summary>
        /// Wrappers turn the async void menu handlers into Tasks the palette can discard; the
        /// handler runs up to its first await before Yield.
        /// </summary>
        private async Task MenuOptions_Click_Task()
        {
            MenuOptions_Click(this, new RoutedEventArgs());
            await Task.Yield();
        }

        private async Task MenuHomepage_Click_Task()
        {
            MenuHomepage_Click(this, new RoutedEventArgs());
            await Task.Yield();
        }

        private async Task MenuLicense_Click_Task()
        {
            MenuLicense_Click(this, new RoutedEventArgs());
            await Task.Yield();
        }

        private async void Accel_ShowCommandPalette(KeyboardAccelerator s, KeyboardAcceleratorInvokedEventArgs a)
        {
            a.Handled = true;
            await ShowCommandPaletteAsync();
        }

        private async Task ShowCommandPaletteAsync()
        {
            var all = BuildPaletteCommands();
            // The palette filters this copy in place; the full list stays in all and is rebuilt on
            // every open.
            var filtered = new System.Collections.ObjectModel.ObservableCollection<PaletteCommand>(all);

            var searchBox = new AutoSuggestBox
            {
                PlaceholderText = "Type a command…",
                QueryIcon = new SymbolIcon(Symbol.Find),
                Width = 440,
            };
            var list = new ListView
            {
                Height = 360,
                MaxWidth = 440,
                SelectionMode = ListViewSelectionMode.Single,
                IsItemClickEnabled = true,
                ItemsSource = filtered,
            };
            if (filtered.Count > 0) list.SelectedIndex = 0;

            searchBox.TextChanged += (_, _) =>
            {
                string q = (searchBox.Text ?? "").Trim();
                filtered.Clear();
                foreach (var c in all)
                {
                    // An empty or whitespace query shows every command; otherwise a
                    // case-insensitive match in either title or category keeps it.
                    if (q.Length == 0 || c.Title.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
                        || c.Category.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        filtered.Add(c);
                    }
                }
                // After each filter the first match is selected so Enter always runs something
                // visible; with no matches the selection is left as the list clears it.
                if (filtered.Count > 0) list.SelectedIndex = 0;
            };

            StackPanel panel = new StackPanel { Spacing = 8, Width = 440 };
            panel.Children.Add(searchBox);
            panel.Children.Add(list);

            PaletteCommand? chosen = null;
            var dialog = new ContentDialog
            {
                XamlRoot = Content.XamlRoot,
                Title = "Command palette",
                Content = panel,
                CloseButtonText = "Cancel",
                PrimaryButtonText = "Run",
                DefaultButton = ContentDialogButton.Primary,
            };

            // Keyboard: Enter on the search box runs the selected item, and
            // Up/Down navigate even while the search field has focus (so we
            // don't force the user to tab into the list).
            searchBox.KeyDown += (_, ev) =>
            {
                if (ev.Key == VirtualKey.Enter)
                {
                    if (list.SelectedItem is PaletteCommand pc)
                    {
                        chosen = pc;
                        dialog.Hide();
                        ev.Handled = true;
                    }
                }
                else if (ev.Key == VirtualKey.Down)
                {
                    int n = filtered.Count;
                    // Down wraps from the last item to the first, e.g. with 3 items index 2 goes
                    // to 0; from no selection (-1) it goes to 0.
                    if (n > 0) list.SelectedIndex = (list.SelectedIndex + 1) % n;
                    ev.Handled = true;
                }
                else if (ev.Key == VirtualKey.Up)
                {
                    int n = filtered.Count;
                    int idx = list.SelectedIndex;
                    // Up wraps from the first item, or from no selection, to the last item.
                    if (n > 0) list.SelectedIndex = (idx <= 0) ? n - 1 : idx - 1;
                    ev.Handled = true;
                }
            };
            list.ItemClick += (_, ev) =>
            {
                if (ev.ClickedItem is PaletteCommand pc)
                {
                    chosen = pc;
                    dialog.Hide();
                }
            };

            dialog.Opened += (_, _) => searchBox.Focus(FocusState.Programmatic);

            var result = await dialog.ShowAsync();
            // The Run button path only fills chosen when Enter or a click did not already set it,
            // so a pick is never replaced by the list selection.
            if (chosen == null && result == ContentDialogResult.Primary
                && list.SelectedItem is PaletteCommand pc2)
            {
                chosen = pc2;
            }
            if (chosen != null)
            {
                // The command runs after the dialog has closed, so commands that open their own
                // ContentDialog do not collide with the palette.
                try { chosen.Run(); } catch { /* swallow — the run action may open dialogs etc. */ }
            }
        }

        private async Task ShowKeyboardShortcutsDialog()
        {
            // Build a 2-column table of shortcut name + description.
            var panel = new StackPanel { Spacing = 14 };

            void AddRow(string title, (string key, string desc)[] items)
            {
                panel.Children.Add(new TextBlock
                {
                    Text = title,
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                    Margin = new Thickness(0, 4, 0, 0),
                });
                var grid = new Grid { ColumnSpacing = 14, RowSpacing = 4 };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(170) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                for (int i = 0; i < items.Length; i++)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    var k = new TextBlock
                    {
                        Text = items[i].key,
                        FontFamily = new FontFamily("Consolas, ui-monospace, monospace"),
                        FontSize = 12,
                    };
                    Grid.SetRow(k, i); Grid.SetColumn(k, 0); grid.Children.Add(k);
                    var d = new TextBlock { Text = items[i].desc, TextWrapping = TextWrapping.Wrap };
                    Grid.SetRow(d, i); Grid.SetColumn(d, 1); grid.Children.Add(d);
                }
                panel.Children.Add(grid);
            }

            AddRow("Chat navigation", new[]
            {
                ("Ctrl+Tab", "Next chat tab"),
                ("Ctrl+Shift+Tab", "Previous chat tab"),
                ("Ctrl+1 … Ctrl+9", "Jump to the Nth tab (tab 1 is System)"),
            });
            AddRow("Compose formatting", new[]
            {
                ("Ctrl+B", "Bold"),
                ("Ctrl+I", "Italic"),
                ("Ctrl+U", "Underline"),
                ("Enter", "Send (5-second undo)"),
                ("Shift+Enter", "Newline (when editor accepts it)"),
            });
            AddRow("Canned responses", new[]
            {
                ("/", "Type / at the start of the compose to open the canned-response picker"),
                ("Up / Down", "Move selection inside the picker"),
                ("Enter / Tab", "Insert the highlighted canned response"),
                ("Esc", "Close the picker"),
            });
            AddRow("Find in conversation", new[]
            {
                ("Ctrl+F", "Open the find bar in the current chat"),
                ("Enter / F3", "Next match"),
                ("Shift+Enter / Shift+F3", "Previous match"),
                ("Esc", "Close the find bar"),
            });
            AddRow("Window help", new[]
            {
                ("F1", "Show this shortcut list"),
            });

            var dialog = new ContentDialog
            {
                XamlRoot = Content.XamlRoot,
                Title = "Keyboard shortcuts",
                Content = new ScrollViewer
                {
                    Content = panel,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    MaxHeight = 540,
                },
                CloseButtonText = "Close",
                DefaultButton = ContentDialogButton.Close,
            };

            await dialog.ShowAsync();
        }
    }
}

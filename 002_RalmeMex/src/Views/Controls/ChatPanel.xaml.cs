/*
 * Runs one visitor's chat tab. Initialize joins a dedicated per-visitor ChatClient session and
 * subscribes to the view model's shared event feed. Session events are marshalled onto the
 * captured UI dispatcher and become message bubbles, typing hints and connection lines. The
 * operator's rich-text input is turned into HTML and held for a five-second undo window before it
 * reaches the session. MessagesPanel's children act as the transcript model: Border bubbles carry
 * "sender text" in Tag and system lines are bare TextBlocks, and both find and transcript export
 * rely on that. Cleanup reverses Initialize's wiring, flushes any pending send and disconnects.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Path = System.IO.Path;
using RalmeMex.Helpers;
using RalmeMex.ViewModels;

namespace RalmeMex.Views.Controls
{
    public sealed partial class ChatPanel : UserControl
    {
        /// <summary>
        /// Empty until Initialize. It then keys the session name ("SupportSession:" + id), the
        /// draft file name, the AI place name, and the filter that picks this visitor's events out
        /// of the shared view-model feed.
        /// </summary>
        private string _customerId = "";
        private string _customerName = "";
        /// <summary>
        /// Null until Initialize runs. Handlers that can fire earlier, such as the transfer
        /// flyout's Opening, read it at event time rather than capturing it.
        /// </summary>
        private MainViewModel? _viewModel;
        /// <summary>
        /// Runs a four-second window after each typing notice. Every new typing event restarts it,
        /// so the indicator hides four seconds after the last one.
        /// </summary>
        private DispatcherTimer? _typingTimer;
        /// <summary>
        /// Captured in Initialize from the calling thread. OnSessionEvent drops every event while
        /// it is null, so Initialize must run on the UI thread.
        /// </summary>
        private DispatcherQueue? _dispatcher;
        /// <summary>
        /// This panel's own session connection, separate from the view model's client. Cleanup sets
        /// it back to null, after which every send path sees "not connected".
        /// </summary>
        private ChatClient? _sessionClient;
        /// <summary>
        /// Backing field only; writes go through UnreadCount so that UnreadChanged fires.
        /// </summary>
        private int _unreadCount;

        // Auto-save composer drafts so accidental navigation/close doesn't lose
        // the operator's in-progress response. Drafts are scoped per (site, customer)
        // and cleared once the message is successfully sent.
        private DispatcherTimer? _draftSaveTimer;

        // Canned-response autocomplete state. Triggered when the composer text
        // starts with "/"; cached load of canned.xml avoids re-parsing on every keystroke.
        private static List<string>? _cannedCache;
        /// <summary>
        /// Holds the full, untruncated strings in the same order as the popup's display items, so a
        /// list index maps straight to the text to insert.
        /// </summary>
        private List<string>? _cannedMatchesForInsert;

        // Per-chat mute for the new-message sound.
        private bool _isMuted;

        // This visitor's past sessions (the support panel's Load sessions) and the messages of the
        // transcript picked from them.
        private readonly List<SupportSession> _customerSessions = new();
        /// <summary>
        /// Filled between SESSIONMESSAGE START and END while a transcript request is outstanding,
        /// then handed to the support panel in one batch.
        /// </summary>
        private readonly List<ChatMessage> _transcriptMessages = new();
        /// <summary>
        /// Set just before a transcript is requested and cleared at its END. While it is false,
        /// SESSIONMESSAGE events are ignored entirely.
        /// </summary>
        private bool _transcriptRequested;

        // One-shot guard for the auto-greeting so multiple SESSION CONNECTED
        // events (e.g. on reconnect) don't fire it more than once.
        private bool _greetingSent;

        // Last visitor-side page URL we've seen — used to detect navigation
        // changes and post a small "→ visitor opened X" system bubble so the
        // agent can see what page the visitor is on alongside the conversation.
        private string? _lastSeenUrl;

        // Timer that drives auto-hiding the "AI is answering…" pill.
        private DispatcherTimer? _aiPillTimer;

        // Unread-message counter surfaced on the "Jump to latest" pill. Resets when
        // the scroll viewer hits the bottom (the user catching up).
        private int _scrollbackUnread;

        // In-panel find state: matching bubbles and the index of the current match.
        private readonly List<Border> _findMatches = new List<Border>();
        /// <summary>
        /// -1 means there is no current match; any valid value indexes _findMatches.
        /// </summary>
        private int _findIndex = -1;

        // Undo-send buffer. While this is non-null, a 5-second timer is armed and
        // the InfoBar shows a preview with an Undo button. Clicking Undo cancels the timer
        // and pushes the buffered text back into the composer; otherwise the timer
        // fires FlushPendingSend with whatever is buffered.
        private string? _pendingPlainText;
        /// <summary>
        /// Built from the composer at send time, because the composer is cleared right after and
        /// its formatting cannot be recovered later.
        /// </summary>
        private string? _pendingHtml;
        /// <summary>
        /// Created lazily on the first send and reused afterwards; its Tick always routes to
        /// FlushPendingSend.
        /// </summary>
        private DispatcherTimer? _pendingTimer;
        /// <summary>
        /// Milliseconds: the delay between pressing Send and the message actually reaching the
        /// session.
        /// </summary>
        private const int UndoGraceMs = 5000;

        /// <summary>
        /// Read-only identity exposed to the host, which can use it to find the tab belonging to a
        /// visitor.
        /// </summary>
        public string CustomerId => _customerId;
        public string CustomerName => _customerName;

        /// <summary>
        /// Raised only by the End Chat button. This control does not call Cleanup itself when it
        /// raises the event.
        /// </summary>
        public event EventHandler? CloseRequested;

        /// <summary>
        /// Counts visitor and AI messages that arrive while IsActiveTab is false. The setter raises
        /// UnreadChanged only on a real change, so MarkRead at zero raises nothing.
        /// </summary>
        public int UnreadCount
        {
            get => _unreadCount;
            private set
            {
                if (_unreadCount != value)
                {
                    _unreadCount = value;
                    UnreadChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler? UnreadChanged;

        /// <summary>
        /// Resets the counter through the property, which notifies listeners only if the count was
        /// above zero.
        /// </summary>
        public void MarkRead() => UnreadCount = 0;

        /// <summary>
        /// Set by the host. When true, incoming messages neither raise the unread count nor play
        /// the sound or flash the taskbar.
        /// </summary>
        public bool IsActiveTab { get; set; }

        /// <summary>
        /// Only view-independent setup happens here. The transfer flyout reads _viewModel each time
        /// it opens, which is why it can be built before Initialize supplies the view model.
        /// </summary>
        public ChatPanel()
        {
            InitializeComponent();
            _typingTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(4)
            };
            // The tick hides and clears the indicator and then stops the timer, so each restart
            // produces exactly one hide.
            _typingTimer.Tick += (s, e) =>
            {
                TypingIndicator.Visibility = Visibility.Collapsed;
                TypingIndicator.Text = "";
                _typingTimer?.Stop();
            };
            BuildTransferFlyout();
        }

        /// <summary>
        /// Must be called once, on the UI thread, before the panel is used. It wires the support
        /// panel, the chat feed, the session client, the AI banner, the draft restore and the
        /// autosave, in that order. A second call would subscribe every handler again.
        /// </summary>
        public void Initialize(MainViewModel viewModel, ChatCustomer customer)
        {
            _viewModel = viewModel;
            _customerId = customer.UserId;
            _customerName = customer.DisplayName;
            // Every later session callback is queued onto this dispatcher, so it must belong to
            // the thread that owns the controls.
            _dispatcher = DispatcherQueue.GetForCurrentThread();

            CustomerNameText.Text = customer.DisplayName;
            CustomerAvatar.DisplayName = customer.DisplayName;
            CustomerStatusText.Text = "Chatting";

            // Pre-populate the support info panel from the chat customer's identity.
            SupportPanel.UpdateCustomerInfo(customer, null);

            // The support panel's pages act on this chat: a pushed page goes to the visitor through
            // the session, a canned reply into the composer, a picked transcript is loaded.
            SupportPanel.PushPageRequested += (_, url) =>
            {
                // Sends two commands in order, a start followed by an update carrying the URL.
                // When there is no session client, both are skipped through the null-conditional.
                _sessionClient?.PushCTSMessage("LSAGENT_COMMAND", null, "COBROWSE_START");
                _sessionClient?.PushCTSMessage("LSAGENT_COMMAND", null, "COBROWSE_UPDATE", url);
            };
            SupportPanel.CannedMessageSelected += (_, text) =>
            {
                // TypeText replaces the current selection, or inserts at the caret, rather than
                // replacing the whole composer. Failures are swallowed.
                try { MessageInputBox.Document.Selection.TypeText(text); }
                catch { }
                MessageInputBox.Focus(FocusState.Programmatic);
            };
            SupportPanel.TranscriptSelected += (_, transcript) =>
            {
                // Only numeric session ids can be requested; any other id is ignored with no
                // message to the operator.
                if (_viewModel.Client == null || !int.TryParse(transcript.SessionId, out int sessionId)) return;
                // Raised before the request so that the SESSIONMESSAGE START arriving for it is
                // accepted by OnChatEvent.
                _transcriptRequested = true;
                _viewModel.Client.LoadSessionMessages(sessionId);
            };
            // Read from disk afresh on each Initialize, independently of the static cache used by
            // the "/" autocomplete.
            SupportPanel.SetCannedMessages(LoadCannedCategoriesFromDisk());

            // Seed the "last seen URL" with whatever the initial visit was so the
            // very next page-change triggers a "→ visitor opened X" system bubble.
            _lastSeenUrl = customer.Url ?? "";

            // Subscribed before the session connects and removed again in Cleanup. This feed
            // carries events for all chats, which the handler filters by customer id.
            viewModel.ChatEventReceived += OnChatEvent;

            // Join the chat session for this customer: SupportSession:<customerId>.
            try
            {
                // The endpoint is built from AppState.BaseUrl; the session name pins this client
                // to one visitor.
                string url = AppState.BaseUrl + "ChatAjax.ashx";
                _sessionClient = new ChatClient(url, "SupportSession:" + _customerId);
                // Reuses the application's cookie container, so the session request carries the
                // same cookies as the main client.
                _sessionClient.CookieContainer = AppState.AppCookie;
                // The client syncs every 500 ms.
                _sessionClient.SyncInterval = TimeSpan.FromMilliseconds(500);
                // Every session event, whatever its name, is routed to OnSessionEvent, which
                // queues it onto the dispatcher.
                _sessionClient.AttachAllEvent(OnSessionEvent);
                _sessionClient.Connect();
            }
            catch (Exception ex)
            {
                AddSystemMessage("Could not join chat session: " + ex.Message);
            }

            // Connection callbacks are queued to the dispatcher and run only after Initialize
            // returns. That is why this line appears before "Joining chat session..." unless
            // Connect threw synchronously.
            AddSystemMessage("Chat started with " + customer.DisplayName);

            // Pull AI-handoff info (summary + reason) for this chat.
            _ = RefreshAiHandoffBannerAsync();

            // Restore any unsent draft from a previous session with this customer.
            LoadDraftIfAny();

            // Wire draft autosave. 500 ms debounce means we write on pause, not
            // every keystroke.
            _draftSaveTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            // The tick stops the timer before saving, which turns it into a one-shot debounce that
            // each keystroke re-arms.
            _draftSaveTimer.Tick += (_, __) => { _draftSaveTimer.Stop(); SaveDraftNow(); };
            // Subscribed after LoadDraftIfAny, so restoring a draft triggers none of the autosave,
            // typing-notice or autocomplete work below.
            MessageInputBox.TextChanged += OnMessageInputTextChanged;
        }

        /// <summary>
        /// Runs on every composer change. It re-arms the draft debounce, refreshes the character
        /// counter, sends a typing notice and re-evaluates the "/" canned popup from the same plain
        /// text.
        /// </summary>
        private void OnMessageInputTextChanged(object sender, RoutedEventArgs e)
        {
            // Stop followed by Start restarts the countdown. With keys pressed 100 ms apart, the
            // draft is written once, 500 ms after the last key.
            _draftSaveTimer?.Stop();
            _draftSaveTimer?.Start();

            // Live char counter, using the same plain-text path used for actual send.
            string plainNow = "";
            // The counter counts every character that GetText returns, including paragraph marks,
            // so it follows the raw document rather than the trimmed text that gets sent.
            try { plainNow = GetPlainInputText(); } catch { /* transient */ }
            if (CharCountText != null)
                CharCountText.Text = plainNow.Length > 0 ? plainNow.Length + " chars" : "";

            // Tell the visitor we're typing.
            try { _sessionClient?.SetIsTyping(); } catch { }

            // Canned-response autocomplete: open popup while text starts with "/".
            UpdateCannedAutocomplete(plainNow);
        }

        // Lazy-load canned.xml once per process; subsequent matches are in-memory.
        private static List<string> LoadCannedMessagesFromDisk()
        {
            // The cache is static, so it is shared by every chat panel and loaded at most once per
            // process. It is kept even when the load failed and is never refreshed, so later edits
            // to canned.xml, including ones saved from CannedButton, are not seen here.
            if (_cannedCache != null) return _cannedCache;
            var msgs = new List<string>();
            try
            {
                // canned.xml is read from the application's folder under the roaming
                // ApplicationData path.
                string cannedPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "RalmeMex", "canned.xml");
                if (File.Exists(cannedPath))
                {
                    var doc = new System.Xml.XmlDocument();
                    doc.Load(cannedPath);
                    // Canned messages can live at any depth (nested folders), so walk
                    // the whole tree collecting every <msg> element.
                    if (doc.DocumentElement != null)
                        CollectCannedFromNode(doc.DocumentElement, "", msgs);
                }
            }
            catch { /* missing file or bad XML — return empty list */ }
            // An empty list is cached as well, so a missing or broken file is not retried on later
            // keystrokes.
            _cannedCache = msgs;
            return msgs;
        }

        /// <summary>
        /// canned.xml's folders for the support panel's Canned page, as the canned window keeps
        /// them; messages outside a folder go under "General". No file gives no categories.
        /// </summary>
        private static List<CannedMessageCategory> LoadCannedCategoriesFromDisk()
        {
            // Reads only the root's direct children. A <folder> becomes its own category holding
            // its direct <msg> children, while loose root <msg> elements share one lazily created
            // "General" category. Folders nested inside folders are not read, and two folders with
            // the same name produce two categories. Element names are matched case-sensitively.
            var categories = new List<CannedMessageCategory>();
            try
            {
                var doc = new System.Xml.XmlDocument();
                // Load throws when the file is missing. The catch below turns that into an empty
                // category list.
                doc.Load(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RalmeMex", "canned.xml"));
                foreach (var node in doc.DocumentElement!.ChildNodes.OfType<System.Xml.XmlElement>())
                {
                    bool folder = node.Name == "folder";
                    if (!folder && node.Name != "msg") continue;
                    // A folder forces a null here so that a new category is always created,
                    // whereas a loose message reuses "General" once it exists.
                    var category = folder ? null : categories.FirstOrDefault(c => c.Name == "General");
                    if (category == null)
                        categories.Add(category = new CannedMessageCategory { Name = folder ? node.GetAttribute("name") : "General" });
                    foreach (var msg in folder ? node.ChildNodes.OfType<System.Xml.XmlElement>().Where(m => m.Name == "msg") : new[] { node })
                        category.Messages.Add(new CannedMessage { Title = msg.GetAttribute("name") is { Length: > 0 } t ? t : msg.InnerText, Text = msg.InnerText });
                }
            }
            catch { /* missing file or bad XML */ }
            return categories;
        }

        // Recursively collects <msg> elements. Folder names become a breadcrumb path
        // prepended to each message so the dropdown can show context in nested folders.
        private static void CollectCannedFromNode(System.Xml.XmlNode node, string folderPath, List<string> sink)
        {
            // Walks the tree depth-first in document order and builds a breadcrumb of folder
            // names, matched case-insensitively. For example, <folder name="Billing"><folder
            // name="Refunds"><msg>Hi</msg></folder></folder> yields "Billing / Refunds / Hi".
            foreach (System.Xml.XmlNode child in node.ChildNodes)
            {
                if (child.NodeType != System.Xml.XmlNodeType.Element) continue;
                if (string.Equals(child.Name, "msg", StringComparison.OrdinalIgnoreCase))
                {
                    // Message text is trimmed, and whitespace-only messages are dropped.
                    string? txt = child.InnerText?.Trim();
                    if (!string.IsNullOrEmpty(txt))
                        sink.Add(string.IsNullOrEmpty(folderPath) ? txt : folderPath + " / " + txt);
                }
                else if (string.Equals(child.Name, "folder", StringComparison.OrdinalIgnoreCase))
                {
                    // A folder without a name adds no breadcrumb segment, so its messages keep the
                    // parent's path.
                    string? name = child.Attributes?["name"]?.Value?.Trim() ?? "";
                    string newPath = string.IsNullOrEmpty(folderPath) ? name
                                    : (string.IsNullOrEmpty(name) ? folderPath : folderPath + " / " + name);
                    CollectCannedFromNode(child, newPath, sink);
                }
                else if (child.HasChildNodes)
                {
                    // Descend into wrapper elements that aren't folders.
                    CollectCannedFromNode(child, folderPath, sink);
                }
            }
        }

        // Called from OnMessageInputTextChanged. Shows/hides/filters the
        // canned-response autocomplete popup based on "/<filter>..." state.
        //
        // Trigger logic:
        //   - Input starts with "/": open + filter substring (case-insensitive).
        //   - Anything else: close (regular message being typed).
        private void UpdateCannedAutocomplete(string plainInput)
        {
            // Any composer text that does not begin with "/" closes the popup, including an empty
            // composer.
            if (!plainInput.StartsWith("/"))
            {
                CannedAutocompletePopup.IsOpen = false;
                return;
            }
            // Removes every leading slash and then surrounding spaces, so "//refund " filters by
            // "refund".
            string filter = plainInput.TrimStart('/').Trim();
            var canned = LoadCannedMessagesFromDisk();
            if (canned.Count == 0)
            {
                CannedAutocompletePopup.IsOpen = false;
                return;
            }
            // At most 12 entries are shown; a bare "/" shows the first 12. Because the filter is a
            // case-insensitive substring test over the whole collected string, it also matches
            // breadcrumb folder names.
            List<string> matches = string.IsNullOrEmpty(filter)
                ? canned.Take(12).ToList()
                : canned.Where(m => m.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).Take(12).ToList();
            if (matches.Count == 0)
            {
                CannedAutocompletePopup.IsOpen = false;
                return;
            }
            // Let ListView render default text — much simpler than a typed MVVM item class.
            CannedAutocompleteList.ItemsSource = matches.Select(m => m.Length > 90 ? m.Substring(0, 90) + "…" : m).ToList();
            // The first item is preselected, so Enter or Tab inserts it without any arrow-key
            // navigation.
            CannedAutocompleteList.SelectedIndex = 0;
            // The offsets are set only when the popup opens, so it stays in place while the filter
            // narrows.
            if (!CannedAutocompletePopup.IsOpen)
            {
                CannedAutocompletePopup.IsOpen = true;
                CannedAutocompletePopup.HorizontalOffset = 20;
                CannedAutocompletePopup.VerticalOffset = -300;
            }
            // Stored after ItemsSource is set so that index lookups in
            // InsertCannedFromAutocomplete line up with the items currently on screen.
            _cannedMatchesForInsert = matches;
        }

        /// <summary>
        /// An index outside the current matches, such as -1 when nothing is selected, does nothing.
        /// The inserted text is the collected string, so a message from a folder arrives with its
        /// "Folder / " breadcrumb prefix.
        /// </summary>
        private void InsertCannedFromAutocomplete(int index)
        {
            if (_cannedMatchesForInsert == null) return;
            if (index < 0 || index >= _cannedMatchesForInsert.Count) return;
            string full = _cannedMatchesForInsert[index] ?? "";
            // Replace the whole composer (which currently contains the filter text like "/cl")
            // with the canned message. The agent can then refine it before hitting Enter.
            try
            {
                // SetText replaces everything, which removes the "/filter" text the operator typed
                // to open the popup.
                MessageInputBox.Document.SetText(TextSetOptions.None, full);
                ITextRange r = MessageInputBox.Document.Selection;
                // Puts the caret at the end of the inserted text with an empty selection.
                r.SetRange(full.Length, full.Length);
            }
            catch { }
            CannedAutocompletePopup.IsOpen = false;
            MessageInputBox.Focus(FocusState.Programmatic);
        }

        private void CannedAutocompleteList_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (sender is ListView lv && _cannedMatchesForInsert != null)
            {
                // Looks the clicked display string up in Items. When two truncated display strings
                // are equal, IndexOf resolves to the first of them.
                int idx = lv.Items.IndexOf(e.ClickedItem);
                InsertCannedFromAutocomplete(idx);
            }
        }

        // Reads the plain-text content (Tag) of a Border bubble. System text lines
        // aren't Borders, so we only ever match real chat messages — the Tag is
        // set in AddMessageBubble.
        private static string GetBubbleText(Border? b) => b?.Tag as string ?? "";

        // Ctrl+F opens the in-panel find bar.
        private void FindAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            // Marking the accelerator handled keeps Ctrl+F from reaching other handlers.
            OpenFindBar();
            args.Handled = true;
        }

        /// <summary>
        /// SelectAll lets a new query overwrite the previous one. The refresh re-runs the search
        /// because bubbles may have arrived since the bar was last used.
        /// </summary>
        private void OpenFindBar()
        {
            FindBar.Visibility = Visibility.Visible;
            FindBox.Focus(FocusState.Programmatic);
            FindBox.SelectAll();
            RefreshFindMatches();
        }

        /// <summary>
        /// Highlights are cleared before the list is emptied, because ClearFindHighlights walks
        /// _findMatches to know which bubbles to reset.
        /// </summary>
        private void CloseFindBar()
        {
            FindBar.Visibility = Visibility.Collapsed;
            ClearFindHighlights();
            _findMatches.Clear();
            _findIndex = -1;
            FindCountText.Text = "";
            MessageInputBox.Focus(FocusState.Programmatic);
        }

        private void FindBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshFindMatches();
        }

        private void FindBox_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Escape closes the bar and returns focus to the composer.
            if (e.Key == global::Windows.System.VirtualKey.Escape)
            {
                CloseFindBar();
                e.Handled = true;
                return;
            }
            if (e.Key == global::Windows.System.VirtualKey.Enter || e.Key == global::Windows.System.VirtualKey.F3)
            {
                // Enter/F3 = next match; Shift = previous.
                bool shift = (InputKeyboardSource.GetKeyStateForCurrentThread(global::Windows.System.VirtualKey.Shift) &
                              global::Windows.UI.Core.CoreVirtualKeyStates.Down) == global::Windows.UI.Core.CoreVirtualKeyStates.Down;
                // With Shift held, Enter or F3 steps backwards; the step wraps in both directions.
                StepFindMatch(shift ? -1 : 1);
                e.Handled = true;
            }
        }

        private void FindPrev_Click(object sender, RoutedEventArgs e) => StepFindMatch(-1);
        private void FindNext_Click(object sender, RoutedEventArgs e) => StepFindMatch(1);
        private void FindClose_Click(object sender, RoutedEventArgs e) => CloseFindBar();

        /// <summary>
        /// Rebuilds the match list from scratch on every query change. The search runs over each
        /// bubble's Tag, which is "sender text", so typing a sender's name matches every bubble
        /// they sent.
        /// </summary>
        private void RefreshFindMatches()
        {
            // The old highlights must be removed while their bubbles are still in the list.
            ClearFindHighlights();
            _findMatches.Clear();
            _findIndex = -1;
            string q = (FindBox.Text ?? "").Trim();
            if (q.Length == 0)
            {
                FindCountText.Text = "";
                return;
            }
            // Only direct Border children are searched, so system lines (plain TextBlocks) never
            // match.
            foreach (UIElement child in MessagesPanel.Children)
            {
                if (child is Border b && GetBubbleText(b).IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)
                    _findMatches.Add(b);
            }
            if (_findMatches.Count > 0)
            {
                _findIndex = 0;
                HighlightCurrentMatch();
            }
            UpdateFindCount();
        }

        private void StepFindMatch(int delta)
        {
            if (_findMatches.Count == 0) { UpdateFindCount(); return; }
            // C#'s % keeps the sign of the dividend, so Count is added before the second modulo.
            // With 3 matches at index 0 and a delta of -1: (-1 % 3 + 3) % 3 = 2, the last match.
            _findIndex = ((_findIndex + delta) % _findMatches.Count + _findMatches.Count) % _findMatches.Count;
            HighlightCurrentMatch();
            UpdateFindCount();
        }

        // Highlights all matches faintly and the current match strongly, then scrolls
        // the messages list so the current match sits near the top of the viewport.
        private void HighlightCurrentMatch()
        {
            // Every match is repainted on each step, so the previous current match drops back to
            // the faint style.
            for (int i = 0; i < _findMatches.Count; i++)
            {
                var b = _findMatches[i];
                b.BorderBrush = new SolidColorBrush(i == _findIndex
                    ? ColorHelper.FromArgb(0xFF, 0xCA, 0x8A, 0x04)   // amber-600: current
                    : ColorHelper.FromArgb(0xFF, 0xFD, 0xE6, 0x8A)); // amber-200: other matches
                b.BorderThickness = new Microsoft.UI.Xaml.Thickness(i == _findIndex ? 2 : 1);
            }
            if (_findIndex >= 0 && _findIndex < _findMatches.Count)
            {
                var target = _findMatches[_findIndex];
                try
                {
                    // Translate the bubble's position relative to the messages panel so we can
                    // bring it near the top.
                    var t = target.TransformToVisual(MessagesPanel);
                    // Gets the bubble's top-left corner in MessagesPanel coordinates and scrolls
                    // to 60 px above it, clamped at 0. A bubble at y = 500 gives a vertical offset
                    // of 440.
                    var pos = t.TransformPoint(new global::Windows.Foundation.Point(0, 0));
                    MessagesScrollViewer.ChangeView(null, Math.Max(0, pos.Y - 60), null, disableAnimation: false);
                }
                catch { /* bubble not in layout yet — skip scroll */ }
            }
        }

        /// <summary>
        /// Resets the border of every bubble in the list to none, whatever border the bubble had
        /// before.
        /// </summary>
        private void ClearFindHighlights()
        {
            foreach (var b in _findMatches)
            {
                b.BorderBrush = null;
                b.BorderThickness = new Microsoft.UI.Xaml.Thickness(0);
            }
        }

        /// <summary>
        /// The count is shown one-based: index 1 of 3 matches reads "2 of 3". A non-empty query
        /// with no hits shows "0 of 0".
        /// </summary>
        private void UpdateFindCount()
        {
            if (_findMatches.Count == 0)
                FindCountText.Text = (FindBox.Text ?? "").Length == 0 ? "" : "0 of 0";
            else
                FindCountText.Text = (_findIndex + 1) + " of " + _findMatches.Count;
        }

        // ---- Draft persistence helpers ----
        // Path: %LOCALAPPDATA%\RalmeMex\drafts\<siteId>\<customerId>.txt
        // Site is part of the key so drafts from different sites never mix.
        private string? GetDraftFilePath()
        {
            // With no site id or no customer id there is no draft path, and saving, loading and
            // clearing drafts all do nothing.
            string site = AppState.SiteId?.ToString() ?? "";
            if (string.IsNullOrEmpty(site)) return null;
            if (string.IsNullOrEmpty(_customerId)) return null;
            try
            {
                string dir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "RalmeMex", "drafts", SafeFilename(site));
                // Called on every save, load and clear. CreateDirectory does nothing when the
                // folder already exists.
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, SafeFilename(_customerId) + ".txt");
            }
            catch { return null; }
        }

        /// <summary>
        /// Replaces each character that is invalid in a file name with '_' and keeps the length
        /// unchanged. On Windows "a/b:c" becomes "a_b_c".
        /// </summary>
        private static string SafeFilename(string s)
        {
            char[] bad = Path.GetInvalidFileNameChars();
            var sb = new System.Text.StringBuilder(s.Length);
            foreach (char c in s) sb.Append(Array.IndexOf(bad, c) >= 0 ? '_' : c);
            return sb.ToString();
        }

        /// <summary>
        /// Only plain text is stored, so bold, colour and similar formatting are not restored. A
        /// whitespace-only composer deletes the file instead, so clearing the composer also clears
        /// the saved draft.
        /// </summary>
        private void SaveDraftNow()
        {
            try
            {
                string? path = GetDraftFilePath();
                if (path == null) return;
                string plain = GetPlainInputText();
                if (string.IsNullOrWhiteSpace(plain))
                {
                    if (File.Exists(path))
                    {
                        try { File.Delete(path); } catch { }
                    }
                    return;
                }
                // Overwrites the whole file with the composer's current content on each debounced
                // pause.
                File.WriteAllText(path, plain);
            }
            catch { /* best effort */ }
        }

        /// <summary>
        /// Called once from Initialize, before TextChanged is hooked. A draft file that is missing
        /// or whitespace-only restores nothing and posts no system line.
        /// </summary>
        private void LoadDraftIfAny()
        {
            try
            {
                string? path = GetDraftFilePath();
                if (path == null || !File.Exists(path)) return;
                string text = File.ReadAllText(path);
                if (string.IsNullOrWhiteSpace(text)) return;
                MessageInputBox.Document.SetText(TextSetOptions.None, text);
                // Move the caret to the end so the operator can keep typing where they left off.
                try { MessageInputBox.Document.Selection.SetRange(text.Length, text.Length); }
                catch { }
                AddSystemMessage("Restored your unsaved draft for this visitor.");
            }
            catch { }
        }

        /// <summary>
        /// Called only after a successful send in FlushPendingSend, so a failed send keeps the
        /// draft file.
        /// </summary>
        private void ClearDraft()
        {
            try
            {
                string? path = GetDraftFilePath();
                if (path != null && File.Exists(path)) File.Delete(path);
            }
            catch { }
        }

        // Fires on the WCS client's reader thread; marshal to the UI thread
        // before touching any control.
        private void OnSessionEvent(string name, string type, object info1, object info2, object info3)
        {
            // Events that arrive before Initialize captures the dispatcher are discarded rather
            // than queued.
            if (_dispatcher == null) return;
            // The whole handler body runs later on the UI thread; the TryEnqueue result is not
            // checked.
            _dispatcher.TryEnqueue(() =>
            {
                try
                {
                    // Both NEW and ADDED render a bubble. Whisper messages never reach this
                    // panel's transcript.
                    if (name == "MESSAGE" && (type == "NEW" || type == "ADDED")
                        && info1 is ChatMessage msg && !msg.Whisper)
                    {
                        OnMessageReceived(msg);
                    }
                    else if (name == "USER" && type == "TYPING")
                    {
                        // Show the typing bubble for anyone but the operator themselves.
                        if (info1 is ChatUser u && _viewModel?.AgentName != null
                            && !string.Equals(u.DisplayName, _viewModel.AgentName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Shown only when AgentName is known and differs case-insensitively
                            // from the typer's name; without an AgentName no session typing
                            // indicator appears at all.
                            TypingIndicator.Text = u.DisplayName + " is typing...";
                            TypingIndicator.Visibility = Visibility.Visible;
                            _typingTimer?.Stop();
                            _typingTimer?.Start();
                        }
                    }
                    else if (name == "CONNECTION")
                    {
                        // CONNECTED and OK are both treated as "ready" and both try the greeting,
                        // which _greetingSent limits to one attempt per panel.
                        switch (type)
                        {
                            case "CONNECTING": AddSystemMessage("Joining chat session..."); break;
                            case "CONNECTED":
                            case "OK": AddSystemMessage("✓ Chat session ready"); SendGreetingIfConfigured(); break;
                            case "DISCONNECT": AddSystemMessage("Chat session disconnected"); break;
                            case "ERROR":
                                // An ERROR whose detail in info1 is not a non-empty string posts
                                // just the bare warning line.
                                string? err = info1 as string;
                                AddSystemMessage("⚠ Chat session error"
                                    + (string.IsNullOrEmpty(err) ? "" : ": " + err));
                                break;
                            // Any unrecognised connection type is shown as its raw name.
                            default: AddSystemMessage("Chat session: " + type); break;
                        }
                    }
                }
                catch { /* never let an exception escape the dispatcher callback */ }
            });
        }

        // ---- AI handoff banner ----

        // The place name for this chat session is the customer ID.
        private string _placeName => _customerId;

        /// <summary>
        /// Four outcomes. A null result leaves the banner as it is. No summary and no AI activity
        /// hides it. A summary is shown when one exists, otherwise a generic "AI is handling" text.
        /// The Take Over button follows AiActive. Any exception hides the banner.
        /// </summary>
        private async Task RefreshAiHandoffBannerAsync()
        {
            // The place name is simply the customer id, so a panel without an id makes no request.
            if (_viewModel?.Client == null || string.IsNullOrWhiteSpace(_placeName)) return;
            try
            {
                var info = await _viewModel.Client.GetAiHandoffInfoAsync(_placeName);
                if (info == null) return;

                // A summary counts only when the record exists and the text is non-blank.
                bool hasSummary = info.Exists && !string.IsNullOrWhiteSpace(info.Summary);
                bool aiActive = info.AiActive;

                if (!hasSummary && !aiActive)
                {
                    AiSummaryBanner.Visibility = Visibility.Collapsed;
                    return;
                }

                AiSummaryBanner.Visibility = Visibility.Visible;

                // Show the reason pill only when we actually got a reason string.
                if (!string.IsNullOrWhiteSpace(info.Reason))
                {
                    // Underscores become spaces for display, so "a_b" reads "a b".
                    AiReasonText.Text = info.Reason.Replace('_', ' ');
                    AiReasonPill.Visibility = Visibility.Visible;
                }
                else AiReasonPill.Visibility = Visibility.Collapsed;

                AiSummaryText.Text = hasSummary ? info.Summary
                    : "AI is currently handling this chat. Click \"Take Over from AI\" to respond personally.";
                TakeOverButton.Visibility = aiActive ? Visibility.Visible : Visibility.Collapsed;
            }
            catch
            {
                AiSummaryBanner.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The button is disabled for the duration of the request. It is re-enabled only on failure
        /// or an exception; on success it is hidden and stays disabled.
        /// </summary>
        private async void TakeOverButton_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel?.Client == null || string.IsNullOrWhiteSpace(_placeName)) return;
            if (sender is Button b) b.IsEnabled = false;
            try
            {
                bool ok = await _viewModel.Client.TakeOverAiSessionAsync(_placeName);
                if (ok)
                {
                    TakeOverButton.Visibility = Visibility.Collapsed;
                    AiSummaryText.Text = "You have taken over this chat from AI.";
                    AddSystemMessage("You took over this chat from AI.");
                }
                else if (sender is Button b2) b2.IsEnabled = true;
            }
            catch
            {
                if (sender is Button b3) b3.IsEnabled = true;
            }
        }

        /// <summary>
        /// The operator is recognised by an exact, case-sensitive match of the sender's display
        /// name against AgentName. Sending adds no bubble of its own, so the operator's lines
        /// appear only through this path, aligned right.
        /// </summary>
        private void OnMessageReceived(ChatMessage msg)
        {
            string sender = msg.Sender?.DisplayName ?? "Unknown";
            bool isOperator = sender == _viewModel?.AgentName;
            bool isAi = string.Equals(msg.Type, "AI_AGENT", StringComparison.OrdinalIgnoreCase);
            // A message with no sender is shown as "Unknown" and treated as received.
            AddMessageBubble(sender, msg.Text ?? "", !isOperator, isAi);

            if (!isOperator || isAi)
            {
                TypingIndicator.Visibility = Visibility.Collapsed;
                _typingTimer?.Stop();
            }

            // Visitor and AI messages raise the unread count, play the sound and flash the taskbar
            // only while this tab is inactive; the operator's own lines never do.
            if ((!isOperator || isAi) && !IsActiveTab)
            {
                UnreadCount++;
                // Per-chat mute suppresses the message sound.
                if (!_isMuted)
                {
                    // Errors from the sound helper are ignored so that a failing sound does not
                    // stop the flash.
                    try { SoundHelper.Play(SoundType.Message); } catch { }
                }
                TryFlashTaskbar();
            }
        }

        // ---- Ctrl+V image paste handling ----
        // Returns true when the clipboard contained a bitmap and an async upload was kicked off.
        // Returns false otherwise so the caller can let default text-paste behaviour run.
        private bool TryHandleClipboardImagePaste()
        {
            // Returns true as soon as the clipboard offers a bitmap, before the upload even
            // starts. Ctrl+V is then marked handled and no text paste happens, even if the upload
            // fails later.
            try
            {
                var view = global::Windows.ApplicationModel.DataTransfer.Clipboard.GetContent();
                if (view == null) return false;
                if (!view.Contains(global::Windows.ApplicationModel.DataTransfer.StandardDataFormats.Bitmap))
                    return false;
                // Fire-and-forget; any failure surfaces as a system bubble in the chat.
                _ = HandleClipboardImagePasteAsync(view);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Reads the clipboard bitmap stream fully into memory, writes it to a timestamped file,
        /// rejects files over 20 MB and hands the path to the session client. Every outcome is
        /// reported as a system line.
        /// </summary>
        private async Task HandleClipboardImagePasteAsync(global::Windows.ApplicationModel.DataTransfer.DataPackageView view)
        {
            try
            {
                if (_viewModel?.Client == null)
                {
                    AddSystemMessage("Not connected — can't send the pasted image.");
                    return;
                }
                AddSystemMessage("⌛ Processing pasted image…");
                var bitmapRef = await view.GetBitmapAsync();
                using var stream = await bitmapRef.OpenReadAsync();

                // Persist to LocalApplicationData so the file can be handed to the send path.
                string tmpDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "RalmeMex", "paste-upload");
                Directory.CreateDirectory(tmpDir);
                // The timestamp has millisecond resolution, so quick successive pastes get
                // distinct file names.
                string timestamp = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff");
                string tmpPath = Path.Combine(tmpDir, $"screenshot-{timestamp}.png");

                using (var fs = new FileStream(tmpPath, FileMode.Create, FileAccess.Write))
                {
                    // The buffer is sized from the stream's reported Size and filled by a single
                    // LoadAsync.
                    var bytes = new byte[stream.Size];
                    using (var reader = new global::Windows.Storage.Streams.DataReader(stream))
                    {
                        await reader.LoadAsync((uint)stream.Size);
                        reader.ReadBytes(bytes);
                    }
                    await fs.WriteAsync(bytes, 0, bytes.Length);
                }

                // The size is checked after writing, and an oversized file is deleted. A file that
                // is sent stays on disk in the paste-upload folder.
                long size = new FileInfo(tmpPath).Length;
                // 20 * 1024 * 1024 = 20,971,520 bytes, the same cap that FileUploadButton_Click
                // applies.
                if (size > 20 * 1024 * 1024)
                {
                    AddSystemMessage("Pasted image is larger than 20 MB — not sent.");
                    try { File.Delete(tmpPath); } catch { }
                    return;
                }

                // Integer division rounds down: a 1,500,000-byte image is reported as 1464 KB.
                AddSystemMessage($"Sending screenshot ({size / 1024} KB)…");
                try
                {
                    // The call is synchronous inside this async method, and its failure is
                    // reported separately from failures that happen while preparing the file.
                    _sessionClient.OperatorSendFile(tmpPath);
                }
                catch (Exception ex)
                {
                    AddSystemMessage("Send failed: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                AddSystemMessage("Paste upload failed: " + ex.Message);
            }
        }

        // Walk a plain-text blob and turn http(s) URLs (up to the next whitespace,
        // angle bracket or quote) into Hyperlink runs.
        private static readonly System.Text.RegularExpressions.Regex _urlRegex =
            new(@"https?://[^\s<>""]+",
                System.Text.RegularExpressions.RegexOptions.Compiled);

        private static void PopulateBubbleInlines(TextBlock target, string text)
        {
            target.Inlines.Clear();
            // Any previous inlines are cleared first, so an empty text leaves the TextBlock blank.
            if (string.IsNullOrEmpty(text)) return;

            int cursor = 0;
            foreach (System.Text.RegularExpressions.Match m in _urlRegex.Matches(text))
            {
                if (m.Index > cursor)
                    target.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run { Text = text.Substring(cursor, m.Index - cursor) });
                var link = new Microsoft.UI.Xaml.Documents.Hyperlink();
                link.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run { Text = m.Value });
                try { link.NavigateUri = new Uri(m.Value); } catch { }
                target.Inlines.Add(link);
                cursor = m.Index + m.Length;
            }
            if (cursor < text.Length)
                target.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run { Text = text.Substring(cursor) });
        }

        // ---- Greeting message ----

        // Sent once the chat session reports CONNECTION/CONNECTED.
        // GreetingMessage setting supports %%OPERATOR%% and %%USER%% placeholders;
        // those are replaced with the agent and visitor display names.
        private void SendGreetingIfConfigured()
        {
            // The flag is set before any check. A greeting skipped for an empty setting, an invite
            // status or a missing connection is therefore never retried on a later CONNECTED.
            if (_greetingSent) return;
            _greetingSent = true;

            try
            {
                var settings = AppState.Settings;
                // A missing settings object or key, or a null value, all give an empty greeting,
                // which sends nothing.
                string raw = settings != null && settings.TryGetValue("GreetingMessage", out string? g)
                    ? (g ?? "") : "";
                raw = raw.Trim();
                if (raw.Length == 0) return;
                // SkipGreetingForInvite: when the chat originated from an operator
                // invite (INVITE/SERVERINVITE/GOSERVICE), the greeting is skipped.
                if (settings != null
                    && settings.TryGetValue("SkipGreetingForInvite", out string? skipVal)
                    && skipVal == "1")
                {
                    // The invite check uses the customer's status at connect time. An unknown
                    // customer has status "" and is greeted normally.
                    var c = _viewModel?.Client?.FindCustomer(_customerId);
                    var status = c?.Status ?? "";
                    if (status == "INVITE" ||
                        status == "SERVERINVITE" ||
                        status == "GOSERVICE")
                    {
                        return;
                    }
                }
                // Checked after the flag is set, so a session that is not yet connected simply
                // loses the greeting.
                if (_sessionClient == null || !_sessionClient.IsConnected()) return;

                string opName = _viewModel?.AgentName ?? "";
                // Names beginning with "Guest" (any case) count as anonymous. "Hello %%USER%%" for
                // "Guest123" becomes "Hello ".
                string userName = string.IsNullOrEmpty(_customerName) || _customerName.StartsWith("Guest", StringComparison.OrdinalIgnoreCase)
                    ? "" : _customerName;
                // %%OPERATOR%% is replaced once and shared by both bodies; %%USER%% is then
                // substituted separately into each, escaped only for the HTML copy.
                string text = System.Text.RegularExpressions.Regex.Replace(raw,
                    "%%OPERATOR%%", opName, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                string html = System.Text.RegularExpressions.Regex.Replace(text,
                    "%%USER%%", HtmlEscape(userName), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text,
                    "%%USER%%", userName, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // The greeting goes out as the plain body and, with the visitor name escaped, as the HTML body.
                _sessionClient.SendMessage(text, html);
            }
            catch { }
        }

        private static string ShortenActivityUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return url;
            try
            {
                if (Uri.TryCreate(url, UriKind.Absolute, out var u))
                {
                    string display = string.IsNullOrWhiteSpace(u.PathAndQuery) ? "/" : u.PathAndQuery;
                    string final = u.Host + display;
                    return final.Length > 80 ? final.Substring(0, 77) + "…" : final;
                }
            }
            catch { }
            return url.Length > 80 ? url.Substring(0, 77) + "…" : url;
        }

        /// <summary>
        /// The mute state belongs to this panel instance only, is not persisted, and starts unmuted
        /// in every new panel.
        /// </summary>
        private void MuteChatButton_Click(object sender, RoutedEventArgs e)
        {
            _isMuted = !_isMuted;
            MuteChatIcon.Glyph = _isMuted ? "\uE74F" : "\uE767";
            ToolTipService.SetToolTip(MuteChatButton, _isMuted
                ? "Sound muted for this chat — click to unmute"
                : "Mute sound for this chat");
        }

        // Taskbar-flash the app window when a new visitor message arrives and
        // the window isn't the foreground window. Stops automatically when
        // the user brings the window to the front (FLASHW_TIMERNOFG).
        private static void TryFlashTaskbar()
        {
            try
            {
                // Static because it touches only the app's main window, never this panel. Without
                // a window or a handle it does nothing.
                var window = App.MainAppWindow;
                if (window == null) return;
                IntPtr hwnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
                if (hwnd == IntPtr.Zero) return;
                // Skip when we're already in front — no need to flash for what
                // the user is already looking at.
                if (hwnd == NativeMethods.GetForegroundWindow()) return;

                var info = new NativeMethods.FLASHWINFO
                {
                    cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf<NativeMethods.FLASHWINFO>(),
                    hwnd = hwnd,
                    dwFlags = NativeMethods.FLASHW_ALL | NativeMethods.FLASHW_TIMERNOFG,
                    uCount = 3,
                    dwTimeout = 0,
                };
                NativeMethods.FlashWindowEx(ref info);
            }
            catch { /* ignore — flash is purely cosmetic */ }
        }

        /// <summary>
        /// P/Invoke declarations for two user32 functions. FLASHWINFO's fields must stay in the
        /// Win32 order, and C# structs default to sequential layout, which is what the marshaller
        /// relies on.
        /// </summary>
        private static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("user32.dll")]
            public static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

            [System.Runtime.InteropServices.DllImport("user32.dll")]
            public static extern IntPtr GetForegroundWindow();

            /// <summary>
            /// cbSize must hold Marshal.SizeOf of this struct, as set in TryFlashTaskbar.
            /// </summary>
            public struct FLASHWINFO
            {
                public uint cbSize;
                public IntPtr hwnd;
                public uint dwFlags;
                public uint uCount;
                public uint dwTimeout;
            }

            public const uint FLASHW_STOP      = 0x00000000;
            public const uint FLASHW_CAPTION   = 0x00000001;
            public const uint FLASHW_TRAY      = 0x00000002;
            public const uint FLASHW_ALL       = FLASHW_CAPTION | FLASHW_TRAY;
            /// <summary>
            /// 0x0C combines FLASHW_TIMER (0x04) with the "until foreground" flag (0x08).
            /// </summary>
            public const uint FLASHW_TIMERNOFG = 0x0000000C;
        }

        /// <summary>
        /// Receives the view model's feed for every chat, so each customer-bound branch first
        /// checks the customer id. The CUSTOMERSESSION and SESSIONMESSAGE branches follow a START,
        /// NEW*, END batching protocol.
        /// </summary>
        private void OnChatEvent(string type, string subtype, object? data1, object? data2)
        {
            if (type == "CUSTOMER" && subtype == "UPDATED")
            {
                if (data1 is ChatCustomer c && c.UserId == _customerId)
                {
                    // Known status codes map to friendly labels; any other status is shown raw.
                    CustomerStatusText.Text = c.Status switch
                    {
                        "SERVICE" => "Chatting",
                        "WAIT" => "Waiting",
                        "VISIT" => "Browsing",
                        _ => c.Status
                    };

                    // Post a small "→ visitor opened X" system bubble whenever the
                    // visitor's URL changes from the last one we saw.
                    string newUrl = c.Url ?? "";
                    // The comparison ignores case, so "/Cart" and "/cart" post nothing. An empty
                    // new URL posts nothing but still replaces _lastSeenUrl, so the next real URL
                    // is always reported.
                    if (!string.IsNullOrEmpty(newUrl) && _lastSeenUrl != null &&
                        !string.Equals(newUrl, _lastSeenUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        AddSystemMessage("→ Visitor opened " + ShortenActivityUrl(newUrl));
                    }
                    _lastSeenUrl = newUrl;

                    // The support panel is refreshed on every update for this visitor, whether or
                    // not the URL changed.
                    SupportPanel.UpdateCustomerInfo(c, null);
                }
            }
            else if (type == "USER" && subtype == "TYPING")
            {
                // Each typing event restarts the four-second hide timer, so the indicator stays up
                // while the events keep coming.
                if (data1 is ChatUser u)
                {
                    TypingIndicator.Text = u.DisplayName + " is typing...";
                    TypingIndicator.Visibility = Visibility.Visible;
                    _typingTimer?.Stop();
                    _typingTimer?.Start();
                }
            }
            else if (type == "CUSTOMER" && subtype == "REMOVED")
            {
                // Disables both the composer and Send when this visitor leaves; nothing in this
                // control enables them again.
                if (data1 is ChatCustomer c && c.UserId == _customerId)
                {
                    AddSystemMessage("Customer has disconnected");
                    CustomerStatusText.Text = "Disconnected";
                    MessageInputBox.IsEnabled = false;
                    SendButton.IsEnabled = false;
                }
            }
            else if (type == "CUSTOMERSESSION")
            {
                // The support panel's Load sessions: this visitor's sessions fill its Sessions and
                // Transcripts pages (another chat's request brings none of them).
                if (subtype == "START")
                    _customerSessions.Clear();
                else if (subtype == "NEW" && data1 is SupportSession session && string.Equals(session.CustomerId, _customerId, StringComparison.OrdinalIgnoreCase))
                    _customerSessions.Add(session);
                else if (subtype == "END" && _customerSessions.Count > 0)
                {
                    // The rows are built once and feed both the Sessions and the Transcripts pages
                    // from the same StartTime and Duration values.
                    var rows = _customerSessions.Select(x => new RalmeMex.Views.Windows.SessionDisplayItem(x)).ToList();
                    // Resolves the agent's display name through the view model's client, falling
                    // back to the raw agent id and then to "".
                    string Agent(SupportSession x) => _viewModel?.Client?.FindUser(x.AgentUserId)?.DisplayName ?? x.AgentUserId ?? "";
                    // Location prefers the country name, then the IP address, then "".
                    SupportPanel.SetCustomerSessions(rows.Select(r => new CustomerSessionItem
                    {
                        Date = r.StartTime, Duration = r.Duration, Agent = Agent(r.Session),
                        Location = r.Session.IPData?.CountryName ?? r.Session.IPAddress ?? "", SessionId = r.Session.SessionId.ToString(),
                    }));
                    SupportPanel.SetTranscripts(rows.Select(r => new TranscriptSummary
                    {
                        Date = r.StartTime, Duration = r.Duration, Agent = Agent(r.Session), SessionId = r.Session.SessionId.ToString(),
                    }));
                }
            }
            else if (type == "SESSIONMESSAGE" && _transcriptRequested)
            {
                // The transcript picked on the support panel's Transcripts page.
                if (subtype == "START")
                    _transcriptMessages.Clear();
                else if (subtype == "NEW" && data1 is ChatMessage line)
                    _transcriptMessages.Add(line);
                else if (subtype == "END")
                {
                    // The flag is cleared at END, so later SESSIONMESSAGE batches are ignored
                    // until another transcript is picked.
                    _transcriptRequested = false;
                    // Times are formatted as 24-hour "HH:mm" from each line's ClientTime.
                    SupportPanel.ShowTranscriptMessages(_transcriptMessages.Select(m => new TranscriptMessageItem
                    {
                        Time = m.ClientTime.ToString("HH:mm"), Sender = m.Sender?.DisplayName ?? "", Text = m.Text ?? "",
                    }).ToList());
                }
            }
            else if (type == "AI" && subtype == "MESSAGE")
            {
                // Flash a pill telling the operator the AI is answering in this chat.
                ShowAiActivityPill("AI is answering…", 2200);
            }
            else if (type == "AI" && subtype == "HANDOFF")
            {
                // The banner is refreshed on every handoff event, even one that carries no state
                // string.
                _ = RefreshAiHandoffBannerAsync();
                if (data1 is string state && !string.IsNullOrEmpty(state))
                {
                    // The state is matched case-insensitively; an unknown state is shown verbatim
                    // after "AI handoff: ".
                    string pillText = state.ToUpperInvariant() switch
                    {
                        "QUEUED"    => "AI is handing off to a human…",
                        "CONNECTED" => "A human agent joined the chat.",
                        "FAILED"    => "Handoff failed — no agent available.",
                        _           => "AI handoff: " + state,
                    };
                    // The handoff pill stays for 3.5 s, longer than the 2.2 s used for plain AI
                    // message activity.
                    ShowAiActivityPill(pillText, 3500);
                }
            }
        }

        // Repaint the activity pill with the given text and auto-hide it after ms.
        // Re-firing before the timer elapses restarts the timer so the pill
        // stays visible during an active exchange instead of flickering on and off.
        private void ShowAiActivityPill(string text, int ms)
        {
            // Each call sets the text and restarts the timer with its own duration. An AI message
            // at t = 0 (2200 ms) followed by a handoff at t = 1 s (3500 ms) hides the pill at t =
            // 4.5 s.
            try
            {
                AiActivityText.Text = text;
                AiActivityPill.Visibility = Visibility.Visible;
                // Created once on first use; the Tick handler stops the timer and collapses the
                // pill.
                if (_aiPillTimer == null)
                {
                    _aiPillTimer = new DispatcherTimer();
                    _aiPillTimer.Tick += (s, e) =>
                    {
                        _aiPillTimer.Stop();
                        AiActivityPill.Visibility = Visibility.Collapsed;
                    };
                }
                _aiPillTimer.Stop();
                _aiPillTimer.Interval = TimeSpan.FromMilliseconds(ms);
                _aiPillTimer.Start();
            }
            catch { }
        }

        // ---- Transfer / Invite flyouts ----
        //
        //   * TRANSFER — hands this session over to the target agent.
        //   * INVITE   — adds the target agent to the session as a second operator.
        //
        // Built per-open from the live department roster so online/offline state
        // and department membership are always current.
        //
        // Structure:
        //   Transfer to Agent  >  [dept heading]  [agent]  [agent(offline)]
        //   Invite Agent to Chat  >  [dept heading]  [agent]  [agent(offline)]
        //
        // Online = Status is something other than OFFLINE / APPEAROFFLINE. Offline
        // agents are disabled in both flyouts.
        private void BuildTransferFlyout()
        {
            // The two sub-menus persist, but their items are cleared and rebuilt on each Opening
            // from _viewModel.Departments.
            var flyout = new MenuFlyout();

            var transferHeader = new MenuFlyoutSubItem { Text = "Transfer to Agent" };
            transferHeader.Icon = new FontIcon { Glyph = "\uE72A" };

            var inviteHeader = new MenuFlyoutSubItem { Text = "Invite Agent to Chat" };
            inviteHeader.Icon = new FontIcon { Glyph = "\uE710" };

            // Rebuilding here means the roster and online states are read at the moment the
            // operator opens the menu.
            flyout.Opening += (s, e) =>
            {
                transferHeader.Items.Clear();
                inviteHeader.Items.Clear();

                var departments = _viewModel?.Departments;
                if (departments == null || departments.Count == 0)
                {
                    transferHeader.Items.Add(new MenuFlyoutItem { Text = "No agents available", IsEnabled = false });
                    inviteHeader.Items.Add(new MenuFlyoutItem { Text = "No agents available", IsEnabled = false });
                    return;
                }

                int totalAgents = 0;
                int onlineCount = 0;
                // A separator and a disabled heading come before every department, the first
                // included, but only when there is more than one department.
                bool showDeptHeading = departments.Count > 1; // only label sections when there's more than one

                foreach (var dept in departments)
                {
                    // Only Agent-type children are listed. A department without agents is skipped
                    // entirely, heading included.
                    var agents = dept.Children
                        .Where(c => c.Type == AgentNodeType.Agent)
                        .ToList();
                    if (agents.Count == 0) continue;

                    if (showDeptHeading)
                    {
                        transferHeader.Items.Add(new MenuFlyoutSeparator());
                        transferHeader.Items.Add(BuildDeptHeading(dept.Name));

                        inviteHeader.Items.Add(new MenuFlyoutSeparator());
                        inviteHeader.Items.Add(BuildDeptHeading(dept.Name));
                    }

                    foreach (var agent in agents)
                    {
                        totalAgents++;
                        // A null or empty status counts as offline, and any other value besides
                        // OFFLINE or APPEAROFFLINE counts as online, so "AWAY" is online.
                        string statusUpper = (agent.Status ?? "").ToUpperInvariant();
                        bool isOnline = statusUpper != "OFFLINE"
                                     && statusUpper != "APPEAROFFLINE"
                                     && !string.IsNullOrEmpty(statusUpper);
                        if (isOnline) onlineCount++;

                        // ---- Transfer item ----
                        var tItem = new MenuFlyoutItem { Text = agent.Name };
                        if (!isOnline)
                        {
                            tItem.Text += " (offline)";
                            tItem.IsEnabled = false;
                        }
                        // These per-iteration copies are what the click lambda captures.
                        string agentIdForTransfer = agent.Id;
                        string agentNameForTransfer = agent.Name;
                        tItem.Click += (sender, args) =>
                        {
                            // The request is fired without checking a result, and the
                            // "Transferring" line is posted regardless of its outcome.
                            _viewModel.Client?.TransferToSession(_customerId, agentIdForTransfer);
                            AddSystemMessage("Transferring to " + agentNameForTransfer + "…");
                        };
                        transferHeader.Items.Add(tItem);

                        // ---- Invite item ----
                        var iItem = new MenuFlyoutItem { Text = agent.Name };
                        if (!isOnline)
                        {
                            iItem.Text += " (offline)";
                            iItem.IsEnabled = false;
                        }
                        string agentIdForInvite = agent.Id;
                        string agentNameForInvite = agent.Name;
                        iItem.Click += (sender, args) =>
                        {
                            _viewModel.Client?.InviteToSession(_customerId, agentIdForInvite);
                            AddSystemMessage("Inviting " + agentNameForInvite + " to join…");
                        };
                        inviteHeader.Items.Add(iItem);
                    }
                }

                // Reached when departments exist but none contains an agent.
                if (totalAgents == 0)
                {
                    transferHeader.Items.Add(new MenuFlyoutItem { Text = "No agents available", IsEnabled = false });
                    inviteHeader.Items.Add(new MenuFlyoutItem { Text = "No agents available", IsEnabled = false });
                }
                else if (onlineCount == 0)
                {
                    // Top-level hint when nobody is online — saves the operator
                    // from scrolling through every greyed-out row to find that out.
                    transferHeader.Items.Insert(0, BuildDeptHeading($"{totalAgents} agents · all offline"));
                    transferHeader.Items.Insert(1, new MenuFlyoutSeparator());
                }
            };

            flyout.Items.Add(transferHeader);
            flyout.Items.Add(inviteHeader);
            TransferButton.Flyout = flyout;
        }

        /// <summary>
        /// Headings are disabled menu items, so clicking them does nothing.
        /// </summary>
        private static MenuFlyoutItem BuildDeptHeading(string text)
        {
            var heading = new MenuFlyoutItem { Text = text };
            heading.IsEnabled = false; // header only, not a real action
            heading.FontWeight = Microsoft.UI.Text.FontWeights.SemiBold;
            return heading;
        }

        // ---- Message right-click menu: Quote reply / Copy / Analyze sentiment ----

        // Ask the AI for a 1-3 word sentiment label for this message and post it
        // as a small system line in the transcript. Reuses the translation endpoint.
        private async Task AnalyzeSentimentAsync(string text)
        {
            // Sends a classification prompt through the translation call. A blank result counts as
            // failure, and exceptions are posted as system lines.
            if (string.IsNullOrWhiteSpace(text)) return;
            if (_viewModel?.Client == null)
            {
                AddSystemMessage("Not connected — can't reach the AI service.");
                return;
            }
            AddSystemMessage("✨ Analyzing sentiment…");
            try
            {
                // The translation endpoint takes a single prompt, so the
                // "just the label" instruction is carried in the prompt itself.
                string prompt = "Classify the emotional tone of the following customer message in 1-3 words " +
                                "(e.g., \"frustrated\", \"happy\", \"confused and anxious\"). " +
                                "Respond with ONLY the classification, nothing else. Message: " + text;
                // TranslateTextAsync's signature is (text, targetLanguage); the
                // "target" carries an extra output instruction.
                var result = await _viewModel.Client.TranslateTextAsync(prompt, "(keep the classification in English, 1-3 words only)");
                if (string.IsNullOrWhiteSpace(result))
                {
                    AddSystemMessage("Sentiment analysis failed. Check that the managed OpenAI key is configured.");
                    return;
                }
                // Spaces, periods and double quotes are trimmed from both ends: "\"Frustrated.\""
                // becomes "Frustrated".
                AddSystemMessage("Sentiment: " + result.Trim(' ', '.', '"'));
            }
            catch (Exception ex)
            {
                AddSystemMessage("Sentiment error: " + ex.Message);
            }
        }

        // Prefix each non-empty line of the message with "> ", add a blank line,
        // then keep whatever the operator had already typed below the quote.
        private void QuoteMessageIntoCompose(string text)
        {
            // Carriage returns are removed before splitting on LF, each line is trimmed and blank
            // lines are dropped. "Hi\r\n\r\nthere" becomes "> Hi", "> there" and a blank line,
            // followed by the composer's existing text.
            if (string.IsNullOrWhiteSpace(text)) return;

            string existing = GetPlainInputText();
            var sb = new System.Text.StringBuilder();
            foreach (string line in text.Replace("\r", "").Split('\n'))
            {
                string trimmed = line.Trim();
                if (trimmed.Length == 0) continue;
                sb.Append("> ").AppendLine(trimmed);
            }
            sb.AppendLine();
            if (!string.IsNullOrEmpty(existing)) sb.Append(existing);

            try
            {
                MessageInputBox.Document.SetText(TextSetOptions.None, sb.ToString());
                // The caret goes to sb.Length, the end of the combined text, which places it after
                // any existing text rather than right after the quote.
                int caret = sb.Length;
                MessageInputBox.Document.Selection.SetRange(caret, caret);
            }
            catch { }
            MessageInputBox.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// Builds a bubble whose Tag ("sender text") is what find and transcript export read. It
        /// styles AI before received before sent, attaches a context menu, and either follows the
        /// bottom or counts an unread when the user has scrolled up.
        /// </summary>
        private void AddMessageBubble(string sender, string text, bool isReceived, bool isAi = false)
        {
            // CornerRadius runs top-left, top-right, bottom-right, bottom-left, so the sharper 4
            // px corner sits bottom-left on received bubbles and bottom-right on sent ones.
            var bubbleBorder = new Border
            {
                CornerRadius = isReceived
                    ? new CornerRadius(12, 12, 12, 4)
                    : new CornerRadius(12, 12, 4, 12),
                Padding = new Microsoft.UI.Xaml.Thickness(12, 8, 12, 8),
                MaxWidth = 400,
                HorizontalAlignment = isReceived
                    ? Microsoft.UI.Xaml.HorizontalAlignment.Left
                    : Microsoft.UI.Xaml.HorizontalAlignment.Right,
                Margin = isReceived
                    ? new Microsoft.UI.Xaml.Thickness(8, 4, 60, 4)
                    : new Microsoft.UI.Xaml.Thickness(60, 4, 8, 4),
                // Plain-text mirror of the bubble (sender + text) used by find
                // and Save Transcript.
                Tag = sender + " " + text
            };

            if (isAi)
            {
                // Distinct AI colour — a light blue tint with a blue left border
                // so operators can tell at a glance which messages the AI sent.
                bubbleBorder.Background = new SolidColorBrush(ColorHelper.FromArgb(255, 239, 246, 255)); // blue-50
                bubbleBorder.BorderBrush = new SolidColorBrush(ColorHelper.FromArgb(255, 37, 99, 235));   // blue-600
                bubbleBorder.BorderThickness = new Microsoft.UI.Xaml.Thickness(2, 0, 0, 0);
            }
            else if (isReceived)
            {
                // Theme brushes come from application resources, with fixed colours as fallbacks
                // when a key is missing or is not a Brush.
                bubbleBorder.Background = TryGetBrush("ChatBubbleReceiverBrush")
                    ?? new SolidColorBrush(Colors.LightGray);
            }
            else
            {
                bubbleBorder.Background = TryGetBrush("ChatBubbleSenderBrush")
                    ?? new SolidColorBrush(Colors.DodgerBlue);
            }

            var stack = new StackPanel { Spacing = 2 };

            // AI bubbles get a chip and name row, received bubbles get a name line, and the
            // operator's own bubbles carry no sender header.
            if (isAi)
            {
                // Sender row: "AI" chip + the agent's display name.
                var senderRow = new StackPanel { Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal, Spacing = 6 };
                // Tiny "AI" chip in the accent colour.
                var chip = new Border
                {
                    Background = new SolidColorBrush(ColorHelper.FromArgb(255, 37, 99, 235)),
                    CornerRadius = new CornerRadius(999),
                    Padding = new Microsoft.UI.Xaml.Thickness(6, 0, 6, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = "AI",
                        Foreground = new SolidColorBrush(Colors.White),
                        FontSize = 9,
                        FontWeight = FontWeights.Bold
                    }
                };
                senderRow.Children.Add(chip);
                senderRow.Children.Add(new TextBlock
                {
                    Text = sender,
                    FontSize = 11,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(ColorHelper.FromArgb(255, 30, 64, 175)), // blue-800
                    Opacity = 0.9,
                    VerticalAlignment = VerticalAlignment.Center
                });
                stack.Children.Add(senderRow);
            }
            else if (isReceived)
            {
                stack.Children.Add(new TextBlock
                {
                    Text = sender,
                    FontSize = 11,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = TryGetBrush("ChatBubbleReceiverForegroundBrush")
                        ?? new SolidColorBrush(Colors.Black),
                    Opacity = 0.7
                });
            }

            var messageText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Foreground = isAi
                    ? new SolidColorBrush(ColorHelper.FromArgb(255, 15, 23, 42)) // slate-900 for AI legibility
                    : (TryGetBrush(isReceived ? "ChatBubbleReceiverForegroundBrush" : "ChatBubbleSenderForegroundBrush")
                        ?? new SolidColorBrush(isReceived ? Colors.Black : Colors.White))
            };
            // Any http(s) URL in the text becomes a clickable link.
            PopulateBubbleInlines(messageText, text ?? "");
            stack.Children.Add(messageText);

            // The time shown is the local clock when the bubble is added, not a time carried by
            // the message.
            var timestamp = new TextBlock
            {
                Text = DateTime.Now.ToString("h:mm tt"),
                FontSize = 10,
                Opacity = 0.5,
                HorizontalAlignment = isReceived
                    ? Microsoft.UI.Xaml.HorizontalAlignment.Left
                    : Microsoft.UI.Xaml.HorizontalAlignment.Right,
                Foreground = TryGetBrush(isReceived ? "ChatBubbleReceiverForegroundBrush" : "ChatBubbleSenderForegroundBrush")
                    ?? new SolidColorBrush(isReceived ? Colors.Black : Colors.White)
            };
            stack.Children.Add(timestamp);

            bubbleBorder.Child = stack;

            // Right-click options: Quote reply (puts the text into the composer with
            // a "> " prefix) and Copy text (writes to the clipboard).
            var menu = new MenuFlyout();

            var quoteItem = new MenuFlyoutItem
            {
                Text = "Quote reply",
                Icon = new FontIcon { Glyph = "\uE8A1" }
            };
            // Quote and Copy use only the message text, so the sender name stored in Tag is not
            // included.
            quoteItem.Click += (_, __) => QuoteMessageIntoCompose(text);
            menu.Items.Add(quoteItem);

            var copyItem = new MenuFlyoutItem
            {
                Text = "Copy text",
                Icon = new FontIcon { Glyph = "\uE8C8" }
            };
            copyItem.Click += (_, __) =>
            {
                try
                {
                    var data = new global::Windows.ApplicationModel.DataTransfer.DataPackage();
                    data.SetText(text ?? "");
                    global::Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(data);
                }
                catch { }
            };
            menu.Items.Add(copyItem);

            // Sentiment analysis — offered on received and AI-generated messages.
            if (isReceived || isAi)
            {
                var sentimentItem = new MenuFlyoutItem
                {
                    Text = "Analyze sentiment",
                    Icon = new FontIcon { Glyph = "\uE945", Foreground = new SolidColorBrush(ColorHelper.FromArgb(255, 37, 99, 235)) }
                };
                // Offered only for received and AI bubbles; the result appears as a system line,
                // not on the bubble.
                sentimentItem.Click += async (_, __) => await AnalyzeSentimentAsync(text);
                menu.Items.Add(sentimentItem);
            }

            bubbleBorder.ContextFlyout = menu;

            // Measured before the new bubble is added, so the bubble's own height cannot flip the
            // answer.
            bool wasAtBottom = IsScrolledToBottom();
            MessagesPanel.Children.Add(bubbleBorder);
            // Force layout synchronously so the new bubble's height is committed
            // before we scroll to ScrollableHeight.
            MessagesScrollViewer.UpdateLayout();
            if (wasAtBottom)
            {
                // Follows the newest message only when the user was already at the bottom.
                MessagesScrollViewer.ChangeView(null, MessagesScrollViewer.ScrollableHeight, null);
            }
            else if (isReceived || isAi)
            {
                _scrollbackUnread++;
                UpdateScrollToLatestPill();
            }
        }

        /// <summary>
        /// Anything within 40 px counts as the bottom. With ScrollableHeight 1000 and an offset of
        /// 965 the gap is 35, so it counts as at the bottom. Errors also count as at the bottom.
        /// </summary>
        private bool IsScrolledToBottom()
        {
            try
            {
                return MessagesScrollViewer.ScrollableHeight - MessagesScrollViewer.VerticalOffset <= 40;
            }
            catch { return true; }
        }

        /// <summary>
        /// Intermediate frames of a scroll are skipped, and the pill and counter settle only once
        /// scrolling ends.
        /// </summary>
        private void MessagesScrollViewer_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
        {
            if (e.IsIntermediate) return;
            // Reset the unread counter as the user catches up to the bottom.
            if (IsScrolledToBottom()) _scrollbackUnread = 0;
            UpdateScrollToLatestPill();
        }

        /// <summary>
        /// The pill shows whenever the view is away from the bottom and adds the count once there
        /// are unread messages, for example "Jump to latest (3)".
        /// </summary>
        private void UpdateScrollToLatestPill()
        {
            bool atBottom = IsScrolledToBottom();
            ScrollToLatestPill.Visibility = atBottom ? Visibility.Collapsed : Visibility.Visible;
            ScrollToLatestText.Text = _scrollbackUnread > 0
                ? "Jump to latest (" + _scrollbackUnread + ")"
                : "Jump to latest";
        }

        /// <summary>
        /// The counter is zeroed before the animated scroll, so the pill text resets immediately.
        /// </summary>
        private void ScrollToLatestPill_Click(object sender, RoutedEventArgs e)
        {
            _scrollbackUnread = 0;
            MessagesScrollViewer.ChangeView(null, MessagesScrollViewer.ScrollableHeight, null, disableAnimation: false);
            UpdateScrollToLatestPill();
        }

        /// <summary>
        /// System lines are plain TextBlocks with no Tag. Find ignores them, transcripts export
        /// them in brackets, and adding one never scrolls the view.
        /// </summary>
        private void AddSystemMessage(string text)
        {
            var systemText = new TextBlock
            {
                Text = text,
                Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
                Foreground = new SolidColorBrush(Colors.Gray),
                HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Center,
                Margin = new Microsoft.UI.Xaml.Thickness(0, 8, 0, 8)
            };
            MessagesPanel.Children.Add(systemText);
        }

        /// <summary>
        /// Returns the resource only when it exists and is a Brush, so callers can fall back with
        /// ??.
        /// </summary>
        private Brush? TryGetBrush(string key)
        {
            if (Application.Current.Resources.TryGetValue(key, out object? val))
                if (val is Brush b) return b;
            return null;
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the same undo-armed path as Enter.
            SendMessage();
        }

        /// <summary>
        /// The order of checks matters. An open canned popup takes the arrow keys, Enter, Tab and
        /// Escape first; then the Ctrl shortcuts run; and only then does a plain Enter send.
        /// </summary>
        private void MessageInputBox_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Canned-response popup gets first dibs on nav keys so arrows / Enter /
            // Escape drive it instead of the composer. Only when the popup is open
            // — otherwise these keys behave normally.
            if (CannedAutocompletePopup != null && CannedAutocompletePopup.IsOpen)
            {
                int sel = CannedAutocompleteList.SelectedIndex;
                int count = CannedAutocompleteList.Items.Count;
                if (e.Key == global::Windows.System.VirtualKey.Down)
                {
                    // Selection wraps: with 5 items, Down from 4 goes to 0, and Up from 0 or from
                    // -1 goes to 4.
                    if (count > 0) CannedAutocompleteList.SelectedIndex = (sel + 1) % count;
                    e.Handled = true; return;
                }
                if (e.Key == global::Windows.System.VirtualKey.Up)
                {
                    if (count > 0) CannedAutocompleteList.SelectedIndex = sel <= 0 ? count - 1 : sel - 1;
                    e.Handled = true; return;
                }
                if (e.Key == global::Windows.System.VirtualKey.Enter || e.Key == global::Windows.System.VirtualKey.Tab)
                {
                    // With nothing selected (-1) the insert does nothing, but the key is still
                    // consumed, so Enter does not send.
                    InsertCannedFromAutocomplete(sel);
                    e.Handled = true; return;
                }
                if (e.Key == global::Windows.System.VirtualKey.Escape)
                {
                    // Only the popup closes; the "/..." text remains, so the next keystroke
                    // reopens it.
                    CannedAutocompletePopup.IsOpen = false;
                    e.Handled = true; return;
                }
            }

            // Keyboard shortcuts: Ctrl+B / Ctrl+I / Ctrl+U toggle formatting on the
            // selection, Ctrl+V tries clipboard image first, Enter sends.
            bool ctrlDown = (InputKeyboardSource.GetKeyStateForCurrentThread(global::Windows.System.VirtualKey.Control) & global::Windows.UI.Core.CoreVirtualKeyStates.Down) == global::Windows.UI.Core.CoreVirtualKeyStates.Down;
            if (ctrlDown && e.Key == global::Windows.System.VirtualKey.B) { ToggleBold(); e.Handled = true; return; }
            if (ctrlDown && e.Key == global::Windows.System.VirtualKey.I) { ToggleItalic(); e.Handled = true; return; }
            if (ctrlDown && e.Key == global::Windows.System.VirtualKey.U) { ToggleUnderline(); e.Handled = true; return; }
            // Handled only when the clipboard holds a bitmap; otherwise the default text paste
            // proceeds.
            if (ctrlDown && e.Key == global::Windows.System.VirtualKey.V && TryHandleClipboardImagePaste()) { e.Handled = true; return; }
            if (e.Key == global::Windows.System.VirtualKey.Enter)
            {
                SendMessage();
                e.Handled = true;
            }
        }

        // Called by both the Send button click and the Enter keyboard shortcut.
        // Checks the session is connected before arming the undo-send buffer.
        private void SendMessage()
        {
            // The untrimmed text is read only for the emptiness test; the trimmed text becomes the
            // stored plain body.
            string rawPlain = GetPlainInputText();
            string plainText = rawPlain.Trim();
            if (plainText.Length == 0) return;
            // When there is no connection the composer keeps its text and nothing is armed.
            if (_sessionClient == null || !_sessionClient.IsConnected())
            {
                AddSystemMessage("Not connected to this chat yet. Please wait a moment and try again.");
                return;
            }

            // Flush any prior pending send before arming a new one, so two
            // back-to-back sends don't compete for the same undo slot.
            FlushPendingSend();

            // FlushPendingSend has already sent any previously armed message. Sending A and then B
            // within five seconds delivers A at the moment B is sent, and B then waits its own
            // grace period.
            _pendingPlainText = plainText;
            // Must run before the composer is cleared below, because BuildHtmlFromRichEdit reads
            // the formatting straight from the document.
            _pendingHtml = BuildHtmlFromRichEdit();
            MessageInputBox.Document.SetText(TextSetOptions.None, "");
            MessageInputBox.Focus(FocusState.Programmatic);

            // The bar shows at most the first 60 characters plus "…".
            string preview = plainText.Length > 60 ? plainText.Substring(0, 60) + "…" : plainText;
            UndoSendBar.Message = preview;
            UndoSendBar.IsOpen = true;

            if (_pendingTimer == null)
            {
                _pendingTimer = new DispatcherTimer();
                _pendingTimer.Tick += (_, __) => FlushPendingSend();
            }
            // Stopping before the new Interval and Start gives every send a full five seconds.
            _pendingTimer.Stop();
            _pendingTimer.Interval = TimeSpan.FromMilliseconds(UndoGraceMs);
            _pendingTimer.Start();
        }

        // When the grace period elapses (or send was invoked twice in a row), really
        // send the pending message. Stops the timer first so this can't
        // double-fire if both Send and the timer race.
        private void FlushPendingSend()
        {
            // The timer is stopped first. With nothing pending this only closes the bar, which is
            // what happens when Cleanup or SendMessage call it on an idle panel.
            if (_pendingTimer != null) _pendingTimer.Stop();
            if (_pendingPlainText == null) { UndoSendBar.IsOpen = false; return; }

            string plain = _pendingPlainText;
            // The stored HTML is preferred, with the plain text as fallback.
            string html = _pendingHtml ?? plain;
            // The buffer is cleared before the network call, so neither an exception nor a second
            // flush can send the same message twice.
            _pendingPlainText = null;
            _pendingHtml = null;
            UndoSendBar.IsOpen = false;

            try
            {
                // Connectivity is checked again at flush time. If the connection dropped during
                // the grace period, the message is not sent and the composer, already cleared, is
                // not refilled.
                if (_sessionClient != null && _sessionClient.IsConnected())
                {
                    _sessionClient.SendMessage(plain, html);
                    // The draft file is deleted only when SendMessage returned without throwing.
                    ClearDraft();
                }
                else
                {
                    AddSystemMessage("Connection dropped before send — message was not sent.");
                }
            }
            catch (Exception ex)
            {
                AddSystemMessage("Send failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Only the plain text comes back; the formatting captured in _pendingHtml is discarded.
        /// The restored text replaces anything typed in the composer since the send.
        /// </summary>
        private void UndoSendButton_Click(object sender, RoutedEventArgs e)
        {
            if (_pendingTimer != null) _pendingTimer.Stop();
            UndoSendBar.IsOpen = false;
            string restored = _pendingPlainText ?? "";
            _pendingPlainText = null;
            _pendingHtml = null;
            if (restored.Length > 0)
            {
                MessageInputBox.Document.SetText(TextSetOptions.None, restored);
                try { MessageInputBox.Document.Selection.SetRange(restored.Length, restored.Length); }
                catch { }
            }
            MessageInputBox.Focus(FocusState.Programmatic);
        }

        // Returns plain text from the RichEdit document (CRs included; caller must
        // trim if real text matters).
        private string GetPlainInputText()
        {
            // Reads the composer's plain text; any error yields "" so callers can treat it as
            // empty.
            try
            {
                MessageInputBox.Document.GetText(Microsoft.UI.Text.TextGetOptions.None, out string s);
                return s ?? "";
            }
            catch { return ""; }
        }

        // Walk the RichEdit text character-by-character; group runs of identical
        // character formatting and emit them as bold/italic/underline/color-span HTML.
        private string BuildHtmlFromRichEdit()
        {
            // Reads each character's formatting through its own one-character range and opens new
            // tags whenever bold, italic, underline or colour changes. With "Hi there" and only
            // "there" bold, the result is "Hi <b>there</b>". Markdown image and link syntax is
            // converted afterwards.
            string plain = GetPlainInputText();
            if (string.IsNullOrEmpty(plain)) return "";

            var sb = new System.Text.StringBuilder(plain.Length + 32);
            bool openBold = false, openItalic = false, openUnderline = false;
            // Red (255, 0, 0) is stored as 0xFF0000 and written as "ff0000".
            int openColor = -1; // -1 = none, else 0x00RRGGBB

            // Closes tags in the reverse of their opening order so they nest. Any change closes
            // everything and reopens, so going from bold to bold+italic gives
            // "<b>a</b><b><i>b</i></b>".
            void CloseRun()
            {
                if (openColor >= 0) { sb.Append("</span>"); openColor = -1; }
                if (openUnderline) { sb.Append("</u>"); openUnderline = false; }
                if (openItalic) { sb.Append("</i>"); openItalic = false; }
                if (openBold) { sb.Append("</b>"); openBold = false; }
            }

            for (int i = 0; i < plain.Length; i++)
            {
                char ch = plain[i];
                ITextRange? range = null;
                try { range = MessageInputBox.Document.GetRange(i, i + 1); } catch { }

                bool bold = false, italic = false, underline = false;
                int colorArgb = -1;
                if (range != null)
                {
                    try
                    {
                        var f = range.CharacterFormat;
                        bold = f.Bold == FormatEffect.On;
                        italic = f.Italic == FormatEffect.On;
                        underline = f.Underline == UnderlineType.Single;
                        var fg = f.ForegroundColor;
                        // Pure black and transparent colours count as "no colour" and get no span,
                        // which is what lets ColorReset's black remove colouring from the HTML.
                        if (fg.A > 0 && (fg.R != 0 || fg.G != 0 || fg.B != 0))
                            colorArgb = (fg.R << 16) | (fg.G << 8) | fg.B;
                    }
                    catch { }
                }

                bool formatChanged = (bold != openBold) || (italic != openItalic) || (underline != openUnderline)
                    || (colorArgb != openColor);
                if (formatChanged)
                {
                    CloseRun();
                    if (bold) { sb.Append("<b>"); openBold = true; }
                    if (italic) { sb.Append("<i>"); openItalic = true; }
                    if (underline) { sb.Append("<u>"); openUnderline = true; }
                    if (colorArgb >= 0)
                    {
                        sb.Append("<span style=\"color:#").Append(colorArgb.ToString("x6", System.Globalization.CultureInfo.InvariantCulture)).Append("\">");
                        openColor = colorArgb;
                    }
                }

                switch (ch)
                {
                    // Each CR except the document's last character becomes <br>, and an LF right
                    // after a CR is skipped, so "a\rb\r" gives "a<br>b" and a CRLF pair gives a
                    // single <br>.
                    case '\r': if (i < plain.Length - 1) sb.Append("<br>"); break; // Paragraph break; the final paragraph mark is skipped.
                    // Only message characters are escaped here; the formatting tags appended above
                    // stay literal.
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    case '\n': if (i == 0 || plain[i - 1] != '\r') sb.Append("<br>"); break;
                    default: sb.Append(ch); break;
                }
            }
            CloseRun();

            // Convert markdown image and link syntax into HTML tags.
            string html = sb.ToString();
            // Images are converted before links; otherwise the link pattern would swallow the
            // "[alt](url)" part of "![alt](url)" and leave a stray "!". The URL was already
            // escaped in the pass above, so it is HTML-decoded and then attribute-escaped:
            // "a=1&b=2" becomes "&amp;" and then "&", and ends up as "&amp;" inside the attribute.
            html = System.Text.RegularExpressions.Regex.Replace(html,
                @"!\[([^\]]*)\]\(([^)\s]+)\)",
                m => "<img src=\"" + EscapeAttr(System.Net.WebUtility.HtmlDecode(m.Groups[2].Value)) + "\" alt=\"" + EscapeAttr(m.Groups[1].Value) + "\" />");
            // Link text must be non-empty, unlike image alt text. The text group is inserted as it
            // stands because it was already escaped character by character.
            html = System.Text.RegularExpressions.Regex.Replace(html,
                @"\[([^\]]+)\]\(([^)\s]+)\)",
                m => "<a href=\"" + EscapeAttr(System.Net.WebUtility.HtmlDecode(m.Groups[2].Value)) + "\" target=\"_blank\" rel=\"noopener\">" + m.Groups[1].Value + "</a>");
            return html;
        }

        /// <summary>
        /// &amp; is replaced first, so the entities produced by the later replacements are not
        /// escaped a second time.
        /// </summary>
        private static string EscapeAttr(string s)
            => (s ?? "").Replace("&", "&amp;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");

        // ---- Save Transcript ----

        private async void SaveTranscriptButton_Click(object sender, RoutedEventArgs e)
        {
            // Desktop WinUI pickers need the owner window handle, set through
            // InitializeWithWindow. Any failure, including one during the write, is posted as a
            // system line.
            try
            {
                var picker = new global::Windows.Storage.Pickers.FileSavePicker();
                picker.SuggestedStartLocation = global::Windows.Storage.Pickers.PickerLocationId.Desktop;
                picker.FileTypeChoices.Add("HTML", new List<string> { ".html" });
                picker.FileTypeChoices.Add("Plain text", new List<string> { ".txt" });
                // The name is sanitized for file use and cut to 40 characters, and an empty name
                // falls back to "visitor".
                string safe = SafeFilename(string.IsNullOrWhiteSpace(_customerName) ? "visitor" : _customerName);
                string stamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm");
                if (safe.Length > 40) safe = safe.Substring(0, 40);
                picker.SuggestedFileName = "chat-" + safe + "-" + stamp;

                var window = App.MainAppWindow;
                if (window != null)
                {
                    IntPtr hwnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
                    WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);
                }

                var file = await picker.PickSaveFileAsync();
                if (file == null) return;

                // The chosen file's extension decides the format: ".html" (any case) gets HTML and
                // anything else gets plain text.
                string content = file.Name.EndsWith(".html", StringComparison.OrdinalIgnoreCase)
                    ? BuildTranscriptHtml()
                    : BuildTranscriptText();
                await global::Windows.Storage.FileIO.WriteTextAsync(file, content);
                AddSystemMessage("Transcript saved to " + file.Path);
            }
            catch (Exception ex)
            {
                AddSystemMessage("Save failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes a header and then walks MessagesPanel in order: bubbles contribute their "sender
        /// text" Tag, system lines are bracketed, and other children, or bubbles with an empty Tag,
        /// are skipped.
        /// </summary>
        private string BuildTranscriptText()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("RalmeMex transcript");
            sb.AppendLine("Visitor: " + _customerName);
            sb.AppendLine("Agent:   " + _viewModel?.AgentName);
            sb.AppendLine("Exported: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendLine("----------------------------------------");
            sb.AppendLine();
            foreach (UIElement child in MessagesPanel.Children)
            {
                if (child is Border b && b.Tag is string s && !string.IsNullOrEmpty(s))
                {
                    sb.AppendLine(s);
                    sb.AppendLine();
                    continue;
                }
                if (child is TextBlock tb)
                {
                    // System line (e.g., "Chat started with X", "Visitor opened …")
                    sb.AppendLine("[" + tb.Text + "]");
                    sb.AppendLine();
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Produces a self-contained page with inline CSS. Bubble side comes from alignment, so
        /// left-aligned bubbles (received, including AI) get "recv" and the rest get "sent". All
        /// text goes through HtmlEscape.
        /// </summary>
        private string BuildTranscriptHtml()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("<!doctype html><html><head><meta charset='utf-8'>");
            sb.AppendLine("<title>Chat with " + HtmlEscape(_customerName) + "</title>");
            sb.AppendLine("<style>");
            sb.AppendLine("  body { font: 14px/1.5 system-ui,-apple-system,Segoe UI,Roboto,sans-serif; max-width: 760px; margin: 24px auto; padding: 0 16px; color: #0f172a; }");
            sb.AppendLine("  .hdr  { border-bottom: 1px solid #e2e8f0; padding-bottom: 12px; margin-bottom: 20px; color: #64748b; }");
            sb.AppendLine("  .hdr h1 { font-size: 18px; margin: 0 0 6px; color: #0f172a; }");
            sb.AppendLine("  .msg  { padding: 8px 12px; border-radius: 10px; margin: 6px 0; max-width: 70%; word-wrap: break-word; }");
            sb.AppendLine("  .recv { background: #f1f5f9; color: #0f172a; margin-right: auto; }");
            sb.AppendLine("  .sent { background: #0ea5e9; color: #ffffff; margin-left: auto; text-align: left; }");
            sb.AppendLine("  .row  { display: flex; }");
            sb.AppendLine("  .row.sent { justify-content: flex-end; }");
            sb.AppendLine("  .sys  { text-align: center; color: #94a3b8; font-size: 12px; margin: 10px 0; }");
            sb.AppendLine("</style></head><body>");
            sb.AppendLine("<div class='hdr'>");
            sb.AppendLine("  <h1>Chat with " + HtmlEscape(_customerName) + "</h1>");
            sb.AppendLine("  <div>Agent: " + HtmlEscape(_viewModel?.AgentName) + "</div>");
            sb.AppendLine("  <div>Exported: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</div>");
            sb.AppendLine("</div>");

            foreach (UIElement child in MessagesPanel.Children)
            {
                if (child is Border b && b.Tag is string s)
                {
                    string cls = b.HorizontalAlignment == Microsoft.UI.Xaml.HorizontalAlignment.Left ? "recv" : "sent";
                    sb.Append("<div class='row ").Append(cls).Append("'>");
                    // The Tag is escaped as a whole, so the HTML shows plain "sender text" without
                    // the bold, colours or links the bubble had.
                    sb.Append("<div class='msg ").Append(cls).Append("'>").Append(HtmlEscape(s)).Append("</div>");
                    sb.AppendLine("</div>");
                    continue;
                }
                if (child is TextBlock tb)
                {
                    sb.Append("<div class='sys'>").Append(HtmlEscape(tb.Text)).AppendLine("</div>");
                }
            }
            sb.AppendLine("</body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// &amp; is replaced first so later entities are not double-escaped. LF becomes &lt;br&gt;,
        /// while CR is left as it is.
        /// </summary>
        private static string HtmlEscape(string? s) => (s ?? "")
            .Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")
            .Replace("\"", "&quot;").Replace("\n", "<br>");

        private void EndChatButton_Click(object sender, RoutedEventArgs e)
        {
            // Only notifies the host; the session stays connected until Cleanup runs.
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        // ---- Formatting Handlers ----

        private void BoldButton_Click(object sender, RoutedEventArgs e) => ToggleBold();
        private void ItalicButton_Click(object sender, RoutedEventArgs e) => ToggleItalic();
        private void UnderlineButton_Click(object sender, RoutedEventArgs e) => ToggleUnderline();

        /// <summary>
        /// Toggles from the selection's reported state. A selection with mixed bold reports
        /// something other than On, so it becomes bold.
        /// </summary>
        private void ToggleBold()
        {
            var selection = MessageInputBox.Document.Selection;
            var format = selection.CharacterFormat;
            format.Bold = format.Bold == FormatEffect.On ? FormatEffect.Off : FormatEffect.On;
            MessageInputBox.Focus(FocusState.Programmatic);
        }

        private void ToggleItalic()
        {
            var selection = MessageInputBox.Document.Selection;
            var format = selection.CharacterFormat;
            format.Italic = format.Italic == FormatEffect.On ? FormatEffect.Off : FormatEffect.On;
            MessageInputBox.Focus(FocusState.Programmatic);
        }

        private void ToggleUnderline()
        {
            var selection = MessageInputBox.Document.Selection;
            var format = selection.CharacterFormat;
            format.Underline = format.Underline == UnderlineType.Single
                ? UnderlineType.None
                : UnderlineType.Single;
            MessageInputBox.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// The swatch's Tag must be "#RRGGBB". "#1E90FF" gives r = 0x1E, g = 0x90 and b = 0xFF. A
        /// shorter tag such as "#FFF" throws inside the try and is ignored, but the flyout still
        /// closes.
        /// </summary>
        private void ColorSwatch_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string hex && hex.StartsWith("#"))
            {
                try
                {
                    byte r = System.Convert.ToByte(hex.Substring(1, 2), 16);
                    byte g = System.Convert.ToByte(hex.Substring(3, 2), 16);
                    byte b = System.Convert.ToByte(hex.Substring(5, 2), 16);
                    var selection = MessageInputBox.Document.Selection;
                    var format = selection.CharacterFormat;
                    format.ForegroundColor = global::Windows.UI.Color.FromArgb(255, r, g, b);
                }
                catch { }
            }
            ColorFlyout?.Hide();
            MessageInputBox.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// The target language comes from the item's Tag, defaulting to "English". The translation
        /// replaces the whole composer as plain text, so formatting is lost. The button is
        /// re-enabled in finally whatever the outcome.
        /// </summary>
        private async void TranslateLang_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not MenuFlyoutItem item) return;
            string targetLang = item.Tag is string s ? s : "English";
            string text = GetPlainInputText().Trim();
            if (text.Length == 0)
            {
                AddSystemMessage("Nothing to translate — type a message first.");
                return;
            }
            if (_viewModel?.Client == null)
            {
                AddSystemMessage("Not connected — can't reach the translation service.");
                return;
            }
            TranslateButton.IsEnabled = false;
            try
            {
                string translated = await _viewModel.Client.TranslateTextAsync(text, targetLang);
                if (string.IsNullOrWhiteSpace(translated))
                {
                    AddSystemMessage("Translation failed. Check that the managed OpenAI key is configured.");
                    return;
                }
                MessageInputBox.Document.SetText(TextSetOptions.None, translated);
                try { MessageInputBox.Document.Selection.SetRange(translated.Length, translated.Length); }
                catch { }
                MessageInputBox.Focus(FocusState.Programmatic);
            }
            catch (Exception ex)
            {
                AddSystemMessage("Translate error: " + ex.Message);
            }
            finally
            {
                TranslateButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Types markdown-link syntax `[text](url)` at the selection; the current
        /// selection pre-fills the link text.
        /// </summary>
        private async void InsertLinkButton_Click(object sender, RoutedEventArgs e)
        {
            // Any selected text pre-fills the link text. The inserted [text](url) is plain
            // markdown that BuildHtmlFromRichEdit turns into an <a> tag at send time.
            string selected = "";
            try { selected = MessageInputBox.Document.Selection.Text ?? ""; } catch { }

            var urlBox = new TextBox
            {
                PlaceholderText = "https://example.com",
                Header = "URL",
            };
            var textBox = new TextBox
            {
                PlaceholderText = "Link text",
                Header = "Text (shown to the visitor)",
                Text   = selected,
            };
            var panel = new StackPanel { Spacing = 12 };
            panel.Children.Add(urlBox);
            panel.Children.Add(textBox);
            var dlg = new ContentDialog
            {
                Title = "Insert link",
                PrimaryButtonText = "Insert",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Primary,
                Content = panel,
                XamlRoot = this.XamlRoot,
            };
            if (await dlg.ShowAsync() != ContentDialogResult.Primary) return;

            string url  = (urlBox.Text ?? "").Trim();
            string text = (textBox.Text ?? "").Trim();
            // An empty URL cancels silently, and empty link text falls back to the URL itself.
            if (url.Length == 0) return;
            if (text.Length == 0) text = url;
            try { MessageInputBox.Document.Selection.TypeText($"[{text}]({url})"); }
            catch { }
            MessageInputBox.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// Prompt for an image URL and type `![alt](url)` markdown at the selection.
        /// </summary>
        private async void InsertImageButton_Click(object sender, RoutedEventArgs e)
        {
            // The alt text may be empty, which gives "![](url)"; the image pattern in
            // BuildHtmlFromRichEdit accepts empty alt text.
            var urlBox = new TextBox
            {
                PlaceholderText = "https://example.com/image.png",
                Header = "Image URL",
            };
            var altBox = new TextBox
            {
                PlaceholderText = "Optional",
                Header = "Alt text",
            };
            var panel = new StackPanel { Spacing = 12 };
            panel.Children.Add(urlBox);
            panel.Children.Add(altBox);
            var dlg = new ContentDialog
            {
                Title = "Insert image",
                PrimaryButtonText = "Insert",
                CloseButtonText   = "Cancel",
                DefaultButton     = ContentDialogButton.Primary,
                Content = panel,
                XamlRoot = this.XamlRoot,
            };
            if (await dlg.ShowAsync() != ContentDialogResult.Primary) return;

            string url = (urlBox.Text ?? "").Trim();
            string alt = (altBox.Text ?? "").Trim();
            if (url.Length == 0) return;
            try { MessageInputBox.Document.Selection.TypeText($"![{alt}]({url})"); }
            catch { }
            MessageInputBox.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// Black is the value BuildHtmlFromRichEdit treats as "no colour", so reset text is sent
        /// without a colour span.
        /// </summary>
        private void ColorReset_Click(object sender, RoutedEventArgs e)
        {
            var selection = MessageInputBox.Document.Selection;
            var format = selection.CharacterFormat;
            format.ForegroundColor = global::Windows.UI.Color.FromArgb(255, 0, 0, 0);
            ColorFlyout?.Hide();
            MessageInputBox.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// Inserts at the caret or over the selection, then closes the emoji flyout.
        /// </summary>
        private void ChatEmojiPicker_EmojiSelected(string emoji)
        {
            try
            {
                MessageInputBox.Document.Selection.TypeText(emoji);
            }
            catch { }
            EmojiButton.Flyout?.Hide();
            MessageInputBox.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// Lists every &lt;msg&gt; at any depth (XPath "//msg") as a flyout, without folder
        /// breadcrumbs, with "New canned response..." at the end. When the file is missing, fails
        /// to parse or has no messages, it opens the CannedWindow instead. The dialog is created up
        /// front for the "new" item.
        /// </summary>
        private async void CannedButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new RalmeMex.Views.Dialogs.CannedMessageDialog();
            dialog.XamlRoot = this.XamlRoot;
            dialog.Title = "Insert Canned Response";

            // Show the canned messages as a flyout; fall back to the manage window
            // when there are none.
            string cannedPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "RalmeMex",
                "canned.xml"
            );

            if (File.Exists(cannedPath))
            {
                try
                {
                    var doc = new System.Xml.XmlDocument();
                    doc.Load(cannedPath);

                    var messages = new List<string>();
                    // A root-less document falls back to an empty node list, which leads to the
                    // CannedWindow fallback.
                    foreach (var node in doc.DocumentElement?.SelectNodes("//msg") ?? new System.Xml.XmlDocument().ChildNodes)
                    {
                        string? text = ((System.Xml.XmlNode)node).InnerText?.Trim();
                        if (!string.IsNullOrEmpty(text))
                            messages.Add(text);
                    }

                    if (messages.Count > 0)
                    {
                        var flyout = new MenuFlyout();
                        foreach (var msg in messages)
                        {
                            // The flyout shows at most 60 characters plus "..." per entry, while
                            // the full text is inserted.
                            string displayText = msg.Length > 60 ? msg.Substring(0, 60) + "..." : msg;
                            var item = new MenuFlyoutItem { Text = displayText };
                            string fullMsg = msg;
                            item.Click += (_, _) =>
                            {
                                try { MessageInputBox.Document.Selection.TypeText(fullMsg); }
                                catch { }
                                MessageInputBox.Focus(FocusState.Programmatic);
                            };
                            flyout.Items.Add(item);
                        }
                        // A new response, written in the dialog, is inserted and kept in canned.xml.
                        flyout.Items.Add(new MenuFlyoutSeparator());
                        var newItem = new MenuFlyoutItem { Text = "New canned response..." };
                        // Appends to the same in-memory document loaded when the flyout opened and
                        // saves it over canned.xml. The name attribute is the trimmed title, and
                        // the shortcut is written only if given.
                        newItem.Click += async (_, _) =>
                        {
                            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
                            var msgEl = doc.CreateElement("msg");
                            msgEl.SetAttribute("name", dialog.ResponseTitle.Trim());
                            if (!string.IsNullOrWhiteSpace(dialog.Shortcut))
                                msgEl.SetAttribute("shortcut", dialog.Shortcut.Trim());
                            msgEl.InnerText = dialog.MessageContent;
                            // Added at the root, so LoadCannedCategoriesFromDisk lists it under
                            // "General".
                            doc.DocumentElement!.AppendChild(msgEl);
                            try { doc.Save(cannedPath); }
                            catch { }
                            // The new text is inserted into the composer even if the save failed.
                            try { MessageInputBox.Document.Selection.TypeText(dialog.MessageContent); }
                            catch { }
                            MessageInputBox.Focus(FocusState.Programmatic);
                        };
                        flyout.Items.Add(newItem);
                        flyout.ShowAt(CannedButton);
                        return;
                    }
                }
                catch { }
            }

            // Fallback: open manage window
            var win = new RalmeMex.Views.Windows.CannedWindow();
            // Reached whenever no flyout was shown.
            win.Activate();
        }

        private void NudgeButton_Click(object sender, RoutedEventArgs e)
        {
            // The system line and the sound happen even when there is no session client to send
            // the nudge.
            _sessionClient?.SendEmotion("nudge");
            AddSystemMessage("Nudge sent");
            SoundHelper.Play(SoundType.Nudge);
        }

        // ---- AI Draft Reply ----
        // Asks the platform AI to suggest a reply for the current visitor based on
        // the conversation so far. The draft is dropped into the composer for the
        // operator to edit and send — never sent automatically.
        private async void AiDraftButton_Click(object sender, RoutedEventArgs e)
        {
            // Swaps the button content to "Drafting…" during the request and restores it in
            // finally. A usable draft replaces the whole composer.
            if (_viewModel?.Client == null || string.IsNullOrWhiteSpace(_placeName)) return;

            var btn = sender as Button;
            if (btn != null) btn.IsEnabled = false;
            object? originalContent = btn?.Content;
            if (btn != null)
            {
                btn.Content = new TextBlock { Text = "Drafting…", FontSize = 11, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
            }
            try
            {
                var result = await _viewModel.Client.GetAiDraftReplyAsync(_placeName);
                // A null result, Available = false, or a blank draft all produce the same hint to
                // the operator.
                if (result == null || !result.Available || string.IsNullOrWhiteSpace(result.Draft))
                {
                    AddSystemMessage("AI couldn't generate a draft for this conversation yet. Send a visitor message and try again.");
                    return;
                }
                MessageInputBox.Document.SetText(TextSetOptions.None, result.Draft);
                MessageInputBox.Focus(FocusState.Programmatic);
                // Move the cursor to the end so the operator can keep typing without jumping.
                try
                {
                    var range = MessageInputBox.Document.GetRange(result.Draft.Length, result.Draft.Length);
                    range.SetRange(result.Draft.Length, result.Draft.Length);
                    MessageInputBox.Document.Selection.SetRange(result.Draft.Length, result.Draft.Length);
                }
                catch { }
            }
            catch (Exception ex)
            {
                AddSystemMessage("AI draft failed: " + ex.Message);
            }
            finally
            {
                if (btn != null)
                {
                    btn.IsEnabled = true;
                    if (originalContent != null) btn.Content = originalContent;
                }
            }
        }

        private async void FileUploadButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing without the view model's client. The 20 MB cap is checked against the
            // file's reported size before anything is sent.
            if (_viewModel?.Client == null) return;

            try
            {
                var picker = new global::Windows.Storage.Pickers.FileOpenPicker();
                picker.FileTypeFilter.Add("*");
                picker.SuggestedStartLocation = global::Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary;

                // Bind the host window HWND to the picker before showing it.
                var window = App.MainAppWindow;
                if (window != null)
                {
                    IntPtr hwnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
                    WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);
                }

                var file = await picker.PickSingleFileAsync();
                if (file == null) return;

                // 20 MB limit
                var props = await file.GetBasicPropertiesAsync();
                // 20,971,520 bytes, the same cap the clipboard paste uses.
                if (props.Size > 20 * 1024 * 1024)
                {
                    AddSystemMessage("File is larger than 20 MB. Please send a smaller file or share a download link.");
                    return;
                }

                AddSystemMessage($"Sending {file.Name}…");
                try
                {
                    // The picker's file path is handed straight to the session client.
                    _sessionClient.OperatorSendFile(file.Path);
                }
                catch (Exception ex)
                {
                    AddSystemMessage("File send failed: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                AddSystemMessage("File picker failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Order matters. The pending send is flushed while the session is still connected, the
        /// draft is saved while the composer still holds text, and only then are the handlers
        /// detached and the session disconnected.
        /// </summary>
        public void Cleanup()
        {
            // Flush any send still sitting in the 5-second grace buffer so the message
            // isn't lost when this tab is closed mid-grace.
            FlushPendingSend();

            // Save whatever the operator was halfway through typing.
            try { SaveDraftNow(); } catch { }

            _typingTimer?.Stop();
            _draftSaveTimer?.Stop();
            // Removing this handler stops autosave and typing notices from firing during teardown.
            try { MessageInputBox.TextChanged -= OnMessageInputTextChanged; } catch { }
            if (_viewModel != null)
                _viewModel.ChatEventReceived -= OnChatEvent;

            if (_sessionClient != null)
            {
                try
                {
                    _sessionClient.DetachAllEvent(OnSessionEvent);
                    _sessionClient.Disconnect(true);
                }
                catch { }
                // Cleared so that any later send path reports "not connected".
                _sessionClient = null;
            }
        }

        // ---------- Support splitter drag (resize the per-chat SupportPanelControl) ----------
        private bool _supportSplitterDragging;
        private void SupportSplitter_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
        }
        private void SupportSplitter_PointerExited(object sender, PointerRoutedEventArgs e)
        {
        }
        /// <summary>
        /// Capturing the pointer keeps move and release events arriving even when the pointer
        /// leaves the thin splitter.
        /// </summary>
        private void SupportSplitter_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            _supportSplitterDragging = true;
            SupportSplitter.CapturePointer(e.Pointer);
            e.Handled = true;
        }
        /// <summary>
        /// Needs SupportPanel's parent to be a Grid with at least three columns, and resizes the
        /// third. With a 1200-px-wide grid and the pointer at x = 800, the width is 1200 − 800 − 3
        /// = 397, clamped to the range 260–640.
        /// </summary>
        private void SupportSplitter_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            if (!_supportSplitterDragging) return;
            if (SupportPanel.Parent is not Microsoft.UI.Xaml.Controls.Grid g) return;
            if (g.ColumnDefinitions.Count < 3) return;
            var position = e.GetCurrentPoint(g).Position;
            // Compute the new right-column width from the pointer's distance to the grid's right edge.
            double newWidth = g.ActualWidth - position.X - 3; // 3 = splitter half-width
            if (newWidth < 260) newWidth = 260;
            if (newWidth > 640) newWidth = 640;
            g.ColumnDefinitions[2].Width = new GridLength(newWidth);
            e.Handled = true;
        }
        /// <summary>
        /// Ends the drag and releases the capture taken on press.
        /// </summary>
        private void SupportSplitter_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            _supportSplitterDragging = false;
            SupportSplitter.ReleasePointerCapture(e.Pointer);
            e.Handled = true;
        }
    }
}

/*
 * Searches past support chat sessions through the shared chat client, lists the results, shows a
 * chosen session's transcript in a WebView, and exports or deletes sessions. Both searching and
 * loading a transcript are asynchronous: PerformSearch and the selection handler send requests,
 * and the answers come back as START/NEW/END event sequences on the client's AllEvent. OnChatEvent
 * moves each event onto the UI thread and collects items into _sessions or _sessionMessages until
 * END, then rebinds the list or re-renders the transcript. The event handler is attached in the
 * constructor and detached when the window closes. The export buttons reuse whatever messages have
 * been loaded into _sessionMessages.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.Text;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;

namespace RalmeMex.Views.Windows
{
    public sealed partial class SessionsWindow : Window
    {
        /// <summary>
        /// Taken from AppState in the constructor and may be null; every action that needs the
        /// server returns early when it is.
        /// </summary>
        private readonly ChatClient _client;
        /// <summary>
        /// True from the start of a search until its END event. The selection handler reads it to
        /// hide the empty-state panel while results are still arriving.
        /// </summary>
        private bool _isSearching;
        /// <summary>
        /// Backing list for SessionsListView. It is a plain List, so the view only sees changes
        /// when ItemsSource is reassigned.
        /// </summary>
        private readonly List<SessionDisplayItem> _sessions = new();
        /// <summary>
        /// Messages of the currently selected session. They are cleared on each selection and
        /// filled by SESSIONMESSAGE events.
        /// </summary>
        private readonly List<ChatMessage> _sessionMessages = new();

        public SessionsWindow()
        {
            this.InitializeComponent();
            Title = "Chat Sessions";
            ExtendsContentIntoTitleBar = false;
            SystemBackdrop = new MicaBackdrop();
            Closed += SessionsWindow_Closed;

            // Set default date range (last 30 days)
            EndDatePicker.Date = DateTimeOffset.Now;
            StartDatePicker.Date = DateTimeOffset.Now.AddDays(-30);

            // Subscribing here and unsubscribing in SessionsWindow_Closed stops the client from
            // keeping a closed window alive through its event.
            _client = AppState.AppClient;
            if (_client != null)
                _client.AllEvent += OnChatEvent;

            PopulateFilters();
        }

        /// <summary>
        /// Rebuilds both filter combo boxes. An empty-string Tag means "no filter", and
        /// PerformSearch and DeleteButton_Click send that empty string on as the id.
        /// </summary>
        private void PopulateFilters()
        {
            // Add "All" options
            AgentFilterBox.Items.Clear();
            var allAgents = new ComboBoxItem { Content = "All Agents", Tag = "" };
            AgentFilterBox.Items.Add(allAgents);
            AgentFilterBox.SelectedIndex = 0;

            DepartmentFilterBox.Items.Clear();
            var allDepts = new ComboBoxItem { Content = "All Departments", Tag = "" };
            DepartmentFilterBox.Items.Add(allDepts);
            DepartmentFilterBox.SelectedIndex = 0;

            // Add current agent as an option if available
            if (_client?.MyInfo != null)
            {
                // The signed-in agent is the only specific agent offered. The Tag carries the
                // UserId sent as the agent filter, and the label falls back to UserName when
                // DisplayName is null.
                AgentFilterBox.Items.Add(new ComboBoxItem
                {
                    Content = _client.MyInfo.DisplayName ?? _client.MyInfo.UserName,
                    Tag = _client.MyInfo.UserId
                });
            }
        }

        /// <summary>
        /// Detaches the handler attached in the constructor, so later client events no longer reach
        /// this window's controls.
        /// </summary>
        private void SessionsWindow_Closed(object sender, WindowEventArgs args)
        {
            if (_client != null)
                _client.AllEvent -= OnChatEvent;
        }

        /// <summary>
        /// Receives every client event and reacts only to AGENTSESSION (search results) and
        /// SESSIONMESSAGE (transcript lines). Other types and unknown subtypes are ignored.
        /// </summary>
        private void OnChatEvent(string type, string subtype, object data1, object data2, object data3)
        {
            if (type == "AGENTSESSION")
            {
                // The event may arrive on a non-UI thread, so all list and control updates are
                // queued on this window's dispatcher. This also keeps START, NEW and END in order.
                DispatcherQueue.TryEnqueue(() =>
                {
                    switch (subtype)
                    {
                        // START resets the result list and shows the spinner, in case a search was
                        // started elsewhere and not through PerformSearch.
                        case "START":
                            _sessions.Clear();
                            _isSearching = true;
                            SearchingIndicator.Visibility = Visibility.Visible;
                            EmptyState.Visibility = Visibility.Collapsed;
                            break;
                        case "NEW":
                            // Items are only collected here; the ListView is not touched until
                            // END. A payload that is not a SupportSession is skipped.
                            if (data1 is SupportSession session)
                                _sessions.Add(new SessionDisplayItem(session));
                            break;
                        // END finishes the search: it hides the spinner, rebinds the list, shows
                        // the count and picks the empty-state text.
                        case "END":
                        {
                            _isSearching = false;
                            SearchingIndicator.Visibility = Visibility.Collapsed;

                            // Force ListView refresh by resetting ItemsSource
                            SessionsListView.ItemsSource = null;
                            SessionsListView.ItemsSource = _sessions;
                            // Singular only for exactly one, e.g. 1 gives "1 session", while 0 and
                            // 3 give "0 sessions" and "3 sessions".
                            CountText.Text = _sessions.Count == 1
                                ? "1 session"
                                : $"{_sessions.Count} sessions";
                            CountText.Visibility = Visibility.Visible;
                            EmptyStateText.Text = _sessions.Count == 0
                                ? "No sessions found for the selected filters."
                                : "Select a session to view the transcript";
                            EmptyState.Visibility = Visibility.Visible;
                            break;
                        }
                    }
                });
            }
            else if (type == "SESSIONMESSAGE")
            {
                // Same marshalling as the session events. These events carry the messages
                // requested by LoadSessionMessages in the selection handler.
                DispatcherQueue.TryEnqueue(() =>
                {
                    switch (subtype)
                    {
                        case "START":
                            _sessionMessages.Clear();
                            break;
                        case "NEW":
                            if (data1 is ChatMessage msg)
                                _sessionMessages.Add(msg);
                            break;
                        // Only at END is the transcript replaced, so the "Loading messages..."
                        // page stays until every message has arrived.
                        case "END":
                            UpdateTranscriptWithMessages();
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// Re-renders the selected session with the collected messages. async void so it can be
        /// called from the queued event lambda.
        /// </summary>
        private async void UpdateTranscriptWithMessages()
        {
            // If the selection was cleared while the messages were loading, nothing is rendered.
            if (SessionsListView.SelectedItem is not SessionDisplayItem item)
                return;
            try
            {
                await TranscriptWebView.EnsureCoreWebView2Async();
                var html = BuildFullTranscriptHtml(item.Session, _sessionMessages);
                TranscriptWebView.NavigateToString(html);
            }
            catch { }
        }

        /// <summary>
        /// Builds the in-window transcript page: a header with session details, then one bubble per
        /// message, or a placeholder paragraph when there are none.
        /// </summary>
        private static string BuildFullTranscriptHtml(SupportSession session, List<ChatMessage> messages)
        {
            var sb = new StringBuilder();
            sb.Append(@"<!DOCTYPE html>
<html><head><style>
body { font-family: 'Segoe UI Variable', 'Segoe UI', sans-serif; padding: 16px; margin: 0; background: transparent; }
.header { margin-bottom: 16px; padding-bottom: 12px; border-bottom: 1px solid #e0e0e0; }
.field { margin: 4px 0; color: #555; font-size: 13px; }
.label { font-weight: 600; color: #333; }
h2 { margin: 0 0 8px 0; font-size: 16px; }
.msg { margin: 8px 0; padding: 8px 12px; border-radius: 8px; font-size: 13px; }
.msg-agent { background: #e3f2fd; }
.msg-visitor { background: #f5f5f5; }
.msg-sender { font-weight: 600; font-size: 12px; color: #555; margin-bottom: 2px; }
.msg-time { font-size: 11px; color: #999; margin-top: 2px; }
</style></head><body>");

            // Header
            sb.Append("<div class='header'>");
            // Text from the session is HTML-encoded before insertion, so characters such as < in a
            // visitor name display literally. The dates are formatted with the current culture's
            // "g" pattern.
            sb.Append($"<h2>{Encode(session.DisplayName ?? "Unknown Visitor")}</h2>");
            sb.Append($"<div class='field'><span class='label'>Date:</span> {session.BeginTime:g} &ndash; {session.ActiveTime:g}</div>");
            sb.Append($"<div class='field'><span class='label'>Email:</span> {Encode(session.Email ?? "--")}</div>");
            sb.Append($"<div class='field'><span class='label'>IP:</span> {Encode(session.IPAddress ?? "--")}</div>");
            sb.Append($"<div class='field'><span class='label'>Question:</span> {Encode(session.Question ?? "--")}</div>");
            sb.Append("</div>");

            // Messages
            if (messages.Count == 0)
            {
                sb.Append("<p style='color:#999; font-size:12px;'>No messages in this session.</p>");
            }
            else
            {
                foreach (var msg in messages)
                {
                    var sender = msg.Sender?.DisplayName ?? "Unknown";
                    // A sender counts as an agent only with a non-empty UserId that does not start
                    // with "Guest:" in any case. For example "guest:42" or a null Sender gets the
                    // visitor style, and "u17" gets the agent style.
                    var isAgent = msg.Sender != null && !string.IsNullOrEmpty(msg.Sender.UserId) &&
                                  !msg.Sender.UserId.StartsWith("Guest:", StringComparison.OrdinalIgnoreCase);
                    var cssClass = isAgent ? "msg msg-agent" : "msg msg-visitor";
                    sb.Append($"<div class='{cssClass}'>");
                    sb.Append($"<div class='msg-sender'>{Encode(sender)}</div>");
                    sb.Append($"<div>{Encode(msg.Text ?? "")}</div>");
                    sb.Append("</div>");
                }
            }

            sb.Append("</body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// Unlike H below, this passes the string straight to HtmlEncode, so callers here apply ??
        /// fallbacks first.
        /// </summary>
        internal static string Encode(string s) => WebUtility.HtmlEncode(s);

        // HTML-escape helper that treats null as empty.
        internal static string H(string? s) => WebUtility.HtmlEncode(s ?? "");


        private void SearchBox_QuerySubmitted(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs args)
        {
            PerformSearch();
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            PerformSearch();
        }

        /// <summary>
        /// Reads every filter control, clears the current results and asks the server to search.
        /// The results arrive later through OnChatEvent.
        /// </summary>
        private void PerformSearch()
        {
            if (_client == null) return;

            var startDate = StartDatePicker.Date.DateTime;
            var endDate = EndDatePicker.Date.DateTime;
            // Dates are sent as yyyy-MM-dd with no time part, built from the pickers' local
            // DateTime values.
            var startStr = startDate.ToString("yyyy-MM-dd");
            var endStr = endDate.ToString("yyyy-MM-dd");

            var agentItem = AgentFilterBox.SelectedItem as ComboBoxItem;
            // The selected item's Tag is the id sent to the server; "All" items carry "", and a
            // missing selection also yields "".
            var agentId = agentItem?.Tag?.ToString() ?? "";

            var deptItem = DepartmentFilterBox.SelectedItem as ComboBoxItem;
            var deptId = deptItem?.Tag?.ToString() ?? "";

            var keyword = SearchBox.Text?.Trim() ?? "";
            var email = EmailFilterBox.Text?.Trim() ?? "";
            var ip = IpFilterBox.Text?.Trim() ?? "";

            // Clear and show searching state
            _sessions.Clear();
            _isSearching = true;
            // Setting ItemsSource to null empties the visible list immediately, because the list
            // was already cleared and List<T> raises no change notification.
            SessionsListView.ItemsSource = null;
            SearchingIndicator.Visibility = Visibility.Visible;
            EmptyState.Visibility = Visibility.Collapsed;
            CountText.Visibility = Visibility.Collapsed;

            // The final argument is always passed as an empty string.
            _client.SearchAgentSessions(startStr, endStr, agentId, deptId, keyword, email, ip, "");
        }

        /// <summary>
        /// Asks for confirmation, then sends a delete command with the same filters a search would
        /// use. The local list is cleared without waiting for any reply.
        /// </summary>
        private async void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (_client == null) return;

            // Confirm deletion
            var confirm = new ContentDialog
            {
                Title = "Delete Sessions",
                Content = "Are you sure you want to delete the sessions that match the current search criteria? This action cannot be undone.",
                PrimaryButtonText = "Delete",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close,
                XamlRoot = Content.XamlRoot,
            };
            // DefaultButton is Close, so pressing Enter cancels; only the Delete button continues.
            if (await confirm.ShowAsync() != ContentDialogResult.Primary)
                return;

            var startDate = StartDatePicker.Date.DateTime;
            var endDate = EndDatePicker.Date.DateTime;
            var startStr = startDate.ToString("yyyy-MM-dd");
            var endStr = endDate.ToString("yyyy-MM-dd");

            var agentItem = AgentFilterBox.SelectedItem as ComboBoxItem;
            var agentId = agentItem?.Tag?.ToString() ?? "";

            var deptItem = DepartmentFilterBox.SelectedItem as ComboBoxItem;
            var deptId = deptItem?.Tag?.ToString() ?? "";

            var keyword = SearchBox.Text?.Trim() ?? "";
            var email = EmailFilterBox.Text?.Trim() ?? "";
            var ip = IpFilterBox.Text?.Trim() ?? "";

            // The filters are joined with tabs in a fixed order: start, end, agent, department,
            // keyword, email, ip. Empty filters remain as empty fields between the tabs.
            _client.PushCTSMessage("LSAGENT_COMMAND", null,
                "DELETEAGENTSESSIONS", $"{startStr}\t{endStr}\t{agentId}\t{deptId}\t{keyword}\t{email}\t{ip}");

            // Clears the local results and shows success immediately after the command is sent.
            _sessions.Clear();
            SessionsListView.ItemsSource = null;
            CountText.Visibility = Visibility.Collapsed;
            ShowFeedback("Sessions deleted.", InfoBarSeverity.Success);
        }

        /// <summary>
        /// Opens a mail window with a plain-text transcript of the selected session and the
        /// messages currently in _sessionMessages.
        /// </summary>
        private void ExportEmailButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(SessionsListView.SelectedItem is SessionDisplayItem item)) return;

            var mailWindow = new SendMailWindow();
            mailWindow.SetSubject($"Chat Session - {item.VisitorName} ({item.StartTime})");

            // Build a plain text transcript
            var sb = BuildTranscriptText(item.Session, _sessionMessages);
            mailWindow.SetBody(sb);
            // The visitor's address is filled in only when it is not blank; otherwise the
            // recipient is left for the user.
            if (!string.IsNullOrWhiteSpace(item.Session.Email))
                mailWindow.SetRecipient(item.Session.Email);
            mailWindow.Activate();
        }

        /// <summary>
        /// Puts the plain-text transcript on the system clipboard through a DataPackage.
        /// </summary>
        private void ExportCopyButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(SessionsListView.SelectedItem is SessionDisplayItem item)) return;

            var text = BuildTranscriptText(item.Session, _sessionMessages);
            var package = new global::Windows.ApplicationModel.DataTransfer.DataPackage();
            package.SetText(text);
            global::Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);

            ShowFeedback("Transcript copied to clipboard.", InfoBarSeverity.Success);
        }

        /// <summary>
        /// Lets the user save the selected transcript as .txt or .html. Any failure, including
        /// picker and write errors, is reported in the InfoBar rather than thrown.
        /// </summary>
        private async void ExportSaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(SessionsListView.SelectedItem is SessionDisplayItem item))
            {
                ShowFeedback("Select a session to save its transcript.", InfoBarSeverity.Warning);
                return;
            }
            try
            {
                var picker = new global::Windows.Storage.Pickers.FileSavePicker
                {
                    SuggestedStartLocation = global::Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
                };
                picker.FileTypeChoices.Add("Plain text", new List<string> { ".txt" });
                picker.FileTypeChoices.Add("HTML document", new List<string> { ".html" });
                // The suggested name has the form chat-<name>-yyyy-MM-dd-HHmm. The current time
                // replaces BeginTime when BeginTime is the default DateTime.
                var sanitized = SanitizeFilename(item.VisitorName ?? "chat");
                var datePart = item.Session.BeginTime != default
                    ? item.Session.BeginTime.ToString("yyyy-MM-dd-HHmm")
                    : DateTime.Now.ToString("yyyy-MM-dd-HHmm");
                picker.SuggestedFileName = $"chat-{sanitized}-{datePart}";
                // In a desktop WinUI 3 window the picker has to be tied to the window handle
                // before it is shown, or showing it fails.
                InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));
                var file = await picker.PickSaveFileAsync();
                if (file == null) return;

                string content;
                // The chosen type is taken from the returned file's extension. Anything other than
                // .html is written as plain text.
                if (file.FileType.Equals(".html", StringComparison.OrdinalIgnoreCase))
                    content = BuildTranscriptHtml(item.Session, _sessionMessages);
                else
                    content = BuildTranscriptText(item.Session, _sessionMessages);

                await global::Windows.Storage.FileIO.WriteTextAsync(file, content);
                ShowFeedback("Saved to " + file.Name, InfoBarSeverity.Success);
            }
            catch (Exception ex)
            {
                ShowFeedback("Save failed: " + ex.Message, InfoBarSeverity.Error);
            }
        }

        /// <summary>
        /// Turns a visitor name into a file-name fragment: invalid characters become '_', spaces
        /// become '-', and the result is cut to 40 characters. For example "Visitor 12/3" becomes
        /// "Visitor-12_3", and blank input gives "chat".
        /// </summary>
        private static string SanitizeFilename(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return "chat";
            var invalid = System.IO.Path.GetInvalidFileNameChars();
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
                sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            var sanitized = sb.ToString().Trim().Replace(' ', '-');
            // The Substring keeps only the first 40 characters, so a 55-character name is cut to
            // 40.
            return string.IsNullOrEmpty(sanitized) ? "chat" : sanitized.Length > 40 ? sanitized.Substring(0, 40) : sanitized;
        }

        /// <summary>
        /// Standalone HTML used for the saved file. It declares UTF-8 and its own page styles,
        /// omits Email, IP and Question rows that are empty, and puts a short time on each message
        /// that has one.
        /// </summary>
        private static string BuildTranscriptHtml(SupportSession session, List<ChatMessage> messages)
        {
            var sb = new StringBuilder();
            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html><head><meta charset=\"utf-8\">");
            sb.AppendLine($"<title>Chat Transcript — {H(session.DisplayName)}</title>");
            sb.AppendLine("<style>");
            sb.AppendLine("body{font-family:-apple-system,Segoe UI,Roboto,sans-serif;max-width:760px;margin:32px auto;padding:0 20px;color:#0f172a;line-height:1.55}");
            sb.AppendLine("h1{font-size:22px;margin:0 0 4px}");
            sb.AppendLine(".meta{color:#64748b;font-size:13px;margin:0 0 20px}");
            sb.AppendLine(".meta dt{display:inline-block;width:110px;color:#94a3b8}");
            sb.AppendLine(".meta dd{display:inline;margin:0}");
            sb.AppendLine(".meta dl{margin:0}");
            sb.AppendLine(".msg{margin:12px 0;padding:10px 14px;border-radius:10px;background:#f1f5f9;border:1px solid #e2e8f0}");
            sb.AppendLine(".msg .who{font-weight:700;color:#1e293b;font-size:13px;margin:0 0 4px}");
            sb.AppendLine(".msg .when{color:#94a3b8;font-size:11px;float:right;font-weight:normal}");
            sb.AppendLine(".msg .txt{white-space:pre-wrap;font-size:14px;color:#0f172a}");
            sb.AppendLine("</style></head><body>");
            sb.AppendLine($"<h1>Chat Transcript — {H(session.DisplayName ?? "Visitor")}</h1>");
            sb.AppendLine("<dl class=\"meta\">");
            // Both dates go through H, but they are formatted first, so the "g" pattern of the
            // current culture decides their text.
            sb.AppendLine($"<dt>Date</dt><dd>{H(session.BeginTime.ToString("g"))} &mdash; {H(session.ActiveTime.ToString("g"))}</dd><br>");
            if (!string.IsNullOrEmpty(session.Email)) sb.AppendLine($"<dt>Email</dt><dd>{H(session.Email)}</dd><br>");
            if (!string.IsNullOrEmpty(session.IPAddress)) sb.AppendLine($"<dt>IP</dt><dd>{H(session.IPAddress)}</dd><br>");
            if (!string.IsNullOrEmpty(session.Question)) sb.AppendLine($"<dt>Question</dt><dd>{H(session.Question)}</dd><br>");
            sb.AppendLine("</dl>");
            foreach (var msg in messages)
            {
                var who = H(msg.Sender?.DisplayName ?? "Unknown");
                // A message whose ClientTime is the default DateTime gets an empty time span, not
                // a bogus time.
                var when = msg.ClientTime != default ? H(msg.ClientTime.ToString("t")) : "";
                sb.AppendLine($"<div class=\"msg\">");
                sb.AppendLine($"  <div class=\"who\">{who}<span class=\"when\">{when}</span></div>");
                sb.AppendLine($"  <div class=\"txt\">{H(msg.Text)}</div>");
                sb.AppendLine("</div>");
            }
            sb.AppendLine("</body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// Plain-text transcript used for email, the clipboard and .txt saves. The header lines are
        /// followed by a blank line, then one "[sender]: text" line per message.
        /// </summary>
        private static string BuildTranscriptText(SupportSession session, List<ChatMessage> messages)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Visitor: {session.DisplayName ?? "Unknown"}");
            sb.AppendLine($"Date: {session.BeginTime:g} - {session.ActiveTime:g}");
            sb.AppendLine($"Email: {session.Email ?? "--"}");
            sb.AppendLine($"IP: {session.IPAddress ?? "--"}");
            sb.AppendLine($"Question: {session.Question ?? "--"}");
            sb.AppendLine();

            foreach (var msg in messages)
            {
                var sender = msg.Sender?.DisplayName ?? "Unknown";
                sb.AppendLine($"[{sender}]: {msg.Text}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// On a new selection it shows the session header at once, then requests the messages.
        /// OnChatEvent fills in the full transcript when the message END event arrives.
        /// </summary>
        private async void SessionsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selection, the empty-state panel stays hidden during a search; otherwise its
            // text depends on whether the search returned any sessions.
            if (!(SessionsListView.SelectedItem is SessionDisplayItem item))
            {
                // Show appropriate empty state
                if (_isSearching)
                {
                    EmptyState.Visibility = Visibility.Collapsed;
                }
                else
                {
                    EmptyStateText.Text = _sessions.Count == 0 ? "No sessions found for the selected filters." : "Select a session to view the transcript";
                    EmptyState.Visibility = Visibility.Visible;
                }
                return;
            }

            EmptyState.Visibility = Visibility.Collapsed;
            // Clearing here stops messages of the previous session from appearing in the new
            // transcript or in exports before the new messages arrive.
            _sessionMessages.Clear();

            try
            {
                // Show initial transcript
                await TranscriptWebView.EnsureCoreWebView2Async();
                // This one-argument overload is the header-only page with a "Loading messages..."
                // placeholder, not the static two-argument transcript builder.
                var html = BuildTranscriptHtml(item.Session);
                TranscriptWebView.NavigateToString(html);

                // Request messages
                _client?.LoadSessionMessages(item.Session.SessionId);
            }
            catch { }
        }

        /// <summary>
        /// Header-only page shown while messages load. Unlike the other builders it also lists
        /// Browser and Platform, and it uses H so that null fields become "--".
        /// </summary>
        private string BuildTranscriptHtml(SupportSession session)
        {
            return $@"<!DOCTYPE html>
<html>
<head>
<style>
body {{ font-family: 'Segoe UI Variable', 'Segoe UI', sans-serif; padding: 16px; margin: 0; background: transparent; }}
.header {{ margin-bottom: 16px; padding-bottom: 12px; border-bottom: 1px solid #e0e0e0; }}
.field {{ margin: 4px 0; color: #555; font-size: 13px; }}
.label {{ font-weight: 600; color: #333; }}
h2 {{ margin: 0 0 8px 0; font-size: 16px; }}
</style>
</head>
<body>
<div class='header'>
    <h2>{H(session.DisplayName ?? "Unknown Visitor")}</h2>
    <div class='field'><span class='label'>Date:</span> {session.BeginTime:g} &ndash; {session.ActiveTime:g}</div>
    <div class='field'><span class='label'>Email:</span> {H(session.Email ?? "--")}</div>
    <div class='field'><span class='label'>IP:</span> {H(session.IPAddress ?? "--")}</div>
    <div class='field'><span class='label'>Browser:</span> {H(session.Browser ?? "--")}</div>
    <div class='field'><span class='label'>Platform:</span> {H(session.Platform ?? "--")}</div>
    <div class='field'><span class='label'>Question:</span> {H(session.Question ?? "--")}</div>
</div>
<p style='color:#999; font-size:12px;'>Loading messages...</p>
</body>
</html>";
        }

        /// <summary>
        /// Reuses the single InfoBar for every status message; each call overwrites the text and
        /// severity and reopens it.
        /// </summary>
        private void ShowFeedback(string message, InfoBarSeverity severity)
        {
            FeedbackInfoBar.Message = message;
            FeedbackInfoBar.Severity = severity;
            FeedbackInfoBar.IsOpen = true;
        }
    }
}

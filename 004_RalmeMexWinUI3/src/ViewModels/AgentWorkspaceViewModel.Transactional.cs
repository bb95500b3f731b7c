/*
 * Handles the agent's conversation actions (invite, monitor, close), loads reply presets and saved
 * URLs from XML asset files with built-in defaults, and rebuilds the derived workspace state the
 * UI binds to. Actions change the selected conversation or the backing lists, then call
 * RefreshWorkspaceCollections and RefreshConversationStudio. RefreshWorkspaceCollections filters
 * and sorts the visitor and conversation lists and syncs them into the bound observable
 * collections. It then re-picks the selection if it was filtered out and finishes with
 * RebuildWorkspaceState, which recomputes metrics and, through RebuildOperationsCenter, the desk
 * health text and alerts. The visitor sort column and direction and the status pill key are fields
 * shared between these steps and the public setters that change them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;

namespace RalmeMex.WinUI3.ViewModels
{
    public sealed partial class AgentWorkspaceViewModel
    {
        /// <summary>
        /// Runs the guards in order, and each failure only sets WorkspaceBanner and returns. If the
        /// desk is not attached to a live session, the invite is recorded only in the local
        /// transcript. If it is attached, the invite is recorded only when LiveInvite returns true.
        /// </summary>
        public void InviteAgentToSelectedConversation()
        {
            if (SelectedConversation is null)
            {
                WorkspaceBanner = "Choose a conversation before inviting another agent.";
                return;
            }

            // An explicit SelectedTransferTarget wins even if it names the current agent. The
            // fallback picks the first target whose name differs from CurrentAgentName ignoring
            // case. This is why the self check below is still needed.
            var invitee = SelectedTransferTarget ?? TransferTargets.FirstOrDefault(target => !string.Equals(target.Name, CurrentAgentName, StringComparison.OrdinalIgnoreCase));
            if (invitee is null)
            {
                WorkspaceBanner = "No other agent is available to invite.";
                return;
            }

            if (IsTransferTargetSelf(invitee))
            {
                WorkspaceBanner = "You are already in this conversation — invite a different agent.";
                return;
            }

            // LiveInvite runs only when a live session is attached. If it returns false, the
            // method stops before anything is written to the transcript or activity log.
            if (IsLiveSessionAttached && !LiveInvite(SelectedConversation, invitee))
            {
                WorkspaceBanner = "The desk is not connected. Connect before inviting agents.";
                return;
            }

            var inviteeName = invitee.Name;
            // The transcript entry is added only after every guard and the live call have passed,
            // so a refused invite leaves the transcript unchanged.
            GetTranscript(SelectedConversation).Add(CreateTranscriptMessage("System", $"Invitation sent to {inviteeName} to join the conversation.", "System event", false));
            TranscriptStatus = $"Invite sent to {inviteeName} for {SelectedConversation.CustomerName}.";
            RefreshConversationStudio();
            RaiseConversationStudioSummaryProperties();
            WorkspaceBanner = $"Invite sent to {inviteeName} for {SelectedConversation.CustomerName}.";
            AddActivity("Invite sent", $"{inviteeName} was invited into the {SelectedConversation.CustomerName} conversation.");
        }

        /// <summary>
        /// Marks the selected conversation as Monitoring/Observed and clears its typing flag
        /// locally, whether or not a live session exists. A session client for the user is ensured
        /// only when attached and the conversation has a UserId.
        /// </summary>
        public void MonitorSelectedConversation()
        {
            if (SelectedConversation is null)
            {
                WorkspaceBanner = "Choose a conversation before enabling monitor mode.";
                return;
            }

            SelectedConversation.Stage = "Monitoring";
            SelectedConversation.Sentiment = "Observed";
            SelectedConversation.IsTyping = false;

            if (IsLiveSessionAttached && !string.IsNullOrEmpty(SelectedConversation.UserId))
            {
                EnsureSessionClient(SelectedConversation.UserId);
            }

            GetTranscript(SelectedConversation).Add(CreateTranscriptMessage("System", "Monitor mode enabled for this conversation in the WinUI studio.", "System event", false));
            // RefreshWorkspaceCollections runs after the stage change because Stage is one of the
            // fields the conversation text filter searches. The conversation's place in the
            // filtered list can therefore change.
            UpdateFocusedConversation();
            RefreshConversationStudio();
            RefreshWorkspaceCollections();
            RaiseConversationStudioSummaryProperties();
            WorkspaceBanner = $"Monitor mode enabled for {SelectedConversation.CustomerName}.";
            AddActivity("Monitor enabled", $"{SelectedConversation.CustomerName} is now in monitor mode.");
        }

        /// <summary>
        /// Closing removes the conversation from the workspace and drops the per-conversation state
        /// kept under its key. If a live session is attached and the conversation has a UserId, the
        /// live side is closed first.
        /// </summary>
        public void CloseSelectedConversation()
        {
            if (SelectedConversation is null)
            {
                WorkspaceBanner = "Choose a conversation before closing it.";
                return;
            }

            // Name and key are captured up front because, once the conversation leaves
            // _allConversations, RefreshWorkspaceCollections replaces SelectedConversation with
            // the first remaining filtered conversation, or null.
            var closedConversationName = SelectedConversation.CustomerName;
            var closedConversationKey = ConversationKey(SelectedConversation);

            if (IsLiveSessionAttached && !string.IsNullOrEmpty(SelectedConversation.UserId))
            {
                LiveCloseConversation(SelectedConversation.UserId);
            }

            _allConversations.Remove(SelectedConversation);
            _conversationDrafts.Remove(closedConversationKey);
            // Drafts are persisted right after the removal, so the stored draft set no longer
            // holds the closed conversation's text.
            DraftStore.Persist(_conversationDrafts);
            _pushUrlDrafts.Remove(closedConversationKey);
            _coBrowseSessionStates.Remove(closedConversationKey);

            // Collections are refreshed before the studio so the studio loads whichever
            // conversation became selected.
            RefreshWorkspaceCollections();
            RefreshConversationStudio();
            RaiseConversationStudioSummaryProperties();
            WorkspaceBanner = $"Closed the {closedConversationName} conversation in the native workspace.";
            AddActivity("Conversation closed", $"{closedConversationName} was removed from the active conversation studio.");
        }

        /// <summary>
        /// Both collections are cleared first, so repeated calls don't duplicate entries. Each of
        /// the three files is optional and read only if its path is non-empty and exists. Defaults
        /// are added only when a collection is still empty afterwards. XDocument.Load throws on
        /// malformed XML, and nothing here catches it.
        /// </summary>
        private void LoadSavedConversationAssets()
        {
            ReplyPresets.Clear();
            SavedUrls.Clear();

            var cannedFilePath = FindLegacyCannedAssetFile();
            if (!string.IsNullOrEmpty(cannedFilePath) && File.Exists(cannedFilePath))
            {
                var cannedDocument = XDocument.Load(cannedFilePath);
                // Descendants finds msg elements at any depth, unlike the snippet and url readers
                // below, which take only direct children of the root.
                foreach (var item in cannedDocument.Descendants("msg"))
                {
                    // A msg is skipped if it or any ancestor has hide="1". For example, an
                    // unmarked msg inside a group marked hide="1" is hidden, while hide="0" or a
                    // missing attribute keeps it.
                    if (item.AncestorsAndSelf().Any(element => (string?)element.Attribute("hide") == "1"))
                    {
                        continue;
                    }

                    // item.Value is the concatenated text of all nested text nodes, converted to
                    // plain text. A missing name becomes "Canned reply" and a missing shortcut
                    // becomes an empty string.
                    AddReplyPreset((string?)item.Attribute("name") ?? "Canned reply", ConvertLegacyReplyToPlainText(item.Value), (string?)item.Attribute("shortcut") ?? string.Empty);
                }
            }

            var snippetsFilePath = FindLegacyAssetFile("snippets.xml");
            if (!string.IsNullOrEmpty(snippetsFilePath) && File.Exists(snippetsFilePath))
            {
                var snippetsDocument = XDocument.Load(snippetsFilePath);
                foreach (var item in snippetsDocument.Root?.Elements("snippet") ?? [])
                {
                    // Same mapping as canned replies, with "Snippet" as the fallback name.
                    AddReplyPreset((string?)item.Attribute("name") ?? "Snippet", ConvertLegacyReplyToPlainText(item.Value), (string?)item.Attribute("shortcut") ?? string.Empty);
                }
            }

            var urlsFilePath = FindLegacyAssetFile("urls.xml");
            if (!string.IsNullOrEmpty(urlsFilePath) && File.Exists(urlsFilePath))
            {
                var urlsDocument = XDocument.Load(urlsFilePath);
                foreach (var item in urlsDocument.Root?.Elements("url") ?? [])
                {
                    // Title is the trimmed element text when it has any non-whitespace, otherwise
                    // the href, otherwise "Saved URL". For example, <url href="x"> </url> gets the
                    // title "x". Url is empty when href is absent.
                    SavedUrls.Add(new SavedUrl
                    {
                        Title = !string.IsNullOrWhiteSpace(item.Value) ? item.Value.Trim() : (string?)item.Attribute("href") ?? "Saved URL",
                        Url = (string?)item.Attribute("href") ?? string.Empty
                    });
                }
            }

            // The four default presets appear only when every file yielded none; a single preset
            // from any file suppresses all of them.
            if (ReplyPresets.Count == 0)
            {
                AddReplyPreset("Check now", "Thanks for the detail. I am checking that now.", "/check");
                AddReplyPreset("Take over", "I can take over this request and walk through the next step with you.", "/takeover");
                AddReplyPreset("Transcript", "I am sending a transcript and internal note so the next teammate has context.", "/transcript");
                AddReplyPreset("Monitor", "I have enabled monitoring on this session while we verify the page state.", "/monitor");
            }

            if (SavedUrls.Count == 0)
            {
                SavedUrls.Add(new SavedUrl { Title = "Pricing", Url = "https://www.supportdesk.example/pricing" });
                SavedUrls.Add(new SavedUrl { Title = "Embed docs", Url = "https://www.supportdesk.example/docs/embed" });
                SavedUrls.Add(new SavedUrl { Title = "Security", Url = "https://www.supportdesk.example/security" });
            }
        }

        /// <summary>
        /// Has two branches that both end with UpdateConversationFacts, UpdateSessionPages and the
        /// summary property raise. With no selection, every studio field is reset to placeholder
        /// text and the drafts are emptied. Otherwise the transcript and per-conversation drafts
        /// are loaded by ConversationKey.
        /// </summary>
        private void RefreshConversationStudio()
        {
            if (SelectedConversation is null)
            {
                ActiveConversationMessages = [];
                FilteredConversationMessages = [];
                ConversationWorkspaceTitle = "Select a conversation";
                ConversationWorkspaceSubtitle = "The native WinUI conversation studio loads when you pick a chat.";
                ConversationParticipantsSummary = "No participants";
                ConversationRoutingSummary = "Routing details will appear here.";
                TypingIndicator = "No one is typing right now.";
                ComposerAssistHint = "Use quick replies, emoji, or rich text shortcuts before sending.";
                ComposerText = string.Empty;
                PushUrlDraft = string.Empty;
                SessionTagDraft = string.Empty;
                SessionNoteDraft = string.Empty;
                AttachmentPathDraft = string.Empty;
                TranscriptEmailDraft = string.Empty;
                UpdateConversationFacts();
                UpdateSessionPages();
                RaiseConversationStudioSummaryProperties();
                return;
            }

            // The transcript collection for the selected conversation becomes the active list, and
            // the transcript filter is applied again every time a conversation is loaded here.
            ActiveConversationMessages = GetTranscript(SelectedConversation);
            ApplyTranscriptFilter();
            ConversationWorkspaceTitle = SelectedConversation.CustomerName;
            ConversationWorkspaceSubtitle = $"{SelectedConversation.Department} | {SelectedConversation.Stage} | {SelectedConversation.Duration}";
            ConversationParticipantsSummary = $"{SelectedConversation.CustomerName}, {SelectedConversation.AgentName}, routing desk";
            ConversationRoutingSummary = $"{SelectedConversation.Sentiment} | Owned by {SelectedConversation.AgentName} | {SelectedConversation.Stage}";
            // Shows the typing notice while IsTyping is set, otherwise the unread count. Monitor
            // mode clears IsTyping, so monitored chats show the unread count.
            TypingIndicator = SelectedConversation.IsTyping ? $"{SelectedConversation.CustomerName} is typing a message..." : $"Unread items: {SelectedConversation.UnreadCount}";
            // Each draft comes from its own dictionary under the same ConversationKey, and a
            // missing entry yields an empty string.
            ComposerText = _conversationDrafts.TryGetValue(ConversationKey(SelectedConversation), out var draft) ? draft : string.Empty;
            // Without a saved push URL, this falls back to the selected visitor's BrowseUrl. That
            // visitor is chosen separately from the conversation.
            PushUrlDraft = _pushUrlDrafts.TryGetValue(ConversationKey(SelectedConversation), out var pushUrl) ? pushUrl : SelectedVisitor?.BrowseUrl ?? string.Empty;
            SessionTagDraft = _sessionTags.TryGetValue(ConversationKey(SelectedConversation), out var tag) ? tag : string.Empty;
            SessionNoteDraft = _sessionNotes.TryGetValue(ConversationKey(SelectedConversation), out var note) ? note : string.Empty;
            TranscriptEmailDraft = SelectedVisitor?.Email ?? string.Empty;
            UpdateConversationFacts();
            UpdateSessionPages();
            RaiseConversationStudioSummaryProperties();
        }

        /// <summary>
        /// Builds lazy LINQ queries and narrows them step by step. Team, workload and free text
        /// apply to both lists. Status pill and country apply only to visitors, and only visitors
        /// are sorted. The predicates actually run at the ToList calls, against the current field
        /// values.
        /// </summary>
        private void RefreshWorkspaceCollections()
        {
            var visitorQuery = _allVisitors.AsEnumerable();
            var conversationQuery = _allConversations.AsEnumerable();

            // Labels are compared ordinally to detect the "all" choice, while department matching
            // itself ignores case.
            if (!string.Equals(SelectedTeamView, AllTeamsLabel, StringComparison.Ordinal))
            {
                visitorQuery = visitorQuery.Where(item => string.Equals(item.Department, SelectedTeamView, StringComparison.OrdinalIgnoreCase));
                conversationQuery = conversationQuery.Where(item => string.Equals(item.Department, SelectedTeamView, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.Equals(SelectedWorkloadFilter, AllTrafficLabel, StringComparison.Ordinal))
            {
                visitorQuery = visitorQuery.Where(MatchesWorkload);
                conversationQuery = conversationQuery.Where(MatchesWorkload);
            }

            // The pill key is already lower-cased by SetStatusPill, so a plain comparison to "all"
            // is enough here.
            if (_selectedStatusPill != "all")
            {
                visitorQuery = visitorQuery.Where(MatchesStatusPill);
            }

            if (!string.IsNullOrEmpty(_selectedCountryFilter) && !string.Equals(_selectedCountryFilter, AllCountriesLabel, StringComparison.Ordinal))
            {
                visitorQuery = visitorQuery.Where(item => ContainsIgnoreCase(item.Location, _selectedCountryFilter));
            }

            if (!string.IsNullOrWhiteSpace(VisitorFilterText))
            {
                // The query is trimmed once and matched as a case-insensitive substring. For
                // example, "bill" matches a visitor whose Department is "Billing". Visitors and
                // conversations are searched on different fields.
                var query = VisitorFilterText.Trim();
                visitorQuery = visitorQuery.Where(item => ContainsIgnoreCase(item.Name, query) || ContainsIgnoreCase(item.Page, query) || ContainsIgnoreCase(item.Location, query) || ContainsIgnoreCase(item.Department, query) || ContainsIgnoreCase(item.Intent, query));
                conversationQuery = conversationQuery.Where(item => ContainsIgnoreCase(item.CustomerName, query) || ContainsIgnoreCase(item.Department, query) || ContainsIgnoreCase(item.LastMessage, query) || ContainsIgnoreCase(item.AgentName, query) || ContainsIgnoreCase(item.Stage, query));
            }

            // Maps the active column key to a sort. "visits" orders by SessionCount directly, and
            // the other known keys go through Sorted as strings. Any other key, including none
            // set, keeps the filtered order.
            IEnumerable<VisitorSummary> sortedVisitors = _visitorSortColumn switch
            {
                "location" => Sorted(visitorQuery, v => v.Location),
                "visitor" => Sorted(visitorQuery, v => v.Name),
                "status" => Sorted(visitorQuery, v => v.Status),
                "duration" => Sorted(visitorQuery, v => v.Duration),
                "visits" => _visitorSortDescending ? visitorQuery.OrderByDescending(v => v.SessionCount) : visitorQuery.OrderBy(v => v.SessionCount),
                "platform" => Sorted(visitorQuery, v => v.PlatformSummary),
                "domain" => Sorted(visitorQuery, v => v.Domain),
                "referrer" => Sorted(visitorQuery, v => v.ReferrerDomain),
                "dns" => Sorted(visitorQuery, v => v.DnsName),
                _ => visitorQuery
            };

            visitorQuery = sortedVisitors;

            // SyncCollection edits the bound collections in place instead of replacing them, so
            // list bindings see individual inserts, moves and removals.
            SyncCollection(FilteredVisitors, visitorQuery.ToList());
            SyncCollection(FilteredConversations, conversationQuery.ToList());

            // A selection that was filtered out, or was never set, falls back to the first
            // filtered item, or null when the list is empty.
            if (SelectedVisitor is null || !FilteredVisitors.Contains(SelectedVisitor))
            {
                SelectedVisitor = FilteredVisitors.FirstOrDefault();
            }

            if (SelectedConversation is null || !FilteredConversations.Contains(SelectedConversation))
            {
                SelectedConversation = FilteredConversations.FirstOrDefault();
            }

            // Runs last because the metrics and summaries read the counts of the collections just
            // synced.
            RebuildWorkspaceState();
        }

        /// <summary>
        /// Applies the shared direction flag with an ordinal ignore-case comparer. LINQ ordering is
        /// stable, so ties keep their filtered order.
        /// </summary>
        private IEnumerable<VisitorSummary> Sorted(IEnumerable<VisitorSummary> source, Func<VisitorSummary, string?> key)
        {
            return _visitorSortDescending
                ? source.OrderByDescending(key, StringComparer.OrdinalIgnoreCase)
                : source.OrderBy(key, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Choosing the active column again flips the direction, and choosing a new column starts
        /// ascending. For example, "visitor", "visitor", "location" gives visitor ascending, then
        /// visitor descending, then location ascending.
        /// </summary>
        public void SortVisitorsBy(string column)
        {
            if (string.Equals(_visitorSortColumn, column, StringComparison.Ordinal))
            {
                _visitorSortDescending = !_visitorSortDescending;
            }
            else
            {
                _visitorSortColumn = column;
                _visitorSortDescending = false;
            }

            RefreshWorkspaceCollections();
        }

        /// <summary>
        /// Returns an arrow only for the active column, with a leading space so it can be appended
        /// straight to header text.
        /// </summary>
        public string VisitorSortIndicator(string column)
        {
            if (!string.Equals(_visitorSortColumn, column, StringComparison.Ordinal)) return string.Empty;
            return _visitorSortDescending ? " ▼" : " ▲";
        }

        /// <summary>
        /// Reorders target to match desired in two passes. The first pass walks backwards, so
        /// RemoveAt never shifts an index not yet visited. The second pass walks desired in order,
        /// inserting missing items and moving misplaced ones. Contains and IndexOf use Equals,
        /// which is reference identity unless T overrides it. Example: target [A,B,C] and desired
        /// [C,A]: removal gives [A,C]; at index 0, C is at 1 and moves to 0, giving [C,A]; A is
        /// already at 1.
        /// </summary>
        private static void SyncCollection<T>(ObservableCollection<T> target, List<T> desired) where T : class
        {
            for (var index = target.Count - 1; index >= 0; index--)
            {
                if (!desired.Contains(target[index]))
                {
                    target.RemoveAt(index);
                }
            }

            for (var index = 0; index < desired.Count; index++)
            {
                var item = desired[index];
                var existingIndex = target.IndexOf(item);
                if (existingIndex == -1)
                {
                    // The Math.Min clamp keeps Insert within bounds if the target is still shorter
                    // than the index being filled.
                    target.Insert(Math.Min(index, target.Count), item);
                }
                else if (existingIndex != index && index < target.Count)
                {
                    // Move is reached only when the target index exists, which the index <
                    // target.Count test checks.
                    target.Move(existingIndex, index);
                }
            }
        }

        /// <summary>
        /// Recomputes the connection label and accent colour from IsConnected, the status line and
        /// the four metric tiles. The tiles are updated by setting Value and Detail on the existing
        /// metric objects. Visitor and chat counts use the filtered lists, while the queue count
        /// uses the whole Queue.
        /// </summary>
        private void RebuildWorkspaceState()
        {
            ConnectionState = IsConnected ? UiText.T("status.connected", "Connected") : UiText.T("status.disconnected", "Disconnected");
            ConnectionAccentBrush = IsConnected ? CreateBrush(24, 183, 160) : CreateBrush(220, 94, 71);
            WorkspaceSubtitle = IsConnected
                ? "Desktop console with queue control, desk filters, and live agent tools."
                : "Desktop console in review mode. Reconnect to resume desk operations.";
            StatusSummary = $"{FilteredVisitors.Count} visitors · {Queue.Count} waiting · {FilteredConversations.Count} chats";
            FooterNote = "Use Options to update desk ID, secure chat, WebSocket, and proxy settings.";

            _visitorsMetric.Value = FilteredVisitors.Count.ToString();
            _visitorsMetric.Detail = IsConnected
                ? FilteredVisitors.Count == 0
                    ? "No visitors on the site right now"
                    : "Live visitor sessions on your site"
                : "Connect to load live traffic";
            _queueMetric.Value = Queue.Count.ToString();
            // Max runs only when the queue is non-empty, because Max on an empty sequence throws
            // InvalidOperationException.
            _queueMetric.Detail = Queue.Count == 0 ? "Queue is clear" : $"Oldest wait: {Queue.Max(item => item.WaitTime)}";
            _conversationsMetric.Value = FilteredConversations.Count.ToString();
            _conversationsMetric.Detail = IsConnected ? "Agents can take over live chats" : "Reconnect to resume handoff";
            var onlineAgentCount = CountOnlineAgents();
            _migrationMetric.Value = onlineAgentCount.ToString();
            _migrationMetric.Detail = onlineAgentCount == 0 ? "Waiting for the live roster" : "Signed in to this desk";

            // The operations center is rebuilt before the change notifications are raised, so
            // bindings read the updated values.
            RebuildOperationsCenter();
            RaiseLegacyShellPropertyChanges();
            RaisePropertyChanged(nameof(ConnectButtonLabel));
        }

        /// <summary>
        /// Title, message, severity and playbook all follow the same precedence: background mode,
        /// then desk lock, then disconnected, then three or more queued requests. Only the playbook
        /// adds further steps: the follow-up filter, then AI assist. For example, a locked and
        /// disconnected desk reports "Desk locked" with Warning severity.
        /// </summary>
        private void RebuildOperationsCenter()
        {
            // The summary is one pipe-separated line that lists the team view, workload filter and
            // each toggle's state.
            OperationsSummary = $"{SelectedTeamView} | {SelectedWorkloadFilter} | Notifications {(NotificationsEnabled ? "on" : "off")} | AI assist {(AiAssistEnabled ? "pilot on" : "off")}";
            OperationsSummary += AlwaysOnTopEnabled ? " | Window pinned" : " | Window free";
            OperationsSummary += BackgroundModeEnabled ? " | Background mode" : " | Foreground mode";
            OperationsSummary += IsWorkspaceLocked ? " | Desk locked" : " | Desk unlocked";

            DeskHealthTitle = BackgroundModeEnabled
                ? "Desk in background"
                : IsWorkspaceLocked
                    ? "Desk locked"
                    : !IsConnected
                        ? "Desk disconnected"
                        : Queue.Count >= 3
                            ? "Queue needs attention"
                            : "Desk is ready";
            DeskHealthMessage = BackgroundModeEnabled
                ? "The workspace is minimized for background running. Restore it before handling a live request or writing a handoff note."
                : IsWorkspaceLocked
                    ? "The desk is locked. Unlock the workspace before handling new requests or reviewing follow-ups."
                    : !IsConnected
                        ? "The workspace is in review mode. Reconnect before accepting new chats."
                        : Queue.Count >= 3
                            ? $"There are {Queue.Count} requests waiting. Focus on {SelectedTeamView.ToLowerInvariant()} traffic or accept the next request."
                            : "Queue pressure is healthy. Use the filters above to focus on a team or a workload slice.";
            // Only the lock and disconnected states give Warning. Queue pressure is Informational,
            // and Success appears only when none of the checks apply.
            DeskHealthSeverity = BackgroundModeEnabled
                ? Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational
                : IsWorkspaceLocked
                    ? Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning
                    : !IsConnected
                        ? Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning
                        : Queue.Count >= 3
                            ? Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational
                            : Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success;
            PlaybookTitle = BackgroundModeEnabled
                ? "Bring the desk forward"
                : IsWorkspaceLocked
                    ? "Unlock the desk to continue"
                    : !IsConnected
                        ? "Reconnect before taking new work"
                        : Queue.Count >= 3
                            ? "Start with a queue sweep"
                            : SelectedWorkloadFilter == FollowUpFilterLabel
                                ? "Finish the follow-up pass"
                                : AiAssistEnabled
                                    ? "Hybrid desk preview is ready"
                                    : "Keep the desk moving";
            PlaybookMessage = BackgroundModeEnabled
                ? "Background mode is handy while you work elsewhere, but restore the desk before taking ownership of a chat or reviewing the inspector."
                : IsWorkspaceLocked
                    ? "The workspace is intentionally paused. Unlock it when you are ready to resume queue work, follow-up review, and inspector changes."
                    : !IsConnected
                        ? "Published builds stay usable in review mode, but the quick actions should wait until the desk reconnects."
                        : Queue.Count >= 3
                            ? "Use Triage queue to pivot into the waiting workload, then accept or inspect the oldest requests."
                            : SelectedWorkloadFilter == FollowUpFilterLabel
                                ? "Review flagged visitors, retention chats, and saved internal notes before the next handoff."
                                : AiAssistEnabled
                                    ? "Preview AI mode keeps active conversations visible while the desktop gets ready for hybrid routing."
                                    : "Quick actions can steer the desk toward waiting chats, hybrid preview, or follow-up review in one step.";

            // Alerts are cleared and rebuilt on every call. Each condition is checked on its own,
            // so several can show at once, in the order they are added.
            OperationsAlerts.Clear();
            if (!IsConnected)
            {
                OperationsAlerts.Add(CreateAlert("Reconnect the desk", "Published builds stay open in review mode, but live accepts should wait until the desk reconnects.", "Attention", 243, 165, 61));
            }

            if (BackgroundModeEnabled)
            {
                OperationsAlerts.Add(CreateAlert("Background mode active", "The workspace is minimized in the background. Restore it before accepting a queue request or writing a handoff note.", "Background", 15, 111, 219));
            }

            if (IsWorkspaceLocked)
            {
                OperationsAlerts.Add(CreateAlert("Desk lock is active", "Unlock the workspace before taking ownership of chats, accepting queue requests, or writing handoff notes.", "Locked", 220, 94, 71));
            }

            if (Queue.Count >= 3)
            {
                OperationsAlerts.Add(CreateAlert("Queue pressure", $"The queue still has {Queue.Count} pending requests. Support and billing need a quick pass.", "Queue", 243, 165, 61));
            }

            if (AiAssistEnabled)
            {
                OperationsAlerts.Add(CreateAlert("AI assist pilot", "Draft assistance is visible in the WinUI shell so the desktop can prepare for hybrid agent routing.", "Pilot", 122, 82, 199));
            }

            // Raised when either notifications or sound is off, not only when both are.
            if (!NotificationsEnabled || !SoundEnabled)
            {
                OperationsAlerts.Add(CreateAlert("Attention signals muted", "One or more notification channels are muted. Keep the inspector visible while this is turned off.", "Muted", 220, 94, 71));
            }

            if (FocusModeEnabled)
            {
                OperationsAlerts.Add(CreateAlert("Focus mode pinned", "The inspector stays centered on the active visitor so agents can move faster through queue accepts and follow-ups.", "Ready", 24, 183, 160));
            }

            if (AlwaysOnTopEnabled)
            {
                OperationsAlerts.Add(CreateAlert("Window pinned", "Always-on-top mode is enabled so the desk stays visible while you work across other tools.", "Pinned", 15, 111, 219));
            }

            // "Desk stable" appears only when none of the conditions above added an alert.
            if (OperationsAlerts.Count == 0)
            {
                OperationsAlerts.Add(CreateAlert("Desk stable", "No urgent routing alerts right now. This is a good moment to work the active conversation list.", "Stable", 24, 183, 160));
            }
        }

        /// <summary>
        /// Read-only view of the pill key, which changes only through SetStatusPill.
        /// </summary>
        public string SelectedStatusPill => _selectedStatusPill;

        /// <summary>
        /// A null or whitespace key becomes "all", and any other key is trimmed and lower-cased, so
        /// " Chat " becomes "chat". An unchanged key returns early without a refresh. Unknown keys
        /// are still stored, and MatchesStatusPill then lets every visitor through.
        /// </summary>
        public void SetStatusPill(string key)
        {
            var normalized = string.IsNullOrWhiteSpace(key) ? "all" : key.Trim().ToLowerInvariant();
            if (_selectedStatusPill == normalized) return;
            _selectedStatusPill = normalized;
            RaisePropertyChanged(nameof(SelectedStatusPill));
            RefreshWorkspaceCollections();
        }

        /// <summary>
        /// Maps each pill key to exact, case-sensitive Status strings. "chat" covers both Chatting
        /// and Queued, and any other key matches every visitor.
        /// </summary>
        private bool MatchesStatusPill(VisitorSummary visitor)
        {
            return _selectedStatusPill switch
            {
                "ai" => visitor.Status == "AI handling",
                "chat" => visitor.Status == "Chatting" || visitor.Status == "Queued",
                "wait" => visitor.Status == "Waiting",
                "online" => visitor.Status == "Browsing",
                "away" => visitor.Status == "Away",
                _ => true
            };
        }

        /// <summary>
        /// Raises change notifications for each Legacy* label and the status pill labels, so
        /// bindings re-read them after the workspace state is rebuilt.
        /// </summary>
        private void RaiseLegacyShellPropertyChanges()
        {
            RaisePropertyChanged(nameof(LegacyConnectionLabel));
            RaisePropertyChanged(nameof(LegacyVisitorsLabel));
            RaisePropertyChanged(nameof(LegacyQueueLabel));
            RaisePropertyChanged(nameof(LegacyOfflineMessagesLabel));
            RaisePropertyChanged(nameof(LegacyLicenseLabel));
            RaisePropertyChanged(nameof(LegacyNetworkLabel));
            RaisePropertyChanged(nameof(LegacyConnectButtonLabel));
            RaiseStatusPillLabelChanges();
        }

    }
}

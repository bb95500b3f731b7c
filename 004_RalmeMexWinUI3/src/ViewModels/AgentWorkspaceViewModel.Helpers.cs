/*
 * Turns the selected visitor and the selected conversation into display strings and fact lists,
 * keeps the two selections pointing at the same customer, and maintains per-conversation notes,
 * transcripts and page history. All of that per-conversation data is keyed by ConversationKey.
 * Selection changes flow through UpdateFocusedVisitor and UpdateFocusedConversation. The two
 * Synchronize methods share the _isSynchronizingSelection flag, so setting one selection from the
 * other does not bounce back. Session notes live in two shared dictionaries: _sessionNoteItems
 * holds each note list and _sessionNotes holds a one-line summary, and the note methods here end
 * in UpdateSessionNotesSummaryFromItems to keep them aligned.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;

namespace RalmeMex.WinUI3.ViewModels
{
    public sealed partial class AgentWorkspaceViewModel : ObservableObject
    {
        /// <summary>
        /// Maps a status pill key to the number of entries in _allVisitors with a matching Status.
        /// "chat" counts both Chatting and Queued visitors, and any unrecognized key, including
        /// "all", falls through to the total count. Counts are taken over _allVisitors rather than
        /// the filtered lists, so pill numbers do not change when a workload filter is applied.
        /// </summary>
        private int CountVisitorsByPill(string key)
        {
            return key switch
            {
                "ai" => _allVisitors.Count(v => v.Status == "AI handling"),
                "chat" => _allVisitors.Count(v => v.Status is "Chatting" or "Queued"),
                "wait" => _allVisitors.Count(v => v.Status == "Waiting"),
                "online" => _allVisitors.Count(v => v.Status == "Browsing"),
                "away" => _allVisitors.Count(v => v.Status == "Away"),
                _ => _allVisitors.Count
            };
        }

        /// <summary>
        /// Each label is the localized pill text plus a live count; e.g. three visitors with Status
        /// "Waiting" give "Waiting 3" when UiText supplies the default. The values are computed on
        /// every read, so bound UI only refreshes when RaiseStatusPillLabelChanges is called.
        /// </summary>
        public string PillAllLabel => UiText.T("pill.all", "All") + " " + CountVisitorsByPill("all");
        public string PillAiLabel => UiText.T("pill.ai", "AI") + " " + CountVisitorsByPill("ai");
        public string PillChatLabel => UiText.T("pill.chat", "Chatting") + " " + CountVisitorsByPill("chat");
        public string PillWaitLabel => UiText.T("pill.wait", "Waiting") + " " + CountVisitorsByPill("wait");
        public string PillOnlineLabel => UiText.T("pill.online", "Online") + " " + CountVisitorsByPill("online");
        public string PillAwayLabel => UiText.T("pill.away", "Away") + " " + CountVisitorsByPill("away");

        /// <summary>
        /// Notifies bindings for all six pill labels; call it after _allVisitors or a visitor's
        /// Status changes, since the computed labels raise no notification of their own.
        /// </summary>
        private void RaiseStatusPillLabelChanges()
        {
            RaisePropertyChanged(nameof(PillAllLabel));
            RaisePropertyChanged(nameof(PillAiLabel));
            RaisePropertyChanged(nameof(PillChatLabel));
            RaisePropertyChanged(nameof(PillWaitLabel));
            RaisePropertyChanged(nameof(PillOnlineLabel));
            RaisePropertyChanged(nameof(PillAwayLabel));
        }

        /// <summary>
        /// Copies the selected visitor into the FocusedVisitor* display properties, or resets them
        /// to placeholder text when nothing is selected. Both branches end by reloading the visitor
        /// note, so the note editor follows the selection.
        /// </summary>
        private void UpdateFocusedVisitor()
        {
            if (SelectedVisitor is null)
            {
                FocusedVisitorName = "No visitor selected";
                FocusedVisitorSummary = "Choose a live visitor to inspect session details.";
                FocusedVisitorPage = "No active page";
                FocusedVisitorReferrer = "Referrer will appear here.";
                FocusedVisitorIntent = "Intent signals will appear once a visitor is selected.";
                FocusedVisitorEmail = "No email captured yet";
                FocusedVisitorFlagImage = null;
                // Clearing both collections keeps the details panel from listing facts and pages
                // of the previously selected visitor.
                VisitorFacts.Clear();
                VisitorPages.Clear();
                LoadVisitorNoteForSelected();
                return;
            }

            FocusedVisitorFlagImage = SelectedVisitor.CountryFlagImage;
            FocusedVisitorName = SelectedVisitor.Name;
            // e.g. Status "Chatting", Location "Berlin" and Department "Sales" yield "Chatting in
            // Berlin | Sales".
            FocusedVisitorSummary = $"{SelectedVisitor.Status} in {SelectedVisitor.Location} | {SelectedVisitor.Department}";
            FocusedVisitorPage = "Viewing " + SelectedVisitor.Page + " for " + SelectedVisitor.Duration;
            FocusedVisitorReferrer = "Referrer: " + SelectedVisitor.Referrer;
            FocusedVisitorIntent = SelectedVisitor.Intent;
            FocusedVisitorEmail = SelectedVisitor.Email;
            RebuildVisitorFacts(SelectedVisitor);
            LoadVisitorNoteForSelected();
        }

        /// <summary>
        /// Rebuilds VisitorFacts in a fixed display order and replaces VisitorPages with one entry
        /// per non-blank PageHistory string. Facts with blank values are dropped by AddVisitorFact,
        /// so the number of facts varies per visitor.
        /// </summary>
        private void RebuildVisitorFacts(VisitorSummary visitor)
        {
            VisitorFacts.Clear();
            AddVisitorFact("Status", visitor.Status);
            AddVisitorFact("Agent", visitor.AgentName);
            AddVisitorFact("Department", visitor.Department);
            AddVisitorFact("Duration", visitor.Duration);
            AddVisitorFact("Visits", visitor.SessionCountLabel);
            AddVisitorFact("Email", visitor.Email);
            // The flag text is prefixed only when CountryFlag is non-empty, so a visitor without
            // one shows just the location with no leading space.
            AddVisitorFact(
                "Location",
                string.IsNullOrEmpty(visitor.CountryFlag)
                    ? visitor.Location
                    : visitor.CountryFlag + " " + visitor.Location);
            AddVisitorFact("IP", visitor.IpAddress);
            AddVisitorFact("DNS", visitor.DnsName);
            AddVisitorFact("Language", visitor.Culture);
            AddVisitorFact("Browser", visitor.Browser);
            AddVisitorFact("Platform", visitor.Platform);
            AddVisitorFact("Resolution", visitor.ScreenSize);
            AddVisitorFact("Page title", visitor.PageTitle);
            AddVisitorFact("URL", visitor.BrowseUrl);
            AddVisitorFact("Referrer", visitor.Referrer);
            AddVisitorFact("Keyword", visitor.Keyword);
            AddVisitorFact("Question", visitor.Intent);
            AddVisitorFact("User agent", visitor.UserAgent);
            AddVisitorFact("Product", visitor.Product);
            AddVisitorFact("Signed in via", visitor.OAuthProvider);
            AddVisitorFact("Profile", visitor.OAuthHomePage);
            AddVisitorFact("Custom data", visitor.CustomData);
            AddVisitorFact("Context", visitor.ContextData);

            VisitorPages.Clear();
            // PageHistory holds plain strings, so each entry serves as both title and URL and no
            // visit time is available.
            foreach (var visit in visitor.PageHistory)
            {
                if (string.IsNullOrWhiteSpace(visit))
                {
                    continue;
                }

                VisitorPages.Add(new ConversationPageVisit
                {
                    Title = visit,
                    Url = visit,
                    TimeLabel = string.Empty,
                });
            }
        }

        /// <summary>
        /// Skips null, empty or whitespace values so the fact list shows only captured data.
        /// </summary>
        private void AddVisitorFact(string label, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            VisitorFacts.Add(new ConversationFact
            {
                Label = label,
                Value = value,
            });
        }

        /// <summary>
        /// Fills the FocusedConversation* properties from SelectedConversation. The internal note
        /// is looked up in _internalNotes by ConversationKey, so it follows the UserId when one is
        /// set and the customer name otherwise.
        /// </summary>
        private void UpdateFocusedConversation()
        {
            if (SelectedConversation is null)
            {
                FocusedConversationName = "No chat selected";
                FocusedConversationSummary = "Open conversations appear here with owner and stage context.";
                FocusedConversationMessage = "Conversation preview is waiting for a selected chat.";
                FocusedConversationOwner = "No owner";
                FocusedConversationSentiment = "No sentiment";
                FocusedConversationInternalNote = "No internal note yet.";
                return;
            }

            FocusedConversationName = SelectedConversation.CustomerName;
            FocusedConversationSummary = $"{SelectedConversation.Department} | {SelectedConversation.Stage} | {SelectedConversation.Duration}";
            FocusedConversationMessage = SelectedConversation.LastMessage;
            FocusedConversationOwner = "Owned by " + SelectedConversation.AgentName;
            FocusedConversationSentiment = SelectedConversation.Sentiment;
            FocusedConversationInternalNote = _internalNotes.TryGetValue(ConversationKey(SelectedConversation), out var note)
                ? "Internal note: " + note
                : "No internal note yet.";
        }

        /// <summary>
        /// Selects the conversation whose CustomerName equals the selected visitor's Name. It
        /// searches only FilteredConversations, so a conversation hidden by the current filter is
        /// not selected. When names repeat, the first match wins.
        /// </summary>
        private void SynchronizeConversationSelectionFromVisitor()
        {
            if (_isSynchronizingSelection || SelectedVisitor is null)
            {
                return;
            }

            var matchingConversation = FilteredConversations.FirstOrDefault(item => item.CustomerName == SelectedVisitor.Name);
            // Returning when the match is already selected avoids a redundant setter call and the
            // change handling it would run.
            if (matchingConversation is null || ReferenceEquals(matchingConversation, SelectedConversation))
            {
                return;
            }

            // The flag stays set while the SelectedConversation setter runs. If that setter
            // reaches SynchronizeVisitorSelectionFromConversation, the method returns at once
            // instead of setting SelectedVisitor back.
            _isSynchronizingSelection = true;
            SelectedConversation = matchingConversation;
            _isSynchronizingSelection = false;
        }

        /// <summary>
        /// Mirror of SynchronizeConversationSelectionFromVisitor. It matches FilteredVisitors by
        /// Name against the conversation's CustomerName and uses the same shared flag, so the two
        /// methods cannot call each other in a loop.
        /// </summary>
        private void SynchronizeVisitorSelectionFromConversation()
        {
            if (_isSynchronizingSelection || SelectedConversation is null)
            {
                return;
            }

            var matchingVisitor = FilteredVisitors.FirstOrDefault(item => item.Name == SelectedConversation.CustomerName);
            if (matchingVisitor is null || ReferenceEquals(matchingVisitor, SelectedVisitor))
            {
                return;
            }

            _isSynchronizingSelection = true;
            SelectedVisitor = matchingVisitor;
            _isSynchronizingSelection = false;
        }

        /// <summary>
        /// Inserts the newest entry at the top and trims from the bottom, so the feed holds at most
        /// eight items and the oldest go first. For example, a ninth insert removes the item that
        /// was pushed to index 8.
        /// </summary>
        private void AddActivity(string title, string detail)
        {
            ActivityFeed.Insert(0, new ActivityFeedItem
            {
                TimeLabel = "Now",
                Title = title,
                Detail = detail,
            });

            while (ActivityFeed.Count > 8)
            {
                ActivityFeed.RemoveAt(ActivityFeed.Count - 1);
            }
        }

        /// <summary>
        /// Builds a dashboard tile whose accent brush is the given RGB colour at full opacity.
        /// </summary>
        private static DashboardMetric CreateMetric(
            string title,
            string value,
            string detail,
            string description,
            string iconGlyph,
            byte r,
            byte g,
            byte b)
        {
            return new DashboardMetric
            {
                Title = title,
                Value = value,
                Detail = detail,
                Description = description,
                IconGlyph = iconGlyph,
                AccentBrush = CreateBrush(r, g, b),
            };
        }

        /// <summary>
        /// Uses the same RGB for both brushes. The background gets alpha 245 instead of 255, making
        /// it a slightly translucent version of the accent colour.
        /// </summary>
        private static OperationsAlert CreateAlert(
            string title,
            string detail,
            string severity,
            byte r,
            byte g,
            byte b)
        {
            return new OperationsAlert
            {
                Title = title,
                Detail = detail,
                SeverityLabel = severity,
                AccentBrush = CreateBrush(r, g, b),
                BackgroundBrush = CreateBrush(245, r, g, b),
            };
        }

        /// <summary>
        /// Opaque brush: alpha is fixed at 255.
        /// </summary>
        private static Microsoft.UI.Xaml.Media.SolidColorBrush CreateBrush(byte r, byte g, byte b)
        {
            return new Microsoft.UI.Xaml.Media.SolidColorBrush(
                Microsoft.UI.ColorHelper.FromArgb(255, r, g, b));
        }

        /// <summary>
        /// Takes alpha as the first argument, so the order (alpha, r, g, b) differs from the
        /// three-byte overload. For example, CreateBrush(232, 239, 245, 255) means alpha 232 with
        /// blue 255.
        /// </summary>
        private static Microsoft.UI.Xaml.Media.SolidColorBrush CreateBrush(byte alpha, byte r, byte g, byte b)
        {
            return new Microsoft.UI.Xaml.Media.SolidColorBrush(
                Microsoft.UI.ColorHelper.FromArgb(alpha, r, g, b));
        }

        /// <summary>
        /// After the signed-in agent's name changes, reassigns to CurrentAgentName every
        /// conversation owned by the previous name or by DefaultAgentName, compared ignoring case.
        /// It then refreshes the transfer target, the focused conversation text and the studio
        /// summary so the new name shows throughout.
        /// </summary>
        private void UpdateCurrentAgentReferences(string previousAgentName)
        {
            foreach (var conversation in _allConversations)
            {
                if (string.Equals(conversation.AgentName, previousAgentName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(conversation.AgentName, DefaultAgentName, StringComparison.OrdinalIgnoreCase))
                {
                    conversation.AgentName = CurrentAgentName;
                }
            }

            RefreshCurrentAgentTransferTarget(previousAgentName);
            UpdateFocusedConversation();
            RaiseConversationStudioSummaryProperties();
        }

        /// <summary>
        /// Keeps a TransferTargets entry for the current agent. With a live session attached the
        /// list is left alone and only the summary binding is raised. Otherwise it finds an entry
        /// named after the current, previous or default agent, or inserts a new one at the top. It
        /// then renames that entry and maps SelectedPresence onto its Status.
        /// </summary>
        private void RefreshCurrentAgentTransferTarget(string? previousAgentName = null)
        {
            if (IsLiveSessionAttached)
            {
                RaisePropertyChanged(nameof(SelectedTransferTargetSummary));
                return;
            }

            // A blank previous name falls back to DefaultAgentName, so a call with no argument
            // matches only the current or default agent name.
            var fallbackName = string.IsNullOrWhiteSpace(previousAgentName) ? DefaultAgentName : previousAgentName;
            var target = TransferTargets.FirstOrDefault(target =>
                string.Equals(target.Name, CurrentAgentName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(target.Name, fallbackName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(target.Name, DefaultAgentName, StringComparison.OrdinalIgnoreCase));

            if (target is null)
            {
                target = new TransferTarget
                {
                    Department = Departments.FirstOrDefault()?.Name ?? "Sales",
                };
                TransferTargets.Insert(0, target);
            }

            target.Name = CurrentAgentName;
            // Presence choices map onto transfer statuses; e.g. "Appear offline" shows as
            // "Offline", and any unlisted presence counts as "Online".
            target.Status = SelectedPresence switch
            {
                "Appear offline" => "Offline",
                "Away" => "Away",
                "Busy" => "Busy",
                _ => "Online",
            };

            RaisePropertyChanged(nameof(SelectedTransferTargetSummary));
        }

        /// <summary>
        /// Writes the backing fields directly and replaces unknown values with the first option of
        /// each list. It then raises both property notifications itself and rebuilds the filtered
        /// collections once.
        /// </summary>
        private void SetWorkspaceView(string teamView, string workloadFilter)
        {
            _selectedTeamView = TeamViews.Contains(teamView) ? teamView : TeamViews[0];
            _selectedWorkloadFilter = WorkloadFilters.Contains(workloadFilter) ? workloadFilter : WorkloadFilters[0];

            RaisePropertyChanged(nameof(SelectedTeamView));
            RaisePropertyChanged(nameof(SelectedWorkloadFilter));
            RefreshWorkspaceCollections();
        }

        /// <summary>
        /// Visitor side of the workload filter. Waiting covers Waiting and Queued, and Active
        /// covers Chatting and Monitoring. Follow-up matches an intent containing "follow-up" in
        /// any case, or a Browsing or Away status. Any other filter value lets every visitor
        /// through.
        /// </summary>
        private bool MatchesWorkload(VisitorSummary visitor)
        {
            return SelectedWorkloadFilter switch
            {
                WaitingFilterLabel => visitor.Status is "Waiting" or "Queued",
                ActiveFilterLabel => visitor.Status is "Chatting" or "Monitoring",
                FollowUpFilterLabel => ContainsIgnoreCase(visitor.Intent, "follow-up") || visitor.Status is "Browsing" or "Away",
                _ => true,
            };
        }

        /// <summary>
        /// Conversation side of the workload filter, matched on Stage. "Accepted" falls under both
        /// the Waiting and Active filters. Follow-up also matches a sentiment containing
        /// "follow-up" in any case.
        /// </summary>
        private bool MatchesWorkload(ConversationPreview conversation)
        {
            return SelectedWorkloadFilter switch
            {
                WaitingFilterLabel => conversation.Stage is "Connecting" or "Escalation" or "Accepted",
                ActiveFilterLabel => conversation.Stage is "Live" or "Owner assigned" or "Monitoring" or "Proposal" or "Accepted",
                FollowUpFilterLabel => ContainsIgnoreCase(conversation.Sentiment, "follow-up") || conversation.Stage is "Follow-up" or "Transferred" or "Retention",
                _ => true,
            };
        }

        /// <summary>
        /// A null source yields a null comparison, which C# evaluates as false, so missing text
        /// never matches.
        /// </summary>
        private static bool ContainsIgnoreCase(string? source, string value)
        {
            return source?.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Adds a reply preset after trimming its fields. A blank name becomes "Reply", and a blank
        /// text skips the preset entirely. An exact duplicate, with name and shortcut compared
        /// ignoring case and text compared exactly, is not added again.
        /// </summary>
        private void AddReplyPreset(string name, string text, string shortcut)
        {
            var normalizedName = string.IsNullOrWhiteSpace(name) ? "Reply" : name.Trim();
            var normalizedText = string.IsNullOrWhiteSpace(text) ? string.Empty : text.Trim();
            var normalizedShortcut = NormalizeShortcut(shortcut);

            if (string.IsNullOrWhiteSpace(normalizedText))
            {
                return;
            }

            if (ReplyPresets.Any(reply =>
                    string.Equals(reply.Name, normalizedName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(reply.Text, normalizedText, StringComparison.Ordinal) &&
                    string.Equals(reply.Shortcut, normalizedShortcut, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            ReplyPresets.Add(new SavedReply
            {
                Name = normalizedName,
                Text = normalizedText,
                Shortcut = normalizedShortcut,
            });
        }

        /// <summary>
        /// Rebuilds the slash-command suggestions from the composer text. Only text starting with
        /// "/" followed by a non-blank keyword produces suggestions; e.g. "/ref" lists up to five
        /// presets whose shortcut starts with "/ref", ignoring case. Every path raises the
        /// visibility property, so the popup hides once the list is cleared.
        /// </summary>
        private void RefreshComposerShortcutSuggestions()
        {
            ComposerShortcutSuggestions.Clear();

            var composer = _composerText.Trim();
            if (!composer.StartsWith("/", StringComparison.Ordinal) || composer.Length < 2)
            {
                RaisePropertyChanged(nameof(ComposerShortcutSuggestionsVisibility));
                return;
            }

            var keyword = composer.Substring(1).Trim();
            if (string.IsNullOrWhiteSpace(keyword))
            {
                RaisePropertyChanged(nameof(ComposerShortcutSuggestionsVisibility));
                return;
            }

            foreach (var reply in ReplyPresets
                         .Where(reply =>
                             reply.Shortcut.StartsWith("/", StringComparison.Ordinal) &&
                             reply.Shortcut.Substring(1).StartsWith(keyword, StringComparison.OrdinalIgnoreCase))
                         .Take(5))
            {
                ComposerShortcutSuggestions.Add(reply);
            }

            RaisePropertyChanged(nameof(ComposerShortcutSuggestionsVisibility));
        }

        /// <summary>
        /// Key shared by transcripts, notes and page history: the UserId when present, otherwise
        /// the customer name. Two conversations with the same name and no UserId therefore share
        /// one entry.
        /// </summary>
        private static string ConversationKey(ConversationPreview conversation)
        {
            if (!string.IsNullOrEmpty(conversation.UserId))
            {
                return conversation.UserId;
            }

            return conversation.CustomerName;
        }

        /// <summary>
        /// Fetches the transcript collection stored under the conversation's key through
        /// GetTranscriptByKey.
        /// </summary>
        private ObservableCollection<ConversationMessage> GetTranscript(ConversationPreview conversation)
        {
            return GetTranscriptByKey(ConversationKey(conversation));
        }

        /// <summary>
        /// Rebuilds the conversation fact list, which needs both a selected conversation and a
        /// selected visitor. If either is missing, the list is left empty.
        /// </summary>
        private void UpdateConversationFacts()
        {
            ConversationFacts.Clear();
            if (SelectedConversation is null || SelectedVisitor is null)
            {
                return;
            }

            ConversationFacts.Add(new ConversationFact { Label = "Email", Value = SelectedVisitor.Email });
            ConversationFacts.Add(new ConversationFact { Label = "Page", Value = SelectedVisitor.Page });
            ConversationFacts.Add(new ConversationFact { Label = "Location", Value = SelectedVisitor.Location });
            ConversationFacts.Add(new ConversationFact { Label = "IP", Value = string.IsNullOrWhiteSpace(SelectedVisitor.IpAddress) ? "Not captured" : SelectedVisitor.IpAddress });
            ConversationFacts.Add(new ConversationFact { Label = "Culture", Value = string.IsNullOrWhiteSpace(SelectedVisitor.Culture) ? "Not captured" : SelectedVisitor.Culture });
            ConversationFacts.Add(new ConversationFact { Label = "Referrer", Value = SelectedVisitor.Referrer });
            ConversationFacts.Add(new ConversationFact { Label = "Intent", Value = SelectedVisitor.Intent });
            ConversationFacts.Add(new ConversationFact { Label = "Co-browse", Value = CoBrowseSessionSummary });
            ConversationFacts.Add(new ConversationFact { Label = "Tags", Value = string.IsNullOrWhiteSpace(SessionTagDraft) ? "No tags yet" : SessionTagDraft });
            // The Notes value prefers this conversation's cached summary in _sessionNotes and
            // falls back to SessionNoteDraft when no entry exists. It shows "No notes yet" when
            // the chosen text is blank.
            ConversationFacts.Add(new ConversationFact { Label = "Notes", Value = string.IsNullOrWhiteSpace(_sessionNotes.TryGetValue(ConversationKey(SelectedConversation), out var note) ? note : SessionNoteDraft) ? "No notes yet" : _sessionNotes.TryGetValue(ConversationKey(SelectedConversation), out var cachedNote) ? cachedNote : SessionNoteDraft });
        }

        /// <summary>
        /// Returns the note list for a key, creating and caching it on first use. A new list is
        /// seeded from a non-blank string in _sessionNotes as a single "Desk note", so a note
        /// stored only as a summary becomes an editable item.
        /// </summary>
        private ObservableCollection<SessionNoteItem> EnsureSessionNoteItems(string key)
        {
            if (_sessionNoteItems.TryGetValue(key, out var items))
            {
                return items;
            }

            var seeded = new ObservableCollection<SessionNoteItem>();
            if (_sessionNotes.TryGetValue(key, out var legacyNote) &&
                !string.IsNullOrWhiteSpace(legacyNote))
            {
                seeded.Add(new SessionNoteItem
                {
                    Title = "Desk note",
                    Content = legacyNote,
                    UpdatedLabel = $"Updated {DateTime.Now:g}",
                });
            }

            // Caching the list even when it is empty means later calls and edits work on this same
            // instance.
            _sessionNoteItems[key] = seeded;
            return seeded;
        }

        /// <summary>
        /// Merges the quick-note draft into the note list for a key. A non-blank draft that differs
        /// from the summary replaces the content of the "Desk note", which is created at the top if
        /// it is missing.
        /// </summary>
        private void SyncQuickNoteIntoSessionNoteItems(string key)
        {
            var quickNote = SessionNoteDraft.Trim();
            var items = EnsureSessionNoteItems(key);

            if (string.IsNullOrWhiteSpace(quickNote))
            {
                // Only a lone "Desk note" is cleared, so notes with other titles survive an
                // emptied draft.
                if (items.Count == 1 &&
                    string.Equals(items[0].Title, "Desk note", StringComparison.OrdinalIgnoreCase))
                {
                    items.Clear();
                }

                UpdateSessionNotesSummaryFromItems(key);
                return;
            }

            // A draft that still shows the summary (the sole note's text or the note count) holds
            // no new note text.
            if (items.Count > 0 &&
                string.Equals(quickNote, BuildSessionNotesSummary(key), StringComparison.Ordinal))
            {
                UpdateSessionNotesSummaryFromItems(key);
                return;
            }

            var deskNote = items.FirstOrDefault(note =>
                string.Equals(note.Title, "Desk note", StringComparison.OrdinalIgnoreCase));

            if (deskNote is null)
            {
                deskNote = new SessionNoteItem
                {
                    Title = "Desk note",
                };
                // Inserting at index 0 makes the desk note the first item, which
                // BuildSessionNotesSummary reads as the newest.
                items.Insert(0, deskNote);
            }

            deskNote.Content = quickNote;
            deskNote.UpdatedLabel = $"Updated {DateTime.Now:g}";
            UpdateSessionNotesSummaryFromItems(key);
        }

        /// <summary>
        /// Stores the freshly built summary for the key. When the key belongs to the selected
        /// conversation, compared ignoring case, it also pushes the summary into SessionNoteDraft
        /// and the fact list so the editor shows the saved state.
        /// </summary>
        private void UpdateSessionNotesSummaryFromItems(string key)
        {
            var summary = BuildSessionNotesSummary(key);
            _sessionNotes[key] = summary;

            if (SelectedConversation is not null &&
                string.Equals(ConversationKey(SelectedConversation), key, StringComparison.OrdinalIgnoreCase))
            {
                SessionNoteDraft = summary;
                UpdateConversationFacts();
            }
        }

        /// <summary>
        /// Summarizes a key's notes from the first list item: empty for no notes, the trimmed
        /// content for one note, and a count with the first item's title otherwise. For example,
        /// three notes headed by "Desk note" give "3 notes saved | Latest: Desk note".
        /// </summary>
        private string BuildSessionNotesSummary(string key)
        {
            var items = EnsureSessionNoteItems(key);
            if (items.Count == 0)
            {
                return string.Empty;
            }

            var newest = items[0];
            if (items.Count == 1)
            {
                return newest.Content.Trim();
            }

            var title = string.IsNullOrWhiteSpace(newest.Title) ? "Untitled note" : newest.Title.Trim();
            return $"{items.Count} notes saved | Latest: {title}";
        }

        /// <summary>
        /// Copies the stored page visits for the selected conversation into SessionPages; a
        /// conversation with no stored history leaves the list empty.
        /// </summary>
        private void UpdateSessionPages()
        {
            SessionPages.Clear();
            if (SelectedConversation is null)
            {
                return;
            }

            if (_conversationPageHistory.TryGetValue(ConversationKey(SelectedConversation), out var pageVisits))
            {
                foreach (var item in pageVisits)
                {
                    SessionPages.Add(item);
                }
            }
        }

        /// <summary>
        /// Returns the push URL draft in normalized form through TryNormalizePushUrl, or null when
        /// it cannot be normalized.
        /// </summary>
        public string? GetOpenPushUrl()
        {
            return TryNormalizePushUrl(PushUrlDraft, out var url) ? url : null;
        }

        /// <summary>
        /// Returns the trimmed URL only when it parses as an absolute http or https address; other
        /// schemes and relative paths yield null.
        /// </summary>
        public string? GetOpenPageUrl(ConversationPageVisit visit)
        {
            return Uri.TryCreate(visit.Url?.Trim(), UriKind.Absolute, out var url)
                && (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps) ? visit.Url!.Trim() : null;
        }

        /// <summary>
        /// Joins the selected conversation's transcript lines from TranscriptExport.BuildLines with
        /// the platform newline; returns null when no conversation is selected.
        /// </summary>
        public string? GetTranscriptPlainText()
        {
            if (SelectedConversation is null)
            {
                return null;
            }

            var lines = RalmeMex.WinUI3.Services.TranscriptExport.BuildLines(GetTranscript(SelectedConversation));
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Builds a mailto link with a URL-encoded subject; e.g. a visitor named "Guest" gets the
        /// subject "Follow-up%20for%20Guest". Returns null without a selected visitor or an email.
        /// </summary>
        public string? GetSelectedVisitorEmailLink()
        {
            if (SelectedVisitor is null || string.IsNullOrWhiteSpace(SelectedVisitor.Email))
            {
                return null;
            }

            var subject = System.Text.Encodings.Web.UrlEncoder.Default.Encode("Follow-up for " + SelectedVisitor.Name);
            return "mailto:" + SelectedVisitor.Email + "?subject=" + subject;
        }

        /// <summary>
        /// Returns null only when no visitor is selected.
        /// </summary>
        public string? GetSelectedVisitorPageLink()
        {
            if (SelectedVisitor is null)
            {
                return null;
            }

            // An absolute web BrowseUrl wins. Otherwise Page is made rooted, so "pricing" becomes
            // "/pricing", and is appended to the fixed host.
            if (Uri.TryCreate(SelectedVisitor.BrowseUrl, UriKind.Absolute, out var preview)
                && (preview.Scheme == Uri.UriSchemeHttp || preview.Scheme == Uri.UriSchemeHttps))
            {
                return preview.ToString();
            }

            var relativePage = SelectedVisitor.Page.StartsWith("/", StringComparison.Ordinal)
                ? SelectedVisitor.Page
                : "/" + SelectedVisitor.Page;

            return "https://www.support-desk.example" + relativePage;
        }

        /// <summary>
        /// These getters turn blank values into null, so callers need only a null check.
        /// </summary>
        public string? GetSelectedVisitorEmailAddress()
        {
            return string.IsNullOrWhiteSpace(SelectedVisitor?.Email) ? null : SelectedVisitor.Email;
        }

        public string? GetSelectedVisitorIpAddress()
        {
            return string.IsNullOrWhiteSpace(SelectedVisitor?.IpAddress) ? null : SelectedVisitor.IpAddress;
        }

        public string? GetSelectedVisitorCulture()
        {
            return string.IsNullOrWhiteSpace(SelectedVisitor?.Culture) ? null : SelectedVisitor.Culture;
        }

        /// <summary>
        /// Builds a chat bubble message. Agent messages align right on a light blue-tinted bubble
        /// with alpha 232. Visitor messages align left on an opaque light green-tinted bubble.
        /// </summary>
        private ConversationMessage CreateTranscriptMessage(string author, string text, string meta, bool isAgent)
        {
            return new ConversationMessage
            {
                Author = author,
                Text = text,
                Meta = meta,
                Alignment = isAgent ? Microsoft.UI.Xaml.HorizontalAlignment.Right : Microsoft.UI.Xaml.HorizontalAlignment.Left,
                BubbleBrush = isAgent ? CreateBrush(232, 239, 245, 255) : CreateBrush(255, 244, 251, 247),
                TextBrush = isAgent ? CreateBrush(23, 50, 74) : CreateBrush(23, 50, 74),
            };
        }

        /// <summary>
        /// Encodes the location as a query value for a Bing Maps search URL; e.g. "New York"
        /// becomes q=New%20York.
        /// </summary>
        private static Uri BuildMapUri(string location)
        {
            var query = System.Text.Encodings.Web.UrlEncoder.Default.Encode(location);
            return new Uri("https://www.bing.com/maps?q=" + query, UriKind.Absolute);
        }

        /// <summary>
        /// Works like GetSelectedVisitorPageLink, but accepts an absolute BrowseUrl of any scheme
        /// before falling back to the fixed host plus a rooted Page.
        /// </summary>
        private static Uri BuildPreviewUri(VisitorSummary visitor)
        {
            if (Uri.TryCreate(visitor.BrowseUrl, UriKind.Absolute, out var itemSourceUri))
            {
                return itemSourceUri;
            }

            var page = visitor.Page.StartsWith("/", StringComparison.Ordinal) ? visitor.Page : "/" + visitor.Page;
            return new Uri("https://www.support-desk.example" + page, UriKind.Absolute);
        }

        /// <summary>
        /// Shortens text longer than maxLength to exactly maxLength characters, including a
        /// trailing "...". For example, a 10-character value with maxLength 8 keeps 5 characters
        /// plus the dots. When the value is too long, maxLength must be at least 3 for the slice to
        /// be valid.
        /// </summary>
        private static string Truncate(string value, int maxLength)
        {
            return value.Length <= maxLength ? value : value[..(maxLength - 3)] + "...";
        }
    }
}

/*
 * Reconciles the workspace's visitor list, waiting queue and conversation list against the live
 * customer roster held by the agent client. It also rebuilds the department summaries, agent tree,
 * team views and transfer targets from the parsed departments and user presence.
 * RebuildFromLiveRoster runs three passes keyed by UserId, compared case-insensitively: each live
 * customer updates or creates its entry, then entries missing from the live set are removed. For
 * conversations served by this agent it creates a per-customer session client that connects in the
 * background. When such a conversation leaves the roster, that client is disconnected and the
 * conversation's per-customer state is dropped. A short-lived buffer of texts this agent sent lets
 * a later message with the same text be recognised and consumed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;

namespace RalmeMex.WinUI3.ViewModels;

public sealed partial class AgentWorkspaceViewModel : ObservableObject
{
    /// <summary>
    /// A switch on a null status falls to the last arm, so null or empty gives "Browsing". Any
    /// other unknown code is shown exactly as received.
    /// </summary>
    private static string MapLiveStatus(string status) => status switch
    {
        "VISIT" => "Browsing",
        "WAIT" => "Waiting",
        "GOSERVICE" => "Queued",
        "SERVICE" => "Chatting",
        "INVITE" => "Inviting",
        "SERVERINVITE" => "Trigger invited",
        "NOASK" => "Do not disturb",
        _ => string.IsNullOrEmpty(status) ? "Browsing" : status
    };

    /// <summary>
    /// Hours come from TotalHours rather than Hours, so they do not wrap after a day. For example,
    /// 1 h 5 min 9 s gives "1:05:09", 26 hours gives "26:00:00", and 4 min 7 s gives "04:07".
    /// </summary>
    private static string FormatDuration(DateTime beginTime)
    {
        var elapsed = DateTime.Now - beginTime;
        // A begin time ahead of the local clock would give negative minutes and seconds, so it is
        // shown as 00:00 instead.
        if (elapsed < TimeSpan.Zero)
        {
            elapsed = TimeSpan.Zero;
        }

        return elapsed.TotalHours >= 1
            ? $"{(int)elapsed.TotalHours}:{elapsed.Minutes:00}:{elapsed.Seconds:00}"
            : $"{elapsed.Minutes:00}:{elapsed.Seconds:00}";
    }

    private static string ExtractPagePath(string url)
    {
        if (Uri.TryCreate(url, UriKind.Absolute, out var parsed))
        {
            return string.IsNullOrEmpty(parsed.PathAndQuery) ? "/" : parsed.PathAndQuery;
        }

        return url;
    }

    private static string ExtractSearchKeyword(string referrer)
    {
        // The '+' is turned into a space before parsing and again on the extracted value, so
        // plus-encoded spaces come out as real spaces after unescaping.
        if (string.IsNullOrEmpty(referrer) || !Uri.TryCreate(referrer.Replace('+', ' '), UriKind.Absolute, out var parsed))
        {
            return string.Empty;
        }

        var host = parsed.Host;
        // Hosts are matched by substring, so any host containing "google." uses "q". Hosts not in
        // this chain yield no keyword.
        var key = host.Contains("google.", StringComparison.OrdinalIgnoreCase) ? "q"
            : host.Contains("bing.com", StringComparison.OrdinalIgnoreCase) ? "q"
            : host.Contains("live.com", StringComparison.OrdinalIgnoreCase) ? "q"
            : host.Contains("yahoo.com", StringComparison.OrdinalIgnoreCase) ? "p"
            : host.Contains("baidu.com", StringComparison.OrdinalIgnoreCase) ? "wd"
            : null;
        if (key is null)
        {
            return string.Empty;
        }

        // The first pair whose name equals the key, ignoring case, wins. Pairs without '=' or with
        // an empty name are skipped because pieces must be above zero. With a Google referrer,
        // "?hl=en&q=red+shoes" yields "red shoes".
        foreach (var pair in parsed.Query.TrimStart('?').Split('&'))
        {
            var pieces = pair.IndexOf('=');
            if (pieces > 0 && string.Equals(pair.Substring(0, pieces), key, StringComparison.OrdinalIgnoreCase))
            {
                return Uri.UnescapeDataString(pair[(pieces + 1)..].Replace('+', ' '));
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Does nothing without an agent client. The dictionaries built from the current lists let
    /// existing row objects be updated in place rather than replaced.
    /// </summary>
    private void RebuildFromLiveRoster()
    {
        if (_agentClient is null)
        {
            return;
        }

        var roster = _agentClient.Customers;
        var existingVisitors = _allVisitors.Where(item => !string.IsNullOrEmpty(item.UserId)).ToDictionary(item => item.UserId, StringComparer.OrdinalIgnoreCase);
        var liveVisitors = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var customer in roster)
        {
            liveVisitors.Add(customer.UserId);
            // IsNewVisitor is read from ReturningVisitorLog only when the visitor row is first
            // created. It then stays fixed for as long as the row remains in the list.
            if (!existingVisitors.TryGetValue(customer.UserId, out var visitor))
            {
                visitor = new VisitorSummary { UserId = customer.UserId };
                visitor.IsNewVisitor = ReturningVisitorLog.IsFirstSighting(customer.UserId);
                _allVisitors.Add(visitor);
                existingVisitors[customer.UserId] = visitor;
            }

            // Name falls back from display name to IP address to "Visitor", skipping blank values.
            visitor.Name = !string.IsNullOrWhiteSpace(customer.DisplayName) ? customer.DisplayName
                : !string.IsNullOrWhiteSpace(customer.IPAddress) ? customer.IPAddress : "Visitor";
            // The status is applied in layers: first the mapped code, then "Away" for idle
            // browsers, then "AI handling". Because "AI handling" is set last, it overrides
            // "Away".
            visitor.Status = MapLiveStatus(customer.Status);
            visitor.StatusBrush = StatusToBrush(customer.Status);
            if (customer.Status == "VISIT" && IsVisitorAway(customer))
            {
                visitor.Status = "Away";
                visitor.StatusBrush = new SolidColorBrush(ColorHelper.FromArgb(255, 148, 163, 184));
            }

            if (customer.Status == "VISIT")
            {
                // The AI presence query is issued on every rebuild for browsing visitors. The
                // active flag is read straight afterwards.
                QueryAiPresence(customer.UserId);
                if (IsAiActive(customer.UserId))
                {
                    visitor.Status = "AI handling";
                    visitor.StatusBrush = new SolidColorBrush(ColorHelper.FromArgb(255, 15, 118, 110));
                }
            }
            visitor.Location = customer.Location;
            visitor.Page = ExtractPagePath(customer.Url);
            visitor.BrowseUrl = customer.Url;
            visitor.BeginTime = customer.BeginTime;
            // Duration is a text snapshot taken at rebuild time, so it only advances when the
            // roster is rebuilt again.
            visitor.Duration = FormatDuration(customer.BeginTime);

            TrackPageNavigation(customer);

            visitor.Referrer = customer.Referrer;
            visitor.Department = customer.Department;
            visitor.Intent = customer.Question;
            // The directly supplied email is preferred. The OAuth email is used only when it is
            // blank.
            visitor.Email = string.IsNullOrWhiteSpace(customer.Email) ? customer.OAuthEmail : customer.Email;
            visitor.IpAddress = customer.IPAddress;
            visitor.Culture = customer.Culture;
            visitor.Browser = customer.Browser;
            visitor.Platform = customer.Platform;
            visitor.PageTitle = customer.PageTitle;
            visitor.ScreenSize = customer.ScreenSize;
            visitor.AgentName = customer.AgentUserName;
            visitor.SessionCount = customer.SessionCount;
            visitor.Keyword = ExtractSearchKeyword(customer.Referrer);
            visitor.PageHistory = customer.Urls;
            visitor.UserAgent = customer.UserAgent;
            visitor.CustomData = customer.CustomData;
            visitor.ContextData = customer.ContextData;
            visitor.CountryCode = customer.CountryCode;
            visitor.AvatarUrl = customer.OAuthAvatarUrl;
            visitor.OAuthProvider = customer.OAuthWebsite;
            visitor.OAuthHomePage = customer.OAuthHomePage;
            // Product is empty when there is no product name. It is the name alone when the key is
            // blank, and otherwise "name / key".
            visitor.Product = string.IsNullOrWhiteSpace(customer.ProductName) ? string.Empty
                : string.IsNullOrWhiteSpace(customer.ProductKey) ? customer.ProductName
                : customer.ProductName + " / " + customer.ProductKey;
            ResolveVisitorDns(visitor);

            // The two sub-lines: "country region · sessions · platform" and
            // "page  ← source", pre-joined into flat properties for the row.
            var countryLabel = string.IsNullOrEmpty(visitor.CountryFlag)
                ? visitor.Location : visitor.CountryFlag + " " + visitor.Location;
            // Blank parts are filtered out before joining, so parts "A", "", "C" give "A · C" with
            // no dangling separator.
            visitor.RowInfoLabel = string.Join(" · ", new[] { countryLabel, visitor.SessionCountLabel, visitor.PlatformSummary }
                .Where(part => !string.IsNullOrWhiteSpace(part)));
            // The arrow and source domain are appended only when a referrer domain is present.
            // Otherwise the label is just the page.
            visitor.RowPageLabel = string.IsNullOrWhiteSpace(visitor.ReferrerDomain)
                ? visitor.Page
                : visitor.Page + "  ← " + visitor.ReferrerDomain;

            // Page history is rebuilt from scratch on each pass. Blank URLs are skipped, each
            // title is the URL's path and query, and no time label is set.
            var pageVisits = new ObservableCollection<ConversationPageVisit>();
            foreach (var page in customer.Urls.Where(item => !string.IsNullOrWhiteSpace(item)))
            {
                pageVisits.Add(new ConversationPageVisit
                {
                    Title = ExtractPagePath(page),
                    Url = page,
                    TimeLabel = string.Empty
                });
            }

            // Assigning by key replaces any earlier history collection for this customer with the
            // new one.
            _conversationPageHistory[customer.UserId] = pageVisits;
        }

        // Iterating backwards keeps RemoveAt from shifting entries that have not been checked yet.
        for (var index = _allVisitors.Count - 1; index >= 0; index--)
        {
            if (!liveVisitors.Contains(_allVisitors[index].UserId))
            {
                _allVisitors.RemoveAt(index);
            }
        }

        // The queue holds only customers whose status is WAIT. Tickets are reused by UserId just
        // like visitor rows.
        var existingTickets = Queue.Where(item => !string.IsNullOrEmpty(item.UserId)).ToDictionary(item => item.UserId, StringComparer.OrdinalIgnoreCase);
        var liveTickets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var customer in roster.Where(item => item.Status == "WAIT"))
        {
            liveTickets.Add(customer.UserId);
            if (!existingTickets.TryGetValue(customer.UserId, out var ticket))
            {
                ticket = new QueueRequest { UserId = customer.UserId };
                Queue.Add(ticket);
                existingTickets[customer.UserId] = ticket;
                // _rosterPrimed is set only at the end of the first rebuild. So customers already
                // waiting when the roster first loads raise no alert; only tickets that appear on
                // later rebuilds do.
                if (_rosterPrimed)
                {
                    if (NotificationsEnabled || SoundEnabled)
                    {
                        // The question is appended only when present and is truncated to 90
                        // characters. The flags tell DeskAlerts whether to notify, play a sound,
                        // or both.
                        DeskAlerts.Alert("New chat request", customer.DisplayName + " is waiting" +
                            (string.IsNullOrWhiteSpace(customer.Question) ? string.Empty : ": " + Truncate(customer.Question, 90)),
                            NotificationsEnabled, SoundEnabled);
                    }
                }
                // HashSet.Add returns false for a customer already tried, and the &&
                // short-circuits. So LiveAcceptCustomer runs at most once per customer until that
                // user's entry is cleared in the conversation teardown below. This check is not
                // gated by _rosterPrimed, so customers waiting at first load can also be
                // auto-accepted.
                if (AutoAcceptEnabled && _autoAcceptAttempted.Add(customer.UserId)
                    && LiveAcceptCustomer(customer.UserId))
                {
                    WorkspaceBanner = "Auto Accept took " + customer.DisplayName + ".";
                    AddActivity("Auto accepted", customer.DisplayName + " was accepted automatically from the queue.");
                }
            }

            ticket.VisitorName = customer.DisplayName;
            ticket.Topic = string.IsNullOrWhiteSpace(customer.Question) ? "Chat request" : customer.Question;
            ticket.WaitTime = FormatDuration(customer.BeginTime);
            // A session count above one marks the ticket as returning. For example, 3 gives
            // "Returning (3 sessions)".
            ticket.PriorityLabel = customer.SessionCount > 1 ? $"Returning ({customer.SessionCount} sessions)" : "New visitor";
            ticket.Department = customer.Department;
            ticket.VisitorLocation = customer.Location;
            ticket.RequestedFrom = ExtractPagePath(customer.Url);
        }

        for (var index = Queue.Count - 1; index >= 0; index--)
        {
            if (!liveTickets.Contains(Queue[index].UserId))
            {
                Queue.RemoveAt(index);
            }
        }

        // Conversations cover both SERVICE and GOSERVICE. New ones are inserted at index 0, so the
        // most recently seen appear first.
        var existingConversations = _allConversations.Where(item => !string.IsNullOrEmpty(item.UserId)).ToDictionary(item => item.UserId, StringComparer.OrdinalIgnoreCase);
        var liveConversations = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var customer in roster.Where(item => item.Status is "SERVICE" or "GOSERVICE"))
        {
            liveConversations.Add(customer.UserId);
            if (!existingConversations.TryGetValue(customer.UserId, out var conversation))
            {
                conversation = new ConversationPreview { UserId = customer.UserId };
                _allConversations.Insert(0, conversation);
                existingConversations[customer.UserId] = conversation;
            }

            conversation.CustomerName = customer.DisplayName;
            conversation.SessionId = customer.SessionId;
            conversation.Department = customer.Department;
            conversation.AgentName = string.IsNullOrWhiteSpace(customer.AgentUserName) ? "Unassigned" : customer.AgentUserName;
            conversation.Duration = FormatDuration(customer.BeginTime);
            conversation.Stage = customer.Status == "GOSERVICE" ? "Connecting" : "Live";
            // Sentiment and LastMessage are filled only while blank. Values written to them
            // elsewhere therefore survive later rebuilds.
            if (string.IsNullOrWhiteSpace(conversation.Sentiment))
            {
                conversation.Sentiment = customer.SessionCount > 1 ? $"Session {customer.SessionCount}" : "New session";
            }

            if (string.IsNullOrWhiteSpace(conversation.LastMessage))
            {
                conversation.LastMessage = string.IsNullOrWhiteSpace(customer.Question) ? "(conversation opened)" : customer.Question;
            }

            // The typing flag mirrors whether _typingCustomers currently has an entry for this
            // customer.
            conversation.IsTyping = _typingCustomers.ContainsKey(customer.UserId);

            // Only conversations assigned to this agent get a session client. EnsureSessionClient
            // returns the existing client when one is already open, so repeated rebuilds do not
            // create duplicates.
            if (IsMineLive(customer))
            {
                EnsureSessionClient(customer.UserId);
            }
        }

        // For each conversation no longer live, all per-customer state is cleared before the row
        // is removed and its session client is closed.
        for (var index = _allConversations.Count - 1; index >= 0; index--)
        {
            var roomClosed = _allConversations[index].UserId;
            if (liveConversations.Contains(roomClosed))
            {
                continue;
            }

            ClearTyping(roomClosed);
            _autoAcceptAttempted.Remove(roomClosed);
            _sessionMessageLog.Forget(roomClosed);
            _lastPageByConversation.Remove(roomClosed);
            _pendingOwnEchoes.Remove(roomClosed);
            _allConversations.RemoveAt(index);
            // CloseSessionClient is async void, so the disconnect runs on after this loop without
            // being awaited.
            CloseSessionClient(roomClosed);
        }

        // The dependent collections, filters and focus are refreshed once all three passes have
        // finished. _rosterPrimed is set last so that alerts start with the next rebuild.
        RefreshCountryFilters();
        RefreshWorkspaceCollections();
        UpdateFocusedVisitor();
        UpdateFocusedConversation();
        _rosterPrimed = true;
    }

    private bool IsMineLive(LiveCustomer customer)
    {
        // This returns false when this agent's id is unknown. The comparison is exact apart from
        // case, without the prefix stripping that AgentIdsMatch applies.
        return !string.IsNullOrEmpty(_myAgentUserId)
            && string.Equals(customer.AgentUserId, _myAgentUserId, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Departments and AgentTree are cleared and repopulated on every call. The waiting and
    /// active-chat counts come from the current roster.
    /// </summary>
    private void RebuildLiveDepartments()
    {
        if (_agentClient is null)
        {
            return;
        }

        var liveDepartments = _agentClient.ParseDepartments();
        var onlineAgents = _agentClient.Users.Where(user => user.IsOnline).ToList();
        var roster = _agentClient.Customers;
        Departments.Clear();
        AgentTree.Clear();
        foreach (var department in liveDepartments)
        {
            var openAgents = department.Agents.Count(agent => IsAgentOnline(agent));
            // Waiting customers are counted per department by comparing department names, ignoring
            // case.
            var waitingCount = roster.Count(customer => customer.Status == "WAIT"
                && string.Equals(customer.Department, department.Name, StringComparison.OrdinalIgnoreCase));
            Departments.Add(new DepartmentSummary
            {
                Name = department.Name,
                Coverage = $"{openAgents} of {department.Agents.Count} agents online",
                QueueState = waitingCount == 0 ? "No one waiting" : $"{waitingCount} waiting",
                ServiceWindow = string.Empty
            });

            // AgentTree is a flat list in which each department header entry is followed by its
            // agent entries.
            AgentTree.Add(new AgentTreeEntry
            {
                IsDepartment = true,
                DepartmentName = department.Name,
                Name = department.Name,
                Detail = $"{openAgents} of {department.Agents.Count} online · " + (waitingCount == 0 ? "no one waiting" : $"{waitingCount} waiting")
            });

            foreach (var agent in department.Agents)
            {
                var agentOnline = IsAgentOnline(agent);
                // The count includes both SERVICE and GOSERVICE customers assigned to this agent.
                // The detail reads "1 active chat" for one, "2 active chats" for two, and is empty
                // for zero.
                var activeChats = roster.Count(customer => customer.Status is "SERVICE" or "GOSERVICE"
                    && AgentIdsMatch(customer.AgentUserId, agent.UserId));
                AgentTree.Add(new AgentTreeEntry
                {
                    IsDepartment = false,
                    DepartmentName = department.Name,
                    UserId = agent.UserId,
                    Name = agent.Name,
                    Detail = activeChats == 0 ? string.Empty : $"{activeChats} active chat{(activeChats == 1 ? string.Empty : "s")}",
                    DotBrush = agentOnline ? OnlineDotBrush : OfflineDotBrush
                });
            }
        }

        // The previous selection is kept if that team still exists, and otherwise falls back to
        // all teams. The backing field is assigned directly and the change is raised by hand, so
        // the property setter's code does not run here.
        var previousView = SelectedTeamView;
        TeamViews.Clear();
        TeamViews.Add(AllTeamsLabel);
        foreach (var department in liveDepartments)
        {
            TeamViews.Add(department.Name);
        }

        _selectedTeamView = TeamViews.Contains(previousView) ? previousView : AllTeamsLabel;
        RaisePropertyChanged(nameof(SelectedTeamView));

        RebuildLiveTransferTargets(liveDepartments);
    }

    // Agent ids may carry a "User:" prefix; compare the bare value.
    private static string NormalizeAgentId(string id)
    {
        // Strips the five-character prefix, so "User:42" becomes "42". Ids without the prefix are
        // returned unchanged.
        return id.StartsWith("User:", StringComparison.OrdinalIgnoreCase) ? id[5..] : id;
    }

    private static bool AgentIdsMatch(string left, string right)
    {
        // Both ids must be non-empty, so two null or empty ids never count as a match.
        return (left?.Length ?? 0) > 0
            && (right?.Length ?? 0) > 0
            && string.Equals(NormalizeAgentId(left), NormalizeAgentId(right), StringComparison.OrdinalIgnoreCase);
    }

    // Presence comes from the agent list. The session's own agent is online
    // by definition while connected.
    private bool IsAgentOnline(LiveDepartmentAgent agent)
    {
        if (IsConnected && AgentIdsMatch(agent.UserId, _myAgentUserId))
        {
            return true;
        }

        // An online user counts as this agent if their UserId or UserName matches the agent id, or
        // if their display name equals the agent name ignoring case.
        return _agentClient is not null && _agentClient.Users.Any(user => user.IsOnline
            && (AgentIdsMatch(user.UserId, agent.UserId)
                || AgentIdsMatch(user.UserName, agent.UserId)
                || string.Equals(user.DisplayName, agent.Name, StringComparison.OrdinalIgnoreCase)));
    }

    private void RebuildLiveTransferTargets(List<LiveDepartment> departments)
    {
        if (_agentClient is null)
        {
            return;
        }

        var onlineAgents = _agentClient.Users;
        TransferTargets.Clear();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var department in departments)
        {
            foreach (var agent in department.Agents)
            {
                // An agent listed under several departments is added once, under the first
                // department in which it appears.
                if (!seen.Add(agent.UserId))
                {
                    continue;
                }

                // Presence is matched on the exact UserId only, without the "User:" normalisation
                // used elsewhere. An agent appearing offline reads as Offline; any other status
                // than AWAY or BUSY reads as Online.
                var presence = onlineAgents.FirstOrDefault(user => string.Equals(user.UserId, agent.UserId, StringComparison.OrdinalIgnoreCase));
                TransferTargets.Add(new TransferTarget
                {
                    UserId = agent.UserId,
                    Name = agent.Name,
                    Department = department.Name,
                    Status = presence is null ? "Offline" : presence.OnlineStatus switch
                    {
                        "AWAY" => "Away",
                        "BUSY" => "Busy",
                        "APPEAROFFLINE" => "Offline",
                        _ => "Online"
                    }
                });
            }
        }

        // The default target is the first agent who is not this agent. If there is none, it is the
        // first entry, or null when the list is empty.
        SelectedTransferTarget = TransferTargets.FirstOrDefault(target => !string.Equals(target.UserId, _myAgentUserId, StringComparison.OrdinalIgnoreCase))
            ?? TransferTargets.FirstOrDefault();
    }

    /// <summary>
    /// The focused conversation polls at the typing cadence while its customer is typing and at the
    /// focused cadence otherwise. Every other session client uses the default cadence.
    /// </summary>
    private void ApplySessionCadence()
    {
        if (_sessionClients.Count == 0)
        {
            return;
        }

        var focusedCustomer = SelectedConversation?.UserId;
        foreach (var (customerUserId, client) in _sessionClients)
        {
            var isFocused = focusedCustomer is not null && string.Equals(customerUserId, focusedCustomer, StringComparison.OrdinalIgnoreCase);
            client.SyncIntervalMs = isFocused
                ? (_typingCustomers.ContainsKey(customerUserId) ? CadenceFocusedTypingMs : CadenceFocusedMs)
                : CadenceDefaultMs;
        }
    }

    /// <summary>
    /// Returns null when there is no live session or no customer id. The client is stored in the
    /// dictionary before connecting, so the cadence pass includes it and later calls reuse it.
    /// </summary>
    private AgentChatClient? EnsureSessionClient(string customerUserId)
    {
        if (_liveSession is null || string.IsNullOrEmpty(customerUserId))
        {
            return null;
        }

        if (_sessionClients.TryGetValue(customerUserId, out var existing))
        {
            return existing;
        }

        var sessionClient = _liveSession.CreateSessionClient(customerUserId);
        _sessionClients[customerUserId] = sessionClient;
        ApplySessionCadence();
        // Each handler passes its work to OnUi and captures customerUserId, so messages and typing
        // events are routed per customer.
        sessionClient.MessageReceived += message => OnUi(() => HandleSessionMessage(customerUserId, message));
        sessionClient.UserTyping += senderGuid => OnUi(() => HandleSessionTyping(customerUserId, senderGuid));
        sessionClient.ConnectionStateChanged += (state, detail) => OnUi(() =>
        {
            if (state is "ERROR" or "NOCONNECTION" or "REJECTED")
            {
                AddActivity("Conversation channel issue", $"{customerUserId}: {state} {detail}".Trim());
            }
        });
        // The connect runs without being awaited. If it fails, the client is removed from the
        // dictionary, so a later rebuild creates a fresh one.
        _ = ConnectSessionClientAsync(sessionClient);
        return sessionClient;
    }

    private async Task ConnectSessionClientAsync(AgentChatClient client)
    {
        try
        {
            var (onlineStatus, mobile) = MapPresenceToOnlineStatus(SelectedPresence);
            await client.ConnectAsync(onlineStatus, mobile);
        }
        catch
        {
            _sessionClients.Remove(ExtractSessionCustomerId(client.Place));
        }
    }

    private static string ExtractSessionCustomerId(string place)
    {
        // The customer id is the text after the first colon, so "abc:123" gives "123". A place
        // with no colon is used whole.
        var separator = place.IndexOf(':');
        return separator == -1 ? place : place[(separator + 1)..];
    }

    private async void CloseSessionClient(string customerUserId)
    {
        // Remove with an out value hands the client to only one caller, so each client is
        // disconnected at most once.
        if (_sessionClients.Remove(customerUserId, out var client))
        {
            await client.DisconnectAsync();
        }
    }

    private void RegisterPendingOwnEcho(string customerUserId, string text)
    {
        if (!_pendingOwnEchoes.TryGetValue(customerUserId, out var entries))
        {
            entries = new List<(string Text, DateTime Sent)>();
            _pendingOwnEchoes[customerUserId] = entries;
        }

        // Entries older than 15 seconds are pruned on each registration, so the buffer only holds
        // recent sends.
        entries.RemoveAll(e => (DateTime.Now - e.Sent).TotalSeconds > 15);
        entries.Add((text, DateTime.Now));
    }

    /// <summary>
    /// Text must match exactly and ordinally, and only one matching entry is consumed per call. For
    /// example, if "hi" is sent twice, one echo consumes one entry and the other waits for a second
    /// echo or expires 15 seconds after it was sent.
    /// </summary>
    private bool ConsumePendingOwnEcho(string customerUserId, string text)
    {
        if (!_pendingOwnEchoes.TryGetValue(customerUserId, out var entries))
        {
            return false;
        }

        entries.RemoveAll(e => (DateTime.Now - e.Sent).TotalSeconds > 15);
        var index = entries.FindIndex(e => string.Equals(e.Text, text, StringComparison.Ordinal));
        if (index < 0)
        {
            // Only drop the entry once the buffer is empty.
            if (entries.Count == 0)
            {
                _pendingOwnEchoes.Remove(customerUserId);
            }
            return false;
        }

        entries.RemoveAt(index);
        if (entries.Count == 0)
        {
            _pendingOwnEchoes.Remove(customerUserId);
        }
        return true;
    }
}

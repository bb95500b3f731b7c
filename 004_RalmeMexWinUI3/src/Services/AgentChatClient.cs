/*
 * Runs an agent session against a chat endpoint by posting form-encoded commands and reading XML
 * replies. ConnectAsync resets local state and sends CONNECT. A READY reply starts a background
 * loop that keeps sending SYNCDATA, carrying any queued outgoing messages, and then dispatches
 * each returned server message. The public command methods only append serialized messages to a
 * shared queue under _gate and wake the loop, so they return before anything reaches the server.
 * Server messages update the item, agent, customer and property tables, all kept under the same
 * lock, and raise events on the loop's thread-pool thread rather than the caller's. Connection
 * cookies from each reply are carried into the next request.
 */
using System.Text;
using System.Xml.Linq;

namespace RalmeMex.WinUI3.Services;

/// <summary>
/// The agent protocol engine: a CONNECT/SYNCDATA loop against ChatAjax.ashx, the item tables,
/// the outgoing commands (messages, invitations, departments, reports) and the server events the UI reacts to.
/// </summary>
public sealed class AgentChatClient : IAsyncDisposable
{
    /// <summary>
    /// Supplies the HTTP client, the base URL and the server-to-client time offset used when
    /// building customer and session rows.
    /// </summary>
    private readonly LiveSession _session;
    private readonly string _url;        // server/ChatAjax.ashx
    private readonly string _place;
    /// <summary>
    /// Token source of the running sync loop; DisconnectAsync swaps it to null atomically, so only
    /// one caller cancels and disposes it.
    /// </summary>
    private CancellationTokenSource? _loop;
    /// <summary>
    /// Set by item events during one SYNCDATA batch, so RosterChanged fires at most once per batch
    /// instead of once per item.
    /// </summary>
    private bool _rosterDirty;

    // Server-managed cookie values.
    private string? _connectionId;
    /// <summary>
    /// These are set only from cookie elements in replies, and a missing attribute keeps the
    /// previous value. ConnectAsync clears the id and key but keeps the guest name.
    /// </summary>
    private string? _connectionKey;
    private string? _guestName;
    /// <summary>
    /// Read when a USER_MESSAGE arrives, so every message received inside that window is flagged as
    /// historical.
    /// </summary>
    private bool _inHistoryReplay;       // set between HISTORY_BEGIN and HISTORY_END

    /// <summary>
    /// Guards the outgoing queue and all four tables; the public getters copy under it, so callers
    /// get snapshots rather than live collections.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Order matters: after a failed round trip the batch is reinserted at the front, so it goes
    /// out before commands queued in the meantime.
    /// </summary>
    private readonly List<string> _pendingCts = [];                 // outgoing, serialized msgs
    /// <summary>
    /// Holds the latest ItemArgs per item id for every prefix, compared case-insensitively;
    /// customer entries are merged into the prior entry.
    /// </summary>
    private readonly Dictionary<string, ItemArgs> _itemTable = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, LiveAgent> _users = new(StringComparer.OrdinalIgnoreCase);     // by userid
    private readonly Dictionary<string, LiveCustomer> _customers = new(StringComparer.OrdinalIgnoreCase); // by chatid
    private readonly Dictionary<string, string> _props = new(StringComparer.OrdinalIgnoreCase);       // LS_PROPERTY
    /// <summary>
    /// Maximum count is 1, so many commands queued during one wait collapse into a single early
    /// wake-up.
    /// </summary>
    private readonly SemaphoreSlim _pokeSignal = new(0, 1);
    /// <summary>
    /// Stays -1 until a reply cookie carries a parseable ResponseId; it is sent on every request
    /// and replaced by each new value.
    /// </summary>
    private int _responseId = -1;
    /// <summary>
    /// Time of the last local keystroke and of the last USER_TYPING sent. Because they start at
    /// MinValue, nothing is sent until SetIsTyping is called.
    /// </summary>
    private DateTime _typingTime = DateTime.MinValue, _typingSend = DateTime.MinValue;
    /// <summary>
    /// The wait between SYNCDATA round trips in ms (clamped to 150..2000); queued outgoing
    /// traffic ends the current wait early.
    /// </summary>
    public int SyncIntervalMs
    {
        get => _syncIntervalMs;
        // Out-of-range values are clamped: 100 becomes 150 and 5000 becomes 2000. The backing
        // field is volatile because the loop reads it on another thread.
        set => _syncIntervalMs = Math.Clamp(value, 150, 2000);
    }
    private volatile int _syncIntervalMs = 500;

    public event Action<string, string?>? ConnectionStateChanged;   // CONNECTING/READY/ERROR/RETRY/DISCONNECT or a return code
    public event Action<LiveAgent>? MyInfoUpdated;
    public event Action? RosterChanged;
    public event Action<LiveMessage>? MessageReceived;
    public event Action<string>? UserTyping;                        // userid
    public event Action? DepartmentTreeUpdated;
    public event Action<LiveFeedback, string>? FeedbackEvent;       // mode NEW/UPDATE/DELETE/HISTORY
    public event Action<string, string, string>? SystemMessage;    // type ANNOUNCEMENT/ALERT/INFO/ERROR, text, html
    public event Action<LiveSupportSession?, string>? SessionHistoryEvent;  // mode START/NEW/END
    public event Action<LiveMessage?, string>? SessionMessageEvent;         // mode START/NEW/END

    public AgentChatClient(LiveSession session, string place)
    {
        _session = session;
        _place = place;
        // The handler name is appended directly to the session's base URL, with no separator
        // added.
        _url = session.LiveChatBaseUrl + "ChatAjax.ashx";
    }

    public string Place => _place;
    public bool IsConnected { get; private set; }
    public LiveAgent? MyInfo { get; private set; }
    public string? LastConnectionError { get; private set; }
    public string? DepartmentXml { get; private set; }

    public IReadOnlyList<LiveAgent> Users
    {
        // The collection expression copies the values under the lock, so later roster changes do
        // not affect the returned list.
        get { lock (_gate) return [.. _users.Values]; }
    }

    public IReadOnlyList<LiveCustomer> Customers
    {
        get { lock (_gate) return [.. _customers.Values]; }
    }

    /// <summary>
    /// Returns null for a name never received; values arrive only through LS_PROPERTY.
    /// </summary>
    public string? GetProperty(string name) { lock (_gate) return _props.TryGetValue(name, out var v) ? v : null; }

    // ---- connection ----
    /// <summary>Connect the agent and start the sync loop. onlineStatus: ONLINE/CHAT/INVITATIONSONLY;
    /// appearOffline registers the agent invisibly.</summary>
    public async Task ConnectAsync(string onlineStatus = "ONLINE", bool appearOffline = false,
        CancellationToken ct = default)
    {
        // Tears down any previous loop first, so a second call replaces the connection instead of
        // running two loops.
        await DisconnectAsync().ConfigureAwait(false);
        // Clears the queue, the tables, the response id and the id/key cookies, so nothing from an
        // earlier connection is sent with the new CONNECT.
        lock (_gate)
        {
            _pendingCts.Clear();
            _itemTable.Clear();
            _users.Clear();
            _customers.Clear();
            _responseId = -1;
            _connectionId = _connectionKey = null;
        }
        DepartmentXml = null;
        MyInfo = null;
        LastConnectionError = null;
        ConnectionStateChanged?.Invoke("CONNECTING", null);
        // Client and Version always travel as named values; the offline flag and status are added
        // only when requested.
        var nvc = new Dictionary<string, string> { ["Client"] = "WinUI3", ["Version"] = "3.0" };
        if (appearOffline) nvc["AppearOffline"] = "1";
        if (!string.IsNullOrEmpty(onlineStatus)) nvc["OnlineStatus"] = onlineStatus;
        ChatAjaxResponse res;
        // A transport failure is reported as ERROR and rethrown. A non-READY code below becomes an
        // InvalidOperationException, so the caller sees both kinds of failure as exceptions.
        try { res = await SendAsync("CONNECT", null, nvc, ct).ConfigureAwait(false); }
        catch (Exception ex)
        {
            LastConnectionError = ex.Message;
            ConnectionStateChanged?.Invoke("ERROR", ex.Message);
            throw;
        }

        // Only READY marks the client connected and starts the loop.
        if (res.ReturnCode == "READY")
        {
            IsConnected = true;
            ConnectionStateChanged?.Invoke("READY", null);
            StartSyncLoop();
        }
        else
        {
            // Builds the code and server message separated by a space, or the code alone when the
            // message is empty. For example, code X with message busy gives "X busy" and the
            // exception text "CONNECTION:X busy".
            LastConnectionError = res.ReturnCode + (string.IsNullOrEmpty(res.ServerMessage) ? "" : " " + res.ServerMessage);
            ConnectionStateChanged?.Invoke(res.ReturnCode, res.ServerMessage);
            throw new InvalidOperationException("CONNECTION:" + LastConnectionError);
        }
    }

    public async Task DisconnectAsync()
    {
        // The atomic exchange means concurrent disconnects cancel and dispose the loop only once.
        var cts = Interlocked.Exchange(ref _loop, null);
        if (cts is not null) { cts.Cancel(); cts.Dispose(); }
        // The loop is cancelled even when the client was never connected, but the event and the
        // DISCONNECT request happen only for a live connection.
        if (!IsConnected) return;
        IsConnected = false;
        ConnectionStateChanged?.Invoke("DISCONNECT", null);
        // Sent without a token and with errors swallowed, so teardown completes even when the
        // server cannot be reached.
        try { await SendAsync("DISCONNECT", null, null, CancellationToken.None).ConfigureAwait(false); } catch { /* best effort */ }
    }

    /// <summary>
    /// Disposal is simply a disconnect.
    /// </summary>
    public async ValueTask DisposeAsync() => await DisconnectAsync().ConfigureAwait(false);

    // ---- outgoing commands (queued, flushed on the next SYNCDATA) ----
    /// <summary>Queue an outgoing message for the next SYNCDATA round trip and wake the sync loop immediately.</summary>
    public void PushCtsMessage(string msgid, IDictionary<string, string>? nvc, params string[] args)
    {
        // The message is serialized at queue time, so later changes to the caller's dictionary are
        // not sent.
        lock (_gate) _pendingCts.Add(ChatProtocol.JoinToMsg(msgid, nvc, args));
        // Releases only when the count is zero; the catch covers another thread releasing in
        // between the check and the call.
        try { if (_pokeSignal.CurrentCount == 0) _pokeSignal.Release(); } catch (SemaphoreFullException) { }
    }

    /// <summary>A chat message to the visitor (text + html content).</summary>
    public void SendMessage(string text, string html) => PushCtsMessage("USER_MESSAGE", null, text, html, null, null, "0");

    /// <summary>A whisper to one agent (internal).</summary>
    public void SendWhisperMessage(string targetUserId, string targetName, string text, string html)
        => PushCtsMessage("USER_MESSAGE", null, text, html, targetUserId, targetName, "1");

    /// <summary>A website announcement broadcast (SENDANNOUNCEMENT).</summary>
    public void SendAnnouncement(string text, string html) => PushCtsMessage("LSADMIN_COMMAND", null, "SENDANNOUNCEMENT", text, html);

    /// <summary>
    /// Only records the time; the sync loop decides whether a USER_TYPING message actually goes
    /// out.
    /// </summary>
    public void SetIsTyping() => _typingTime = DateTime.Now;

    public void SetOnlineStatus(string onlineStatus) => PushCtsMessage("USER_COMMAND", null, "ONLINESTATUS", onlineStatus);

    /// <summary>Saves a private user property (PRIVATEPROPERTY); values come back as LS_PROPERTY.</summary>
    public void SetPrivateProperty(string name, string value) => PushCtsMessage("USER_COMMAND", null, "PRIVATEPROPERTY", name, value);

    /// <summary>LSAGENT HideVisitCustomer.</summary>
    public void SetHideVisitCustomers(bool hide) => PushCtsMessage("LSAGENT_COMMAND", null, "HideVisitCustomer", hide.ToString());

    public void SetFeedbackComment(int feedbackId, string comment)
        => PushCtsMessage("LSAGENT_COMMAND", null, "FEEDBACK_COMMENT", feedbackId.ToString(), comment);

    public void DeleteFeedback(int feedbackId) => PushCtsMessage("LSAGENT_COMMAND", null, "FEEDBACK_DELETE", feedbackId.ToString());

    /// <summary>Accept a waiting customer (chatid).</summary>
    public void AcceptCustomer(string customerUserId) => PushCtsMessage("LSAGENT_COMMAND", null, "ACCEPTCUSTOMER", customerUserId);

    public void InviteCustomer(string customerUserId, string message)
        => PushCtsMessage("LSAGENT_COMMAND", null, "INVITECUSTOMER", customerUserId, message);

    public void InviteToSession(string customerUserId, string agentUserId)
        => PushCtsMessage("LSAGENT_COMMAND", null, "INVITETOSESSION", customerUserId, agentUserId);

    public void TransferToSession(string customerUserId, string agentUserId)
        => PushCtsMessage("LSAGENT_COMMAND", null, "TRANSFERTOSESSION", customerUserId, agentUserId);

    public void ChangeToOffline(string customerUserId) => PushCtsMessage("LSAGENT_COMMAND", null, "CHANGETOOFFLINE", customerUserId);

    public void CreateDepartment(string name) => PushCtsMessage("LSAGENT_COMMAND", null, "DEPARTMENT_CREATE", name);

    public void RenameDepartment(string department, string newName)
        => PushCtsMessage("LSAGENT_COMMAND", null, "DEPARTMENT_RENAME", department, newName);

    public void DeleteDepartment(string department) => PushCtsMessage("LSAGENT_COMMAND", null, "DEPARTMENT_DELETE", department);

    public void AddAgentToDepartment(string department, string agentName)
        => PushCtsMessage("LSAGENT_COMMAND", null, "DEPARTMENT_ADDAGENT", department, agentName);

    public void RemoveAgentFromDepartment(string department, string agentUserId)
        => PushCtsMessage("LSAGENT_COMMAND", null, "DEPARTMENT_REMOVEAGENT", department, agentUserId);

    public void LoadFeedbackHistory() => PushCtsMessage("LSAGENT_COMMAND", null, "FEEDBACK_HISTORY");

    public void LoadCustomerSessions(string customerUserId) => PushCtsMessage("LSAGENT_COMMAND", null, "LOADCUSTOMERSESSIONS", customerUserId);

    public void LoadAgentSessions(string agentUserId) => PushCtsMessage("LSAGENT_COMMAND", null, "LOADAGENTSESSIONS", agentUserId);

    public void LoadSessionMessages(int sessionId) => PushCtsMessage("LSAGENT_COMMAND", null, "LOADSESSIONMESSAGES", sessionId.ToString());

    /// <summary>
    /// The server receives the arguments in this order: address, the literal "Session", then the
    /// id.
    /// </summary>
    public void SendSessionTranscriptMail(string email, int sessionId)
        => PushCtsMessage("LSAGENT_COMMAND", null, "SENDMAIL", email, "Session", sessionId.ToString());

    /// <summary>Broadcast AGENTCLOSECHAT to the agent's connections.</summary>
    public void BroadcastAgentClose() => PushCtsMessage("USER_BROADCAST", null, null, "AGENTCLOSECHAT");

    // ---- sync loop ----
    private void StartSyncLoop()
    {
        // A fresh token source per loop is stored in _loop, so DisconnectAsync can stop exactly
        // this loop.
        var cts = new CancellationTokenSource();
        _loop = cts;
        var ct = cts.Token;
        // Runs on the thread pool, so ConnectAsync returns as soon as the loop is scheduled.
        _ = Task.Run(() => SyncLoopAsync(ct));
    }

    private async Task SyncLoopAsync(CancellationToken ct)
    {
        int consecutiveErrors = 0;
        // Ends on cancellation, on a non-READY reply, or once DisconnectAsync clears IsConnected.
        while (!ct.IsCancellationRequested && IsConnected)
        {
            string[] outgoing;
            lock (_gate)
            {
                // Throttles typing notices: one is queued only if a keystroke happened within 4 s
                // and none was sent in the last 4 s. Continuous typing therefore yields about one
                // notice every 4 s plus the sync interval.
                if (DateTime.Now - _typingTime < TimeSpan.FromSeconds(4) && DateTime.Now - _typingSend > TimeSpan.FromSeconds(4))
                {
                    _typingSend = DateTime.Now;
                    // USER_TYPING carries a single null argument.
                    _pendingCts.Add(ChatProtocol.JoinToMsg("USER_TYPING", null, new string[1]));
                }
                // Snapshots and clears the queue under the lock, so commands queued during the
                // request wait for the next round.
                outgoing = [.. _pendingCts];
                _pendingCts.Clear();
            }

            ChatAjaxResponse res;
            try
            {
                // An empty batch is still sent, so SYNCDATA also works as the polling request.
                res = await SendAsync("SYNCDATA", outgoing, null, ct).ConfigureAwait(false);
                consecutiveErrors = 0;
            }
            catch (OperationCanceledException) { break; }
            catch (Exception ex)
            {
                // Retry with a growing delay; give the queued commands back on the next try.
                lock (_gate) _pendingCts.InsertRange(0, outgoing);
                // Backoff is 500 ms times the error count, capped at 5000 ms: 500 after the first
                // failure, 1000 after the second, 5000 from the tenth on.
                consecutiveErrors++;
                ConnectionStateChanged?.Invoke("RETRY", ex.Message);
                try { await Task.Delay(TimeSpan.FromMilliseconds(Math.Min(5000, 500 * consecutiveErrors)), ct).ConfigureAwait(false); }
                catch (OperationCanceledException) { break; }
                // Retries right after the backoff, without the normal sync-interval wait.
                continue;
            }

            if (res.ReturnCode == "READY")
            {
                // Reset before the batch, so the flag reflects only this reply's item events.
                _rosterDirty = false;
                foreach (var message in res.Messages)
                {
                    // Messages are handled in reply order; a throwing handler drops only its own
                    // message.
                    try { HandleStcMessage(message); } catch { /* one bad message must not kill the loop */ }
                }
                if (_rosterDirty) RosterChanged?.Invoke();
                // Wait the sync interval; queued outgoing traffic pokes the signal and triggers an immediate round trip.
                try { await _pokeSignal.WaitAsync(TimeSpan.FromMilliseconds(_syncIntervalMs), ct).ConfigureAwait(false); }
                catch (OperationCanceledException) { break; }
            }
            else
            {
                // A non-READY sync reply ends the session with no retry and no DISCONNECT request.
                IsConnected = false;
                LastConnectionError = res.ReturnCode + (string.IsNullOrEmpty(res.ServerMessage) ? "" : " " + res.ServerMessage);
                ConnectionStateChanged?.Invoke(res.ReturnCode, res.ServerMessage);
                return;
            }
        }
    }

    // ---- transport ----
    private async Task<ChatAjaxResponse> SendAsync(string method, string[]? args, IDictionary<string, string>? nvc,
        CancellationToken ct)
    {
        // x-www-form-urlencoded: PLACE, METHOD, ARGCOUNT, ARGn, KEYn/VALn, NVCCOUNT, COOKIE_*.
        var sb = new StringBuilder();
        // Only PLACE, argument values and the name/value pairs are escaped; METHOD and
        // ConnectionId are appended as they are.
        sb.Append("PLACE=").Append(Uri.EscapeDataString(_place));
        sb.Append("&METHOD=").Append(method);
        args ??= [];
        // ARGCOUNT counts null entries while the loop skips them, so the server sees gaps: [a,
        // null, b] sends ARGCOUNT=3 with ARG0 and ARG2 only.
        sb.Append("&ARGCOUNT=").Append(args.Length);
        for (int i = 0; i < args.Length; i++)
            if (args[i] is not null) sb.Append("&ARG").Append(i).Append('=').Append(Uri.EscapeDataString(args[i]));

        int nvcCount = 0;
        if (nvc is not null)
            foreach (var kv in nvc)
            {
                // Null values are skipped without using an index, so KEYn/VALn stay contiguous and
                // NVCCOUNT matches them.
                if (kv.Value is null) continue;
                sb.Append("&KEY").Append(nvcCount).Append('=').Append(Uri.EscapeDataString(kv.Key));
                sb.Append("&VAL").Append(nvcCount).Append('=').Append(Uri.EscapeDataString(kv.Value));
                nvcCount++;
            }
        sb.Append("&NVCCOUNT=").Append(nvcCount);

        // Always sent, as -1 until the first cookie arrives.
        sb.Append("&COOKIE_ResponseId=").Append(_responseId);
        if (_connectionId is not null) sb.Append("&COOKIE_ConnectionId=").Append(_connectionId);
        if (_guestName is not null) sb.Append("&COOKIE_GuestName=").Append(Uri.EscapeDataString(_guestName));
        if (_connectionKey is not null) sb.Append("&COOKIE_ConnectionKey=").Append(Uri.EscapeDataString(_connectionKey));

        using var content = new StringContent(sb.ToString(), Encoding.UTF8, "application/x-www-form-urlencoded");
        using var request = new HttpRequestMessage(HttpMethod.Post, _url) { Content = content };
        using var response = await _session.Http.SendAsync(request, ct).ConfigureAwait(false);
        var xml = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        // The body is read before the status check, so a non-success status throws after the read.
        response.EnsureSuccessStatusCode();

        // A malformed body makes XDocument.Parse throw, which callers treat like any other
        // transport failure.
        var root = XDocument.Parse(xml).Root ?? throw new InvalidOperationException("Empty chat response");
        // A root named exception becomes an InvalidOperationException carrying its text.
        if (root.Name.LocalName == "exception") throw new InvalidOperationException(root.Value);
        var result = new ChatAjaxResponse
        {
            ReturnCode = (string?)root.Attribute("ReturnCode") ?? "ERROR",
            ServerMessage = (string?)root.Attribute("ServerMessage") ?? "",
        };
        foreach (var element in root.Elements())
        {
            if (element.Name.LocalName == "cookie")
            {
                // Each cookie attribute updates independently; absent ones keep their current
                // value.
                _guestName = (string?)element.Attribute("GuestName") ?? _guestName;
                _connectionId = (string?)element.Attribute("ConnectionId") ?? _connectionId;
                _connectionKey = (string?)element.Attribute("ConnectionKey") ?? _connectionKey;
                if (int.TryParse((string?)element.Attribute("ResponseId"), out int responseId)) _responseId = responseId;
            }
            else if (element.Name.LocalName == "message")
            {
                // Skip messages without a value.
                var value = (string?)element.Attribute("value");
                // Message order from the reply is kept.
                if (value is not null) result.Messages.Add(value);
            }
        }
        return result;
    }

    // ---- server events ----
    private void HandleStcMessage(string message)
    {
        // Splits one wire message into its id, named values and positional arguments, which
        // ItemArgs then wraps together.
        ChatProtocol.SplitMsg(message, out string msgid, out var nvc, out string[] args);
        var ia = new ItemArgs(args, nvc);
        // Message ids not listed below are ignored.
        switch (msgid)
        {
            case "MYINFO_UPDATED":
                MyInfo = LiveAgent.FromItemArgs(ia);
                MyInfoUpdated?.Invoke(MyInfo);
                break;
            case "ITEM_ADDED":
            case "ITEM_UPDATED":
            case "ITEM_REMOVED":
                // For example, ITEM_UPDATED becomes UPDATED.
                HandleStcItemEvent(msgid.Substring(5), ia);   // strip the ITEM_ prefix
                break;
            case "CIU":
                // Overwrites the prefix slot so this short update goes through the customer
                // UPDATED path, including the merge with the stored item.
                ia[0] = "CUSTOMER";
                HandleStcItemEvent("UPDATED", ia);
                break;
            case "HISTORY_BEGIN":
                _inHistoryReplay = true;
                break;
            case "HISTORY_END":
                _inHistoryReplay = false;
                break;
            case "USER_MESSAGE":
                var chatMessage = LiveMessage.FromArgs(ia);
                chatMessage.IsHistorical = _inHistoryReplay;
                MessageReceived?.Invoke(chatMessage);
                break;
            case "USER_TYPING":
                // The first argument is the typing user's id.
                UserTyping?.Invoke(ia[0]);
                break;
            case "LSDEPARTMENTTREE":
                DepartmentXml = ia[0];
                DepartmentTreeUpdated?.Invoke();
                break;
            case "LS_PROPERTY":
                // A repeated property name overwrites the earlier value.
                lock (_gate) _props[ia[0]] = ia[1];
                break;
            case "FEEDBACK":
                FeedbackEvent?.Invoke(LiveFeedback.FromArgs(ia), "NEW");
                break;
            case "FEEDBACKUPDATE":
                FeedbackEvent?.Invoke(LiveFeedback.FromArgs(ia), "UPDATE");
                break;
            case "FEEDBACKDELETE":
                FeedbackEvent?.Invoke(LiveFeedback.FromArgs(ia), "DELETE");
                break;
            case "FEEDBACKHISTORY":
                FeedbackEvent?.Invoke(LiveFeedback.FromArgs(ia), "HISTORY");
                break;
            case "CUSTOMERSESSIONSTART":
            case "AGENTSESSIONSTART":
                // START and END bracket a list; handlers receive null at those boundaries and a
                // row for each NEW.
                SessionHistoryEvent?.Invoke(null, "START");
                break;
            case "AGENTSESSION":
            case "CUSTOMERSESSION":
                // Session rows are shifted by the session's server-to-client time offset.
                SessionHistoryEvent?.Invoke(LiveSupportSession.FromArgs(ia, _session.ServerToClientOffset), "NEW");
                break;
            case "AGENTSESSIONEND":
            case "CUSTOMERSESSIONEND":
                SessionHistoryEvent?.Invoke(null, "END");
                break;
            case "SESSIONMESSAGESTART":
                SessionMessageEvent?.Invoke(null, "START");
                break;
            case "SESSIONMESSAGE":
                SessionMessageEvent?.Invoke(LiveMessage.FromArgs(ia), "NEW");
                break;
            case "SESSIONMESSAGEEND":
                SessionMessageEvent?.Invoke(null, "END");
                break;
            case "SYS_ANNOUNCEMENT":
                // The first argument is the plain text and the second the HTML.
                SystemMessage?.Invoke("ANNOUNCEMENT", ia[0], ia[1]);
                break;
            case "SYS_ALERT_MESSAGE":
                SystemMessage?.Invoke("ALERT", ia[0], ia[1]);
                break;
            case "SYS_INFO_MESSAGE":
                SystemMessage?.Invoke("INFO", ia[0], ia[1]);
                break;
            case "SYS_ERROR_MESSAGE":
                SystemMessage?.Invoke("ERROR", ia[0], ia[1]);
                break;
        }
    }

    private void HandleStcItemEvent(string mode, ItemArgs args)
    {
        // The first argument is the prefix and the second the item id.
        string prefix = args[0];
        string itemid = args[1];
        lock (_gate)
        {
            // Customer updates merge into the previously known item.
            if (prefix == "CUSTOMER" && _itemTable.TryGetValue(itemid, out var existing))
                args.MergeItem(existing);
            _itemTable[itemid] = args;
        }
        // Marked dirty for every prefix, even when no agent or customer map changes.
        _rosterDirty = true;

        if (prefix == "USER")
        {
            var agent = LiveAgent.FromItemArgs(args);
            // A removed agent is still built from the args and marked offline, so its UserId is
            // available for the removal below.
            agent.IsOnline = mode != "REMOVED";
            if (!agent.IsOnline) agent.OnlineStatus = "OFFLINE";
            lock (_gate)
            {
                if (mode == "REMOVED") _users.Remove(agent.UserId);
                else _users[agent.UserId] = agent;
            }
        }
        else if (prefix == "CUSTOMER")
        {
            // Customers are keyed by the built object's UserId, and its times are adjusted by the
            // session's time offset.
            var customer = LiveCustomer.FromItemArgs(args, _session.ServerToClientOffset);
            lock (_gate)
            {
                if (mode == "REMOVED") _customers.Remove(customer.UserId);
                else _customers[customer.UserId] = customer;
            }
        }
    }

    /// <summary>Parse the cached department tree XML into typed departments.</summary>
    public List<LiveDepartment> ParseDepartments()
    {
        var result = new List<LiveDepartment>();
        // The property is read once, so a concurrent update cannot change the XML mid-parse.
        string? xml = DepartmentXml;
        if (string.IsNullOrEmpty(xml)) return result;
        try
        {
            // The whole string is parsed before iterating, so malformed XML yields an empty list.
            // Only direct department children are read, each with its direct agent children.
            foreach (var department in XElement.Parse(xml).Elements("department"))
            {
                // Missing attributes become empty strings instead of nulls.
                var d = new LiveDepartment { Name = (string?)department.Attribute("name") ?? "", DepartmentId = (string?)department.Attribute("departmentid") ?? "" };
                foreach (var agent in department.Elements("agent"))
                    d.Agents.Add(new LiveDepartmentAgent { UserId = (string?)agent.Attribute("userid") ?? "", Name = (string?)agent.Attribute("name") ?? "" });
                result.Add(d);
            }
        }
        catch { /* malformed tree; render empty */ }
        return result;
    }
}

/// <summary>
/// Holder filled by SendAsync: the return code, the server text and the message values in reply
/// order.
/// </summary>
public sealed class ChatAjaxResponse
{
    public string ReturnCode = "READY";
    public string ServerMessage = "";
    public List<string> Messages = new();
}

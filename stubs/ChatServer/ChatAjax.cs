// Stand-in for the subsite's chat channel, livechat/ChatAjax.ashx (the polling channel of 004's
// AgentChatClient and of the core's ChatClient).
//
// ---- Transport -------------------------------------------------------------------------------
// POST form fields: PLACE (SupportAgent | SupportSession:<visitor id>), METHOD (CONNECT | SYNCDATA |
// DISCONNECT), ARGCOUNT + ARGi (client messages; missing = null), NVCCOUNT + KEYi/VALi, and
// COOKIE_ResponseId / COOKIE_ConnectionId / COOKIE_ConnectionKey / COOKIE_GuestName. The agent is
// the one signed in by the HCUSER cookie (SupportService.asmx LoginRalmeMex).
// Reply: <ajax ReturnCode=".." ServerMessage=".."><cookie ConnectionId ConnectionKey GuestName
// ResponseId/><message value="STC message"/>...</ajax>; a malformed request gets <exception>text</exception>.
// - CONNECT: nvc OnlineStatus (default ONLINE) and AppearOffline=1. READY with a fresh cookie and no
//   messages (ResponseId 0); the initial state comes with the first SYNCDATA. REJECTED when not signed
//   in or the place/visitor is unknown. A second CONNECT of the same agent to the same place ends the
//   older connection: its next request gets ANOTHERLOGIN.
// - SYNCDATA: runs the ARGi messages in order, then answers READY with every queued message the
//   client has not acknowledged: a message stays queued until a request carries a ResponseId >= its
//   number, and the cookie's ResponseId is the number of the last one sent. An unknown connection
//   gets NOCONNECTION; an ended one its end code once (ANOTHERLOGIN, REJECTED after CHANGETOOFFLINE,
//   NOCONNECTION after 60 s without a request).
// - DISCONNECT: leaves the place (others see ITEM_REMOVED); the sign-in stays valid. The chat's own
//   agent leaving its SupportSession place ends the chat as AGENTCLOSECHAT does; one who joined or
//   monitored only leaves.
// Messages are "ID;k:v|k:v;arg;arg..." (003 ChatUtility). Below, "ID;nvc;a;b" shows the wire order.
//
// ---- Client to server (C2S) ------------------------------------------------------------------
// USER_MESSAGE;[Emotion:X];text;html;targetUid;targetName;whisper(1|0)
//     SupportAgent: whisper=1 with a target goes to that agent (and back to the sender), else to every
//     agent (agent room). SupportSession: goes into the visitor's chat (starting one with this agent
//     if none runs) and to everyone in the place; a whisper only to the sender and the target agent,
//     never to the visitor. The nvc (e.g. Emotion:BUZZ / Emotion:nudge for SendEmotion) is relayed.
// USER_TYPING;;                     others in the place get USER_TYPING;;<uid>
// USER_BROADCAST;;;AGENTCLOSECHAT   SupportSession: ends the chat (it becomes a history session)
// USER_COMMAND;;ONLINESTATUS;ONLINE|AWAY|BUSY|APPEAROFFLINE   (any case; AppearOffline too)
// USER_COMMAND;;PRIVATEPROPERTY;name;value     (MYINFO_UPDATED to the agent)
// USER_COMMAND;;PUBLICPROPERTY;name;value      (empty value removes; ITEM_UPDATED USER to all)
// LSADMIN_COMMAND;;SENDANNOUNCEMENT;text;html  (admin) SYS_ANNOUNCEMENT;;text;html to every agent,
//     and a system line in every running chat
// LSADMIN_COMMAND;;LOADSERVERSTATUS            (admin) SERVERSTATUS;;xml (<serverstatus><Card><Field>)
// LSADMIN_COMMAND;;SETAGENTPROPERTY;agentUid;name;value  (admin) another agent's private property
//     (empty value removes it; e.g. MaxCustomers, the chat limit); MYINFO_UPDATED to that agent
// LSAGENT_COMMAND;;<command>;args:
//   ACCEPTCUSTOMER;uid                 WAIT/INVITE/GOSERVICE visitor -> SERVICE with this agent
//   INVITECUSTOMER;uid;message         VISIT visitor -> INVITE (the visitor page shows the message)
//   TRANSFERTOSESSION;uid;agentUid     the chat's agent becomes agentUid; target gets
//                                      LSAGENT_COMMAND;;TRANSFERTOSESSION;uid;fromUid;fromName
//   INVITETOSESSION;uid;agentUid       target gets LSAGENT_COMMAND;;INVITETOSESSION;uid;fromUid;fromName
//   CHANGETOOFFLINE;agentUid           (admin) signs the agent out: its connections end (REJECTED)
//   DEPARTMENT_CREATE;name | DEPARTMENT_RENAME;name;newName | DEPARTMENT_DELETE;name |
//   DEPARTMENT_ADDAGENT;name;agentName | DEPARTMENT_REMOVEAGENT;name;agentUid   (admin) then
//                                      LSDEPARTMENTTREE to every agent; an unknown agentName gets
//                                      COMMAND_RETURN;;MESSAGE_ADDAGENT_NOUSER
//   FEEDBACK_HISTORY                   FEEDBACKHISTORYSTART, FEEDBACKHISTORY;;row..., FEEDBACKHISTORYEND
//   FEEDBACK_COMMENT;id;text           FEEDBACKUPDATE;;row to every agent (CommentBy = this agent)
//   FEEDBACK_DELETE;id                 FEEDBACKDELETE;;row to every agent
//   LOADCUSTOMERSESSIONS;uid           CUSTOMERSESSIONSTART, CUSTOMERSESSION;;row..., CUSTOMERSESSIONEND
//   LOADAGENTSESSIONS;agentUid         AGENTSESSIONSTART, AGENTSESSION;;row..., AGENTSESSIONEND
//   SEARCHAGENTSESSIONS;d1;d2;agentUid;deptId;customer;email;ip;culture (dates yyyy-MM-dd, empty =
//                                      any; or all eight in one tab-joined arg) -> AGENTSESSION*
//   DELETEAGENTSESSIONS;same 8 args, or one tab-joined arg (002: 7 fields)   (admin) deletes them
//   LOADSESSIONMESSAGES;sessionId      SESSIONMESSAGESTART, SESSIONMESSAGE;;msgrow..., SESSIONMESSAGEEND,
//                                      then LSAGENT_COMMAND;;SESSIONDATA;sessionId;xml
//   LOADCUSTOMERDATA;uid               LSAGENT_COMMAND;;CUSTOMERDATA;uid;xml
//                                      (xml: <CustomerData><Note><NoteText>..</NoteText></Note></CustomerData>)
//   SENDMAIL;email;Session|Customer;id  or  SENDMAIL;to\tfrom\tsubject\tbody   recorded, not sent
//   HideVisitCustomer;True|False       hides/shows browsing (VISIT) visitors for this agent
//   DISABLETRIGGERS;1|0                private property DISABLETRIGGER=1|0 (MYINFO_UPDATED)
//   LOADSETTING;name                   LSAGENT_COMMAND;;SETTING;name;value
//   SAVESETTING;name;value             kept per agent; mlcws LoadSettings returns it too
//   COBROWSE_START | COBROWSE_UPDATE;url | COBROWSE_STOP   (SupportSession) the others in the place get
//                                      the same message (COBROWSE_UPDATE;;url); the visitor page shows it
// Anything else: SYS_ERROR_MESSAGE;;text;  (also for refused commands).
//
// ---- Server to client (S2C) ------------------------------------------------------------------
// MYINFO_UPDATED;IsAgent:1;<USER item>         on connect and on own changes (private props included)
// ITEM_ADDED|ITEM_UPDATED|ITEM_REMOVED;IsAgent:1;USER;guid;uid;name;display;desc;anon;admin;moderated;
//     status;removeReason;publicProps;privateProps;ip;appearOffline   (an agent; status APPEAROFFLINE
//     while appearing offline; privateProps only to the agent itself)
// ITEM_*;;USER;vid;vid;;display;question;anon;0;0;ONLINE|OFFLINE;removeReason;;;ip;0   (the visitor, in
//     SupportSession places; no IsAgent)
// ITEM_*;;CUSTOMER;vid;idleSec;url;urls(oldest first, |);vid;userName;anon;display;agentUid;agentName;
//     status(VISIT|WAIT|INVITE|SERVICE|LEAVE);begin(UTC yyyy-MM-dd HH:mm:ss);email;department;question;
//     culture;browser;platform;ip;referrer;sessionCount;custom;product;productKey;context;ipdata;
//     userAgent;screen;title;sessionId;routingAgentUid;oauth(?)
// LS_PROPERTY;;name;value   LSDEPARTMENTTREE;;<x><department name departmentid><agent userid name/></department></x>
// HISTORY_BEGIN, USER_MESSAGE..., HISTORY_END   on connect to a SupportSession place (the chat so far)
// USER_MESSAGE;[nvc];guid;uid;name;text;html;targetUid;targetName;whisper;utcTicks   (= SESSIONMESSAGE row;
//     system lines have empty guid/uid)
// USER_TYPING;;uid   COBROWSE_START   COBROWSE_UPDATE;;url   COBROWSE_STOP
// FEEDBACK;;row (new offline message), FEEDBACKUPDATE, FEEDBACKDELETE, FEEDBACKHISTORY: the 24 columns of
//     003 SupportFeedback; AGENTSESSION/CUSTOMERSESSION: the 25 columns of 003 SupportSession (UTC ticks)
// SYS_ANNOUNCEMENT;;text;html   SYS_INFO_MESSAGE;;text;   SYS_ERROR_MESSAGE;;text;
// COMMAND_RETURN;;MESSAGE_ADDAGENT_NOUSER   SERVERSTATUS;;xml
// LSAGENT_COMMAND;;CUSTOMERDATA|SESSIONDATA|SETTING|TRANSFERTOSESSION|INVITETOSESSION;...  (above)
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using RalmeMex;

namespace ChatServer;

static class ChatAjax
{
    public sealed class Conn
    {
        public int Id, Seq;
        public string Key, Place, CustomerId, Ended, EndText;
        public AgentInfo Agent;
        public DateTime LastSeen = DateTime.UtcNow;
        public readonly List<(int Seq, string Text)> Out = new();
        public readonly HashSet<string> Known = new(StringComparer.OrdinalIgnoreCase);
    }

    public static readonly Dictionary<int, Conn> Conns = new();
    static int connSeq;
    static readonly NameValueCollection AgentFlag = new() { { "IsAgent", "1" } };

    static IEnumerable<Conn> Live => Conns.Values.Where(c => c.Ended == null).ToList();
    static IEnumerable<Conn> AgentConns => Live.Where(c => c.Place == "SupportAgent");
    static IEnumerable<Conn> SessionConns(string visitorId) => Live.Where(c => c.CustomerId != null && c.CustomerId == visitorId);

    public static void Send(Conn c, string id, NameValueCollection nvc, params string[] args)
    {
        // Control characters can't stand in the XML reply, so they are dropped.
        if (c.Ended == null) c.Out.Add((++c.Seq, Regex.Replace(ChatUtility.JoinToMsg(id, nvc, args), "[\\x00-\\x08\\x0B\\x0C\\x0E-\\x1F]", "")));
    }

    static void Error(Conn c, string text) => Send(c, "SYS_ERROR_MESSAGE", null, text, "");

    public static string Handle(Dictionary<string, string> f, string token, string ip)
    {
        string F(string k) => f.TryGetValue(k, out var v) ? v : null;
        lock (Site.Gate)
        {
            switch (F("METHOD"))
            {
                case "CONNECT":
                    var login = Site.FindLogin(token);
                    if (login == null) return Reply("REJECTED", "You are not signed in.");
                    var nvc = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    int.TryParse(F("NVCCOUNT"), out int n);
                    for (int i = 0; i < n; i++) nvc[F("KEY" + i) ?? ""] = F("VAL" + i);
                    return Connect(login.Agent, F("PLACE") ?? "", nvc, ip);
                case "SYNCDATA":
                case "DISCONNECT":
                    int.TryParse(F("COOKIE_ConnectionId"), out int id);
                    if (!Conns.TryGetValue(id, out var c) || c.Key != F("COOKIE_ConnectionKey")) return Reply("NOCONNECTION", "");
                    if (c.Ended != null)
                    {
                        Conns.Remove(c.Id);
                        return Reply(c.Ended, c.EndText);
                    }
                    c.LastSeen = DateTime.UtcNow;
                    if (F("METHOD") == "DISCONNECT")
                    {
                        if (Site.Visitors.TryGetValue(c.CustomerId ?? "", out var v) && v.Chat?.Agent == c.Agent)
                            EndChat(v, c.Agent.DisplayName + " has closed the chat.");
                        Close(c, "DISCONNECT");
                        Conns.Remove(c.Id);
                        return Reply("READY", "");
                    }
                    int.TryParse(F("ARGCOUNT"), out int count);
                    for (int i = 0; i < count && c.Ended == null; i++)
                    {
                        string msg = F("ARG" + i);
                        if (string.IsNullOrEmpty(msg)) continue;
                        try
                        {
                            ChatUtility.SplitMsg(msg, out string msgid, out var props, out var args);
                            Dispatch(c, msgid, props, args);
                        }
                        catch (Exception ex) { Error(c, "Bad message: " + ex.Message); }
                    }
                    if (int.TryParse(F("COOKIE_ResponseId"), out int ack)) c.Out.RemoveAll(m => m.Seq <= ack);
                    if (c.Ended != null) return Reply(c.Ended, c.EndText);
                    return Reply("READY", "", c, true);
                default:
                    return new XElement("exception", "Unknown METHOD").ToString();
            }
        }
    }

    static string Reply(string code, string text, Conn c = null, bool messages = false)
    {
        var root = new XElement("ajax", new XAttribute("ReturnCode", code), new XAttribute("ServerMessage", text ?? ""));
        if (c != null)
        {
            root.Add(new XElement("cookie", new XAttribute("ConnectionId", c.Id), new XAttribute("ConnectionKey", c.Key),
                new XAttribute("GuestName", c.Agent.DisplayName), new XAttribute("ResponseId", messages ? c.Seq : 0)));
            if (messages)
                foreach (var m in c.Out) root.Add(new XElement("message", new XAttribute("value", m.Text)));
        }
        return root.ToString(SaveOptions.DisableFormatting);
    }

    static string Connect(AgentInfo a, string place, Dictionary<string, string> nvc, string ip)
    {
        string visitorId = null;
        if (place.StartsWith("SupportSession:", StringComparison.Ordinal))
        {
            visitorId = place.Substring("SupportSession:".Length);
            if (!Site.Visitors.ContainsKey(visitorId)) return Reply("REJECTED", "The visitor is not on the site.");
        }
        else if (place != "SupportAgent") return Reply("REJECTED", "Unknown place " + place);

        var old = Live.FirstOrDefault(x => x.Agent == a && x.Place == place);
        if (old != null)
        {
            old.Ended = "ANOTHERLOGIN";
            old.EndText = "You signed in again from another place.";
            old.Out.Clear();
        }
        var c = new Conn { Id = ++connSeq, Key = Guid.NewGuid().ToString("N"), Place = place, CustomerId = visitorId, Agent = a };
        Conns[c.Id] = c;
        if (visitorId == null)
        {
            string status = nvc.TryGetValue("OnlineStatus", out var s) && !string.IsNullOrEmpty(s) ? s : "ONLINE";
            SetStatus(a, status);
            if (nvc.TryGetValue("AppearOffline", out var ao) && ao == "1") a.AppearOffline = true;
            a.Ip = ip;
            a.RemoveReason = "";
            Send(c, "MYINFO_UPDATED", AgentFlag, UserItem(a, true));
            foreach (var p in Site.Data.Properties) Send(c, "LS_PROPERTY", null, p.Key, p.Value);
            Send(c, "LSDEPARTMENTTREE", null, DepartmentXml());
            foreach (var other in Site.Data.Agents.Where(x => Site.AgentConn(x) != null))
                Send(c, "ITEM_ADDED", AgentFlag, UserItem(other, other == a));
            foreach (var v in Site.Visitors.Values) SyncCustomer(v, c);
            foreach (var o in AgentConns.Where(x => x != c)) Send(o, old != null ? "ITEM_UPDATED" : "ITEM_ADDED", AgentFlag, UserItem(a, false));
        }
        else
        {
            var v = Site.Visitors[visitorId];
            Send(c, "MYINFO_UPDATED", AgentFlag, UserItem(a, true));
            if (!v.Left) Send(c, "ITEM_ADDED", null, VisitorItem(v));
            foreach (var x in SessionConns(visitorId).Select(x => x.Agent).Distinct())
                Send(c, "ITEM_ADDED", AgentFlag, UserItem(x, x == a));
            Send(c, "ITEM_ADDED", null, Site.CustomerItem(v));
            Send(c, "HISTORY_BEGIN", null);
            foreach (var m in v.Chat?.Messages ?? new List<Message>())
                if (m.For(a)) Send(c, "USER_MESSAGE", m.Props, m.Row());
            Send(c, "HISTORY_END", null);
            foreach (var o in SessionConns(visitorId).Where(x => x != c && x.Agent != a)) Send(o, "ITEM_ADDED", AgentFlag, UserItem(a, false));
        }
        return Reply("READY", "", c);
    }

    /// <summary>Ends a connection (DISCONNECT, TIMEOUT, CHANGETOOFFLINE); the others in its place see the agent go.</summary>
    public static void Close(Conn c, string reason, string code = "NOCONNECTION", string text = "")
    {
        if (c.Ended != null) return;
        c.Ended = code;
        c.EndText = text;
        c.Out.Clear();
        if (Live.Any(x => x.Agent == c.Agent && x.Place == c.Place)) return;
        if (c.CustomerId == null)
        {
            c.Agent.RemoveReason = reason;
            foreach (var o in AgentConns) Send(o, "ITEM_REMOVED", AgentFlag, UserItem(c.Agent, false));
        }
        else
            foreach (var o in SessionConns(c.CustomerId)) Send(o, "ITEM_REMOVED", AgentFlag, UserItem(c.Agent, false));
    }

    static string[] UserItem(AgentInfo a, bool own) => new[] { "USER", "A" + a.Id, a.Id, a.Name, a.DisplayName, a.Description, "0",
        a.Admin ? "1" : "0", "0", a.AppearOffline ? "APPEAROFFLINE" : a.Status, a.RemoveReason, Props(a.Public),
        own ? Props(a.Private) : "", a.Ip, a.AppearOffline ? "1" : "0" };

    static string[] VisitorItem(Visitor v) => new[] { "USER", v.Id, v.Id, "", v.Display, v.Question, v.Name.Length > 0 ? "0" : "1",
        "0", "0", v.Left ? "OFFLINE" : "ONLINE", v.Left ? "LEAVE" : "", "", "", v.Ip, "0" };

    static string Props(Dictionary<string, string> d)
    {
        var nvc = new NameValueCollection();
        foreach (var kv in d) nvc[kv.Key] = kv.Value;
        return ChatUtility.GetProperties(nvc) ?? "";
    }

    static string DepartmentXml() => new XElement("x", Site.Data.Departments.Select(d => new XElement("department",
        new XAttribute("name", d.Name), new XAttribute("departmentid", d.Id),
        d.Agents.Select(Site.FindAgent).Where(a => a != null).Select(a =>
            new XElement("agent", new XAttribute("userid", a.Id), new XAttribute("name", a.DisplayName)))))).ToString(SaveOptions.DisableFormatting);

    static void SetStatus(AgentInfo a, string status)
    {
        status = status.ToUpperInvariant();
        if (status == "APPEAROFFLINE") a.AppearOffline = true;
        else
        {
            a.Status = status;
            a.AppearOffline = false;
        }
    }

    /// <summary>Tells every place the agent is in about its changed item, and the agent its own info.</summary>
    static void SyncAgent(AgentInfo a)
    {
        var live = Live.ToList();
        foreach (var c in live)
            if (c.Place == "SupportAgent" || live.Any(x => x.Agent == a && x.CustomerId != null && x.CustomerId == c.CustomerId))
                Send(c, "ITEM_UPDATED", AgentFlag, UserItem(a, c.Agent == a));
        foreach (var c in live.Where(c => c.Agent == a)) Send(c, "MYINFO_UPDATED", AgentFlag, UserItem(a, true));
    }

    /// <summary>Adds, updates or removes the visitor's CUSTOMER item at each agent (or only at one
    /// connection); agents hiding browsing visitors don't see VISIT ones.</summary>
    public static void SyncCustomer(Visitor v, Conn only = null)
    {
        foreach (var c in only != null ? new[] { only } : AgentConns)
        {
            bool visible = !v.Left && !(c.Agent.HideVisitors && v.Status == "VISIT");
            bool known = c.Known.Contains(v.Id);
            if (visible)
            {
                Send(c, known ? "ITEM_UPDATED" : "ITEM_ADDED", null, Site.CustomerItem(v));
                c.Known.Add(v.Id);
            }
            else if (known)
            {
                Send(c, "ITEM_REMOVED", null, Site.CustomerItem(v));
                c.Known.Remove(v.Id);
            }
        }
        if (only == null)
            foreach (var c in SessionConns(v.Id))
            {
                Send(c, "ITEM_UPDATED", null, Site.CustomerItem(v));
                if (v.Left) Send(c, "ITEM_REMOVED", null, VisitorItem(v));
            }
    }

    /// <summary>Adds a line to the visitor's chat and sends it to the agents in its place.</summary>
    public static void Post(Visitor v, Message m)
    {
        v.Chat.Messages.Add(m);
        v.Chat.Active = m.Utc;
        foreach (var c in SessionConns(v.Id))
            if (m.For(c.Agent)) Send(c, "USER_MESSAGE", m.Props, m.Row());
    }

    public static void PostSystem(Visitor v, string text) =>
        Post(v, new Message { Name = "System", Text = text, Html = WebUtility.HtmlEncode(text) });

    public static void Typing(Visitor v)
    {
        foreach (var c in SessionConns(v.Id)) Send(c, "USER_TYPING", null, v.Id);
    }

    /// <summary>Ends the visitor's chat; a chat an agent took becomes a session in the history.</summary>
    public static void EndChat(Visitor v, string text)
    {
        var chat = v.Chat;
        if (chat == null) return;
        PostSystem(v, text);
        v.Chat = null;
        v.Routing = null;
        v.CobrowseUrl = "";
        v.Status = v.Left ? "LEAVE" : "VISIT";
        if (chat.Agent != null)
        {
            Site.History.Add(chat);
            v.SessionCount++;
        }
        SyncCustomer(v);
    }

    /// <summary>Starts or takes over the visitor's chat for the agent (accept, proactive message, transfer).</summary>
    public static void Serve(Visitor v, AgentInfo a, string line)
    {
        if (v.Chat == null) Site.NewChat(v);
        v.Chat.Agent = a;
        v.Status = "SERVICE";
        v.InviteText = "";
        PostSystem(v, line);
        SyncCustomer(v);
    }

    public static void ToAgents(string id, params string[] args)
    {
        foreach (var c in AgentConns) Send(c, id, null, args);
    }

    static void Dispatch(Conn c, string msgid, NameValueCollection props, string[] args)
    {
        string A(int i) => i < args.Length ? args[i] ?? "" : "";
        var me = c.Agent;
        Site.Visitors.TryGetValue(c.CustomerId ?? "", out var here);
        switch (msgid)
        {
            case "USER_MESSAGE":
            {
                var m = new Message { Guid = "A" + me.Id, Uid = me.Id, Name = me.DisplayName, Text = A(0), Html = A(1),
                    TargetUid = A(2), TargetName = A(3), Whisper = A(4) == "1" && A(2) != "", Props = props };
                if (c.CustomerId == null)
                {
                    foreach (var o in AgentConns)
                        if (m.For(o.Agent)) Send(o, "USER_MESSAGE", props, m.Row());
                }
                else if (here == null || here.Left) Error(c, "The visitor has left.");
                else
                {
                    if (here.Chat?.Agent == null) Serve(here, me, me.DisplayName + " has joined the chat.");
                    Post(here, m);
                }
                return;
            }
            case "USER_TYPING":
                foreach (var o in c.CustomerId == null ? AgentConns : SessionConns(c.CustomerId))
                    if (o != c) Send(o, "USER_TYPING", null, me.Id);
                if (here != null) here.AgentTyping = DateTime.UtcNow;
                return;
            case "USER_BROADCAST":
                if (A(1) == "AGENTCLOSECHAT" && here != null) EndChat(here, me.DisplayName + " has closed the chat.");
                return;
            case "USER_COMMAND":
                switch (A(0).ToUpperInvariant())
                {
                    case "ONLINESTATUS": SetStatus(me, A(1)); break;
                    case "PRIVATEPROPERTY": me.Private[A(1)] = A(2); break;
                    case "PUBLICPROPERTY":
                        if (A(2) == "") me.Public.Remove(A(1)); else me.Public[A(1)] = A(2);
                        break;
                    default: Error(c, "Unknown user command " + A(0)); return;
                }
                SyncAgent(me);
                return;
            case "LSADMIN_COMMAND":
                if (!me.Admin) { Error(c, "Only administrators may do this."); return; }
                if (A(0) == "SENDANNOUNCEMENT")
                {
                    ToAgents("SYS_ANNOUNCEMENT", A(1), A(2));
                    foreach (var v in Site.Visitors.Values.Where(v => v.Chat != null)) PostSystem(v, "Announcement: " + A(1));
                }
                else if (A(0) == "LOADSERVERSTATUS") Send(c, "SERVERSTATUS", null, Site.ServerStatusXml());
                else if (A(0) == "SETAGENTPROPERTY")
                {
                    var target = Site.AgentById(A(1));
                    if (target == null) { Error(c, "No such agent."); return; }
                    if (A(3) == "") target.Private.Remove(A(2)); else target.Private[A(2)] = A(3);
                    SyncAgent(target);
                }
                else Error(c, "Unknown admin command " + A(0));
                return;
            case "LSAGENT_COMMAND":
                AgentCommand(c, A(0), args.Skip(1).Select(x => x ?? "").ToArray(), here);
                return;
            default:
                Error(c, "Unknown message " + msgid);
                return;
        }
    }

    static void AgentCommand(Conn c, string cmd, string[] args, Visitor here)
    {
        string A(int i) => i < args.Length ? args[i] : "";
        var me = c.Agent;
        Site.Visitors.TryGetValue(A(0), out var v);
        bool Admin()
        {
            if (!me.Admin) Error(c, "Only administrators may do this.");
            return me.Admin;
        }
        switch (cmd)
        {
            case "ACCEPTCUSTOMER":
                if (v == null) Error(c, "The visitor has left.");
                else if (v.Status == "SERVICE" && v.Chat.Agent != me) Error(c, v.Display + " is already chatting with " + v.Chat.Agent.DisplayName + ".");
                else if (v.Status is "WAIT" or "INVITE" or "GOSERVICE") Serve(v, me, me.DisplayName + " has accepted the chat.");
                else if (v.Status != "SERVICE") Error(c, v.Display + " has not asked for a chat.");
                return;
            case "INVITECUSTOMER":
                if (v == null) Error(c, "The visitor has left.");
                else if (v.Status != "VISIT") Error(c, v.Display + " can't be invited now (" + v.Status + ").");
                else
                {
                    v.Status = "INVITE";
                    v.Routing = me;
                    v.InviteText = A(1).Length > 0 ? A(1) : me.DisplayName + " would like to chat with you.";
                    SyncCustomer(v);
                }
                return;
            case "TRANSFERTOSESSION":
            case "INVITETOSESSION":
            {
                var target = Site.AgentById(A(1));
                var targetConn = target == null ? null : Site.AgentConn(target);
                if (v?.Chat == null) Error(c, "There is no chat with this visitor.");
                else if (targetConn == null) Error(c, "The agent is not online.");
                else
                {
                    Send(targetConn, "LSAGENT_COMMAND", null, cmd, v.Id, me.Id, me.DisplayName);
                    if (cmd == "TRANSFERTOSESSION") Serve(v, target, me.DisplayName + " has transferred the chat to " + target.DisplayName + ".");
                    else PostSystem(v, me.DisplayName + " has invited " + target.DisplayName + " to the chat.");
                }
                return;
            }
            case "CHANGETOOFFLINE":
            {
                var target = Site.AgentById(A(0));
                if (!Admin()) return;
                if (target == null) { Error(c, "No such agent."); return; }
                foreach (var l in Site.Logins.Values.Where(l => l.Agent == target).ToList()) Site.Logins.Remove(l.Token);
                foreach (var x in Live.Where(x => x.Agent == target))
                    Close(x, "CHANGETOOFFLINE", "REJECTED", "You were set offline by " + me.DisplayName + ".");
                return;
            }
            case "DEPARTMENT_CREATE":
            case "DEPARTMENT_RENAME":
            case "DEPARTMENT_DELETE":
            case "DEPARTMENT_ADDAGENT":
            case "DEPARTMENT_REMOVEAGENT":
            {
                if (!Admin()) return;
                var d = Site.FindDepartment(A(0));
                if (cmd == "DEPARTMENT_CREATE")
                {
                    if (d != null || A(0).Trim() == "") { Error(c, "The department exists already."); return; }
                    int next = Site.Data.Departments.Select(x => int.TryParse(x.Id, out int i) ? i : 0).DefaultIfEmpty(0).Max() + 1;
                    Site.Data.Departments.Add(new Department { Id = next.ToString(CultureInfo.InvariantCulture), Name = A(0).Trim() });
                }
                else if (d == null) { Error(c, "No such department."); return; }
                else if (cmd == "DEPARTMENT_RENAME") d.Name = A(1);
                else if (cmd == "DEPARTMENT_DELETE") Site.Data.Departments.Remove(d);
                else if (cmd == "DEPARTMENT_ADDAGENT")
                {
                    var a = Site.FindAgent(A(1)) ?? Site.Data.Agents.FirstOrDefault(x => x.DisplayName.Equals(A(1), StringComparison.OrdinalIgnoreCase));
                    if (a == null) { Send(c, "COMMAND_RETURN", null, "MESSAGE_ADDAGENT_NOUSER"); return; }
                    if (!d.Agents.Contains(a.Name, StringComparer.OrdinalIgnoreCase)) d.Agents.Add(a.Name);
                }
                else d.Agents.RemoveAll(n => Site.FindAgent(n)?.Id == A(1));
                ToAgents("LSDEPARTMENTTREE", DepartmentXml());
                return;
            }
            case "FEEDBACK_HISTORY":
                Send(c, "FEEDBACKHISTORYSTART", null);
                foreach (var f in Site.Feedbacks) Send(c, "FEEDBACKHISTORY", null, f.Row());
                Send(c, "FEEDBACKHISTORYEND", null);
                return;
            case "FEEDBACK_COMMENT":
            case "FEEDBACK_DELETE":
            {
                var f = Site.Feedbacks.FirstOrDefault(x => x.Id.ToString(CultureInfo.InvariantCulture) == A(0));
                if (f == null) { Error(c, "No such offline message."); return; }
                if (cmd == "FEEDBACK_DELETE") Site.Feedbacks.Remove(f);
                else
                {
                    f.Comment = A(1);
                    f.CommentBy = me.DisplayName;
                }
                ToAgents(cmd == "FEEDBACK_DELETE" ? "FEEDBACKDELETE" : "FEEDBACKUPDATE", f.Row());
                return;
            }
            case "LOADCUSTOMERSESSIONS":
                SendSessions(c, "CUSTOMERSESSION", Site.History.Where(s => s.Visitor.Id == A(0)));
                return;
            case "LOADAGENTSESSIONS":
                SendSessions(c, "AGENTSESSION", Site.History.Where(s => s.Agent?.Id == A(0) && (me.Admin || A(0) == me.Id)));
                return;
            case "SEARCHAGENTSESSIONS":
                SendSessions(c, "AGENTSESSION", Search(me, args));
                return;
            case "DELETEAGENTSESSIONS":
            {
                if (!Admin()) return;
                var found = Search(me, args).ToList();
                Site.History.RemoveAll(found.Contains);
                Send(c, "SYS_INFO_MESSAGE", null, found.Count + " sessions deleted.", "");
                return;
            }
            case "LOADSESSIONMESSAGES":
            {
                var s = Site.FindSession(A(0));
                if (s == null || !me.Admin && s.Agent != me) { Error(c, "No such session."); return; }
                Send(c, "SESSIONMESSAGESTART", null);
                foreach (var m in s.Messages) Send(c, "SESSIONMESSAGE", m.Props, m.Row());
                Send(c, "SESSIONMESSAGEEND", null);
                Send(c, "LSAGENT_COMMAND", null, "SESSIONDATA", A(0), Site.CustomerDataXml(s.Visitor.Id));
                return;
            }
            case "LOADCUSTOMERDATA":
                Send(c, "LSAGENT_COMMAND", null, "CUSTOMERDATA", A(0), Site.CustomerDataXml(A(0)));
                return;
            case "SENDMAIL":
                if (args.Length == 1)
                {
                    var p = A(0).Split('\t');
                    if (p.Length < 4 || !p[0].Contains('@')) { Error(c, "The mail needs to, from, subject and body."); return; }
                    Site.Mail.Add(new[] { p[0], p[2], p[3] + "\n\n" + p[1] });
                    return;
                }
                var chat = A(1) == "Session" ? Site.FindSession(A(2))
                    : Site.Visitors.TryGetValue(A(2), out var cv) && cv.Chat != null ? cv.Chat : Site.History.LastOrDefault(s => s.Visitor.Id == A(2));
                if (chat == null || !A(0).Contains('@')) { Error(c, "Nothing to mail."); return; }
                Site.MailChat(A(0), chat);
                return;
            case "HideVisitCustomer":
                me.HideVisitors = A(0).Equals("True", StringComparison.OrdinalIgnoreCase);
                foreach (var x in Site.Visitors.Values) SyncCustomer(x, c);
                return;
            case "DISABLETRIGGERS":
                me.Private["DISABLETRIGGER"] = A(0) == "1" ? "1" : "0";
                SyncAgent(me);
                return;
            case "LOADSETTING":
                Send(c, "LSAGENT_COMMAND", null, "SETTING", A(0), Setting(me, A(0)));
                return;
            case "SAVESETTING":
                me.Settings[A(0)] = A(1);
                return;
            case "COBROWSE_START":
            case "COBROWSE_UPDATE":
            case "COBROWSE_STOP":
                if (here == null) { Error(c, "Co-browsing needs a visitor's chat."); return; }
                here.CobrowseUrl = cmd == "COBROWSE_STOP" ? "" : cmd == "COBROWSE_UPDATE" ? A(0) : here.CobrowseUrl;
                foreach (var o in SessionConns(here.Id))
                    if (o != c) Send(o, cmd, null, cmd == "COBROWSE_UPDATE" ? new[] { A(0) } : Array.Empty<string>());
                return;
            default:
                Error(c, "Unknown agent command " + cmd);
                return;
        }
    }

    public static string Setting(AgentInfo a, string name) =>
        a.Settings.TryGetValue(name, out var v) || Site.Data.Settings.TryGetValue(name, out v) ? v : "";

    static void SendSessions(Conn c, string id, IEnumerable<Chat> sessions)
    {
        Send(c, id + "START", null);
        foreach (var s in sessions) Send(c, id, null, s.Row());
        Send(c, id + "END", null);
    }

    /// <summary>Sessions matching d1;d2;agentUid;deptId;customer;email;ip;culture (or one tab-joined
    /// arg); a non-admin only finds its own.</summary>
    static IEnumerable<Chat> Search(AgentInfo me, string[] args)
    {
        var f = args.Length == 1 ? args[0].Split('\t') : args;
        string F(int i) => i < f.Length ? f[i].Trim() : "";
        bool Has(string value, string part) => part == "" || (value ?? "").Contains(part, StringComparison.OrdinalIgnoreCase);
        bool from = DateTime.TryParseExact(F(0), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d1);
        bool to = DateTime.TryParseExact(F(1), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d2);
        string agent = me.Admin ? F(2) : me.Id;
        return Site.History.Where(s =>
        {
            var day = s.Begin.ToLocalTime().Date;
            return (!from || day >= d1) && (!to || day <= d2) && (agent == "" || s.Agent?.Id == agent)
                && (F(3) == "" || s.DepartmentId == F(3)) && Has(s.Visitor.Display, F(4)) && Has(s.Visitor.Email, F(5))
                && Has(s.Visitor.Ip, F(6)) && Has(s.Visitor.Culture, F(7));
        }).ToList();
    }
}

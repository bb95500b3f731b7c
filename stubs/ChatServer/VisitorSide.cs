// Stand-in for the visitor's side of the chat site (the web page and chat window a visitor uses),
// which no part of the project plays. Plain endpoints of the stand-in's own, GET or POST, fields in
// the query string or a form body, plain-text answers ("ERROR:text" on failure):
//   /visitor/arrive?name&email&department&question&url&title&referrer[&culture&browser&platform&screen
//                  &custom&product&key&geo&ip]      -> the visitor id (Guest:N); with &id=Guest:N it is a
//                                                     page change (new url) of that visitor
//   /visitor/chat?id[&question]   asks for a chat: WAIT (queued for the agents), SERVICE (an invitation
//                                 taken: straight to the inviting agent) or OFFLINE (no agent available:
//                                 leave a message instead)
//   /visitor/say?id&text          a line in the chat                                  -> OK
//   /visitor/typing?id            the agents in the chat see USER_TYPING              -> OK
//   /visitor/read?id[&after=N]    "STATUS <status> [agent]", "INVITE <text>", "TYPING <agent>",
//                                 "COBROWSE <url>" lines, then chat lines "<n>\t<name>\t<text>" after N
//   /visitor/leave?id             leaves the site; a chat in progress ends and goes into the history
//   /visitor/message?[id&]name&email&title&content   an offline message (FEEDBACK to the agents) -> its id
using System.Net;

namespace ChatServer;

static class VisitorSide
{
    public static string Handle(string action, Dictionary<string, string> q, string ip, string userAgent)
    {
        string Q(string k) => q.TryGetValue(k, out var x) ? x ?? "" : "";
        lock (Site.Gate)
        {
            Site.Visitors.TryGetValue(Q("id"), out var v);
            if (v == null && Q("id") != "" || v == null && action is not ("arrive" or "message")) return "ERROR:No such visitor.";
            if (v != null) v.LastActive = DateTime.UtcNow;
            switch (action)
            {
                case "arrive":
                    if (v == null)
                    {
                        v = Site.NewVisitor();
                        v.Ip = Q("ip") != "" ? Q("ip") : ip;
                        v.UserAgent = userAgent ?? "";
                    }
                    if (Q("name") != "") v.Name = Q("name");
                    if (Q("email") != "") v.Email = Q("email");
                    if (Q("department") != "") v.Department = Q("department");
                    if (Q("question") != "") v.Question = Q("question");
                    if (Q("title") != "") v.Title = Q("title");
                    if (Q("referrer") != "") v.Referrer = Q("referrer");
                    if (Q("culture") != "") v.Culture = Q("culture");
                    if (Q("browser") != "") v.Browser = Q("browser");
                    if (Q("platform") != "") v.Platform = Q("platform");
                    if (Q("screen") != "") v.Screen = Q("screen");
                    if (Q("custom") != "") v.Custom = Q("custom");
                    if (Q("product") != "") v.Product = Q("product");
                    if (Q("key") != "") v.ProductKey = Q("key");
                    if (Q("geo") != "") v.Geo = Q("geo");
                    if (Q("url") != "")
                    {
                        v.Url = Q("url");
                        v.Urls.Add(v.Url);
                    }
                    if (v.Email != "") v.SessionCount = Site.History.Count(s => s.Visitor.Email.Equals(v.Email, StringComparison.OrdinalIgnoreCase));
                    ChatAjax.SyncCustomer(v);
                    return v.Id;
                case "chat":
                    if (Q("question") != "") v.Question = Q("question");
                    if (v.Chat != null) return v.Status;
                    if (v.Status == "INVITE" && v.Routing != null && Site.AgentConn(v.Routing) != null)
                    {
                        ChatAjax.Serve(v, v.Routing, v.Display + " has accepted the invitation of " + v.Routing.DisplayName + ".");
                        return v.Status;
                    }
                    if (!Site.Data.Agents.Any(a => a.Available)) return "OFFLINE";
                    Site.NewChat(v);
                    v.Status = "WAIT";
                    ChatAjax.SyncCustomer(v);
                    return v.Status;
                case "say":
                    if (v.Chat == null) return "ERROR:There is no chat.";
                    ChatAjax.Post(v, new Message { Guid = v.Id, Uid = v.Id, Name = v.Display, Text = Q("text"), Html = WebUtility.HtmlEncode(Q("text")) });
                    return "OK";
                case "typing":
                    ChatAjax.Typing(v);
                    return "OK";
                case "read":
                    var lines = new List<string> { ("STATUS " + v.Status + " " + (v.Chat?.Agent?.DisplayName ?? "")).Trim() };
                    if (v.Status == "INVITE") lines.Add("INVITE " + v.InviteText);
                    if (v.Chat?.Agent != null && DateTime.UtcNow - v.AgentTyping < TimeSpan.FromSeconds(5)) lines.Add("TYPING " + v.Chat.Agent.DisplayName);
                    if (v.CobrowseUrl != "") lines.Add("COBROWSE " + v.CobrowseUrl);
                    int.TryParse(Q("after"), out int after);
                    var messages = v.Chat?.Messages ?? new List<Message>();
                    for (int i = Math.Max(after, 0); i < messages.Count; i++)
                    {
                        var m = messages[i];
                        string said = m.Text != "" || m.Props?["Emotion"] == null ? m.Text : "(" + m.Props["Emotion"] + ")";
                        if (!m.Whisper) lines.Add((i + 1) + "\t" + m.Name + "\t" + said.Replace('\n', ' '));
                    }
                    return string.Join("\n", lines);
                case "leave":
                    Leave(v);
                    return "OK";
                case "message":
                    var f = Site.NewFeedback();
                    f.Name = Q("name") != "" ? Q("name") : v?.Name ?? "";
                    f.Email = Q("email") != "" ? Q("email") : v?.Email ?? "";
                    f.Title = Q("title");
                    f.Content = Q("content");
                    f.DisplayName = f.Name != "" ? f.Name : v?.Display ?? "";
                    f.Ip = v?.Ip ?? ip;
                    if (v != null)
                    {
                        f.CustomerId = v.Id;
                        f.Culture = v.Culture; f.Browser = v.Browser; f.Platform = v.Platform; f.Custom = v.Custom;
                        f.Product = v.Product; f.ProductKey = v.ProductKey; f.Geo = v.Geo;
                        f.PageTitle = v.Title; f.Url = v.Url; f.Referrer = v.Referrer;
                    }
                    ChatAjax.ToAgents("FEEDBACK", f.Row());
                    return f.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                default:
                    return "ERROR:Unknown action " + action;
            }
        }
    }

    /// <summary>The visitor leaves the site: a chat in progress ends, and the agents drop the visitor.</summary>
    public static void Leave(Visitor v)
    {
        v.Left = true;
        v.Status = "LEAVE";
        if (v.Chat != null) ChatAjax.EndChat(v, v.Display + " has left.");
        else ChatAjax.SyncCustomer(v);
        Site.Visitors.Remove(v.Id);
    }
}

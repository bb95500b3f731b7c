// Stand-in for the chat site's data: agents, departments, seats and settings come from the data
// file (site.json); sign-ins, visitors, chats, session history, offline messages, notes, saved
// settings/files and recorded mail are held in memory while the server runs.
// Every handler works on this state under the one lock Site.Gate.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;

namespace ChatServer;

sealed class AgentInfo
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Password { get; set; }
    public string DisplayName { get; set; }
    public string Email { get; set; }
    public string Description { get; set; } = "";
    public bool Admin { get; set; }
    public bool Disabled { get; set; }

    // Live state of the agent (kept across connections while the server runs).
    public string Status = "ONLINE";
    public bool AppearOffline, HideVisitors;
    public string Ip = "", RemoveReason = "";
    public readonly Dictionary<string, string> Public = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, string> Private = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, string> Settings = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Takes chats: connected, not away/busy and not appearing offline.</summary>
    public bool Available => Site.AgentConn(this) != null && !AppearOffline
        && Status is not ("AWAY" or "BUSY" or "OFFLINE" or "APPEAROFFLINE");
}

sealed class Department
{
    public string Id { get; set; }
    public string Name { get; set; }
    public List<string> Agents { get; set; } = new();
}

sealed class SiteData
{
    public string SiteId { get; set; }
    public string Email { get; set; }
    public int Seats { get; set; }
    public string Version { get; set; } = "1.0";
    public string ConsoleVersion { get; set; } = "1.0.0";
    public List<AgentInfo> Agents { get; set; } = new();
    public List<Department> Departments { get; set; } = new();
    public Dictionary<string, string> Properties { get; set; } = new();
    public Dictionary<string, string> Settings { get; set; } = new();
    public Dictionary<string, string> Templates { get; set; } = new();
}

sealed class Login
{
    public string Token;
    public AgentInfo Agent;
    public DateTime LastSeen;
}

sealed class Visitor
{
    public string Id, Name = "", Email = "", Department = "", Question = "", Url = "", Title = "", Referrer = "";
    public string Culture = "", Browser = "", Platform = "", Ip = "", UserAgent = "", Screen = "", Custom = "";
    public string Product = "", ProductKey = "", Geo = "", InviteText = "", CobrowseUrl = "";
    public readonly List<string> Urls = new();
    public DateTime Arrived = DateTime.UtcNow, LastActive = DateTime.UtcNow, AgentTyping;
    public string Status = "VISIT";
    public AgentInfo Routing;
    public Chat Chat;
    public int SessionCount;
    public bool Left;

    public string Display => Name.Length > 0 ? Name : Id;
}

sealed class Message
{
    public string Guid = "", Uid = "", Name = "", Text = "", Html = "", TargetUid = "", TargetName = "";
    public bool Whisper;
    public DateTime Utc = DateTime.UtcNow;
    public System.Collections.Specialized.NameValueCollection Props;

    /// <summary>Whether the agent sees the line: a whisper only its sender and its target do.</summary>
    public bool For(AgentInfo a) => !Whisper || a.Id == Uid || a.Id == TargetUid;

    /// <summary>guid;uid;name;text;html;tUid;tName;whisper;utcTicks (USER_MESSAGE and SESSIONMESSAGE).</summary>
    public string[] Row() => new[] { Guid, Uid, Name, Text, Html, TargetUid, TargetName, Whisper ? "1" : "0",
        Utc.Ticks.ToString(CultureInfo.InvariantCulture) };
}

sealed class Chat
{
    public int SessionId;
    public Visitor Visitor;
    public AgentInfo Agent;
    public DateTime Begin = DateTime.UtcNow, Active = DateTime.UtcNow;
    public string SessionData = "", Tags = "";
    public readonly List<Message> Messages = new();

    public string DepartmentId => Site.FindDepartment(Visitor.Department)?.Id ?? "0";

    /// <summary>The 25 columns of AGENTSESSION/CUSTOMERSESSION (003 SupportSession.FromArgs).</summary>
    public string[] Row()
    {
        var v = Visitor;
        return new[] { SessionId.ToString(CultureInfo.InvariantCulture), Begin.Ticks.ToString(CultureInfo.InvariantCulture),
            DepartmentId, Agent?.Id ?? "", v.Id, v.Display, Active.Ticks.ToString(CultureInfo.InvariantCulture), v.Email, v.Ip,
            v.Culture, v.Platform, v.Browser, "0", SessionData, v.Question, v.Custom,
            v.Product, v.ProductKey, "", v.Geo, v.Title, v.Url, v.Referrer, "", "" };
    }
}

sealed class Feedback
{
    public int Id;
    public DateTime Utc = DateTime.UtcNow;
    public string CustomerId = "", DisplayName = "", Name = "", Email = "", Title = "", Content = "", Comment = "", CommentBy = "";
    public string Ip = "", Culture = "", Browser = "", Platform = "", Custom = "", Product = "", ProductKey = "", Geo = "";
    public string PageTitle = "", Url = "", Referrer = "";

    /// <summary>The 24 columns of FEEDBACK* (003 SupportFeedback.FromArgs).</summary>
    public string[] Row() => new[] { Id.ToString(CultureInfo.InvariantCulture), Utc.Ticks.ToString(CultureInfo.InvariantCulture),
        CustomerId, DisplayName, Name, Email, Title, Content, Comment, CommentBy, Ip, Culture, Browser, Platform, Custom,
        Product, ProductKey, "", Geo, PageTitle, Url, Referrer, "", "" };
}

static class Site
{
    public static readonly object Gate = new();
    public static SiteData Data;
    public static readonly DateTime Started = DateTime.UtcNow;
    public static readonly Dictionary<string, Login> Logins = new();
    public static readonly Dictionary<string, Visitor> Visitors = new(StringComparer.OrdinalIgnoreCase);
    public static readonly List<Chat> History = new();
    public static readonly List<Feedback> Feedbacks = new();
    /// <summary>Visitor notes by visitor key (consoleajax *VisitorNote, CUSTOMERDATA).</summary>
    public static readonly Dictionary<string, string> Notes = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Main-site XML files by agent name and file name.</summary>
    public static readonly Dictionary<string, string> XmlFiles = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Mail that SENDMAIL and consoleajax SendMail would have sent: to, subject, body.</summary>
    public static readonly List<string[]> Mail = new();
    public static readonly List<(string Name, byte[] Bytes)> Uploads = new();
    static int visitorSeq, sessionSeq, feedbackSeq;

    public static void Load(string path)
    {
        Data = JsonSerializer.Deserialize<SiteData>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        foreach (var a in Data.Agents)
            a.Private["Email"] = a.Email ?? "";
    }

    public static AgentInfo FindAgent(string nameOrEmail) => Data.Agents.FirstOrDefault(a =>
        string.Equals(a.Name, nameOrEmail, StringComparison.OrdinalIgnoreCase) ||
        !string.IsNullOrEmpty(a.Email) && string.Equals(a.Email, nameOrEmail, StringComparison.OrdinalIgnoreCase));

    public static AgentInfo AgentById(string id) => Data.Agents.FirstOrDefault(a => a.Id == id);

    public static Department FindDepartment(string name) =>
        Data.Departments.FirstOrDefault(d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Every session: the history, then the running chats.</summary>
    public static IEnumerable<Chat> Chats => History.Concat(Visitors.Values.Where(v => v.Chat != null).Select(v => v.Chat));

    public static Chat FindSession(string id) => Chats.FirstOrDefault(s => s.SessionId.ToString(CultureInfo.InvariantCulture) == id);

    /// <summary>Records the chat's transcript as mail to the address (SENDMAIL, consoleajax SendMail).</summary>
    public static void MailChat(string to, Chat chat) => Mail.Add(new[] { to, "Chat with " + chat.Visitor.Display,
        string.Join("\n", chat.Messages.Where(m => !m.Whisper)
            .Select(m => m.Utc.ToLocalTime().ToString("HH:mm", CultureInfo.InvariantCulture) + " " + m.Name + ": " + m.Text)) });

    public static AgentInfo Authenticate(string name, string password)
    {
        var a = FindAgent(name ?? "");
        return a != null && !a.Disabled && a.Password == password ? a : null;
    }

    /// <summary>LoginRalmeMex's result codes: 0, 2 unknown agent, 3 wrong password, 12 disabled,
    /// 6000000+N when N agents already hold the N seats.</summary>
    public static int SignIn(string name, string password, out string token)
    {
        token = null;
        var a = FindAgent(name ?? "");
        if (a == null) return 2;
        if (a.Password != password) return 3;
        if (a.Disabled) return 12;
        var seated = Logins.Values.Select(l => l.Agent).Distinct().ToList();
        if (!seated.Contains(a) && seated.Count >= Data.Seats) return 6000000 + Data.Seats;
        token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        Logins[token] = new Login { Token = token, Agent = a, LastSeen = DateTime.UtcNow };
        return 0;
    }

    public static Login FindLogin(string token)
    {
        if (token == null || !Logins.TryGetValue(token, out var l)) return null;
        l.LastSeen = DateTime.UtcNow;
        return l;
    }

    public static ChatAjax.Conn AgentConn(AgentInfo a) =>
        ChatAjax.Conns.Values.FirstOrDefault(c => c.Agent == a && c.Place == "SupportAgent" && c.Ended == null);

    public static Visitor NewVisitor()
    {
        var v = new Visitor { Id = "Guest:" + (++visitorSeq).ToString(CultureInfo.InvariantCulture) };
        Visitors[v.Id] = v;
        return v;
    }

    public static Chat NewChat(Visitor v) => v.Chat = new Chat { SessionId = ++sessionSeq, Visitor = v };

    public static Feedback NewFeedback()
    {
        var f = new Feedback { Id = ++feedbackSeq };
        Feedbacks.Add(f);
        return f;
    }

    public static string UtcText(DateTime utc) => utc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    /// <summary>The 33 slots of a CUSTOMER item (003 ChatCustomer.FromItemArgs, 004 LiveCustomer).</summary>
    public static string[] CustomerItem(Visitor v)
    {
        var chat = v.Chat;
        var agent = chat?.Agent;
        var urls = v.Urls.Count > 0 ? v.Urls : new List<string> { v.Url };
        return new[] { "CUSTOMER", v.Id,
            ((int)(DateTime.UtcNow - v.LastActive).TotalSeconds).ToString(CultureInfo.InvariantCulture), v.Url, string.Join("|", urls),
            v.Id, "", v.Name.Length > 0 ? "0" : "1", v.Display, agent?.Id ?? "", agent?.DisplayName ?? "", v.Status,
            UtcText(chat?.Begin ?? v.Arrived), v.Email, v.Department, v.Question, v.Culture, v.Browser, v.Platform, v.Ip, v.Referrer,
            v.SessionCount.ToString(CultureInfo.InvariantCulture), v.Custom, v.Product, v.ProductKey, "", v.Geo, v.UserAgent, v.Screen,
            v.Title, chat?.SessionId.ToString(CultureInfo.InvariantCulture) ?? "", v.Routing?.Id ?? "", "?" };
    }

    /// <summary>Customer data for CUSTOMERDATA/SESSIONDATA: the visitor's note as a data set.</summary>
    public static string CustomerDataXml(string visitorId)
    {
        var root = new System.Xml.Linq.XElement("CustomerData");
        if (Notes.TryGetValue(visitorId, out var note))
            root.Add(new System.Xml.Linq.XElement("Note", new System.Xml.Linq.XElement("NoteText", note)));
        return root.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
    }

    /// <summary>The status xml of LOADSERVERSTATUS: one element per card, one child per field.</summary>
    public static string ServerStatusXml()
    {
        static System.Xml.Linq.XElement Card(string name, params (string, object)[] fields) =>
            new(name, fields.Select(f => new System.Xml.Linq.XElement(f.Item1, Convert.ToString(f.Item2, CultureInfo.InvariantCulture))));
        var conns = ChatAjax.Conns.Values.Where(c => c.Ended == null).ToList();
        var up = DateTime.UtcNow - Started;
        return new System.Xml.Linq.XElement("serverstatus",
            Card("Server", ("SiteId", Data.SiteId), ("Started", UtcText(Started) + " UTC"),
                ("Uptime", $"{(int)up.TotalHours}:{up:mm\\:ss}"), ("ServerTime", UtcText(DateTime.UtcNow) + " UTC")),
            Card("Agents", ("Seats", Data.Seats), ("SignedIn", Logins.Values.Select(l => l.Agent).Distinct().Count()),
                ("Connected", conns.Count(c => c.Place == "SupportAgent")), ("Available", Data.Agents.Count(a => a.Available))),
            Card("Visitors", ("Online", Visitors.Count), ("Waiting", Visitors.Values.Count(v => v.Status == "WAIT")),
                ("Chatting", Visitors.Values.Count(v => v.Status == "SERVICE"))),
            Card("History", ("Sessions", History.Count), ("OfflineMessages", Feedbacks.Count), ("MailRecorded", Mail.Count),
                ("Uploads", Uploads.Count))).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
    }

    /// <summary>Drops connections silent for a minute, sign-ins unused for ten minutes and
    /// visitors inactive for ten minutes.</summary>
    public static void Sweep()
    {
        lock (Gate)
        {
            var now = DateTime.UtcNow;
            foreach (var c in ChatAjax.Conns.Values.ToList())
            {
                if (c.Ended == null && now - c.LastSeen > TimeSpan.FromSeconds(60)) ChatAjax.Close(c, "TIMEOUT");
                else if (c.Ended != null && now - c.LastSeen > TimeSpan.FromSeconds(60)) ChatAjax.Conns.Remove(c.Id);
            }
            foreach (var l in Logins.Values.ToList())
                if (now - l.LastSeen > TimeSpan.FromMinutes(10) && AgentConn(l.Agent) == null) Logins.Remove(l.Token);
            foreach (var v in Visitors.Values.ToList())
                if (now - v.LastActive > TimeSpan.FromMinutes(10)) VisitorSide.Leave(v);
        }
    }
}

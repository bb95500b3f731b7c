// Stand-in for the chat site the consoles talk to: the main site and one subsite, served by one
// local web server on 127.0.0.1. Usage: ChatServer <port> [data file, default site.json beside it].
// URL layout (http://127.0.0.1:<port>/ is both the main site and the subsite):
//   /mlcws.asmx                        main site SOAP (http://www.ralmemex.com/mlcws/): GetCustomerHCCID(email),
//                                      GetCustomerSubsite(hccid) -> this server's root URL, LoadSettings,
//                                      LoadXmlFile, SaveXmlFile (hccid, agentname, agentpwd[, filename[, xmldata]]),
//                                      LoadLicense(hccid, agentname, agentpwd) -> LoadLicenseResult 1 and an
//                                      errormessage (the licence look-up always refuses), GetVersionXml()
//                                      (001's update check: <x version><files><file filename modify/></files></x>)
//   /livechat/SupportService.asmx      subsite SOAP (http://tempuri.org/): LoginRalmeMex, SupportIsLogon,
//                                      GetServerTime (any *.asmx path takes every operation)
//   /livechat/ChatAjax.ashx            the chat channel (ChatAjax.cs)
//   /livechat/consoleupload.ashx       file upload into a chat; /livechat/files/<n>/<name> serves it back
//   /webconsole/consoleajax.ashx?hccid= the web console service (ConsoleAjax.cs)
//   /webconsole/winlogin.aspx          single sign-on into the web console pages (*.aspx: small pages)
//   /webconsole/Sound/<n>.mp3, /images/... , /download/winui-console-version.txt,
//   /download/DownloadFile.ashx?filename=   sounds, images and update files
//   /visitor/...                       the visitor's side (VisitorSide.cs)
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.WebUtilities;

namespace ChatServer;

static class Program
{
    static string dataDir;

    static void Main(string[] args)
    {
        int port = int.Parse(args[0], CultureInfo.InvariantCulture);
        string data = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "site.json");
        dataDir = Path.GetDirectoryName(Path.GetFullPath(data));
        Site.Load(data);
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:" + port);
        var app = builder.Build();
        app.Run(Dispatch);
        using var sweep = new Timer(_ => Site.Sweep(), null, 5000, 5000);
        app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("ChatServer listening on http://127.0.0.1:" + port + "/"));
        app.Run();
    }

    static async Task Dispatch(HttpContext ctx)
    {
        var path = (ctx.Request.Path.Value ?? "/").ToLowerInvariant();
        using var ms = new MemoryStream();
        await ctx.Request.Body.CopyToAsync(ms);
        byte[] raw = ms.ToArray();
        string text = Encoding.UTF8.GetString(raw);
        var query = ctx.Request.Query.ToDictionary(k => k.Key, k => k.Value.ToString(), StringComparer.OrdinalIgnoreCase);
        string Q(string k) => query.TryGetValue(k, out var v) ? v : "";
        string token = ctx.Request.Cookies["HCUSER"];
        string ip = ctx.Connection.RemoteIpAddress?.ToString() ?? "";
        string root = ctx.Request.Scheme + "://" + ctx.Request.Host + "/";

        if (path.EndsWith(".asmx", StringComparison.Ordinal))
            await Soap(ctx, text, token, root);
        else if (path == "/livechat/chatajax.ashx")
            await Write(ctx, "text/xml; charset=utf-8", ChatAjax.Handle(Form(text), token, ip));
        else if (path == "/webconsole/consoleajax.ashx")
            await Write(ctx, "text/xml; charset=utf-8", ConsoleAjax.Handle(text, Q("hccid")));
        else if (path == "/livechat/consoleupload.ashx")
            await Write(ctx, "text/plain; charset=utf-8", Upload(raw, Q("filename"), Q("place"), Q("hash"), token, root));
        else if (path.StartsWith("/livechat/files/", StringComparison.Ordinal))
        {
            var parts = path.Split('/');
            (string Name, byte[] Bytes) file = default;
            lock (Site.Gate)
                if (parts.Length > 3 && int.TryParse(parts[3], out int n) && n > 0 && n <= Site.Uploads.Count) file = Site.Uploads[n - 1];
            if (file.Bytes == null) ctx.Response.StatusCode = 404;
            else await Write(ctx, "application/octet-stream", file.Bytes);
        }
        else if (path.StartsWith("/visitor/", StringComparison.Ordinal))
        {
            foreach (var kv in Form(text)) query[kv.Key] = kv.Value;
            await Write(ctx, "text/plain; charset=utf-8", VisitorSide.Handle(path.Substring(9), query, ip, ctx.Request.Headers.UserAgent));
        }
        else if (path == "/webconsole/winlogin.aspx")
        {
            bool ok;
            lock (Site.Gate) ok = Q("HCCID") == Site.Data.SiteId && Site.FindLogin(Q("HCUSER")) != null;
            if (!ok) { ctx.Response.StatusCode = 403; await Write(ctx, "text/plain", "You are not signed in."); return; }
            ctx.Response.Cookies.Append("HCCID", Q("HCCID"));
            ctx.Response.Cookies.Append("HCUSER", Q("HCUSER"));
            ctx.Response.Redirect("/webconsole/" + Q("ReturnUrl").TrimStart('/'));
        }
        else if (path.EndsWith(".aspx", StringComparison.Ordinal))
        {
            AgentInfo agent;
            lock (Site.Gate) agent = Site.FindLogin(token)?.Agent;
            if (agent == null) ctx.Response.StatusCode = 403;
            await Write(ctx, "text/html; charset=utf-8", "<html><head><title>" + WebUtility.HtmlEncode(path) + "</title></head><body><h1>"
                + WebUtility.HtmlEncode(Path.GetFileNameWithoutExtension(path)) + "</h1><p>"
                + (agent == null ? "You are not signed in." : "Signed in as " + WebUtility.HtmlEncode(agent.DisplayName) + ".")
                + "</p><p>" + WebUtility.HtmlEncode(ctx.Request.QueryString.Value) + "</p></body></html>");
        }
        else if (path.EndsWith(".mp3", StringComparison.Ordinal))
        {
            // One silent MPEG-1 layer III frame (128 kbit/s, 44.1 kHz): a 4-byte header and 413 zero bytes.
            var mp3 = new byte[417];
            new byte[] { 0xFF, 0xFB, 0x90, 0x64 }.CopyTo(mp3, 0);
            await Write(ctx, "audio/mpeg", mp3);
        }
        else if (path.StartsWith("/images/", StringComparison.Ordinal))
            await Write(ctx, "image/gif", Pixel);
        else if (path == "/download/winui-console-version.txt")
            await Write(ctx, "text/plain", Site.Data.ConsoleVersion);
        else if (path == "/download/downloadfile.ashx" && File.Exists(DownloadPath(Q("filename"))))
            await Write(ctx, "application/octet-stream", await File.ReadAllBytesAsync(DownloadPath(Q("filename"))));
        else
            ctx.Response.StatusCode = 404;
    }

    /// <summary>A 1x1 transparent GIF, for every image the consoles show.</summary>
    static readonly byte[] Pixel = { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 1, 0, 1, 0, 0x80, 0, 0, 0, 0, 0, 0xFF, 0xFF, 0xFF,
        0x21, 0xF9, 4, 1, 0, 0, 0, 0, 0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, 0x44, 1, 0, 0x3B };

    /// <summary>Update files are served from the folder "download" beside the data file.</summary>
    static string DownloadPath(string name) => Path.Combine(dataDir, "download", Path.GetFileName(name ?? ""));

    static Dictionary<string, string> Form(string body) =>
        QueryHelpers.ParseQuery(body).ToDictionary(k => k.Key, k => k.Value.ToString(), StringComparer.OrdinalIgnoreCase);

    static Task Write(HttpContext ctx, string type, string body) => Write(ctx, type, Encoding.UTF8.GetBytes(body));

    static async Task Write(HttpContext ctx, string type, byte[] body)
    {
        ctx.Response.ContentType = type;
        await ctx.Response.Body.WriteAsync(body);
    }

    static string Upload(byte[] bytes, string name, string place, string hash, string token, string root)
    {
        lock (Site.Gate)
        {
            var agent = Site.FindLogin(token)?.Agent;
            if (agent == null) return "ERROR:You are not signed in.";
            if (string.IsNullOrWhiteSpace(name)) return "ERROR:The file has no name.";
            if (hash != "" && hash != Convert.ToBase64String(MD5.HashData(bytes))) return "ERROR:The file arrived damaged.";
            string id = place.StartsWith("SupportSession:", StringComparison.Ordinal) ? place.Substring(15) : "";
            if (!Site.Visitors.TryGetValue(id, out var v) || v.Chat == null) return "ERROR:There is no chat to send the file to.";
            Site.Uploads.Add((Path.GetFileName(name), bytes));
            string url = root + "livechat/files/" + Site.Uploads.Count + "/" + Uri.EscapeDataString(Path.GetFileName(name));
            ChatAjax.Post(v, new Message { Guid = "A" + agent.Id, Uid = agent.Id, Name = agent.DisplayName, Text = "File: " + name + " " + url,
                Html = "<a href=\"" + WebUtility.HtmlEncode(url) + "\">" + WebUtility.HtmlEncode(name) + "</a>" });
            return "OK";
        }
    }

    /// <summary>SOAP 1.1 for every *.asmx: the operation is the Body's element, answered in its namespace.</summary>
    static async Task Soap(HttpContext ctx, string body, string token, string root)
    {
        XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
        XElement op;
        try { op = XDocument.Parse(body).Descendants(soap + "Body").Elements().First(); }
        catch (Exception) { ctx.Response.StatusCode = 400; return; }
        XNamespace ns = op.Name.Namespace;
        string name = op.Name.LocalName;
        string P(string n) => op.Elements().FirstOrDefault(e => e.Name.LocalName.Equals(n, StringComparison.OrdinalIgnoreCase))?.Value ?? "";
        var response = new XElement(ns + (name + "Response"));
        void Result(object value, params XElement[] more) => response.Add(new XElement(ns + (name + "Result"), value), more);
        string fault = null;
        lock (Site.Gate)
        {
            bool siteOk = P("hccid") == Site.Data.SiteId;
            AgentInfo agent = siteOk ? Site.Authenticate(P("agentname"), P("agentpwd")) : null;
            switch (name)
            {
                case "LoginRalmeMex":
                {
                    string hccid = ctx.Request.Cookies["HCCID"];
                    int code = hccid != null && hccid != Site.Data.SiteId ? 11 : Site.SignIn(P("loginName"), P("password"), out token);
                    if (code == 0) ctx.Response.Cookies.Append("HCUSER", token, new CookieOptions { Path = "/", HttpOnly = true });
                    Result(code, new XElement(ns + "errormessage", code switch
                    {
                        0 => "", 2 => "Unknown agent.", 3 => "Wrong password.", 11 => "Unknown RalmeMex ID.", 12 => "The agent is disabled.",
                        _ => "All " + Site.Data.Seats + " seats are taken.",
                    }));
                    break;
                }
                case "SupportIsLogon":
                    Result(Site.FindLogin(token) != null ? "true" : "false");
                    break;
                case "GetServerTime":
                    Result(DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
                    break;
                case "GetCustomerHCCID":
                    bool known = P("email") != "" && (P("email").Equals(Site.Data.Email, StringComparison.OrdinalIgnoreCase)
                        || Site.Data.Agents.Any(a => P("email").Equals(a.Email, StringComparison.OrdinalIgnoreCase)));
                    Result(known ? Site.Data.SiteId : "");
                    break;
                case "GetCustomerSubsite":
                    Result(siteOk ? root : "");
                    break;
                case "LoadSettings":
                    if (agent == null) { fault = "Unknown RalmeMex ID, agent or password."; break; }
                    var keys = Site.Data.Settings.Keys.Union(agent.Settings.Keys, StringComparer.OrdinalIgnoreCase).ToList();
                    Result("true", new XElement(ns + "keys", keys.Select(k => new XElement(ns + "string", k))),
                        new XElement(ns + "vals", keys.Select(k => new XElement(ns + "string", ChatAjax.Setting(agent, k)))));
                    break;
                case "LoadXmlFile":
                case "SaveXmlFile":
                    if (agent == null) { fault = "Unknown RalmeMex ID, agent or password."; break; }
                    string key = agent.Name + "/" + P("filename");
                    if (name == "SaveXmlFile") Site.XmlFiles[key] = P("xmldata");
                    else Result(Site.XmlFiles.TryGetValue(key, out var xml) ? xml : "");
                    break;
                case "LoadLicense":
                    // The licence server stand-in always refuses.
                    Result(1, new XElement(ns + "errormessage", "The licence service refused the request."));
                    break;
                case "GetVersionXml":
                    var dir = new DirectoryInfo(Path.Combine(dataDir, "download"));
                    var files = dir.Exists ? dir.GetFiles() : Array.Empty<FileInfo>();
                    Result(new XElement("x", new XAttribute("version", Site.Data.Version), new XElement("files", files.Select(f =>
                        new XElement("file", new XAttribute("filename", f.Name),
                            new XAttribute("modify", f.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)))))).ToString());
                    break;
                default:
                    fault = "Unknown operation " + name;
                    break;
            }
        }
        XElement content = response;
        if (fault != null)
        {
            ctx.Response.StatusCode = 500;
            content = new XElement(soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", fault));
        }
        var envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap.NamespaceName), new XElement(soap + "Body", content));
        await Write(ctx, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
    }
}

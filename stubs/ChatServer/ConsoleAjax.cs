// Stand-in for the subsite's web console service, webconsole/consoleajax.ashx?hccid=<site id>
// (003 AjaxService, 004 ConsoleAjaxClient). Request body: <request method="M"><arg t v/>...</request>
// with - < > & ' " escaped as -0..-5; answer (text/xml): <response><result t=".." v=".."/></response>,
// or <exception message=".."/>. Values: string, number (invariant), boolean, datetime (ms since 1970
// UTC), array (<i/> items), complex (<i p="name"/> members), null.
// The site has no AI service, so the AI calls answer that nothing is available.
using System.Collections;
using System.Globalization;
using System.Xml.Linq;

namespace ChatServer;

static class ConsoleAjax
{
    const string NoAi = "The AI assistant is not enabled for this site.";

    public static string Handle(string body, string hccid)
    {
        try
        {
            var request = XElement.Parse(Unescape(body));
            var args = request.Elements("arg").Select(Parse).ToList();
            string S(int i) => i < args.Count ? Convert.ToString(args[i], CultureInfo.InvariantCulture) ?? "" : "";
            object result;
            lock (Site.Gate)
            {
                if (hccid != Site.Data.SiteId) throw new InvalidOperationException("Unknown site " + hccid);
                switch ((string)request.Attribute("method"))
                {
                    case "LoadTemplates":
                        result = Site.Data.Templates.ToDictionary(t => t.Key, t => (object)t.Value);
                        break;
                    case "SendMail":
                    {
                        var chat = FindChat(S(0).StartsWith("SupportSession:", StringComparison.Ordinal) ? S(0).Substring(15) : S(0));
                        if (chat == null || !S(1).Contains('@')) throw new InvalidOperationException("Nothing to mail for " + S(0));
                        Site.MailChat(S(1), chat);
                        result = "OK";
                        break;
                    }
                    case "LoadSessionInfo":
                    {
                        var chat = FindChat(S(0));
                        result = chat == null ? null : new Dictionary<string, object>
                        {
                            ["SessionId"] = chat.SessionId, ["CustomerId"] = chat.Visitor.Id, ["Tags"] = chat.Tags,
                            ["SessionData"] = chat.SessionData, ["AgentName"] = chat.Agent?.DisplayName ?? "",
                        };
                        break;
                    }
                    case "SaveSessionInfo":
                    {
                        var info = args.FirstOrDefault() as Dictionary<string, object> ?? new Dictionary<string, object>();
                        var chat = FindChat(Convert.ToString(info.GetValueOrDefault("SessionId"), CultureInfo.InvariantCulture) ?? "");
                        if (chat != null)
                        {
                            chat.Tags = Convert.ToString(info.GetValueOrDefault("Tags")) ?? "";
                            chat.SessionData = Convert.ToString(info.GetValueOrDefault("SessionData")) ?? "";
                        }
                        result = chat == null ? Result(false, "No such session.") : Result(true, null);
                        break;
                    }
                    case "LoadVisitorNotes":
                    {
                        var keys = (args.FirstOrDefault() as IEnumerable<object> ?? Array.Empty<object>()).Select(k => Convert.ToString(k) ?? "");
                        var notes = keys.Where(Site.Notes.ContainsKey).Select(k =>
                            (object)new Dictionary<string, object> { ["VisitorKey"] = k, ["Text"] = Site.Notes[k] }).ToList();
                        result = new Dictionary<string, object> { ["ok"] = true, ["notes"] = notes };
                        break;
                    }
                    case "SaveVisitorNote":
                        if (S(0) == "") throw new InvalidOperationException("The visitor key is empty.");
                        Site.Notes[S(0)] = S(1);
                        result = Result(true, null);
                        break;
                    case "DeleteVisitorNote":
                        result = Site.Notes.Remove(S(0)) ? Result(true, null) : Result(false, "There is no note.");
                        break;
                    case "GetAiDraftReply":
                        result = new Dictionary<string, object> { ["Available"] = false, ["Draft"] = "", ["error"] = NoAi };
                        break;
                    case "TranslateText":
                    case "RewriteText":
                        result = new Dictionary<string, object> { ["ok"] = false, ["text"] = "", ["error"] = NoAi };
                        break;
                    case "GetAiHandoffInfo":
                        result = new Dictionary<string, object> { ["aiActive"] = false, ["Exists"] = false, ["Summary"] = "", ["Reason"] = "" };
                        break;
                    case "TakeOverAiSession":
                        result = Result(false, "There is no AI session for this visitor.");
                        break;
                    default:
                        throw new InvalidOperationException("Unknown method " + (string)request.Attribute("method"));
                }
            }
            return new XElement("response", Format(new XElement("result"), result)).ToString(SaveOptions.DisableFormatting);
        }
        catch (Exception ex)
        {
            return new XElement("exception", new XAttribute("message", ex.Message)).ToString();
        }
    }

    static Dictionary<string, object> Result(bool ok, string error)
    {
        var d = new Dictionary<string, object> { ["ok"] = ok };
        if (error != null) d["error"] = error;
        return d;
    }

    /// <summary>A session by its id, or a visitor's running chat or else its last session.</summary>
    static Chat FindChat(string id) =>
        Site.FindSession(id) ?? Site.Chats.LastOrDefault(s => s.Visitor.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

    static string Unescape(string body)
    {
        var sb = new System.Text.StringBuilder(body.Length);
        for (int i = 0; i < body.Length; i++)
            sb.Append(body[i] == '-' && i + 1 < body.Length ? "-<>&'\""[body[++i] - '0'] : body[i]);
        return sb.ToString();
    }

    static object Parse(XElement e)
    {
        string v = (string)e.Attribute("v") ?? "";
        switch ((string)e.Attribute("t"))
        {
            case "string": return v;
            case "number": return double.Parse(v.Replace(',', '.'), CultureInfo.InvariantCulture);
            case "boolean": return v is "1" or "-1" || v.Equals("true", StringComparison.OrdinalIgnoreCase);
            case "datetime": return DateTime.UnixEpoch.AddMilliseconds(double.Parse(v.Replace(',', '.'), CultureInfo.InvariantCulture));
            case "array": return e.Elements().Select(Parse).ToList();
            case "complex": return e.Elements().ToDictionary(i => (string)i.Attribute("p") ?? "", Parse, StringComparer.OrdinalIgnoreCase);
            default: return null;
        }
    }

    static XElement Format(XElement e, object o)
    {
        switch (o)
        {
            case null: e.SetAttributeValue("t", "null"); break;
            case string s: e.SetAttributeValue("t", "string"); e.SetAttributeValue("v", s); break;
            case bool b: e.SetAttributeValue("t", "boolean"); e.SetAttributeValue("v", b ? "true" : "false"); break;
            case DateTime d:
                e.SetAttributeValue("t", "datetime");
                e.SetAttributeValue("v", (d.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds.ToString(CultureInfo.InvariantCulture));
                break;
            case IDictionary<string, object> d:
                e.SetAttributeValue("t", "complex");
                foreach (var kv in d) e.Add(Format(new XElement("i", new XAttribute("p", kv.Key)), kv.Value));
                break;
            case IEnumerable list:
                e.SetAttributeValue("t", "array");
                foreach (var item in list) e.Add(Format(new XElement("i"), item));
                break;
            default:
                e.SetAttributeValue("t", "number");
                e.SetAttributeValue("v", Convert.ToString(o, CultureInfo.InvariantCulture));
                break;
        }
        return e;
    }
}

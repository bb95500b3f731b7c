/*
 * Calls named methods on the web console's ajax endpoint through the session's HttpClient.
 * InvokeAsync turns each argument into a typed <arg> element with FormatValue, escapes the
 * serialized XML and posts it. It then turns the reply's <result> element back into C# values with
 * ParseValue: null, string, bool, double, List<object?> or a case-insensitive Dictionary<string,
 * object?>. The wrappers that read results reshape them with 'as' casts or lookups, so an
 * unexpected shape gives null, an empty dictionary or false. Server-reported errors and HTTP
 * failures throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace RalmeMex.WinUI3.Services;

/// <summary>
/// Calls the web console's ajax service. Arguments are serialized directly from C# values and
/// results parsed from the &lt;result&gt; element (string dictionaries, arrays, primitives). Endpoint:
/// subsiteUrl + "webconsole/consoleajax.ashx?hccid=" + hccid, plain text body of
/// &lt;request method="..."&gt;&lt;arg t="type" v="value"/&gt;...&lt;/request&gt;.
/// </summary>
public sealed class ConsoleAjaxClient
{
    private readonly LiveSession _session;
    private readonly string _url;

    public ConsoleAjaxClient(LiveSession session)
    {
        _session = session;
        // The hccid is escaped because it goes into the query string. Trailing '/' characters on
        // the subsite URL are trimmed so only one separator precedes webconsole.
        _url = session.SubsiteUrl.TrimEnd('/') + "/webconsole/consoleajax.ashx?hccid=" + Uri.EscapeDataString(session.Hccid);
    }

    /// <summary>Invokes a named server method with loosely-typed arguments (string, bool, number, IDictionary, IEnumerable).</summary>
    public async Task<object?> InvokeAsync(string method, params object?[] args)
    {
        var request = new XElement("request", new XAttribute("method", method));
        foreach (var a in args)
        {
            var arg = new XElement("arg");
            FormatValue(arg, a);
            request.Add(arg);
        }
        var body = new StringBuilder(request.ToString(SaveOptions.DisableFormatting));
        // Rewrites the serialized XML so no '<', '>', '&', apostrophe or quote appears in the
        // body. '-' is escaped first as "-0" so the '-' in the later codes is not escaped again;
        // <a v="x-y"/> becomes -1a v=-5x-0y-5/-2.
        body.Replace("-", "-0").Replace("<", "-1").Replace(">", "-2").Replace("&", "-3").Replace("'", "-4").Replace("\"", "-5");

        using var content = new StringContent(body.ToString(), Encoding.UTF8, "text/plain");
        using var response = await _session.Http.PostAsync(_url, content).ConfigureAwait(false);
        var raw = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        // The body is read before the status check, and a non-success status throws here, before
        // any XML parsing.
        response.EnsureSuccessStatusCode();

        var doc = XElement.Parse(raw);
        // A root element named exception reports a server-side error and becomes an
        // InvalidOperationException carrying its message attribute.
        if (doc.Name.LocalName == "exception")
            throw new InvalidOperationException("Console service error: " + (string?)doc.Attribute("message"));
        var result = doc.Element("result");
        // A reply without a <result> element returns null, the same as a result of type null.
        return result is null ? null : ParseValue(result);
    }

    /// <summary>
    /// Writes a t type attribute plus a v value attribute, or child &lt;i&gt; elements for
    /// collections, recursing for nested values. Case order matters. string comes before
    /// IEnumerable because a string is a sequence of chars. The dictionary case also comes before
    /// IEnumerable because dictionaries enumerate too.
    /// </summary>
    private static void FormatValue(XElement element, object? value)
    {
        if (value is null) { element.SetAttributeValue("t", "null"); return; }
        switch (value)
        {
            case string s: element.SetAttributeValue("t", "string"); element.SetAttributeValue("v", s); return;
            case bool b: element.SetAttributeValue("t", "boolean"); element.SetAttributeValue("v", b ? "true" : "false"); return;
            // Only these five types become numbers. They are written with invariant culture, so
            // 1.5 is sent as "1.5" under any locale. Other numeric types such as short fall to the
            // default case and are sent as strings.
            case int or long or double or float or decimal:
                element.SetAttributeValue("t", "number"); element.SetAttributeValue("v", Convert.ToString(value, CultureInfo.InvariantCulture)); return;
            // This matches only IDictionary<string, object?>. A Dictionary<string, string> does
            // not match it and goes through the IEnumerable case as an array of its key/value
            // pairs.
            case IDictionary<string, object?> dict:
                element.SetAttributeValue("t", "complex");
                foreach (var kv in dict)
                {
                    // The entry key goes in the p attribute, which ParseValue reads back as the
                    // dictionary key.
                    var child = new XElement("i", new XAttribute("p", kv.Key));
                    FormatValue(child, kv.Value);
                    element.Add(child);
                }
                return;
            case IEnumerable seq:
                element.SetAttributeValue("t", "array");
                foreach (var item in seq)
                {
                    var child = new XElement("i");
                    FormatValue(child, item);
                    element.Add(child);
                }
                return;
            default:
                element.SetAttributeValue("t", "string");
                element.SetAttributeValue("v", Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
                return;
        }
    }

    private static object? ParseValue(XElement element)
    {
        // A missing t is treated as null and a missing v as an empty string.
        var type = (string?)element.Attribute("t") ?? "null";
        var str = (string?)element.Attribute("v") ?? string.Empty;
        // Every number comes back as a double, or 0 when it won't parse. datetime and unknown
        // types return the raw v string. For complex values, children without p get the empty key,
        // and ToDictionary throws if two p values match ignoring case.
        return type switch
        {
            "null" or "undefined" => null,
            "string" => str,
            "boolean" => string.Equals(str, "true", StringComparison.OrdinalIgnoreCase),
            "number" => double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0d,
            "datetime" => str,
            "array" => element.Elements().Select(ParseValue).ToList(),
            "complex" => element.Elements().ToDictionary(
                child => (string?)child.Attribute("p") ?? string.Empty, ParseValue, StringComparer.OrdinalIgnoreCase),
            _ => str,
        };
    }

    // ---- Typed convenience wrappers over the methods the desktop client uses ----

    /// <summary>LoadTemplates: the agent's canned-response templates.</summary>
    public async Task<Dictionary<string, object?>?> LoadTemplatesAsync() =>
        await InvokeAsync("LoadTemplates").ConfigureAwait(false) as Dictionary<string, object?>;

    /// <summary>SendMail for the given chat place.</summary>
    public async Task<string?> SendMailAsync(string placeName, string email) =>
        await InvokeAsync("SendMail", placeName, email).ConfigureAwait(false) as string;

    /// <summary>
    /// Returns null when the result is not a complex value.
    /// </summary>
    public async Task<Dictionary<string, object?>?> LoadSessionInfoAsync(string sessionIdOrCustomerId) =>
        await InvokeAsync("LoadSessionInfo", sessionIdOrCustomerId).ConfigureAwait(false) as Dictionary<string, object?>;

    public Task SaveSessionInfoAsync(int sessionId, string customerId, string? tags, string? sessionData)
    {
        // The fields go as one complex argument. sessionId is sent as a number, and null tags or
        // data are sent with t="null". The reply is not examined.
        var asi = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["SessionId"] = sessionId, ["CustomerId"] = customerId, ["Tags"] = tags, ["SessionData"] = sessionData,
        };
        return InvokeAsync("SaveSessionInfo", asi);
    }

    /// <summary>Visitor notes keyed by visitor key; missing key = no note.</summary>
    public async Task<Dictionary<string, string>> LoadVisitorNotesAsync(string[] visitorKeys)
    {
        var notes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // An empty key list returns an empty dictionary without any request.
        if (visitorKeys.Length == 0)
            return notes;
        // The cast to object? sends the keys as one array argument. Passed alone, a string[] would
        // bind as the params array itself, and each key would become a separate argument. The
        // reply is used only if it is a dictionary whose ok entry is missing or not false and
        // whose notes entry is a list.
        if (await InvokeAsync("LoadVisitorNotes", (object?)visitorKeys).ConfigureAwait(false) is Dictionary<string, object?> result
            && (!result.TryGetValue("ok", out var ok) || ok is not false)
            && result.TryGetValue("notes", out var list) && list is List<object?> items)
        {
            // Non-dictionary items are skipped, entries with an empty VisitorKey are dropped, a
            // missing Text becomes an empty string, and a repeated key keeps its last text.
            foreach (var item in items.OfType<Dictionary<string, object?>>())
            {
                var key = item.TryGetValue("VisitorKey", out var k) ? Convert.ToString(k) ?? string.Empty : string.Empty;
                var text = item.TryGetValue("Text", out var t) ? Convert.ToString(t) ?? string.Empty : string.Empty;
                if (!string.IsNullOrEmpty(key))
                    notes[key] = text;
            }
        }
        return notes;
    }

    public async Task<bool> SaveVisitorNoteAsync(string visitorKey, string text)
    {
        // Empty or whitespace-only text deletes the note instead, sending only the key.
        var method = string.IsNullOrWhiteSpace(text) ? "DeleteVisitorNote" : "SaveVisitorNote";
        var args = string.IsNullOrWhiteSpace(text) ? new object?[] { visitorKey } : new object?[] { visitorKey, text };
        // True only when the reply is a dictionary whose ok entry is boolean true; any other shape
        // gives false.
        return await InvokeAsync(method, args).ConfigureAwait(false) is Dictionary<string, object?> result
            && result.TryGetValue("ok", out var ok) && ok is true;
    }

    // ---- AI drafts & translation ----

    public async Task<Dictionary<string, object?>?> GetAiDraftReplyAsync(string placeName) =>
        await InvokeAsync("GetAiDraftReply", placeName).ConfigureAwait(false) as Dictionary<string, object?>;

    public async Task<Dictionary<string, object?>?> TranslateTextAsync(string text, string targetLang) =>
        await InvokeAsync("TranslateText", text, targetLang).ConfigureAwait(false) as Dictionary<string, object?>;

    /// <summary>Rewrites the text in the given tone.</summary>
    public async Task<Dictionary<string, object?>?> RewriteTextAsync(string text, string tone) =>
        await InvokeAsync("RewriteText", text, tone).ConfigureAwait(false) as Dictionary<string, object?>;
}

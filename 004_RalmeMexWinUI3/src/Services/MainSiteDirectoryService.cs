/*
 * Sends SOAP 1.1 calls to the main site's mlcws.asmx endpoint and extracts typed results from the
 * response. SoapHttp builds the envelope, posts it, and throws when the HTTP status is a failure
 * or when the expected response element is absent. Each MainSiteDirectoryService method supplies
 * its parameters, reads the {Ns}{method}Result child or, for settings, parallel keys and values
 * lists. All calls share the injected HttpClient and one endpoint URL fixed at construction.
 */
using RalmeMex.WinUI3.Models;
using System.Net.Http;
using System.Xml.Linq;

namespace RalmeMex.WinUI3.Services;

// Minimal SOAP 1.1 client shared by the service classes.
internal static class SoapHttp
{
    // Issues a SOAP 1.1 request and returns the `<{method}Response>` element.
    // Caller-supplied parameters are XML-escaped by construction (XElement
    // children). `method` doubles as the request/response element name.
    public static async Task<XElement> InvokeAsync(
        HttpClient http,
        string url,
        string ns,
        string action,
        string method,
        params (string Name, string? Value)[] parameters)
    {
        XNamespace soapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        XNamespace tns = ns;

        // The parameters become children of the method element in the target namespace, and a null
        // value is sent as an empty element.
        var payload = new XElement(tns + method);
        foreach (var (name, value) in parameters)
        {
            payload.Add(new XElement(tns + name, value ?? string.Empty));
        }

        var envelope = new XDocument(
            new XDeclaration("1.0", "utf-8", null),
            new XElement(soapNs + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", soapNs.NamespaceName),
                new XElement(soapNs + "Body", payload)));

        // The declaration is prepended by hand because XDocument.ToString omits it.
        using var content = new StringContent(
            envelope.Declaration + envelope.ToString(SaveOptions.DisableFormatting),
            System.Text.Encoding.UTF8,
            "text/xml");

        using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
        // SOAP 1.1 expects the action URI wrapped in double quotes in this header.
        request.Headers.TryAddWithoutValidation("SOAPAction", $"\"{action}\"");

        using var response = await http.SendAsync(request).ConfigureAwait(false);
        var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        // The body is read before the status check so that the exception can quote up to 300
        // characters of the server's reply.
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                $"Service call {method} failed ({(int)response.StatusCode}): {Truncate(text)}");
        }

        // Parse throws on a non-XML body. Descendants finds the response element at any depth
        // inside the envelope.
        var document = XDocument.Parse(text);
        return document.Descendants(tns + method + "Response").FirstOrDefault()
            ?? throw new InvalidOperationException($"Service call {method} returned an unexpected response: {Truncate(text)}");
    }

    private static string Truncate(string text)
    {
        text = text.Trim();
        return text.Length > 300 ? text[..300] : text;
    }
}

/// <summary>
/// Service calls for mlcws.asmx on the main site: customer lookup by email,
/// subsite resolution, stored XML files and agent settings.
/// </summary>
public sealed class MainSiteDirectoryService
{
    private const string Ns = "http://www.ralmemex.com/mlcws/";

    private readonly HttpClient _http;
    private readonly string _url;

    public MainSiteDirectoryService(HttpClient http, string mainSiteBase = "https://www.ralmemex.com/")
    {
        _http = http;
        _url = mainSiteBase.TrimEnd('/') + "/mlcws.asmx";
    }

    // Returns the customer id registered for an email, as the service reports it.
    public async Task<string?> GetCustomerHccidAsync(string email)
    {
        var result = await SoapHttp.InvokeAsync(_http, _url, Ns,
            Ns + "GetCustomerHCCID",
            "GetCustomerHCCID",
            ("email", email)).ConfigureAwait(false);
        // Null when the result element is missing; an empty element yields an empty string rather
        // than null.
        return result.Element(XName.Get("GetCustomerHCCIDResult", Ns))?.Value;
    }

    // Returns the customer's subsite name, or null when the service returns none.
    public async Task<string?> GetCustomerSubsiteAsync(string hccid)
    {
        var result = await SoapHttp.InvokeAsync(_http, _url, Ns,
            Ns + "GetCustomerSubsite",
            "GetCustomerSubsite",
            ("hccid", hccid)).ConfigureAwait(false);
        var subsite = result.Element(XName.Get("GetCustomerSubsiteResult", Ns))?.Value;
        return string.IsNullOrWhiteSpace(subsite) ? null : subsite;
    }

    public async Task<string?> LoadXmlFileAsync(
        string hccid, string agentName, string agentPwd, string filename)
    {
        var result = await SoapHttp.InvokeAsync(_http, _url, Ns,
            Ns + "LoadXmlFile",
            "LoadXmlFile",
            ("hccid", hccid), ("agentname", agentName), ("agentpwd", agentPwd), ("filename", filename)).ConfigureAwait(false);
        // Null when no result element is present; otherwise the element's text, which may be
        // empty.
        return result.Element(XName.Get("LoadXmlFileResult", Ns))?.Value;
    }

    public async Task SaveXmlFileAsync(
        string hccid, string agentName, string agentPwd, string filename, string xml)
    {
        // No result is read; a failure surfaces only as an exception from SoapHttp.
        await SoapHttp.InvokeAsync(_http, _url, Ns,
            Ns + "SaveXmlFile",
            "SaveXmlFile",
            ("hccid", hccid), ("agentname", agentName), ("agentpwd", agentPwd),
            ("filename", filename), ("xmldata", xml)).ConfigureAwait(false);
    }

    // Agent settings stored on the main site, returned as parallel key and
    // value lists and joined into a dictionary.
    public async Task<Dictionary<string, string>> LoadSettingsAsync(
        string hccid, string agentName, string agentPwd)
    {
        var result = await SoapHttp.InvokeAsync(_http, _url, Ns,
            Ns + "LoadSettings",
            "LoadSettings",
            ("hccid", hccid), ("agentname", agentName), ("agentpwd", agentPwd)).ConfigureAwait(false);
        // Keys are matched case-insensitively, and a repeated key keeps the last value paired with
        // it.
        var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        XNamespace ns = Ns;
        var keys = new List<string>();
        var vals = new List<string>();
        foreach (var e in result.Element(ns + "keys")?.Elements(ns + "string") ?? [])
            keys.Add(e.Value);
        foreach (var e in result.Element(ns + "vals")?.Elements(ns + "string") ?? [])
            vals.Add(e.Value);
        // Pairs stop at the shorter list; for example, keys [a, b, c] with values [1, 2] give {a:
        // 1, b: 2}.
        for (var i = 0; i < keys.Count && i < vals.Count; i++)
            settings[keys[i]] = vals[i];
        return settings;
    }
}

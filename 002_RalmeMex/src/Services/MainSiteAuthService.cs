using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace RalmeMex;

/// <summary>
/// The main site's SOAP service (mlcws.asmx on AppState.RalmeMexWebsite): the site id of an
/// account e-mail, the subsite of a site id and the agent's settings, asked for at sign-in.
/// </summary>
public static class MainSiteAuthService
{
    /// <summary>
    /// The site id of the account e-mail, trimmed, or "" when the answer has no result element.
    /// </summary>
    public static async Task<string> GetCustomerHccIdAsync(string email)
    {
        XElement response = await MainSiteSoap.CallAsync("GetCustomerHCCID", ("email", email)).ConfigureAwait(false);
        return MainSiteSoap.Result(response)?.Value?.Trim() ?? "";
    }

    /// <summary>The subsite's address, or null when the site id is unknown.</summary>
    public static async Task<string?> GetCustomerSubsiteAsync(string siteId)
    {
        XElement response = await MainSiteSoap.CallAsync("GetCustomerSubsite", ("hccid", siteId)).ConfigureAwait(false);
        string? subsite = MainSiteSoap.Result(response)?.Value?.Trim();
        return string.IsNullOrEmpty(subsite) ? null : subsite;
    }

    /// <summary>The settings come as two lists, keys and values, paired by position.</summary>
    public static async Task<IDictionary<string, string>> LoadSettingsAsync(string siteId, string agentName, string password)
    {
        XElement response = await MainSiteSoap.CallAsync("LoadSettings",
            ("hccid", siteId), ("agentname", agentName), ("agentpwd", password)).ConfigureAwait(false);
        List<string> keys = MainSiteSoap.Strings(response, "keys");
        List<string> values = MainSiteSoap.Strings(response, "vals");
        // Keys are looked up without regard to case. A key repeated in another case keeps the
        // later value.
        var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Pairs stop at the shorter list. With 5 keys and 4 values, the fifth key is dropped.
        for (int i = 0; i < keys.Count && i < values.Count; i++)
            settings[keys[i]] = values[i];
        return settings;
    }
}

/// <summary>SOAP 1.1 calls to the main site's mlcws.asmx, through the proxy chosen at sign-in.</summary>
internal static class MainSiteSoap
{
    private const string Ns = "http://www.ralmemex.com/mlcws/";

    /// <summary>The operation's response element; a SOAP fault or an HTTP error throws.</summary>
    public static async Task<XElement> CallAsync(string operation, params (string Name, string? Value)[] parameters)
    {
        XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
        XNamespace ns = Ns;
        // A null parameter value is sent as an empty element, not left out.
        var body = new XElement(ns + operation, parameters.Select(p => new XElement(ns + p.Name, p.Value ?? "")));
        var envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap.NamespaceName), new XElement(soap + "Body", body));

        string website = AppState.RalmeMexWebsite ?? "";
        // "site/" and "site" both become "site/mlcws.asmx". A null website gives "/mlcws.asmx".
        string url = website.TrimEnd('/') + "/mlcws.asmx";
        // A new handler per call, so the proxy AppState reports now applies to this call. No
        // cookies are kept between calls.
        var handler = new HttpClientHandler { UseCookies = false };
        if (AppState.GetProxy() is { } proxy)
        {
            handler.UseProxy = true;
            handler.Proxy = proxy;
        }
        using var http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
        using var request = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = new StringContent("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml")
        };
        // SOAP 1.1 takes the action as a quoted URI: the namespace followed by the operation.
        request.Headers.TryAddWithoutValidation("SOAPAction", "\"" + Ns + operation + "\"");
        using HttpResponseMessage response = await http.SendAsync(request).ConfigureAwait(false);
        string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        XDocument document;
        // Faults can come with an HTTP error status, so the body is parsed before the status is
        // checked. An unparsable body throws the HTTP error when the status failed, else the XML
        // error.
        try { document = XDocument.Parse(text); }
        catch (System.Xml.XmlException)
        {
            response.EnsureSuccessStatusCode();
            throw;
        }
        // Matched by local name, so the fault is found under any namespace prefix.
        XElement? fault = document.Descendants().FirstOrDefault(e => e.Name.LocalName == "Fault");
        if (fault != null)
        {
            string? reason = fault.Descendants().FirstOrDefault(e => e.Name.LocalName == "faultstring")?.Value;
            throw new InvalidOperationException(string.IsNullOrWhiteSpace(reason) ? "The main site returned an error." : reason);
        }
        response.EnsureSuccessStatusCode();
        return document.Descendants().FirstOrDefault(e => e.Name.LocalName == operation + "Response")
            ?? throw new InvalidOperationException("The main site gave no answer to " + operation + ".");
    }

    /// <summary>
    /// "LoadLicenseResponse" looks for its direct child "LoadLicenseResult"; null when there is
    /// none.
    /// </summary>
    public static XElement? Result(XElement response) =>
        response.Elements().FirstOrDefault(e => e.Name.LocalName == response.Name.LocalName.Replace("Response", "Result"));

    /// <summary>
    /// Only direct children, matched without regard to case.
    /// </summary>
    public static XElement? Child(XElement response, string name) =>
        response.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A missing list gives an empty list, not null.
    /// </summary>
    public static List<string> Strings(XElement response, string listName) =>
        Child(response, listName)?.Elements().Select(e => e.Value).ToList() ?? new List<string>();
}

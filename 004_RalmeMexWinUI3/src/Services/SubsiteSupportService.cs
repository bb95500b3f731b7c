/*
 * Calls a subsite's SupportService.asmx for login, logon status and server time, going through
 * SoapHttp with the fixed tempuri namespace. Unparseable results map to defaults instead of
 * exceptions, but transport and SOAP failures still throw.
 */
using RalmeMex.WinUI3.Models;
using System.Globalization;
using System.Net.Http;
using System.Threading.Channels;
using System.Xml.Linq;

namespace RalmeMex.WinUI3.Services;

// Service client for SupportService.asmx on a subsite.
public sealed class SubsiteSupportService
{
    private const string Ns = "http://tempuri.org/";
    private readonly HttpClient _http;
    private readonly string _url;

    public SubsiteSupportService(HttpClient http, string liveChatBaseUrl)
    {
        _http = http;
        _url = liveChatBaseUrl.TrimEnd('/') + "/SupportService.asmx";
    }

    // Returns (errorcode, errormessage); a missing or malformed code reads as 1.
    public async Task<(int Error, string Message)> LoginRalmeMexAsync(string loginName, string password)
    {
        var result = await SoapHttp.InvokeAsync(
            _http,
            _url,
            Ns,
            Ns + "LoginRalmeMex",
            "LoginRalmeMex",
            ("loginName", loginName),
            ("password", password)).ConfigureAwait(false);

        XNamespace ns = Ns;
        // errormessage is read as a sibling of the result inside the response element; a missing
        // or malformed code reads as 1.
        var error = int.TryParse(result.Element(ns + "LoginRalmeMexResult")?.Value, out var code) ? code : 1;
        var message = result.Element(ns + "errormessage")?.Value ?? string.Empty;
        return (error, message);
    }

    public async Task<bool> SupportIsLogonAsync()
    {
        var result = await SoapHttp.InvokeAsync(
            _http, _url, Ns,
            Ns + "SupportIsLogon",
            "SupportIsLogon").ConfigureAwait(false);

        // Only "true", in any letter case, counts; a missing element gives false.
        return string.Equals(
            result.Element(XName.Get("SupportIsLogonResult", Ns))?.Value,
            "true",
            StringComparison.OrdinalIgnoreCase);
    }

    // Server clock. Falls back to the client clock on a malformed response.
    public async Task<DateTime> GetServerTimeAsync()
    {
        var result = await SoapHttp.InvokeAsync(
            _http, _url, Ns,
            Ns + "GetServerTime",
            "GetServerTime").ConfigureAwait(false);

        // RoundtripKind keeps a UTC or offset marker in the returned Kind; parsing uses the
        // current culture.
        return DateTime.TryParse(
            result.Element(XName.Get("GetServerTimeResult", Ns))?.Value,
            null,
            DateTimeStyles.RoundtripKind,
            out var serverTime)
            ? serverTime
            : DateTime.Now;
    }
}

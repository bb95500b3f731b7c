/*
 * Logs an agent in to a chat subsite and returns a session that holds the cookie jar and
 * HttpClient used for that login. LoginAsync first resolves the numeric ID, looking it up from an
 * email-style agent name when none is given. It then finds the subsite, sets the HCCID cookie for
 * that host and posts the credentials. After that it loads settings (failures ignored), confirms
 * the chat logon and records the clock offset. On any failure the HttpClient is disposed; on
 * success it goes to the returned session. MapLoginError turns numeric login results into
 * messages.
 */
using System.Net;

namespace RalmeMex.WinUI3.Services;

/// <summary>
/// Live agent session after login (subsite APIs require HCCID cookie on the subsite domain).
/// </summary>
public sealed class LiveSession
{
    public required string Hccid { get; init; }
    public required string AgentLoginName { get; init; }
    public required string SubsiteUrl { get; init; }
    /// <summary>
    /// This is the same container as the login handler's, so HCCID and any cookies the server sets
    /// during login go with later requests made through Http.
    /// </summary>
    public required CookieContainer Cookies { get; init; }
    public required HttpClient Http { get; init; }
    /// <summary>
    /// Keys are case-insensitive. It stays empty when loading settings at login failed.
    /// </summary>
    public Dictionary<string, string> Settings { get; init; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Add to the local clock to approximate server time (captured at login from
    /// the subsite clock).</summary>
    public TimeSpan ServerToClientOffset { get; set; } = TimeSpan.Zero;
    /// <summary>
    /// For example, ".../site/" and ".../site" both give ".../site/livechat/". The trim keeps a
    /// trailing slash from doubling.
    /// </summary>
    public string LiveChatBaseUrl => SubsiteUrl.TrimEnd('/') + "/livechat/";

    public AgentChatClient CreateAgentClient() => new(this, "SupportAgent");

    /// <summary>
    /// Creates one client per customer, labelled with the user id appended, so "42" gives
    /// "SupportSession:42".
    /// </summary>
    public AgentChatClient CreateSessionClient(string customerUserId) => new(this, "SupportSession:" + customerUserId);
}

public sealed class LiveLoginException : Exception
{
    public LiveLoginException(string message) : base(message) { }
}

public static class LiveLoginService
{
    /// <summary>
    /// The main site's address: the environment variable RALMEMEX_SERVER when it is set (a
    /// stand-in or test server, e.g. http://127.0.0.1:8080/), else the live site.
    /// </summary>
    public static string MainSiteUrl =>
        Environment.GetEnvironmentVariable("RALMEMEX_SERVER") is { Length: > 0 } url ? url : "https://www.ralmemex.example/";

    /// <summary>
    /// Null arguments become empty strings. The ID, agent name and password are all trimmed, so a
    /// password's leading or trailing spaces are not sent.
    /// </summary>
    public static async Task<LiveSession> LoginAsync(string ralmeMexId, string agentName, string password, IWebProxy? proxy = null)
    {
        var hccid = (ralmeMexId ?? string.Empty).Trim();
        agentName = (agentName ?? string.Empty).Trim();
        password = (password ?? string.Empty).Trim();

        var cookies = new CookieContainer();
        var handler = new HttpClientHandler
        {
            CookieContainer = cookies,
            UseCookies = true,
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
        };
        if (proxy is not null)
        {
            handler.Proxy = proxy;
            handler.UseProxy = true;
        }

        // This client is stored in the session, so the 20-second timeout also applies to every
        // later request made through it.
        var http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(20) };
        try
        {
            var directory = new MainSiteDirectoryService(http, MainSiteUrl);
            // The ID is looked up only when it is blank and the agent name contains '@'. A null
            // result becomes empty and fails the check below.
            if (string.IsNullOrEmpty(hccid) && agentName.Contains('@'))
            {
                hccid = await directory.GetCustomerHccidAsync(agentName).ConfigureAwait(false) ?? string.Empty;
            }
            // The ID must parse as an int: "12345" passes, while "abc" or a number beyond int
            // range is rejected.
            if (string.IsNullOrEmpty(hccid) || !int.TryParse(hccid, out _))
            {
                throw new LiveLoginException("Please type a valid RalmeMex ID (digits only), or use your account email as the agent name.");
            }

            var subsiteUrl = await directory.GetCustomerSubsiteAsync(hccid).ConfigureAwait(false);
            if (subsiteUrl is null)
            {
                throw new LiveLoginException("The RalmeMex ID is invalid.");
            }

            var hostUri = new Uri(subsiteUrl);
            // The cookie is scoped to the subsite host with path "/", so it goes with every
            // request to that host. It must be in place before the login post below.
            cookies.Add(new Cookie("HCCID", hccid, "/", hostUri.Host));

            var session = new LiveSession
            {
                Hccid = hccid,
                AgentLoginName = agentName,
                SubsiteUrl = subsiteUrl,
                Cookies = cookies,
                Http = http
            };

            var support = new SubsiteSupportService(http, session.LiveChatBaseUrl);
            var (errorCode, serverMessage) = await support.LoginRalmeMexAsync(agentName, password).ConfigureAwait(false);
            // Any nonzero result code is a failed login.
            if (errorCode != 0)
            {
                throw new LiveLoginException(MapLoginError(errorCode, agentName, serverMessage));
            }

            // If the settings load fails, the session keeps whatever was copied before the
            // failure, and login continues.
            try
            {
                var settings = await directory.LoadSettingsAsync(hccid, agentName, password).ConfigureAwait(false);
                foreach (var kvp in settings)
                {
                    session.Settings[kvp.Key] = kvp.Value;
                }
            }
            catch
            {
                // Settings are best-effort; chat can still work.
            }

            if (!await support.SupportIsLogonAsync().ConfigureAwait(false))
            {
                throw new LiveLoginException("Login succeeded but the chat session did not start. Please try again.");
            }

            try
            {
                var serverNow = await support.GetServerTimeAsync().ConfigureAwait(false);
                // The offset is local time minus server time: local 12:00:05 against server
                // 12:00:00 gives +5 s. If fetching the time fails, the offset stays zero.
                session.ServerToClientOffset = DateTime.Now - serverNow;
            }
            catch
            {
            }

            return session;
        }
        catch
        {
            // This runs for every failure, LiveLoginException included. Disposing the client also
            // releases its handler, and the rethrow keeps the original exception.
            http.Dispose();
            throw;
        }
    }

    private static string MapLoginError(int code, string agentName, string? serverMessage)
    {
        // Both bounds are exclusive, so 6000001 through 6999998 match: 6000005 gives "5 concurrent
        // agents". 6000000 itself falls to the default case.
        if (code > 6000000 && code < 6999999)
        {
            return $"You have reached the maximum count of {code - 6000000} concurrent agents for your plan.";
        }
        return code switch
        {
            2 => agentName.Contains('@') ? "The agent email is invalid for this RalmeMex ID." : "The agent name is invalid for this RalmeMex ID.",
            3 => "The password is invalid.",
            4 => "This account is not an agent account.",
            5 => "This account does not have permission to use the desktop console.",
            11 => "The RalmeMex ID is invalid.",
            12 => "This account is disabled.",
            _ => string.IsNullOrWhiteSpace(serverMessage)
                ? "Login failed. Please check your RalmeMex ID, agent name, and password."
                : serverMessage
        };
    }
}

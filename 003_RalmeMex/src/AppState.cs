using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;

namespace RalmeMex
{
    /// <summary>
    /// Process-wide state of the signed-in console: server addresses, the shared cookies, the
    /// proxy and the server clock.
    /// </summary>
    public static class AppState
    {
        /// <summary>The subsite's chat folder (".../livechat/"), ending with a slash.</summary>
        public static string BaseUrl;

        /// <summary>The subsite's root, ending with a slash (its web console is SiteUrl + "webconsole/").</summary>
        public static string SiteUrl;

        /// <summary>The site id (HCCID) signed in to.</summary>
        public static string SiteId;

        /// <summary>The agent's signed-in chat client.</summary>
        public static ChatClient AppClient;

        /// <summary>The site's settings, read from the main site at sign-in.</summary>
        public static Dictionary<string, string> Settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static string UserName;
        public static string Password;
        public static string Version;
        public static string RalmeMexWebsite;
        public static bool EnableSSL;
        public static bool EnableWebSocket;

        /// <summary>Holds the login cookies for every call to the subsite.</summary>
        public static CookieContainer AppCookie = new CookieContainer();

        /// <summary>The proxy chosen at sign-in, or null.</summary>
        public static IWebProxy SettingProxy;

        static TimeSpan serverOffset = TimeSpan.Zero;

        /// <summary>
        /// Takes the subsite's root address and the proxy for it. A given scheme is kept; a missing
        /// one is https when EnableSSL is set.
        /// </summary>
        public static void SetupUrlBase(string url, IWebProxy proxy)
        {
            if (!url.EndsWith("/")) url += "/";
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                url = (EnableSSL ? "https://" : "http://") + url;
            SiteUrl = url;
            BaseUrl = url + "livechat/";
            SettingProxy = proxy;
        }

        /// <summary>
        /// A web console page behind the console's single sign-on, so a browser opens it signed in.
        /// </summary>
        public static string LoginToSubsiteUrl(string path)
        {
            path = path.TrimStart('/');
            if (path.StartsWith("webconsole/", StringComparison.OrdinalIgnoreCase))
                path = path.Substring("webconsole/".Length);
            Cookie user = AppCookie.GetCookies(new Uri(SiteUrl))["HCUSER"];
            return SiteUrl + "webconsole/winlogin.aspx?HCCID=" + Uri.EscapeDataString(SiteId ?? "")
                + "&HCUSER=" + Uri.EscapeDataString(user == null ? "" : user.Value)
                + "&ReturnUrl=" + Uri.EscapeDataString(path);
        }

        public static IWebProxy GetProxy()
        {
            return SettingProxy;
        }

        /// <summary>The system proxy, or null when there is none.</summary>
        public static IWebProxy GetDefaultProxy()
        {
            return WebRequest.DefaultWebProxy;
        }

        /// <summary>Takes the server's clock, read at sign-in, as the offset from this machine's.</summary>
        public static void SetServerTime(DateTime serverTime)
        {
            serverOffset = serverTime - DateTime.Now;
        }

        /// <summary>Now on the server's clock.</summary>
        public static DateTime GetServerNow()
        {
            return DateTime.Now + serverOffset;
        }

        /// <summary>Moves a time on the server's clock to the client's clock.</summary>
        public static DateTime ToClientTime(DateTime serverTime)
        {
            return serverTime - serverOffset;
        }

        public static void LogToServer(string message)
        {
            Trace.WriteLine(message, "RalmeMex");
        }
    }
}

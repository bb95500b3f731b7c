/*
 * Turns one customer item into a LiveCustomer by reading its argument slots in a fixed order from
 * slot 2. Along the way it converts times, counts and flags and unpacks '|'-separated geolocation
 * and OAuth slots. The start time is shifted by the caller's server-to-client offset, and Location
 * combines city and country.
 */
using System;
using System.Globalization;
using System.Linq;

namespace RalmeMex.WinUI3.Services;

/// <summary>
/// One live-customer row parsed from item args.
/// </summary>
public sealed class LiveCustomer
{
    public string UserId = string.Empty;
    public string UserName = string.Empty;
    public string DisplayName = string.Empty;
    public string Department = string.Empty;
    public bool IsAnonymous;
    public DateTime BeginTime;
    public DateTime ActiveTime;
    public string AgentUserId = string.Empty;
    public string AgentUserName = string.Empty;
    public string Status = string.Empty;
    public string Email = string.Empty;
    public string Culture = string.Empty;
    public string Browser = string.Empty;
    public string Platform = string.Empty;
    public string IPAddress = string.Empty;
    public string Url = string.Empty;
    public string Referrer = string.Empty;
    public int SessionCount;
    public string Question = string.Empty;
    public string CustomData = string.Empty;
    public string ProductName = string.Empty;
    public string ProductKey = string.Empty;
    public string ContextData = string.Empty;
    public string CountryCode = string.Empty;
    public string CountryName = string.Empty;
    public string City = string.Empty;
    public string UserAgent = string.Empty;
    public string ScreenSize = string.Empty;
    public string PageTitle = string.Empty;
    public string[] Urls = Array.Empty<string>();
    public string SessionId = string.Empty;
    public string RoutingAgentId = string.Empty;
    public string OAuthDisplayName = string.Empty;
    public string OAuthEmail = string.Empty;
    public string OAuthAvatarUrl = string.Empty;    // empty when "default avatar" flag set
    public string OAuthWebsite = string.Empty;
    public string OAuthHomePage = string.Empty;

    /// <summary>
    /// Gives "City, Country" when both are set, otherwise whichever one is set, or an empty string
    /// when neither is.
    /// </summary>
    public string Location => !string.IsNullOrEmpty(City) && !string.IsNullOrEmpty(CountryName)
        ? City + ", " + CountryName
        : !string.IsNullOrEmpty(CountryName) ? CountryName : City;

    private static DateTime SafeParseExact(string str)
    {
        // Accepts ':' or '.' as the time separator. An unparsable string gives midnight of the
        // current day instead of throwing.
        foreach (var fmt in new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH.mm.ss" })
            if (DateTime.TryParseExact(str, fmt, null, DateTimeStyles.None, out var dt))
                return dt;
        return DateTime.Today;
    }

    /// <summary>
    /// Empty or unparsable input gives 0.
    /// </summary>
    private static int SafeParseInt(string str) => int.TryParse(str, out var value) ? value : 0;

    public static LiveCustomer FromItemArgs(ItemArgs args, TimeSpan serverToClientOffset)
    {
        // Slots 0 and 1 are not read; the listed fields take slots 2 to 25 in textual order. Slot
        // 2 is seconds subtracted from now, so 90 gives a time 90 seconds ago. The BeginTime parse
        // has Kind Unspecified, which ToLocalTime treats as UTC, and the offset is added after
        // that conversion.
        var ii = 2;
        var c = new LiveCustomer
        {
            ActiveTime = DateTime.Now.Subtract(TimeSpan.FromSeconds(SafeParseInt(args[ii++]))),
            Url = args[ii++],
            Urls = args[ii++].Split('|'),
            UserId = args[ii++],
            UserName = args[ii++],
            IsAnonymous = args[ii++] == "1",
            DisplayName = args[ii++],
            AgentUserId = args[ii++],
            AgentUserName = args[ii++],
            Status = args[ii++],
            BeginTime = SafeParseExact(args[ii++]).ToLocalTime() + serverToClientOffset,
            Email = args[ii++],
            Department = args[ii++],
            Question = args[ii++],
            Culture = args[ii++],
            Browser = args[ii++],
            Platform = args[ii++],
            IPAddress = args[ii++],
            Referrer = args[ii++],
            SessionCount = SafeParseInt(args[ii++]),
            CustomData = args[ii++],
            ProductName = args[ii++],
            ProductKey = args[ii++],
            ContextData = args[ii++],
        };
        // The '|'-split URL list is reversed, so "a|b|c" becomes c, b, a.
        Array.Reverse(c.Urls);
        // Slot 26 is geolocation. It needs at least five parts, of which 0, 1 and 4 give country
        // code, country name and city; a shorter value leaves them empty.
        var gl = args[ii++];
        if (!string.IsNullOrEmpty(gl))
        {
            var parts = gl.Split('|');
            if (parts.Length > 4)
            {
                c.CountryCode = parts[0];
                c.CountryName = parts[1];
                c.City = parts[4];
            }
        }
        c.UserAgent = args[ii++];
        c.ScreenSize = args[ii++];
        c.PageTitle = args[ii++];
        // Spaces in the page URL, referrer and each URL in the list become '+', so "a b" becomes
        // "a+b".
        FixSpace(ref c.Url);
        FixSpace(ref c.Referrer);
        for (var i = 0; i < c.Urls.Length; i++)
            FixSpace(ref c.Urls[i]);
        c.SessionId = args[ii++];
        c.RoutingAgentId = args[ii++];
        // Slot 32 holds OAuth data. Empty or "?" means none, and fewer than nine parts are
        // ignored. Part 6 equal to "1" leaves the avatar URL empty.
        var oas = args[ii++];
        if (!string.IsNullOrEmpty(oas) && oas != "?")
        {
            var parts = oas.Split('|');
            if (parts.Length >= 9)
            {
                c.OAuthWebsite = parts[0];
                c.OAuthEmail = parts[3];
                c.OAuthDisplayName = parts[4];
                if (parts[6] != "1")
                    c.OAuthAvatarUrl = parts[7];
                c.OAuthHomePage = parts[8];
            }
        }
        return c;
    }

    private static void FixSpace(ref string val)
    {
        if (!string.IsNullOrEmpty(val))
            val = val.Replace(' ', '+');
    }
}

/*
 * Holds one chat visitor's state and fills it in FromItemArgs from a positional ItemArgs record,
 * read strictly in order after skipping the first two entries. FromItemArgs also shifts times onto
 * the local clock, splits the packed context and OAuth strings, and turns spaces in URLs into '+'.
 * Clone copies the fields into a new instance. The hostname and search-keyword helpers work from
 * Url and Referrer, so they are meaningful only after FromItemArgs has run, and the keyword is
 * cached on its first call.
 */
using System;

namespace RalmeMex
{
	public class ChatCustomer
	{
		public string UserId;
		public string UserName;
		public bool IsAnonymous;
		public string DisplayName;
		public string Department;
		public string AgentUserId;
		public string AgentUserName;
		public string Status;
		public DateTime BeginTime;
		public DateTime ActiveTime;
		public string Email;
		public string Culture;
		public string Browser;
		public string Platform;
		public string IPAddress;
		public string Url;
		public string Referrer;
		public string Question;
		public int SessionCount;
		public string CustomData;
		public string ProductName;
		public string ProductKey;
		public string ContextData;
		public string[] Urls;
		public string[] ContextParts;

		public string UserAgent;
		public string ScreenSize;
		public string PageTitle;
		public IPData IPData;

		/// <summary>
		/// -1 means no away duration is known; FromItemArgs resets it before parsing it from the
		/// first context part.
		/// </summary>
		public int AwayDuration = -1;

		/// <summary>
		/// Assigns field by field, so the clone holds the same Urls array instance as the source,
		/// and changing an element through one object shows through the other.
		/// </summary>
		public ChatCustomer Clone()
		{
			return new ChatCustomer()
			{
				ActiveTime = this.ActiveTime,
				AgentUserId = this.AgentUserId,
				AgentUserName = this.AgentUserName,
				BeginTime = this.BeginTime,
				Browser = this.Browser,
				Culture = this.Culture,
				Department = this.Department,
				DisplayName = this.DisplayName,
				Email = this.Email,
				IPAddress = this.IPAddress,
				IsAnonymous = this.IsAnonymous,
				Platform = this.Platform,
				Question = this.Question,
				Referrer = this.Referrer,
				Status = this.Status,
				Url = this.Url,
				UserId = this.UserId,
				UserName = this.UserName,
				SessionCount = this.SessionCount,
				CustomData = this.CustomData,
				ContextData = this.ContextData,
				ProductKey = this.ProductKey,
				ProductName = this.ProductName,
				Urls = this.Urls,
				IPData = this.IPData,
				UserAgent = this.UserAgent,
				ScreenSize = this.ScreenSize,
				PageTitle = this.PageTitle,
                SessionId = this.SessionId,
                RoutingAgentId = this.RoutingAgentId,
                OAuthInfo = this.OAuthInfo,
                OAuthWebsite = this.OAuthWebsite,
                OAuthAccountID = this.OAuthAccountID,
                OAuthUserID = this.OAuthUserID,
                OAuthEmail = this.OAuthEmail,
                OAuthDisplayName = this.OAuthDisplayName,
                OAuthGender = this.OAuthGender,
                OAuthAvatarIsDefault = this.OAuthAvatarIsDefault,
                OAuthAvatarUrl = this.OAuthAvatarUrl,
                OAuthHomePage = this.OAuthHomePage,
            };
		}

        public override string ToString()
        {
            return this.DisplayName + " - " + this.Status;
        }

        /// <summary>
        /// Tries the "yyyy-MM-dd HH:mm:ss" pattern, then the same pattern with dots as time
        /// separators, both with the current culture. If both throw, it logs the input at most once
        /// per process and returns midnight today instead of failing.
        /// </summary>
        static DateTime SafeParseExact(string str)
        {
            try
            {
                return DateTime.ParseExact(str, "yyyy-MM-dd HH:mm:ss", null);
            }
            catch
            {
                try
                {
                    return DateTime.ParseExact(str, "yyyy-MM-dd HH.mm.ss", null);
                }
                catch (Exception)
                {
                    if (!invalidiplogged)
                    {
                        AppState.LogToServer("Invalid Customer IP : " + str);
                        invalidiplogged = true;
                    }
                    return DateTime.Today;
                }
            }
        }

        /// <summary>
        /// Returns 0 for null, empty or unparsable text, because TryParse leaves result at 0 on
        /// failure.
        /// </summary>
        static int SafeParseInt(string str)
        {
            if (string.IsNullOrEmpty(str)) return 0;
            int result;
            int.TryParse(str, out result);
            return result;
        }

        /// <summary>
        /// Static and shared by every instance: once it is set, later SafeParseExact failures are
        /// not logged.
        /// </summary>
        static bool invalidiplogged = false;

        /// <summary>
        /// Fields are read by position, so the order of the assignments must match the sender's
        /// field order exactly; inserting or moving one read shifts every later field.
        /// </summary>
        public void FromItemArgs(ItemArgs args)
        {
            int offset = 2;

            DateTime now = DateTime.Now;
            DateTime serverNow = AppState.GetServerNow();

            // The value counts seconds back from now, e.g. "30" gives the local time 30 seconds
            // ago; empty or invalid text gives now.
            ActiveTime = DateTime.Now.Subtract(TimeSpan.FromSeconds(SafeParseInt(args[offset++])));
            Url = args[offset++];
            // Split and reverse, e.g. "a|b|c" becomes [c, b, a]; this entry must not be null, or
            // Split throws.
            Urls = args[offset++].Split('|');
            Array.Reverse(Urls);
            UserId = args[offset++];
            UserName = args[offset++];
            IsAnonymous = args[offset++] == "1";
            DisplayName = args[offset++];
            AgentUserId = args[offset++];
            AgentUserName = args[offset++];
            Status = args[offset++];

			
			// The parsed value has unspecified kind, which ToLocalTime treats as UTC. Adding (now
			// - serverNow) moves it by the gap between the local and server clocks, e.g. a local
			// clock 5 s ahead moves BeginTime 5 s later.
			BeginTime = SafeParseExact(args[offset++]).ToLocalTime() + (now - serverNow);

            Email = args[offset++];
            Department = args[offset++];
            Question = args[offset++];
            Culture = args[offset++];
            Browser = args[offset++];
            Platform = args[offset++];
            IPAddress = args[offset++];
            Referrer = args[offset++];
            SessionCount = SafeParseInt(args[offset++]);
            CustomData = args[offset++];
            ProductName = args[offset++];
            ProductKey = args[offset++];
            ContextData = args[offset++];
            ContextParts = new string[0];
            AwayDuration = -1;

            // Deserialize context
            int index = ContextData == null ? -1 : ContextData.IndexOf(':');
            int count;
            // Context has the form "N:p1|p2|...". When N > 1 and at least N parts exist, the first
            // N-1 parts go to ContextParts and the rest, rejoined with '|', replace ContextData.
            // E.g. "3:120|x|rest" gives ContextParts [120, x], ContextData "rest" and AwayDuration
            // 120; any other shape leaves ContextData whole and ContextParts empty.
            if (index != -1 && int.TryParse(ContextData.Substring(0, index), out count) && count > 1)
            {
                var splits = ContextData.Substring(index + 1).Split('|');
                if (splits.Length >= count)
                {
                    ContextParts = new string[count - 1];
                    Array.Copy(splits, ContextParts, count - 1);
                    ContextData = string.Join("|", splits, count - 1, splits.Length - count + 1);

                    if (ContextParts.Length > 0)
                    {
                        // TryParse writes 0 on failure, so AwayDuration is put back to -1 to keep
                        // the no-value marker.
                        if (!int.TryParse(ContextParts[0], out AwayDuration))
                        {
                            AwayDuration = -1;
                        }
                    }
                }
            }

            IPData = IPData.Parse(args[offset++], IPAddress);
            UserAgent = args[offset++];
            ScreenSize = args[offset++];
            PageTitle = args[offset++];

            // Spaces become '+' in Url, Referrer and each Urls entry; null or empty values are
            // left unchanged.
            FixSpace(ref Url);
            FixSpace(ref Referrer);

            for (int i = 0; i < Urls.Length; i++)
            {
                FixSpace(ref this.Urls[i]);
            }

            SessionId = args[offset++];
            RoutingAgentId = args[offset++];
            OAuthInfo = args[offset++];

            // "?" is handled the same as having no OAuth data.
            if (OAuthInfo == "?") OAuthInfo = null;

            // OAuthInfo is split on '|' into positional fields. Fewer than nine are padded with
            // nulls and any beyond nine are ignored, e.g. "site|acct" gives OAuthWebsite "site",
            // OAuthAccountID "acct", the rest null and OAuthAvatarIsDefault false.
            string[] parts = new string[9];
            if (!string.IsNullOrEmpty(OAuthInfo))
            {
                parts = OAuthInfo.Split('|');
            }

            if (parts.Length < 9)
            {
                var n = new string[9];
                Array.Copy(parts, n, parts.Length);
                parts = n;
            }

            OAuthWebsite = parts[0];
            OAuthAccountID = parts[1];
            OAuthUserID = parts[2];
            OAuthEmail = parts[3];
            OAuthDisplayName = parts[4];
            OAuthGender = parts[5];
            OAuthAvatarIsDefault = parts[6] == "1";
            OAuthAvatarUrl = parts[7];
            OAuthHomePage = parts[8];
        }

        private static void FixSpace(ref string val)
        {
            if (string.IsNullOrEmpty(val)) return;

            val = val.Replace(' ', '+');
        }

        public string SessionId;

        public string RoutingAgentId;

        public string OAuthInfo;
        public string OAuthWebsite;
        public string OAuthAccountID;
        public string OAuthUserID;
        public string OAuthEmail;
        public string OAuthDisplayName;
        public string OAuthGender;
        public bool OAuthAvatarIsDefault;
        public string OAuthAvatarUrl;
        public string OAuthHomePage;

        private string _querykw;

        /// <summary>
        /// Computes the keyword once and caches it. A missing keyword is stored as "", so later
        /// calls return "" without recomputing, and the cached value stays even if Referrer
        /// changes.
        /// </summary>
        public string CalcQueryKeyword()
        {
            if (_querykw == null)
            {
                _querykw = CalcQueryKeyword(Referrer);
                if (_querykw == null) _querykw = "";
            }
            return _querykw;
        }

        public string CalcHostname()
        {
            return ExtractHostname(Url);
        }

        public string CalcReferrerHostname()
        {
            return ExtractHostname(Referrer);
        }

        private static string ExtractHostname(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            int pos = url.IndexOf("://");
            if (pos == -1) return null;
            int pos2 = url.IndexOf("/", pos + 3);
            if (pos2 == -1) return null;
            return url.Substring(pos + 3, pos2 - pos - 3);     
        }

        private static string CalcQueryKeyword(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            int pos = url.IndexOf("://");
            if (pos == -1) return null;
            int pos2 = url.IndexOf("/", pos + 3);
            if (pos2 == -1) return null;
            string host = url.Substring(pos + 3, pos2 - pos - 3);
            pos = url.IndexOf("?");
            if (pos == -1)
            {
                pos = url.IndexOf("#");
                if (pos == -1) return null;
            }
            string query = url.Substring(pos + 1);

            string paramName = GetParamName(host);
            if (paramName == null) return null;
            // This quick check can also match inside longer names such as "aq=", so the loop below
            // still compares the exact name without regard to case.
            if (query.IndexOf(paramName + "=", StringComparison.OrdinalIgnoreCase) == -1) return null;
            var splits = query.Split('&');
            foreach (var item in splits)
            {
                pos = item.IndexOf('=');
                if (pos != -1 && String.Equals(item.Substring(0, pos), paramName, StringComparison.OrdinalIgnoreCase))
                {
                    return Uri.UnescapeDataString(item.Substring(pos + 1));
                }
            }
            return null;
        }

        /// <summary>
        /// Matches a substring anywhere in the host, tested in this order so the first hit decides;
        /// any other host gives null and so no keyword.
        /// </summary>
        private static string GetParamName(string host)
        {
            if (host.IndexOf("google.", StringComparison.OrdinalIgnoreCase) != -1) return "q";
            if (host.IndexOf("bing.com", StringComparison.OrdinalIgnoreCase) != -1) return "q";
            if (host.IndexOf("live.com", StringComparison.OrdinalIgnoreCase) != -1) return "q";
            if (host.IndexOf("yahoo.com", StringComparison.OrdinalIgnoreCase) != -1) return "p";
            if (host.IndexOf("baidu.com", StringComparison.OrdinalIgnoreCase) != -1) return "wd";
            return null;
        }
    }
}

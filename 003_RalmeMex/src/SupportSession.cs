/*
 * Holds one stored support session and fills it in FromArgs from an ItemArgs list read strictly in
 * order from index 0. Along the way it turns tick-count times into local and then client time,
 * strips the packed prefix from ContextData and splits OAuthInfo into separate fields.
 * CalcHostname takes the host from PageUrl.
 */
using System;

namespace RalmeMex
{
	public class SupportSession
	{
		public int SessionId;
		public int DepartmentId;
		public DateTime BeginTime;
		public string AgentUserId;
		public string CustomerId;
		public string DisplayName;
		public DateTime ActiveTime;
		public string Email;
		public string IPAddress;
		public string Culture;
		public string Platform;
		public string Browser;
		public int AgentRating;
		public string SessionData;
		public string Question;
		public string CustomData;
		public string ProductName;
		public string ProductKey;
		public string ContextData;

		public string OAuthKey;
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



		public IPData IPData;
		public string IPDataStr;
		public string PageTitle;
		public string PageUrl;
		public string Referrer;

		public void FromArgs(ItemArgs args)
		{
			int offset = 0;
			this.SessionId = int.Parse(args[offset++]);
			// The tick count becomes a DateTime of unspecified kind, which ToLocalTime treats as
			// UTC; the result then goes through AppState.ToClientTime. A non-numeric value makes
			// long.Parse throw.
			this.BeginTime = AppState.ToClientTime(new DateTime(long.Parse(args[offset++])).ToLocalTime());
			this.DepartmentId = int.Parse(args[offset++]);
			this.AgentUserId = args[offset++];
			this.CustomerId = args[offset++];
			this.DisplayName = args[offset++];
			this.ActiveTime = AppState.ToClientTime(new DateTime(long.Parse(args[offset++])).ToLocalTime());
			this.Email = args[offset++];
			this.IPAddress = args[offset++];
			this.Culture = args[offset++];
			this.Platform = args[offset++];
			this.Browser = args[offset++];
			// Unlike the parses above, a bad rating does not throw: TryParse leaves AgentRating at
			// 0.
			int.TryParse(args[offset++], out this.AgentRating);
			this.SessionData = args[offset++];
			this.Question = args[offset++];
			this.CustomData = args[offset++];
			this.ProductName = args[offset++];
			this.ProductKey = args[offset++];
			this.ContextData = args[offset++];

			// Normalize context
			int index = ContextData == null ? -1 : ContextData.IndexOf(':');
			int count;
			// For "N:p1|p2|..." with N > 1 and at least N parts, the first N-1 parts are dropped
			// and the rest rejoined, e.g. "2:5|x|y" becomes "x|y"; any other shape leaves
			// ContextData unchanged.
			if (index != -1 && int.TryParse(ContextData.Substring(0, index), out count) && count > 1)
			{
				var splits = ContextData.Substring(index + 1).Split('|');
				if (splits.Length >= count)
				{
					ContextData = string.Join("|", splits, count - 1, splits.Length - count + 1);
				}
			}

			this.IPData = IPData.Parse(args[offset++], IPAddress);
			this.PageTitle = args[offset++];
			this.PageUrl = args[offset++];
			this.Referrer = args[offset++];
			this.OAuthKey = args[offset++];

            OAuthInfo = args[offset++];
            // A null or empty OAuthInfo leaves all nine parts null. A non-empty value needs at
            // least nine '|'-separated fields, because parts[8] is read without padding.
            string[] parts = new string[9];
            if (!string.IsNullOrEmpty(OAuthInfo))
            {
                parts = OAuthInfo.Split('|');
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

        public string CalcHostname()
        {
            return ExtractHostname(PageUrl);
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
    }
}

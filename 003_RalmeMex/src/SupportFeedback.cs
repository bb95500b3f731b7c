/*
 * Holds one feedback record and fills it in FromArgs by reading an ItemArgs list strictly in order
 * from index 0, so each assignment's position must match the sender's field order. At the end, the
 * packed OAuthInfo string is split into the separate OAuth fields.
 */
using System;

namespace RalmeMex
{
	public class SupportFeedback
	{
		public int FeedbackId;
		public DateTime FbTime { get; set; }
		public string CustomerId;
		public string DisplayName { get; set; }
		public string Name;
		public string Email;
		public string Title { get; set; }
		public string Content;
		public string Comment;
		public string CommentBy;
		public string IPAddress;
		public string Culture;
		public string Platform;
		public string Browser;
		public string CustomData;
		public string ProductName;
		public string ProductKey;
		public string ContextData;

		public IPData IPData;
		public string IPDataStr;
		public string PageTitle;
		public string PageUrl;
		public string Referrer;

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

		public void FromArgs(ItemArgs args)
		{
			int offset = 0;
			// int.Parse and long.Parse throw on empty or non-numeric text, so a malformed id or
			// time stops the whole read.
			this.FeedbackId = int.Parse(args[offset++]);
			// The value is a tick count; the new DateTime has unspecified kind, which ToLocalTime
			// treats as UTC before converting it.
			this.FbTime = new DateTime(long.Parse(args[offset++])).ToLocalTime();
			this.CustomerId = args[offset++];
			this.DisplayName = args[offset++];
			this.Name = args[offset++];
			this.Email = args[offset++];
			this.Title = args[offset++];
			this.Content = args[offset++];
			this.Comment = args[offset++];
			this.CommentBy = args[offset++];
			this.IPAddress = args[offset++];
			this.Culture = args[offset++];
			this.Browser = args[offset++];
			this.Platform = args[offset++];
			this.CustomData = args[offset++];
			this.ProductName = args[offset++];
			this.ProductKey = args[offset++];
			this.ContextData = args[offset++];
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
	}
}

using System;
using System.Collections.Specialized;

namespace RalmeMex
{
	/// <summary>
	/// A user of a chat place, read from a USER item: an agent, or the visitor in a support session.
	/// </summary>
	public class ChatUser
	{
		public string UserId;
		public string UserName;
		public string DisplayName;
		public string OnlineStatus;
		public bool IsAdmin;
		public bool AppearOffline;

		/// <summary>
		/// The user's own settings; only the signed-in agent receives them. A missing key reads as
		/// null.
		/// </summary>
		public NameValueCollection PrivateProperties = new NameValueCollection();

		/// <summary>
		/// Slots: 0 "USER", 1 guid, 2 user id, 3 user name, 4 display name, 5 description,
		/// 6 anonymous, 7 admin, 8 moderated, 9 status, 10 remove reason, 11 public properties,
		/// 12 private properties, 13 ip, 14 appear offline.
		/// </summary>
		internal static ChatUser FromItemArgs(ItemArgs args)
		{
			return new ChatUser()
			{
				UserId = args[2],
				UserName = args[3],
				DisplayName = args[4],
				IsAdmin = args[7] == "1",
				OnlineStatus = args[9],
				PrivateProperties = ChatUtility.GetProperties(args[12]) ?? new NameValueCollection(),
				AppearOffline = args[14] == "1",
			};
		}
	}
}

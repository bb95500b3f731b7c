using System;
using System.Windows.Forms;

namespace RalmeMex.Controls
{
	/// <summary>
	/// Keeps the notices that come from the server while the agent may be elsewhere (a new offline
	/// message, an announcement, a chat another agent transfers or invites the agent to), the newest
	/// first, and announces each as a tray balloon whose click leads to it.
	/// </summary>
	public class MyNotifyList : UserControl
	{
		public string NewFeedbackTitle = "New offline message";
		public string NewFeedbackMessage = "{0}: {1}";
		public string AnnouncementTitle = "Announcement";
		public string TransferTitle = "Chat transferred";
		public string TransferMessage = "{0} transferred the chat with {1} to you.";
		public string InviteTitle = "Invitation to a chat";
		public string InviteMessage = "{0} invites you to the chat with {1}.";

		ListBox _list = new ListBox() { Name = "noticeList", Dock = DockStyle.Fill, IntegralHeight = false };

		public MyNotifyList()
		{
			Controls.Add(_list);
			MyApp.Init(this);
			Load += MyNotifyList_Load;
		}

		void MyNotifyList_Load(object sender, EventArgs e)
		{
			if (MyUtility.IsDesignMode(this))
				return;
			MyApp.AppClient.AllEvent += AppClient_AllEvent;
			this.Disposed += delegate { MyApp.AppClient.AllEvent -= AppClient_AllEvent; };
		}

		void AppClient_AllEvent(string name, string type, object info1, object info2, object info3)
		{
			if (name == "FEEDBACK" && type == "ADDED")
			{
				SupportFeedback fb = (SupportFeedback)info1;
				MyApp.PlaySound("newemail");
				Notify(NewFeedbackTitle, string.Format(NewFeedbackMessage, fb.Name, fb.Title), delegate { MyApp.ShowSingletonForm<Forms.FeedbacksForm>(); });
			}
			if (name == "RAWSTCMSG" && type == "SYS_ANNOUNCEMENT")
			{
				Notify(AnnouncementTitle, ((string[])info1)[0], null);
			}
			if (name == "RAWSTCMSG" && type == "LSAGENT_COMMAND")
			{
				// TRANSFERTOSESSION / INVITETOSESSION: visitor id, the other agent's id and name.
				string[] args = (string[])info1;
				if (args.Length < 4 || (args[0] != "TRANSFERTOSESSION" && args[0] != "INVITETOSESSION"))
					return;
				ChatCustomer customer = MyApp.AppClient.FindCustomer(args[1]);
				string visitor = customer == null ? args[1] : customer.DisplayName;
				bool transfer = args[0] == "TRANSFERTOSESSION";
				Notify(transfer ? TransferTitle : InviteTitle, string.Format(transfer ? TransferMessage : InviteMessage, args[3], visitor), delegate
				{
					ChatCustomer c = MyApp.AppClient.FindCustomer(args[1]);
					if (c != null && MyApp.ChatTabGroup != null)
						MyApp.ChatTabGroup.ChatWith(c, false);
				});
			}
		}

		void Notify(string title, string message, EventHandler click)
		{
			_list.Items.Insert(0, DateTime.Now.ToString("HH:mm") + "  " + title + ": " + message);
			MyApp.ShowBalloonInfo(10000, title, message, click);
		}
	}
}

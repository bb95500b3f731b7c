using System;
using System.Linq;
using System.Windows.Forms;
using RalmeMex.Forms;

namespace RalmeMex.Controls
{
	/// <summary>
	/// The chat records found by a search, one row each, with the selected record's conversation
	/// below. Selecting a record loads its messages (LOADSESSIONMESSAGES); an agent who is not an
	/// administrator may only load the records of their own chats.
	/// </summary>
	public class SessionList : UserControl
	{
		public string TextTime = "Time";
		public string TextVisitor = "Visitor";
		public string TextEmail = "Email";
		public string TextAgent = "Agent";
		public string TextDepartment = "Department";
		public string TextDuration = "Duration";
		public string TextRating = "Rating";

		public event EventHandler SelectedSessionChanged;

		public event EventHandler NoLoadSessionPermission;

		ListView _list = new ListView() { Name = "sessionListView", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
		TextBox _messages = new TextBox() { Name = "messagesTextBox", Dock = DockStyle.Bottom, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
		SupportSession _selected;

		public SessionList()
		{
			// The column titles are read from the Text fields here, so changing those fields later
			// does not rename the columns.
			foreach (string title in new[] { TextTime, TextVisitor, TextEmail, TextAgent, TextDepartment, TextDuration, TextRating })
				_list.Columns.Add(title, title == TextTime ? MyApp.CalcSizeByDPI(130) : MyApp.CalcSizeByDPI(90));
			_messages.Height = MyApp.CalcSizeByDPI(180);
			_list.SelectedIndexChanged += delegate { OnSelectionChanged(); };
			Controls.Add(_list);
			// The last control added docks first: _messages goes to the bottom, the splitter sits
			// just above it, and the list fills the rest.
			Controls.Add(new Splitter() { Dock = DockStyle.Bottom });
			Controls.Add(_messages);
			MyApp.Init(this);
			Load += SessionList_Load;
		}

		void SessionList_Load(object sender, EventArgs e)
		{
			if (MyUtility.IsDesignMode(this))
				return;
			MyApp.AppClient.AllEvent += AppClient_AllEvent;
			this.Disposed += delegate { MyApp.AppClient.AllEvent -= AppClient_AllEvent; };
		}

		void AppClient_AllEvent(string name, string type, object info1, object info2, object info3)
		{
			// Loaded messages are shown only while a row is selected. START clears the box and
			// each NEW message adds one line.
			if (name != "SESSIONMESSAGE" || _selected == null)
				return;
			if (type == "START")
				_messages.Clear();
			ChatMessage msg = info1 as ChatMessage;
			if (type == "NEW" && msg != null)
				_messages.AppendText(ChannelMsg.LineOf(msg) + "\r\n");
		}

		public SupportSession GetSelectedSession()
		{
			return _list.SelectedItems.Count == 0 ? null : (SupportSession)_list.SelectedItems[0].Tag;
		}

		public SupportSession[] GetSessions()
		{
			return _list.Items.Cast<ListViewItem>().Select(item => (SupportSession)item.Tag).ToArray();
		}

		public void AddSession(SupportSession session)
		{
			TimeSpan duration = session.ActiveTime - session.BeginTime;
			// The duration runs from BeginTime to ActiveTime, and its hours do not wrap at 24: 26
			// h 5 min 3 s shows as "26:05:03". A rating of 0 or less leaves the cell empty.
			ListViewItem item = new ListViewItem(new[]
			{
				session.BeginTime.ToString("yyyy-MM-dd HH:mm"),
				session.DisplayName,
				session.Email,
				SessionsForm.FindAgentName(session.AgentUserId),
				SessionsForm.FindDepartmentName(session.DepartmentId.ToString()),
				((int)duration.TotalHours).ToString("00") + ":" + duration.Minutes.ToString("00") + ":" + duration.Seconds.ToString("00"),
				session.AgentRating > 0 ? session.AgentRating.ToString() : "",
			});
			// Tag holds the session; GetSelectedSession and GetSessions read it back.
			item.Tag = session;
			_list.Items.Add(item);
		}

		public void ClearRows()
		{
			_list.Items.Clear();
			// Clearing also runs the selection change, so listeners and the messages box are
			// reset.
			OnSelectionChanged();
		}

		/// <summary>Raised once per change: the list reports a change of row as an unselect and a select.</summary>
		void OnSelectionChanged()
		{
			SupportSession session = GetSelectedSession();
			// Sessions are compared by reference, so a repeat report of the same selection does
			// nothing.
			if (session == _selected)
				return;
			_selected = session;
			_messages.Clear();
			// Listeners hear of the change before any messages are requested.
			if (SelectedSessionChanged != null)
				SelectedSessionChanged(this, EventArgs.Empty);
			if (session == null)
				return;
			ChatClient client = MyApp.AppClient;
			// An agent who is not an administrator may only load their own chats. Otherwise
			// NoLoadSessionPermission is raised and the box stays empty.
			if (!client.MyInfo.IsAdmin && !client.IsMyInfo(session.AgentUserId))
			{
				if (NoLoadSessionPermission != null)
					NoLoadSessionPermission(this, EventArgs.Empty);
				return;
			}
			client.LoadSessionMessages(session.SessionId);
		}
	}
}

using System;
using System.Windows.Forms;

namespace RalmeMex.Controls
{
	/// <summary>
	/// The visitor's earlier chats from the server's history (LOADCUSTOMERSESSIONS) and the lines
	/// of the one selected (LOADSESSIONMESSAGES), through the console's client.
	/// </summary>
	public class CustomerLognote : UserControl
	{
		public string NoSessionText = "No earlier chats.";

		readonly ChatCustomer _customer;
		readonly ListView _list = new ListView() { Name = "sessionList", Dock = DockStyle.Top, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
		readonly TextBox _text = new TextBox() { Name = "transcriptBox", Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
		bool _listing;
		bool _reading;

		public CustomerLognote(ChatCustomer customer)
		{
			_customer = customer;
			_list.Height = MyApp.CalcSizeByDPI(120);
			_list.Columns.Add("Date", MyApp.CalcSizeByDPI(130));
			_list.Columns.Add("Agent", MyApp.CalcSizeByDPI(100));
			_list.Columns.Add("Question", MyApp.CalcSizeByDPI(200));
			_list.SelectedIndexChanged += list_SelectedIndexChanged;
			Controls.Add(_text);
			Controls.Add(_list);
			MyApp.Init(this);

			ChatClient client = MyApp.AppClient;
			client.AllEvent += client_AllEvent;
			this.Disposed += delegate { client.AllEvent -= client_AllEvent; };
			// The flag is set before the request; answers arriving while it is off are another
			// window's.
			_listing = true;
			client.LoadCustomerSessions(customer.UserId);
		}

		void list_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The "no earlier chats" placeholder has no Tag and opens nothing.
			if (_list.SelectedItems.Count == 0 || !(_list.SelectedItems[0].Tag is SupportSession))
				return;
			_reading = true;
			// START clears the transcript, so the newly selected chat replaces the one shown.
			MyApp.AppClient.LoadSessionMessages(((SupportSession)_list.SelectedItems[0].Tag).SessionId);
		}

		/// <summary>Only the answers to this control's own requests are taken: other windows load sessions through the same client.</summary>
		void client_AllEvent(string name, string type, object info1, object info2, object info3)
		{
			if (name == "CUSTOMERSESSION" && _listing)
			{
				SupportSession session = info1 as SupportSession;
				if (type == "START")
					_list.Items.Clear();
				else if (type == "NEW" && string.Equals(session.CustomerId, _customer.UserId, StringComparison.OrdinalIgnoreCase))
				{
					ChatUser agent = MyApp.AppClient.FindUser(session.AgentUserId);
					// The agent's display name is used when the client knows the agent; otherwise
					// the raw user id is shown.
					ListViewItem item = new ListViewItem(new[] { session.BeginTime.ToString("yyyy-MM-dd HH:mm"), agent == null ? session.AgentUserId : agent.DisplayName, session.Question });
					item.Tag = session;
					_list.Items.Add(item);
				}
				else if (type == "END")
				{
					// After END, later listings by other windows on the same client are ignored.
					_listing = false;
					if (_list.Items.Count == 0)
						_list.Items.Add(NoSessionText);
				}
			}
			if (name == "SESSIONMESSAGE" && _reading)
			{
				if (type == "START")
					_text.Clear();
				else if (type == "NEW")
				{
					if (_text.TextLength > 0)
						_text.AppendText(Environment.NewLine);
					_text.AppendText(ChannelMsg.LineOf((ChatMessage)info1));
				}
				else if (type == "END")
					_reading = false;
			}
		}
	}
}

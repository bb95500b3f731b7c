using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalmeMex.Controls
{
	/// <summary>
	/// The conversations: a tab per visitor's chat (its ChannelMsg beside its MySupportPanel, on
	/// the place "SupportSession:{visitor id}"), opened when the agent accepts, joins or monitors,
	/// and the agents' chat room on the console's own client. Tabs can be dragged into another
	/// order; closing the tab of the agent's own chat ends the chat on the server.
	/// </summary>
	public class MyChatTabGroup : UserControl
	{
		public string AgentsChatTitle = "Agents";
		public string MonitorTitle = "{0} (monitor)";
		public string OfflineTitle = "{0} (offline)";
		public string CloseText = "Close";

		readonly DragDropTabControl _tabs = new DragDropTabControl() { Name = "chatTabs", Dock = DockStyle.Fill };
		ChatTab _agentsTab;

		public MyChatTabGroup()
		{
			Controls.Add(_tabs);
			_tabs.SelectedIndexChanged += delegate
			{
				if (_tabs.SelectedTab is ChatTab)
					((ChatTab)_tabs.SelectedTab).Seen();
			};
			MyApp.Init(this);
		}

		/// <summary>Brings the visitor's chat forward, opening it when it is not open yet; joining a chat that is monitored lets the agent write.</summary>
		public void ChatWith(ChatCustomer customer, bool monitor)
		{
			ChatTab tab = null;
			foreach (TabPage page in _tabs.TabPages)
			{
				ChatTab t = page as ChatTab;
				if (t != null && t.Customer != null && string.Equals(t.Customer.UserId, customer.UserId, StringComparison.OrdinalIgnoreCase))
					tab = t;
			}
			if (tab == null)
			{
				ChatClient client = new ChatClient(AppState.BaseUrl + "ChatAjax.ashx", "SupportSession:" + customer.UserId);
				tab = new ChatTab(this, customer, client, monitor);
				_tabs.TabPages.Add(tab);
				client.Connect();
			}
			else if (!monitor && tab.Monitor)
			{
				tab.SetMonitor(false);
			}
			_tabs.SelectedTab = tab;
		}

		public bool HasAgentsChat()
		{
			return _agentsTab != null;
		}

		/// <summary>The agents' chat room: what agents write on the console's own place goes to every agent.</summary>
		public void OpenAgentsChat()
		{
			if (_agentsTab == null)
			{
				_agentsTab = new ChatTab(this, null, MyApp.AppClient, false);
				_tabs.TabPages.Add(_agentsTab);
			}
			_tabs.SelectedTab = _agentsTab;
		}

		public void CloseAgentsChat()
		{
			if (_agentsTab == null)
				return;
			RemoveTab(_agentsTab);
			_agentsTab.Dispose();
			_agentsTab = null;
		}

		/// <summary>
		/// Closes the tab. The agent's own running chat is ended on the server first (it then goes
		/// into the history), and the place is left once that is done; a monitored chat, or one
		/// that is another agent's now, goes on without this agent.
		/// </summary>
		void CloseChat(ChatTab tab)
		{
			if (tab == _agentsTab)
			{
				CloseAgentsChat();
				return;
			}
			ChatClient client = tab.Client;
			ChatCustomer customer = client.FindCustomer(tab.Customer.UserId) ?? tab.Customer;
			bool end = !tab.Monitor && client.IsConnected() && customer.Status == "SERVICE" && client.IsMyInfo(customer.AgentUserId);
			tab.KeepConnection = end;
			if (end)
				client.PushCTSMessage("USER_BROADCAST", null, null, "AGENTCLOSECHAT");
			RemoveTab(tab);
			tab.Dispose();
			if (!end)
				return;
			client.AllEvent += delegate (string name, string type, object info1, object info2, object info3)
			{
				if (name == "CUSTOMER" && ((ChatCustomer)info1).Status != "SERVICE")
					client.Disconnect(true);
			};
			AsyncManager.SetTimeout(TimeSpan.FromSeconds(5), delegate { client.Disconnect(true); });
		}

		/// <summary>Mono's TabControl fails when the page that holds the focus, or this group's active control while the window is without the focus, goes and no other takes it: the tabs take the focus first.</summary>
		void RemoveTab(TabPage tab)
		{
			if (tab.ContainsFocus || tab.Contains(ActiveControl))
				_tabs.Focus();
			_tabs.TabPages.Remove(tab);
		}

		/// <summary>A chat: the conversation, and beside it the visitor's support panel (none in the agents' room).</summary>
		class ChatTab : TabPage
		{
			public readonly ChatCustomer Customer;
			public readonly ChatClient Client;
			public readonly ChannelMsg Msg = new ChannelMsg() { Name = "channelMsg", Dock = DockStyle.Fill };
			public bool Monitor;
			/// <summary>The chat is being ended: the place is left later, not when the tab goes.</summary>
			public bool KeepConnection;
			readonly MyChatTabGroup _group;
			bool _offline;
			int _unread;

			public ChatTab(MyChatTabGroup group, ChatCustomer customer, ChatClient client, bool monitor)
			{
				_group = group;
				Customer = customer;
				Client = client;
				Monitor = monitor;
				UseVisualStyleBackColor = true;
				Msg.SetClient(client);
				Msg.NewEvent += Msg_NewEvent;
				ToolStripButton close = new ToolStripButton(group.CloseText) { Name = "closeButton", Alignment = ToolStripItemAlignment.Right };
				close.Click += delegate { _group.CloseChat(this); };
				Msg.HtmlBox.ToolBar.Items.Add(close);
				if (customer == null)
				{
					Controls.Add(Msg);
				}
				else
				{
					// The chat keeps 55% of the width as the tab is sized.
					SplitContainer split = new SplitContainer() { Name = "chatSplit", Size = new Size(1000, 600), SplitterDistance = 550 };
					MySupportPanel panel = new MySupportPanel() { Dock = DockStyle.Fill };
					split.Panel1.Controls.Add(Msg);
					split.Panel2.Controls.Add(panel);
					split.Dock = DockStyle.Fill;
					Controls.Add(split);
					panel.SetInfo(customer, client, Msg);
					panel.CoBrowseClick += delegate
					{
						TabPage push = (TabPage)panel.Controls.Find("pushurlPage", true)[0];
						((TabControl)push.Parent).SelectedTab = push;
					};
					client.AllEvent += client_AllEvent;
				}
				Msg.ReadOnly = monitor;
				UpdateText();
			}

			public void SetMonitor(bool monitor)
			{
				Monitor = monitor;
				Msg.ReadOnly = monitor || _offline;
				UpdateText();
			}

			/// <summary>The visitor going offline (leaving the site) ends the writing.</summary>
			void client_AllEvent(string name, string type, object info1, object info2, object info3)
			{
				if (name == "USER" && (type == "REMOVED" || type == "ADDED") && string.Equals(((ChatUser)info1).UserId, Customer.UserId, StringComparison.OrdinalIgnoreCase))
				{
					_offline = type == "REMOVED";
					SetMonitor(Monitor);
				}
			}

			void Msg_NewEvent(object sender, EventArgs e)
			{
				if (_group._tabs.SelectedTab == this)
					return;
				_unread++;
				UpdateText();
			}

			public void Seen()
			{
				_unread = 0;
				UpdateText();
			}

			void UpdateText()
			{
				string text = Customer == null ? _group.AgentsChatTitle : Customer.DisplayName;
				if (_offline)
					text = string.Format(_group.OfflineTitle, text);
				else if (Monitor)
					text = string.Format(_group.MonitorTitle, text);
				Text = _unread > 0 ? text + " (" + _unread + ")" : text;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					if (Customer != null)
						Client.AllEvent -= client_AllEvent;
					if (Customer != null && !KeepConnection)
						Client.Disconnect(true);
				}
				base.Dispose(disposing);
			}
		}
	}
}

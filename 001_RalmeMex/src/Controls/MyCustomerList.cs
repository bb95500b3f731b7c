using System;
using System.Windows.Forms;

namespace RalmeMex.Controls
{
	/// <summary>
	/// The current visitors of the site, from the client's CUSTOMER table: browsing, waiting,
	/// invited or chatting, each with its department, agent, place and page. The menu accepts a
	/// waiting visitor, invites a browsing one and joins a running chat.
	/// </summary>
	public class MyCustomerList : UserControl
	{
		/// <summary>
		/// MultiSelect stays off because Selected reads only the first selected row.
		/// </summary>
		ListView _list = new ListView() { Name = "customerListView", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
		ContextMenuStrip _menu = new ContextMenuStrip();
		ToolStripMenuItem _accept, _invite, _join;

		public MyCustomerList()
		{
			_list.Columns.Add(Localizer.Instance.GetString("CS_COLUMN_NAME"), MyApp.CalcSizeByDPI(120));
			_list.Columns.Add(Localizer.Instance.GetString("CS_COLUMN_STATUS"), MyApp.CalcSizeByDPI(70));
			_list.Columns.Add(Localizer.Instance.GetString("CS_COLUMN_DEPARTMENT"), MyApp.CalcSizeByDPI(90));
			_list.Columns.Add(Localizer.Instance.GetString("CS_COLUMN_AGENT"), MyApp.CalcSizeByDPI(90));
			_list.Columns.Add(Localizer.Instance.GetString("CS_COLUMN_LOCATION"), MyApp.CalcSizeByDPI(110));
			_list.Columns.Add(Localizer.Instance.GetString("CS_COLUMN_URL"), MyApp.CalcSizeByDPI(260));
			// The items act on Selected at click time. Opening cancels the menu when no row is
			// selected, so these handlers do not run without a selection.
			_accept = new ToolStripMenuItem(Localizer.Instance.GetString("CS_MENU_ACCEPT"), null, delegate { MyApp.DoAcceptCustomer(Selected.UserId); });
			_invite = new ToolStripMenuItem(Localizer.Instance.GetString("CS_MENU_INVITE"), null, delegate { MyApp.DoInviteCustomer(Selected.UserId, true); });
			_join = new ToolStripMenuItem(Localizer.Instance.GetString("CS_MENU_JOIN"), null, delegate { if (MyApp.ChatTabGroup != null) MyApp.ChatTabGroup.ChatWith(Selected, false); });
			_menu.Items.AddRange(new ToolStripItem[] { _accept, _invite, _join });
			_menu.Opening += delegate (object sender, System.ComponentModel.CancelEventArgs e)
			{
				ChatCustomer c = Selected;
				e.Cancel = c == null;
				if (c == null)
					return;
				// Accept is for a waiting or invited visitor, Invite only for a browsing one, and
				// Join only for a chat in SERVICE.
				_accept.Enabled = c.Status == "WAIT" || c.Status == "INVITE";
				_invite.Enabled = c.Status == "VISIT";
				_join.Enabled = c.Status == "SERVICE";
			};
			_list.ContextMenuStrip = _menu;
			Controls.Add(_list);
			MyApp.Init(this);
			Load += MyCustomerList_Load;
		}

		ChatCustomer Selected
		{
			// Each row's Name is the visitor's UserId, so the client's current record is looked up
			// afresh on each read.
			get { return _list.SelectedItems.Count == 0 ? null : MyApp.AppClient.FindCustomer(_list.SelectedItems[0].Name); }
		}

		void MyCustomerList_Load(object sender, EventArgs e)
		{
			if (MyUtility.IsDesignMode(this))
				return;
			// The handlers are attached on Load, after the design-mode check, and detached on
			// Disposed so a disposed list gets no more events.
			MyApp.AppClient.Connected += AppClient_Connected;
			MyApp.AppClient.AttachChatEvent("CUSTOMER", AppClient_Event_Customer);
			this.Disposed += delegate
			{
				MyApp.AppClient.Connected -= AppClient_Connected;
				MyApp.AppClient.DetachChatEvent("CUSTOMER", AppClient_Event_Customer);
			};
			// If the client is already connected, no Connected event will come, so the list is
			// filled now.
			if (MyApp.AppClient.IsConnected())
				AppClient_Connected(sender, e);
		}

		void AppClient_Connected(object sender, EventArgs e)
		{
			// A reconnect rebuilds the list from scratch, so visitors who left while disconnected
			// do not linger.
			_list.Items.Clear();
			foreach (ChatCustomer c in MyApp.AppClient.Customers)
				SetItem(c);
		}

		void AppClient_Event_Customer(string name, string type, object info1, object info2, object info3)
		{
			ChatCustomer c = info1 as ChatCustomer;
			if (c == null)
				return;
			if (type == "REMOVED")
			{
				// Removing a key that has no row does nothing.
				_list.Items.RemoveByKey(c.UserId);
				return;
			}
			// A visitor arriving on the site is announced with the "visitor" sound where the site asks for it.
			if (type == "ADDED" && c.Status == "VISIT" && MyApp.Settings["NotifyNewVisitor"] == "1")
				MyApp.PlaySound("visitor");
			SetItem(c);
		}

		/// <summary>"City, Country" of the visitor's address, or the country alone, or "".</summary>
		internal static string Location(ChatCustomer c)
		{
			if (c.IPData == null)
				return "";
			// For example, a City of "Paris" and a CountryName of "France" give "Paris, France";
			// an empty City gives just "France".
			return string.IsNullOrEmpty(c.IPData.City) ? c.IPData.CountryName : c.IPData.City + ", " + c.IPData.CountryName;
		}

		void SetItem(ChatCustomer c)
		{
			string[] texts = { c.DisplayName, c.Status, c.Department, c.AgentUserName, Location(c), c.Url };
			// Items[key] gives null when no row has that name, so the visitor gets a new row.
			ListViewItem item = _list.Items[c.UserId];
			if (item == null)
			{
				item = new ListViewItem(texts) { Name = c.UserId };
				_list.Items.Add(item);
				return;
			}
			// An existing row is updated in place to keep the selection. The texts follow the
			// column order set in the constructor, and null shows as "".
			for (int i = 0; i < texts.Length; i++)
				item.SubItems[i].Text = texts[i] ?? "";
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalmeMex.Forms
{
	/// <summary>
	/// Tools > View Visitors: every visitor on the site now, kept up to date; a double-click shows
	/// the visitor's details.
	/// </summary>
	public class VisitorsForm : Form
	{
		ListView _list = new ListView() { Name = "visitorListView", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };

		public VisitorsForm()
		{
			Text = "Visitors";
			ClientSize = new Size(MyApp.CalcSizeByDPI(760), MyApp.CalcSizeByDPI(400));
			foreach (string title in new[] { "Name", "Status", "Agent", "Department", "Since", "Location", "Page" })
				_list.Columns.Add(title, MyApp.CalcSizeByDPI(title == "Page" ? 220 : 90));
			_list.DoubleClick += delegate
			{
				if (_list.SelectedItems.Count == 0)
					return;
				// Every item's Tag is a ChatCustomer, set in Show.
				using (CustomerDetailsForm form = new CustomerDetailsForm((ChatCustomer)_list.SelectedItems[0].Tag))
				{
					form.StartPosition = FormStartPosition.CenterParent;
					form.ShowDialog(this);
				}
			};
			Controls.Add(_list);
			// Filled with the visitors known now, then kept up by events.
			foreach (ChatCustomer customer in MyApp.AppClient.Customers)
				Show(customer, false);
			MyApp.AppClient.AllEvent += AppClient_AllEvent;
			this.Disposed += delegate { MyApp.AppClient.AllEvent -= AppClient_AllEvent; };
			MyApp.Init(this);
		}

		void AppClient_AllEvent(string name, string type, object info1, object info2, object info3)
		{
			if (name == "CUSTOMER")
				Show((ChatCustomer)info1, type == "REMOVED");
			else if (name == "CONNECTION" && type == "DISCONNECT")
				_list.Items.Clear();
		}

		void Show(ChatCustomer customer, bool remove)
		{
			// Items are keyed by UserId through their Name.
			int index = _list.Items.IndexOfKey(customer.UserId);
			if (index >= 0)
				_list.Items.RemoveAt(index);
			if (remove)
				return;
			ListViewItem item = new ListViewItem(new[] { customer.DisplayName, customer.Status, customer.AgentUserName, customer.Department,
				customer.BeginTime.ToString("HH:mm:ss"), RalmeMex.Controls.MyCustomerList.Location(customer), customer.Url }) { Name = customer.UserId, Tag = customer };
			// An updated visitor goes back at its old index, so the row keeps its place; a new one
			// goes at the end.
			_list.Items.Insert(index >= 0 ? index : _list.Items.Count, item);
		}
	}
}

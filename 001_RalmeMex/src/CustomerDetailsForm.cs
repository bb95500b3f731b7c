using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalmeMex
{
	/// <summary>
	/// A visitor's details (the queue's and the agent tree's Details): who, where from, the pages
	/// seen, with the location and host name looked up from the address (IPInfo).
	/// </summary>
	public class CustomerDetailsForm : Form
	{
		/// <summary>
		/// There are two unheaded columns: the field name and its value.
		/// </summary>
		ListView _list = new ListView() { Name = "detailsListView", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.None };

		public CustomerDetailsForm(ChatCustomer customer)
		{
			Text = customer.DisplayName;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(MyApp.CalcSizeByDPI(460), MyApp.CalcSizeByDPI(420));
			_list.Columns.Add("", MyApp.CalcSizeByDPI(110));
			_list.Columns.Add("", MyApp.CalcSizeByDPI(330));
			Add("Name", customer.DisplayName);
			Add("Email", customer.Email);
			Add("Status", customer.Status + (string.IsNullOrEmpty(customer.AgentUserName) ? "" : " (" + customer.AgentUserName + ")"));
			Add("Department", customer.Department);
			Add("Question", customer.Question);
			Add("Since", customer.BeginTime.ToString("yyyy-MM-dd HH:mm:ss"));
			Add("Chats", customer.SessionCount.ToString());
			Add("Page", customer.Url);
			Add("Page title", customer.PageTitle);
			Add("Referrer", customer.Referrer);
			Add("IP address", customer.IPAddress);
			// These two rows are kept so the IPInfo lookup can fill them in later. Host name
			// starts empty.
			ListViewItem location = Add("Location", customer.IPData == null ? "" : customer.IPData.City + " " + customer.IPData.CountryName);
			ListViewItem hostname = Add("Host name", "");
			Add("Browser", customer.Browser);
			Add("Platform", customer.Platform);
			Add("Culture", customer.Culture);
			Add("Screen", customer.ScreenSize);
			Add("Product", customer.ProductName);
			Add("Custom data", customer.CustomData);
			// When Urls is null, no Visited rows are added.
			foreach (string url in customer.Urls ?? new string[0])
				Add("Visited", url);
			Button close = new Button() { Name = "buttonClose", Text = "Close", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
			Controls.Add(_list);
			Controls.Add(close);
			CancelButton = close;
			// Without an address there is no lookup, and the rows keep their first text.
			if (!string.IsNullOrEmpty(customer.IPAddress))
			{
				IPInfo ipinfo = new IPInfo(customer.IPAddress, customer.IPData);
				ipinfo.RunUpdateHandler(delegate
				{
					// The update may arrive after the form is closed; a disposed form is left
					// alone.
					if (IsDisposed)
						return;
					location.SubItems[1].Text = ipinfo.CountryAndCity;
					hostname.SubItems[1].Text = ipinfo.Hostname;
				}, true);
			}
			MyApp.Init(this);
		}

		ListViewItem Add(string name, string value)
		{
			// A null value is shown as "".
			return _list.Items.Add(new ListViewItem(new[] { name, value ?? "" }));
		}
	}
}

using System;
using System.Linq;
using System.Windows.Forms;

namespace RalmeMex.Controls
{
	/// <summary>
	/// The status bar: the connection, the signed-in agent with its status, and how many visitors
	/// are on the site and how many of them wait in the queue.
	/// </summary>
	public class MyMainStatus : UserControl
	{
		public string TextConnecting = "Connecting...";
		public string TextConnected = "Connected";
		public string TextDisconnected = "Disconnected";
		public string TextRetrying = "Connection lost, trying again...";
		public string TextVisitors = "{0} visitors";
		public string TextWaiting = "{0} waiting";

		StatusStrip _strip = new StatusStrip() { Dock = DockStyle.Fill, SizingGrip = false };
		ToolStripStatusLabel _connection = new ToolStripStatusLabel() { Name = "connectionLabel" };
		ToolStripStatusLabel _agent = new ToolStripStatusLabel() { Name = "agentLabel", Spring = true, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
		ToolStripStatusLabel _visitors = new ToolStripStatusLabel() { Name = "visitorsLabel" };
		ToolStripStatusLabel _waiting = new ToolStripStatusLabel() { Name = "waitingLabel" };
		/// <summary>
		/// The reason the server gave for ending the last connection, shown after "Disconnected".
		/// Any ordinary connection state clears it.
		/// </summary>
		string _lastEnd;

		public MyMainStatus()
		{
			_strip.Items.AddRange(new ToolStripItem[] { _connection, _agent, _visitors, _waiting });
			Height = _strip.Height;
			Controls.Add(_strip);
			MyApp.Init(this);
			Load += MyMainStatus_Load;
		}

		void MyMainStatus_Load(object sender, EventArgs e)
		{
			if (MyUtility.IsDesignMode(this))
				return;
			MyApp.AppClient.AllEvent += AppClient_AllEvent;
			this.Disposed += delegate { MyApp.AppClient.AllEvent -= AppClient_AllEvent; };
			UpdateStatus();
		}

		void AppClient_AllEvent(string name, string type, object info1, object info2, object info3)
		{
			if (name == "CONNECTION")
			{
				// A connection the server ended says why (another sign-in, refused, ...).
				bool end = type != "CONNECTING" && type != "READY" && type != "CONNECTED" && type != "ERROR" && type != "DISCONNECT";
				_lastEnd = end ? (info1 as string ?? type) : null;
			}
			// CUSTOMER events change the counts, and MYINFO changes the agent label.
			if (name == "CONNECTION" || name == "MYINFO" || name == "CUSTOMER")
				UpdateStatus();
		}

		void UpdateStatus()
		{
			ChatClient client = MyApp.AppClient;
			// The first matching state wins, so a retry shows as retrying whatever the later
			// checks would say.
			if (client.IsConnectedRetry())
				_connection.Text = TextRetrying;
			else if (client.IsConnecting())
				_connection.Text = TextConnecting;
			else if (client.IsConnected())
				_connection.Text = TextConnected;
			else
				_connection.Text = TextDisconnected + (_lastEnd != null ? ": " + _lastEnd : "");

			ChatUser me = client.MyInfo;
			_agent.Text = me == null ? "" : me.DisplayName + " (" + (me.AppearOffline ? "APPEAROFFLINE" : me.OnlineStatus) + ")";
			// The counts are shown only while connected; otherwise both read 0 rather than keeping
			// old values.
			ChatCustomer[] customers = client.IsConnected() ? client.Customers : new ChatCustomer[0];
			_visitors.Text = string.Format(TextVisitors, customers.Length);
			// For example, 5 visitors of whom 2 are WAIT give "5 visitors" and "2 waiting".
			_waiting.Text = string.Format(TextWaiting, customers.Count(c => c.Status == "WAIT"));
		}
	}
}

using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace RalmeMex.Management
{
	/// <summary>
	/// The server's status (administrators): LSADMIN_COMMAND LOADSERVERSTATUS, answered with
	/// SERVERSTATUS &lt;serverstatus&gt;&lt;Card&gt;&lt;Field&gt;value..., asked again every 5 seconds while open.
	/// </summary>
	public class MonitorServerStatusForm : Form
	{
		ListView _list = new ListView() { Name = "statusListView", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
		Timer _timer = new Timer() { Interval = 5000 };

		public MonitorServerStatusForm()
		{
			Text = "Server Status";
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(MyApp.CalcSizeByDPI(420), MyApp.CalcSizeByDPI(360));
			_list.Columns.Add("", MyApp.CalcSizeByDPI(110));
			_list.Columns.Add("", MyApp.CalcSizeByDPI(140));
			_list.Columns.Add("", MyApp.CalcSizeByDPI(140));
			Button close = new Button() { Name = "buttonClose", Text = "Close", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
			Controls.Add(_list);
			Controls.Add(close);
			CancelButton = close;
			// Each tick only asks; the answer arrives later as a SERVERSTATUS event.
			_timer.Tick += delegate { MyApp.AppClient.LoadServerStatus(); };
			MyApp.AppClient.AllEvent += AppClient_AllEvent;
			// AllEvent belongs to the client, which outlives this form; without the unhook a
			// closed form would keep handling SERVERSTATUS and keep the form alive.
			this.Disposed += delegate
			{
				_timer.Dispose();
				MyApp.AppClient.AllEvent -= AppClient_AllEvent;
			};
			Load += delegate
			{
				MyApp.AppClient.LoadServerStatus();
				_timer.Start();
			};
			MyApp.Init(this);
		}

		void AppClient_AllEvent(string name, string type, object info1, object info2, object info3)
		{
			// The client raises every event through AllEvent; only SERVERSTATUS is handled here.
			if (name != "SERVERSTATUS")
				return;
			XmlDocument doc = new XmlDocument();
			doc.LoadXml((string)info1);
			_list.BeginUpdate();
			// Each answer replaces the whole list: one row per field, as card, field, value.
			_list.Items.Clear();
			// Elements only, so text and comments between cards are skipped.
			foreach (XmlElement card in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
				foreach (XmlElement field in card.ChildNodes.OfType<XmlElement>())
					_list.Items.Add(new ListViewItem(new[] { card.LocalName, field.LocalName, field.InnerText }));
			_list.EndUpdate();
		}
	}
}

using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RalmeMex.Forms
{
	/// <summary>
	/// The visitors the agent ignores in the request queue (no alert, no auto-accept, skipped by
	/// Accept First One): names, visitor ids or IP addresses, one a line, kept as the agent's
	/// private property IgnoreList. Opened from the Options' queue page.
	/// </summary>
	public class IgnoreForm : Form
	{
		public const string PropertyName = "IgnoreList";

		public string HintText = "Visitor names, visitor ids or IP addresses, one a line:";

		TextBox _list = new TextBox() { Name = "ignoreTextBox", Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, AcceptsReturn = true };

		public IgnoreForm()
		{
			Text = "Ignored Visitors";
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(MyApp.CalcSizeByDPI(340), MyApp.CalcSizeByDPI(280));
			FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			Button cancel = new Button() { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
			Button ok = new Button() { Name = "buttonOK", Text = "OK", DialogResult = DialogResult.OK };
			ok.Click += delegate { MyApp.AppClient.SetPrivateProperty(PropertyName, string.Join("\n", Lines(_list.Text))); };
			buttons.Controls.AddRange(new Control[] { cancel, ok });
			Controls.Add(_list);
			Controls.Add(new Label() { Text = HintText, Dock = DockStyle.Top, AutoSize = true });
			Controls.Add(buttons);
			CancelButton = cancel;
			ChatUser me = MyApp.AppClient.MyInfo;
			_list.Text = string.Join("\r\n", Lines(me == null ? null : me.PrivateProperties[PropertyName]));
			MyApp.Init(this);
		}

		static string[] Lines(string text)
		{
			return (text ?? "").Split('\r', '\n').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
		}

		/// <summary>Whether the visitor's name, id or IP address is on the agent's list.</summary>
		public static bool IsIgnore(ChatCustomer customer)
		{
			ChatUser me = MyApp.AppClient.MyInfo;
			if (me == null)
				return false;
			foreach (string entry in Lines(me.PrivateProperties[PropertyName]))
			{
				if (string.Equals(entry, customer.UserName, StringComparison.OrdinalIgnoreCase) || string.Equals(entry, customer.DisplayName, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(entry, customer.UserId, StringComparison.OrdinalIgnoreCase) || entry == customer.IPAddress)
					return true;
			}
			return false;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RalmeMex
{
	/// <summary>
	/// The agent's options, kept on the server as the agent's private properties (read back from
	/// MyInfo): asking on exit, the custom online sound, and on the "queue" page how waiting
	/// visitors are announced and which ones are accepted or invited by themselves (the properties
	/// MyVisitorQueue reads). Numbers must be whole numbers; an empty box keeps the default.
	/// </summary>
	public class OptionsForm : Form
	{
		public string GeneralText = "General";
		public string QueueText = "Request Queue";
		/// <summary>
		/// {0} is the field's label, not its property name.
		/// </summary>
		public string NotANumberText = "\"{0}\" must be a whole number.";
		public string IgnoreListText = "Ignored Visitors...";

		/// <summary>Checked unless the property is "False".</summary>
		static readonly string[] OnUnlessFalse = { "AskOnExit", "UseOnlineSound" };

		static readonly string[] Numbers = { "RequestNotifyFrequency", "RequestNotifyRepeatTimes", "BalloonTimeoutWaiting", "AutoAcceptSeconds", "AutoInviteSeconds" };

		TabControl _tabs = new TabControl() { Name = "tabControl", Dock = DockStyle.Fill };
		Label _error = new Label() { Name = "errorLabel", ForeColor = Color.Red, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
		Dictionary<string, Control> _fields = new Dictionary<string, Control>();
		Dictionary<string, string> _labels = new Dictionary<string, string>();
		Dictionary<string, string> _loaded = new Dictionary<string, string>();

		public OptionsForm()
		{
			Text = "Options";
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(MyApp.CalcSizeByDPI(520), MyApp.CalcSizeByDPI(520));

			TableLayoutPanel general = AddPage("general", GeneralText);
			AddField(general, "AskOnExit", "Ask before exiting", new CheckBox());
			AddField(general, "UseOnlineSound", "Play the site's own sounds", new CheckBox());

			TableLayoutPanel queue = AddPage("queue", QueueText);
			AddField(queue, "RequestNotifyFrequency", "Alert again after (ms)", new TextBox());
			AddField(queue, "RequestNotifyRepeatTimes", "Alerts per visitor at most", new TextBox());
			AddField(queue, "BalloonTimeoutWaiting", "Alert shown for (ms)", new TextBox());
			// The same five fields for each prefix, e.g. AutoAcceptSeconds and AutoInviteSeconds,
			// both of which Numbers checks.
			foreach (string prefix in new[] { "AutoAccept", "AutoInvite" })
			{
				string what = prefix == "AutoAccept" ? "Accept by itself" : "Invite by itself";
				AddField(queue, prefix + "OnlineReady", what + ": only while Ready", new CheckBox());
				AddField(queue, prefix + "Usernames", what + ": visitor names", new TextBox());
				AddField(queue, prefix + "UrlKeywords", what + ": page words", new TextBox());
				AddField(queue, prefix + "RefKeywords", what + ": referrer words", new TextBox());
				AddField(queue, prefix + "Seconds", what + ": after seconds", new TextBox());
			}
			Button ignore = new Button() { Name = "buttonIgnoreList", Text = IgnoreListText, AutoSize = true };
			ignore.Click += delegate
			{
				using (Forms.IgnoreForm form = new Forms.IgnoreForm())
					form.ShowDialog(this);
			};
			// RowCount++ puts the button in a row of its own below the fields, in the control
			// column.
			queue.Controls.Add(ignore, 1, queue.RowCount++);

			// Column 0 takes the width left over, for the error text.
			TableLayoutPanel bottom = new TableLayoutPanel() { Dock = DockStyle.Bottom, Height = MyApp.CalcSizeByDPI(40), ColumnCount = 3 };
			bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			bottom.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			bottom.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			Button ok = new Button() { Name = "buttonOK", Text = "OK" };
			Button cancel = new Button() { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
			ok.Click += ok_Click;
			bottom.Controls.Add(_error, 0, 0);
			bottom.Controls.Add(ok, 1, 0);
			bottom.Controls.Add(cancel, 2, 0);
			Controls.Add(_tabs);
			Controls.Add(bottom);
			AcceptButton = ok;
			CancelButton = cancel;
			// Values are read on Load, so MyInfo is the one current when the dialog opens.
			Load += delegate { LoadValues(); };
			MyApp.Init(this);
		}

		/// <summary>Shows the page of that name ("general" or "queue").</summary>
		public void SetTabPageIndex(string name)
		{
			if (_tabs.TabPages.ContainsKey(name))
				_tabs.SelectedTab = _tabs.TabPages[name];
		}

		TableLayoutPanel AddPage(string name, string title)
		{
			TabPage page = new TabPage(title) { Name = name };
			TableLayoutPanel table = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			page.Controls.Add(table);
			_tabs.TabPages.Add(page);
			return table;
		}

		void AddField(TableLayoutPanel table, string name, string label, Control control)
		{
			control.Name = name;
			control.Dock = DockStyle.Fill;
			table.Controls.Add(new Label() { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, table.RowCount);
			table.Controls.Add(control, 1, table.RowCount++);
			_fields[name] = control;
			_labels[name] = label;
		}

		void LoadValues()
		{
			ChatUser me = MyApp.AppClient.MyInfo;
			foreach (KeyValuePair<string, Control> field in _fields)
			{
				string value = me == null ? null : me.PrivateProperties[field.Key];
				if (field.Value is CheckBox)
					((CheckBox)field.Value).Checked = Array.IndexOf(OnUnlessFalse, field.Key) >= 0 ? value != "False" : value == "True";
				else
					field.Value.Text = value ?? "";
				// The loaded value is kept in the form ValueOf gives, so an untouched field
				// compares equal and is not sent: a missing AskOnExit loads checked, reads "True"
				// and stays unsent.
				_loaded[field.Key] = ValueOf(field.Value);
			}
		}

		static string ValueOf(Control control)
		{
			// Text is trimmed, so spaces added around a value alone are no change.
			return control is CheckBox ? (((CheckBox)control).Checked ? "True" : "False") : control.Text.Trim();
		}

		void ok_Click(object sender, EventArgs e)
		{
			int number;
			// Every number is checked before anything is sent, so one bad box sends nothing.
			foreach (string name in Numbers)
			{
				string value = ValueOf(_fields[name]);
				// Empty passes; "-5" passes; "1.5", "1,000" or a value past int range is refused.
				if (value.Length > 0 && !int.TryParse(value, out number))
				{
					_error.Text = string.Format(NotANumberText, _labels[name]);
					// control, its TableLayoutPanel, then the TabPage, whose Name is "general" or
					// "queue".
					SetTabPageIndex(_fields[name].Parent.Parent.Name);
					_fields[name].Focus();
					return;
				}
			}
			// Only what the agent changed is sent.
			foreach (KeyValuePair<string, Control> field in _fields)
			{
				string value = ValueOf(field.Value);
				// A cleared box is sent as the empty string.
				if (value != _loaded[field.Key])
					MyApp.AppClient.SetPrivateProperty(field.Key, value);
			}
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}

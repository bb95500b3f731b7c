using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalmeMex.Management
{
	/// <summary>
	/// Manage > Send Announcement (administrators): a message to every agent signed in, and a line
	/// in every running chat (LSADMIN_COMMAND SENDANNOUNCEMENT).
	/// </summary>
	public class SendAnnouncementForm : Form
	{
		public string HintText = "The announcement goes to every agent signed in:";
		public string EmptyText = "Please type the announcement.";

		TextBox _text = new TextBox() { Name = "announcementTextBox", Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true };
		Label _error = new Label() { Name = "errorLabel", ForeColor = Color.Red, AutoSize = true };

		public SendAnnouncementForm()
		{
			Text = "Send Announcement";
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(MyApp.CalcSizeByDPI(400), MyApp.CalcSizeByDPI(220));
			FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			Button cancel = new Button() { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
			Button send = new Button() { Name = "buttonSend", Text = "Send" };
			send.Click += send_Click;
			// Right-to-left flow puts Cancel at the right edge, Send left of it, then the error
			// text.
			buttons.Controls.AddRange(new Control[] { cancel, send, _error });
			Controls.Add(_text);
			Controls.Add(new Label() { Text = HintText, Dock = DockStyle.Top, AutoSize = true });
			Controls.Add(buttons);
			CancelButton = cancel;
			MyApp.Init(this);
		}

		void send_Click(object sender, EventArgs e)
		{
			// Text of spaces or line breaks alone counts as empty.
			string text = _text.Text.Trim();
			if (text.Length == 0)
			{
				_error.Text = EmptyText;
				return;
			}
			// The trimmed text goes both as typed and HTML-encoded.
			MyApp.AppClient.SendAnnouncement(text, MyUtility.HtmlEncode(text, true));
			// The dialog closes right after sending; no answer is awaited.
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalmeMex.Forms
{
	/// <summary>
	/// An e-mail to a visitor (the chat records' Send Email), sent by the server from the agent's
	/// address: LSAGENT_COMMAND SENDMAIL with "to, from, subject, body" joined by tabs.
	/// </summary>
	public class SendMailForm : Form
	{
		public string NoAddressText = "Please enter the e-mail address to send to.";

		TextBox _to = new TextBox() { Name = "toTextBox", Dock = DockStyle.Fill };
		TextBox _subject = new TextBox() { Name = "subjectTextBox", Dock = DockStyle.Fill };
		TextBox _body = new TextBox() { Name = "bodyTextBox", Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true };
		Label _error = new Label() { Name = "errorLabel", ForeColor = Color.Red, AutoSize = true };

		/// <summary>
		/// Set by the caller before the form is shown.
		/// </summary>
		public string SendTo
		{
			get { return _to.Text; }
			set { _to.Text = value; }
		}

		public string Subject
		{
			get { return _subject.Text; }
			set { _subject.Text = value; }
		}

		public SendMailForm()
		{
			Text = "Send Email";
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(MyApp.CalcSizeByDPI(460), MyApp.CalcSizeByDPI(320));
			TableLayoutPanel table = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 5 };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			for (int i = 0; i < 5; i++)
				table.RowStyles.Add(i == 2 ? new RowStyle(SizeType.Percent, 100) : new RowStyle(SizeType.AutoSize));
			table.Controls.Add(new Label() { Text = "To", AutoSize = true }, 0, 0);
			table.Controls.Add(_to, 1, 0);
			table.Controls.Add(new Label() { Text = "Subject", AutoSize = true }, 0, 1);
			table.Controls.Add(_subject, 1, 1);
			table.Controls.Add(_body, 0, 2);
			table.SetColumnSpan(_body, 2);
			table.Controls.Add(_error, 1, 3);
			FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			Button cancel = new Button() { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
			Button send = new Button() { Name = "buttonSend", Text = "Send" };
			send.Click += send_Click;
			buttons.Controls.AddRange(new Control[] { cancel, send });
			table.Controls.Add(buttons, 1, 4);
			Controls.Add(table);
			CancelButton = cancel;
			MyApp.Init(this);
		}

		void send_Click(object sender, EventArgs e)
		{
			string to = _to.Text.Trim();
			// Needs an @ after at least one character: "x" and "@x" are refused, "a@b" passes;
			// nothing more is checked.
			if (to.IndexOf('@') < 1)
			{
				_error.Text = NoAddressText;
				return;
			}
			// An agent with no Email property sends an empty from field; there are still four
			// fields.
			string from = MyApp.AppClient.MyInfo.PrivateProperties["Email"] ?? "";
			// Tabs part the fields, so none may stand in them.
			MyApp.AppClient.PushCTSMessage("LSAGENT_COMMAND", null, "SENDMAIL", string.Join("\t", to, from, _subject.Text.Trim().Replace('\t', ' '), _body.Text.Replace('\t', ' ')));
			// Closed once the message is pushed; no answer is awaited here.
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}

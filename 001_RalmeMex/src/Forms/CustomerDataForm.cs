using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace RalmeMex.Forms
{
	/// <summary>
	/// Tags &amp; Notes: the agents' note on a visitor (LOADCUSTOMERDATA to read it, the web
	/// console's SaveVisitorNote to keep it) and, for a chat, the chat's tags (the web console's
	/// LoadSessionInfo / SaveSessionInfo).
	/// </summary>
	public class CustomerDataForm : Form
	{
		public string VisitorText = "Visitor: {0}";
		public string LoadingText = "Loading...";
		public string ErrorText = "The server did not answer: {0}";

		Label _visitor = new Label() { Name = "visitorLabel", AutoSize = true };
		Label _tagsLabel = new Label() { Text = "Tags", AutoSize = true, Visible = false };
		TextBox _tags = new TextBox() { Name = "tagsTextBox", Dock = DockStyle.Fill, Visible = false, Enabled = false };
		TextBox _notes = new TextBox() { Name = "notesTextBox", Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true, Enabled = false };
		Label _status = new Label() { Name = "statusLabel", AutoSize = true };
		Button _save = new Button() { Name = "buttonSave", Text = "Save" };
		string _customerId;
		string _sessionKey;
		IDictionary<string, object> _sessionInfo;

		public CustomerDataForm()
		{
			Text = "Tags & Notes";
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(MyApp.CalcSizeByDPI(420), MyApp.CalcSizeByDPI(300));
			TableLayoutPanel table = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 5 };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			for (int i = 0; i < 5; i++)
				table.RowStyles.Add(i == 2 ? new RowStyle(SizeType.Percent, 100) : new RowStyle(SizeType.AutoSize));
			table.Controls.Add(_visitor, 0, 0);
			table.SetColumnSpan(_visitor, 2);
			table.Controls.Add(_tagsLabel, 0, 1);
			table.Controls.Add(_tags, 1, 1);
			table.Controls.Add(new Label() { Text = "Notes", AutoSize = true }, 0, 2);
			table.Controls.Add(_notes, 1, 2);
			table.Controls.Add(_status, 1, 3);
			FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			Button cancel = new Button() { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
			_save.Click += save_Click;
			buttons.Controls.AddRange(new Control[] { cancel, _save });
			table.Controls.Add(buttons, 1, 4);
			Controls.Add(table);
			CancelButton = cancel;
			Load += CustomerDataForm_Load;
			MyApp.Init(this);
		}

		public void LoadCustomer(ChatCustomer customer)
		{
			_customerId = customer.UserId;
			_visitor.Text = string.Format(VisitorText, customer.DisplayName);
		}

		public void LoadSession(SupportSession session)
		{
			_customerId = session.CustomerId;
			_sessionKey = session.SessionId.ToString();
			_visitor.Text = string.Format(VisitorText, session.DisplayName);
		}

		/// <summary>The visitor's chat now running (or else its last one), by the visitor's id.</summary>
		public void LoadSession2(string customerId)
		{
			// Setting the session key too makes Load show the tags and ask LoadSessionInfo by the
			// visitor's id.
			_customerId = _sessionKey = customerId;
			ChatCustomer customer = MyApp.AppClient.FindCustomer(customerId);
			// A visitor the client no longer lists is shown by id.
			_visitor.Text = string.Format(VisitorText, customer == null ? customerId : customer.DisplayName);
		}

		void CustomerDataForm_Load(object sender, EventArgs e)
		{
			_status.Text = LoadingText;
			MyApp.AppClient.AllEvent += AppClient_AllEvent;
			// Unhooked on close, so the client's event no longer reaches a closed form.
			FormClosed += delegate { MyApp.AppClient.AllEvent -= AppClient_AllEvent; };
			// The notes come back as a CUSTOMERDATA event, not as a result; AppClient_AllEvent
			// fills them in.
			MyApp.AppClient.PushCTSMessage("LSAGENT_COMMAND", null, "LOADCUSTOMERDATA", _customerId);
			// Without a session key the tags stay hidden and Save sends the note only.
			if (_sessionKey == null)
				return;
			_tagsLabel.Visible = _tags.Visible = true;
			Run(delegate { return MyApp.AppClient.InvokeConsoleAsync("LoadSessionInfo", _sessionKey).Result; }, delegate (object result)
			{
				// An answer that is no dictionary leaves the tags disabled, and Save then sends no
				// SaveSessionInfo.
				_sessionInfo = result as IDictionary<string, object>;
				object tags = null;
				if (_sessionInfo != null)
					_sessionInfo.TryGetValue("Tags", out tags);
				_tags.Text = Convert.ToString(tags);
				_tags.Enabled = _sessionInfo != null;
			});
		}

		void AppClient_AllEvent(string name, string type, object info1, object info2, object info3)
		{
			string[] args = info1 as string[];
			// Only the answer for this visitor: the arguments are command, visitor id and XML.
			if (name != "RAWSTCMSG" || type != "LSAGENT_COMMAND" || args == null || args.Length < 3 || args[0] != "CUSTOMERDATA" || args[1] != _customerId)
				return;
			CustomerData data = new CustomerData();
			data.FromXml(args[2]);
			// One note a line; a note with no text gives an empty line.
			_notes.Text = string.Join("\r\n", data.Note.Rows.Cast<CustomerData.NoteRow>().Select(row => row.NoteText));
			_notes.Enabled = true;
			_status.Text = "";
		}

		void save_Click(object sender, EventArgs e)
		{
			// Notes not loaded (yet) are left as they are.
			string notes = _notes.Enabled ? _notes.Text.Trim() : null;
			Dictionary<string, object> info = null;
			if (_sessionInfo != null)
			{
				// A copy of every field loaded, so SaveSessionInfo sends them all back with only
				// Tags changed.
				info = new Dictionary<string, object>(_sessionInfo);
				info["Tags"] = _tags.Text.Trim();
			}
			// Run enables it again when the call ends, failed or not, so one Save runs at a time.
			_save.Enabled = false;
			// Notes and info were read above on the window's thread; the worker touches no
			// control.
			Run(delegate
			{
				ChatClient client = MyApp.AppClient;
				object result = null;
				// No text takes the note away.
				if (notes != null)
					result = notes.Length == 0 ? client.InvokeConsoleAsync("DeleteVisitorNote", _customerId).Result
						: client.InvokeConsoleAsync("SaveVisitorNote", _customerId, notes).Result;
				// With both sent, the result is SaveSessionInfo's; if the note call throws, the
				// tags are not sent.
				if (info != null)
					result = client.InvokeConsoleAsync("SaveSessionInfo", info).Result;
				return result;
			}, delegate (object result)
			{
				// The form closes only when every call succeeded; on failure it stays open with
				// the error.
				DialogResult = DialogResult.OK;
				Close();
			});
		}

		/// <summary>Calls the web console off the window's thread, then shows the answer (or why it failed) on it.</summary>
		void Run(Func<object> call, Action<object> done)
		{
			ThreadPool.QueueUserWorkItem(delegate
			{
				object result = null;
				Exception error = null;
				try
				{
					result = call();
				}
				catch (Exception ex)
				{
					// GetBaseException unwraps the exception that .Result wraps, so the message
					// shown is the call's own.
					error = ex.GetBaseException();
				}
				AsyncManager.AddCallback(delegate
				{
					// The form may have closed while the call ran.
					if (IsDisposed)
						return;
					_save.Enabled = true;
					if (error != null)
						_status.Text = string.Format(ErrorText, error.Message);
					else
						done(result);
				});
			});
		}
	}
}

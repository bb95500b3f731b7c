using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RalmeMex.Forms
{
	/// <summary>
	/// Tools > View Offline Messages: the messages visitors left while no agent was there
	/// (FEEDBACK_HISTORY), kept up to date as they come, are commented on or deleted by any agent.
	/// </summary>
	public class FeedbacksForm : Form
	{
		public string EmptyCommentText = "Please type a comment.";
		public string DeleteConfirmText = "Delete the offline message from {0}?";
		public string MessageText = "From: {0} <{1}>\r\nTitle: {2}\r\n\r\n{3}";

		ListView _list = new ListView() { Name = "feedbackListView", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
		TextBox _content = new TextBox() { Name = "contentTextBox", Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
		TextBox _comment = new TextBox() { Name = "commentTextBox", Dock = DockStyle.Fill };
		Label _error = new Label() { Name = "errorLabel", ForeColor = Color.Red, AutoSize = true };

		public FeedbacksForm()
		{
			Text = "Offline Messages";
			ClientSize = new Size(MyApp.CalcSizeByDPI(760), MyApp.CalcSizeByDPI(480));
			foreach (string title in new[] { "Time", "Name", "Email", "Title", "Comment", "Comment By" })
				_list.Columns.Add(title, MyApp.CalcSizeByDPI(title == "Time" ? 120 : title == "Comment" ? 160 : 100));
			_list.SelectedIndexChanged += delegate { ShowSelected(); };

			TableLayoutPanel bottom = new TableLayoutPanel() { Dock = DockStyle.Bottom, Height = MyApp.CalcSizeByDPI(200), ColumnCount = 5, RowCount = 3 };
			bottom.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			for (int i = 0; i < 3; i++)
				bottom.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			bottom.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			bottom.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			bottom.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			bottom.Controls.Add(_content, 0, 0);
			bottom.SetColumnSpan(_content, 5);
			bottom.Controls.Add(new Label() { Text = "Comment", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
			bottom.Controls.Add(_comment, 1, 1);
			bottom.Controls.Add(Button("buttonComment", "Save Comment", comment_Click), 2, 1);
			bottom.Controls.Add(Button("buttonDelete", "Delete", delete_Click), 3, 1);
			bottom.Controls.Add(Button("buttonRefresh", "Refresh", delegate { MyApp.AppClient.LoadFeedbackHistory(); }), 4, 1);
			bottom.Controls.Add(_error, 1, 2);
			Controls.Add(_list);
			// Docking goes from the last control added: the bottom panel takes the foot, the
			// splitter sits above it, the list fills the rest.
			Controls.Add(new Splitter() { Dock = DockStyle.Bottom });
			Controls.Add(bottom);

			MyApp.AppClient.AllEvent += AppClient_AllEvent;
			this.Disposed += delegate { MyApp.AppClient.AllEvent -= AppClient_AllEvent; };
			Load += delegate { MyApp.AppClient.LoadFeedbackHistory(); };
			MyApp.Init(this);
		}

		static Button Button(string name, string text, EventHandler click)
		{
			Button button = new Button() { Name = name, Text = text, AutoSize = true };
			button.Click += click;
			return button;
		}

		void AppClient_AllEvent(string name, string type, object info1, object info2, object info3)
		{
			// A history reload starts from an empty list.
			if (name == "FEEDBACKHISTORY" && type == "START")
				_list.Items.Clear();
			SupportFeedback fb = info1 as SupportFeedback;
			if (fb == null || (name != "FEEDBACKHISTORY" && name != "FEEDBACK"))
				return;
			// Rows are matched by FeedbackId, so an event for a message already shown updates that
			// row in place.
			ListViewItem item = _list.Items.Cast<ListViewItem>().FirstOrDefault(i => ((SupportFeedback)i.Tag).FeedbackId == fb.FeedbackId);
			if (type == "REMOVED")
			{
				if (item != null)
					item.Remove();
				// Removing the selected row empties the details below.
				ShowSelected();
				return;
			}
			// In the order of the column titles.
			string[] cells = { fb.FbTime.ToString("yyyy-MM-dd HH:mm"), fb.Name, fb.Email, fb.Title, fb.Comment, fb.CommentBy };
			if (item == null)
			{
				item = new ListViewItem(cells);
				// New messages go on top.
				_list.Items.Insert(0, item);
			}
			else
			{
				for (int i = 0; i < cells.Length; i++)
					item.SubItems[i].Text = cells[i];
			}
			// Tag holds the latest copy; Selected and the match above read it.
			item.Tag = fb;
			// Only the row shown reloads the details, which also replaces a comment being typed.
			if (item.Selected)
				ShowSelected();
		}

		SupportFeedback Selected
		{
			get { return _list.SelectedItems.Count == 0 ? null : (SupportFeedback)_list.SelectedItems[0].Tag; }
		}

		void ShowSelected()
		{
			SupportFeedback fb = Selected;
			_content.Text = fb == null ? "" : string.Format(MessageText, fb.Name, fb.Email, fb.Title, fb.Content);
			_comment.Text = fb == null ? "" : fb.Comment;
			_error.Text = "";
		}

		void comment_Click(object sender, EventArgs e)
		{
			if (Selected == null)
				return;
			if (_comment.Text.Trim().Length == 0)
			{
				_error.Text = EmptyCommentText;
				return;
			}
			_error.Text = "";
			// The row is not changed here; it changes when a FEEDBACK event with this id arrives.
			MyApp.AppClient.SetFeedbackComment(Selected.FeedbackId, _comment.Text.Trim());
		}

		void delete_Click(object sender, EventArgs e)
		{
			if (Selected == null || !MyApp.Confirm(this, string.Format(DeleteConfirmText, Selected.Name), "Delete"))
				return;
			MyApp.AppClient.DeleteFeedback(Selected.FeedbackId);
		}
	}
}

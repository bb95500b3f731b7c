using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace RalmeMex.Forms
{
	/// <summary>
	/// Tools > Organize Canned Responses: the agent's canned replies in folders, kept on the server
	/// as the agent's setting "CannedMessages" (LoadSetting/SaveSetting), as
	/// &lt;cm&gt;&lt;folder name&gt;&lt;msg name shortcut&gt;text&lt;/msg&gt;&lt;/folder&gt;&lt;/cm&gt;
	/// (the form 002 keeps too). Each change is saved at once.
	/// </summary>
	public class CannedForm : Form
	{
		/// <summary>
		/// ReadSetting matches the server's answer by this same name.
		/// </summary>
		public const string SettingName = "CannedMessages";

		public string FolderText = "Folder";
		public string TitleText = "Title";
		public string ShortcutText = "Shortcut";
		public string MessageText = "Reply";
		public string DefaultFolder = "General";
		public string EmptyTitleText = "Please enter a title.";
		public string EmptyMessageText = "Please enter the reply's text.";
		public string LoadingText = "Loading...";

		XmlDocument _doc = new XmlDocument();
		TreeView _tree = new TreeView() { Name = "cannedTree", Dock = DockStyle.Left, HideSelection = false };
		ComboBox _folder = new ComboBox() { Name = "folderComboBox", Dock = DockStyle.Fill };
		TextBox _title = new TextBox() { Name = "titleTextBox", Dock = DockStyle.Fill };
		TextBox _shortcut = new TextBox() { Name = "shortcutTextBox", Dock = DockStyle.Fill };
		TextBox _message = new TextBox() { Name = "messageTextBox", Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true };
		Label _status = new Label() { Name = "statusLabel", ForeColor = Color.Red, AutoSize = true };

		public CannedForm()
		{
			Text = "Canned Responses";
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(MyApp.CalcSizeByDPI(640), MyApp.CalcSizeByDPI(380));
			_tree.Width = MyApp.CalcSizeByDPI(200);
			_tree.AfterSelect += tree_AfterSelect;

			TableLayoutPanel edit = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 6 };
			edit.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			edit.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			for (int i = 0; i < 6; i++)
				edit.RowStyles.Add(i == 3 ? new RowStyle(SizeType.Percent, 100) : new RowStyle(SizeType.AutoSize));
			edit.Controls.Add(new Label() { Text = FolderText, AutoSize = true }, 0, 0);
			edit.Controls.Add(_folder, 1, 0);
			edit.Controls.Add(new Label() { Text = TitleText, AutoSize = true }, 0, 1);
			edit.Controls.Add(_title, 1, 1);
			edit.Controls.Add(new Label() { Text = ShortcutText, AutoSize = true }, 0, 2);
			edit.Controls.Add(_shortcut, 1, 2);
			edit.Controls.Add(new Label() { Text = MessageText, AutoSize = true }, 0, 3);
			edit.Controls.Add(_message, 1, 3);
			edit.Controls.Add(_status, 1, 4);
			FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Fill, AutoSize = true };
			// New clears the selection so that Save adds a reply instead of overwriting the
			// selected one.
			buttons.Controls.Add(Button("buttonNew", "New", delegate { _tree.SelectedNode = null; ShowMessage(null); }));
			buttons.Controls.Add(Button("buttonSave", "Save", save_Click));
			buttons.Controls.Add(Button("buttonDelete", "Delete", delete_Click));
			Button close = Button("buttonClose", "Close", null);
			close.DialogResult = DialogResult.Cancel;
			buttons.Controls.Add(close);
			edit.Controls.Add(buttons, 1, 5);
			Controls.Add(edit);
			Controls.Add(new Splitter() { Dock = DockStyle.Left });
			Controls.Add(_tree);
			CancelButton = close;

			// Until the server answers, the document is an empty <cm/>.
			_doc.LoadXml("<cm/>");
			_status.Text = LoadingText;
			MyApp.AppClient.AllEvent += AppClient_AllEvent;
			// The menu neither disposes the form nor opens it again: it lets go of the client when closed.
			FormClosed += delegate { MyApp.AppClient.AllEvent -= AppClient_AllEvent; };
			// The setting is requested on Load, after the handler is attached, so the answer is
			// not missed.
			Load += delegate { MyApp.AppClient.LoadSetting(SettingName); };
			MyApp.Init(this);
		}

		static Button Button(string name, string text, EventHandler click)
		{
			Button button = new Button() { Name = name, Text = text };
			if (click != null)
				button.Click += click;
			return button;
		}

		void AppClient_AllEvent(string name, string type, object info1, object info2, object info3)
		{
			XmlDocument doc = ReadSetting(name, type, info1);
			if (doc == null)
				return;
			// Each SETTING answer replaces the whole document and redraws the tree.
			_doc = doc;
			_status.Text = "";
			FillTree();
		}

		/// <summary>
		/// The replies in the server's answer to LoadSetting, LSAGENT_COMMAND SETTING CannedMessages xml
		/// ("" when none is kept: an empty &lt;cm/&gt;), or null when the event is another.
		/// </summary>
		internal static XmlDocument ReadSetting(string name, string type, object info1)
		{
			string[] args = info1 as string[];
			// The answer needs at least three arguments: SETTING, the setting name and the XML.
			if (name != "RAWSTCMSG" || type != "LSAGENT_COMMAND" || args == null || args.Length < 3 || args[0] != "SETTING" || args[1] != SettingName)
				return null;
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(args[2]);
			}
			catch (XmlException)
			{
				// XML that is empty or does not parse gives an empty <cm/>, since LoadXml throws
				// XmlException on both.
				doc.LoadXml("<cm/>");
			}
			return doc;
		}

		void FillTree()
		{
			_tree.BeginUpdate();
			_tree.Nodes.Clear();
			_folder.Items.Clear();
			// Only direct children are read: folders under <cm>, and replies under each folder.
			foreach (XmlElement folder in _doc.DocumentElement.SelectNodes("folder"))
			{
				TreeNode node = _tree.Nodes.Add(folder.GetAttribute("name"));
				node.Tag = folder;
				_folder.Items.Add(folder.GetAttribute("name"));
				foreach (XmlElement msg in folder.SelectNodes("msg"))
					node.Nodes.Add(new TreeNode(msg.GetAttribute("name")) { Tag = msg });
			}
			// A reply outside any folder stands at the top, beside the folders.
			foreach (XmlElement msg in _doc.DocumentElement.SelectNodes("msg"))
				_tree.Nodes.Add(new TreeNode(msg.GetAttribute("name")) { Tag = msg });
			_tree.ExpandAll();
			_tree.EndUpdate();
		}

		void tree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Selecting a folder sets only the folder box. The title and text stay, so the current
			// reply can be saved into that folder.
			XmlElement el = e.Node.Tag as XmlElement;
			if (el != null && el.LocalName == "msg")
				ShowMessage(el);
			else if (el != null)
				_folder.Text = el.GetAttribute("name");
		}

		void ShowMessage(XmlElement msg)
		{
			// A reply directly under <cm> shows an empty folder.
			XmlElement folder = msg == null ? null : msg.ParentNode as XmlElement;
			_folder.Text = folder != null && folder.LocalName == "folder" ? folder.GetAttribute("name") : "";
			_title.Text = msg == null ? "" : msg.GetAttribute("name");
			_shortcut.Text = msg == null ? "" : msg.GetAttribute("shortcut");
			_message.Text = msg == null ? "" : msg.InnerText;
			_status.Text = "";
		}

		/// <summary>Adds the reply to its folder, or changes the reply of that title there.</summary>
		void save_Click(object sender, EventArgs e)
		{
			string title = _title.Text.Trim();
			if (title.Length == 0 || _message.Text.Trim().Length == 0)
			{
				_status.Text = title.Length == 0 ? EmptyTitleText : EmptyMessageText;
				return;
			}
			// A blank folder name saves into DefaultFolder ("General"), which is created when
			// missing.
			string folderName = _folder.Text.Trim().Length > 0 ? _folder.Text.Trim() : DefaultFolder;
			XmlElement folder = Find(_doc.DocumentElement, "folder", folderName);
			if (folder == null)
			{
				folder = _doc.CreateElement("folder");
				folder.SetAttribute("name", folderName);
				_doc.DocumentElement.AppendChild(folder);
			}
			XmlElement selected = _tree.SelectedNode == null ? null : _tree.SelectedNode.Tag as XmlElement;
			// The selected reply is overwritten only when it is already in the target folder.
			// Otherwise a reply of the same title there is reused, or a new one is added. Saving a
			// selected reply under another folder adds it there and leaves the original in place.
			XmlElement msg = selected != null && selected.LocalName == "msg" && selected.ParentNode == folder ? selected : Find(folder, "msg", title);
			if (msg == null)
			{
				msg = _doc.CreateElement("msg");
				folder.AppendChild(msg);
			}
			msg.SetAttribute("name", title);
			// An empty shortcut removes the attribute rather than storing "".
			if (_shortcut.Text.Trim().Length > 0)
				msg.SetAttribute("shortcut", _shortcut.Text.Trim());
			else
				msg.RemoveAttribute("shortcut");
			// InnerText escapes any markup, and the text is kept untrimmed.
			msg.InnerText = _message.Text;
			SaveAndShow(msg);
		}

		void delete_Click(object sender, EventArgs e)
		{
			XmlElement el = _tree.SelectedNode == null ? null : _tree.SelectedNode.Tag as XmlElement;
			if (el == null)
				return;
			XmlNode parent = el.ParentNode;
			// Deleting a folder removes its replies with it.
			parent.RemoveChild(el);
			// A folder goes with its last reply.
			if (parent is XmlElement && parent != _doc.DocumentElement && !parent.HasChildNodes)
				parent.ParentNode.RemoveChild(parent);
			ShowMessage(null);
			SaveAndShow(null);
		}

		void SaveAndShow(XmlElement select)
		{
			// The whole document is sent on every save and delete.
			MyApp.AppClient.SaveSetting(SettingName, _doc.OuterXml);
			_status.Text = "";
			FillTree();
			// Only nodes one level down, the replies inside folders, are searched to select again.
			foreach (TreeNode folder in _tree.Nodes)
				foreach (TreeNode node in folder.Nodes)
					if (node.Tag == select)
						_tree.SelectedNode = node;
		}

		static XmlElement Find(XmlElement parent, string tag, string name)
		{
			// The first element whose name matches exactly, case included, is returned.
			foreach (XmlElement el in parent.SelectNodes(tag))
				if (el.GetAttribute("name") == name)
					return el;
			return null;
		}
	}
}

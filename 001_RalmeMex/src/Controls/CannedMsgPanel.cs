using System;
using System.Windows.Forms;
using System.Xml;
using RalmeMex.Forms;

namespace RalmeMex.Controls
{
	/// <summary>
	/// The agent's canned replies by folder: the server setting "CannedMessages" that CannedForm
	/// keeps, &lt;cm&gt;&lt;folder name&gt;&lt;msg name shortcut&gt;text&lt;/msg&gt;&lt;/folder&gt;&lt;/cm&gt;
	/// (a msg outside any folder belongs to the first). Double-clicking a reply, or Enter, puts its
	/// text into the composer of the chat the panel stands in.
	/// </summary>
	public class CannedMsgPanel : UserControl
	{
		public string EmptyText = "No canned replies yet (Tools > Organize Canned Responses).";
		public string DefaultFolderText = "General";

		readonly TreeView _tree = new TreeView() { Name = "cannedTree", Dock = DockStyle.Fill, HideSelection = false };

		public CannedMsgPanel(ChatClient client)
		{
			Controls.Add(_tree);
			_tree.NodeMouseDoubleClick += delegate (object sender, TreeNodeMouseClickEventArgs e) { Insert(e.Node); };
			_tree.KeyDown += delegate (object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Enter)
					Insert(_tree.SelectedNode);
			};
			MyApp.Init(this);
			client.AllEvent += client_AllEvent;
			this.Disposed += delegate { client.AllEvent -= client_AllEvent; };
			client.LoadSetting(CannedForm.SettingName);
		}

		void client_AllEvent(string name, string type, object info1, object info2, object info3)
		{
			XmlDocument doc = CannedForm.ReadSetting(name, type, info1);
			if (doc == null)
				return;
			_tree.Nodes.Clear();
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				XmlElement el = node as XmlElement;
				if (el != null && el.Name == "folder")
				{
					TreeNode folder = _tree.Nodes.Add(el.GetAttribute("name"));
					foreach (XmlNode child in el.ChildNodes)
						if (child.Name == "msg")
							AddMsg(folder, (XmlElement)child);
				}
				else if (el != null && el.Name == "msg")
				{
					AddMsg(_tree.Nodes.Count > 0 ? _tree.Nodes[0] : _tree.Nodes.Add(DefaultFolderText), el);
				}
			}
			if (_tree.Nodes.Count == 0)
				_tree.Nodes.Add(EmptyText);
			_tree.ExpandAll();
		}

		static void AddMsg(TreeNode folder, XmlElement msg)
		{
			string shortcut = msg.GetAttribute("shortcut");
			TreeNode node = folder.Nodes.Add(msg.GetAttribute("name") + (shortcut.Length > 0 ? " (/" + shortcut + ")" : ""));
			node.Tag = msg.InnerText;
			node.ToolTipText = msg.InnerText;
		}

		void Insert(TreeNode node)
		{
			if (node == null || !(node.Tag is string))
				return;
			// The chat's composer is the ChannelMsg nearest up the panel's parents.
			for (Control c = Parent; c != null; c = c.Parent)
			{
				ChannelMsg msg = Find(c);
				if (msg != null)
				{
					msg.HtmlBox.InsertText((string)node.Tag);
					return;
				}
			}
		}

		static ChannelMsg Find(Control root)
		{
			foreach (Control c in root.Controls)
			{
				ChannelMsg found = c as ChannelMsg ?? Find(c);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}

/*
 * Shows the chat client's departments, agents and in-service customers as a tree and turns
 * context-menu and double-click actions on its nodes into calls on MyApp.AppClient. The department
 * layout arrives as XML, either cached in LastDepartmentXml at load or pushed later through the
 * AllEvent stream, and LoadDepartments rebuilds the whole tree from it. Each node's Tag carries
 * its source: department and agent nodes hold their XmlElement, customer nodes hold a
 * ChatCustomer, and every handler decides what kind of node it has by that Tag. Status and
 * customer events then refresh the existing nodes in place rather than rebuilding. All menu
 * handlers act on treeView1.SelectedNode, which the MouseDown handler sets to the node under the
 * cursor before a menu opens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace RalmeMex.Controls
{
	public partial class MyAgentTree : UserControl
	{
		#region Prompt Text

		/// <summary>
		/// Public fields read each time a dialog is shown, so changing them after construction
		/// changes later prompts; the {0} slots are filled by String.Format with a department or
		/// agent name.
		/// </summary>
		public string DepartmentNameMessage = "Please input the new department name";
		public string CreateDepartmentTitle = "Create a department";
		public string RenameDepartmentTitle = "Rename";
		public string DeleteDepartmentMessage = "Are you sure you want to delete this department: {0}?";
		public string DeleteDepartmentTitle = "Delete";

		public string AgentNameMessage = "Please input the agent name";
		public string CreateAgentTitle = "New Agent";
		public string DeleteAgentMessage = "Are you sure you want to remove this agent: {0}?";
		public string DeleteAgentTitle = "Delete";

		/// <summary>
		/// Shown by InviteTransferAgent_Click when the chosen agent is not ONLINE and is not the
		/// current user.
		/// </summary>
		public string AgentNotReadyMessage = "Agent {0} is not ready, continue?";
		public string AgentNotReadyTitle = "Warning";

		public string AddAgentNotFoundMessage = "Unable to add user - user not found";

		/// <summary>
		/// Used only for the current user's own node; other agents' suffixes in UpdateAgentNode use
		/// fixed English text.
		/// </summary>
		public string TextAppearOffline = "appear offline";
		public string TextAway = "away";
		public string TextBusy = "busy";

		#endregion

		public MyAgentTree()
		{
			InitializeComponent();
			MyApp.Init(this);

			// Drops the placeholder nodes the designer adds; real nodes come only from
			// LoadDepartments.
			treeView1.Nodes.Clear();
			// Selects the node under the pointer on any button press, so a right-click menu acts
			// on the clicked node; clicking empty space makes GetNodeAt return null and clears the
			// selection, which every handler checks for.
			treeView1.MouseDown += (tree, me) =>
			{
				treeView1.SelectedNode = treeView1.GetNodeAt(me.X, me.Y);
			};

			// The image keys added here are the ones FillNodes and UpdateCustomerNode assign to
			// nodes, so renaming a key means changing it there too.
			ImageList dpiLargeImageList = new ImageList();
			// Below this threshold the ImageList keeps its default image size.
			if (MyApp.RealDPI > 101)
			{
				int width = MyApp.CalcSizeByDPI(16); // 16 is icon size that we had designed

				dpiLargeImageList.ImageSize = new Size(width, width);
			}
			dpiLargeImageList.Images.Add("department", Properties.Resources.group);
			dpiLargeImageList.Images.Add("agent", Properties.Resources.defaultavatar);
			dpiLargeImageList.Images.Add("customer", Properties.Resources.customer);
			treeView1.ImageList = dpiLargeImageList;

			// Scales the icons of all five context menus to the same DPI-adjusted width as the
			// tree images.
			if (MyApp.RealDPI > 100)
			{
				int width = MyApp.CalcSizeByDPI(16);
				treeMenu.ImageScalingSize = new Size(width, width);
				departmentMenu.ImageScalingSize = new Size(width, width);
				agentMenu.ImageScalingSize = new Size(width, width);
				customerMenu.ImageScalingSize = new Size(width, width);
				myinfoMenu.ImageScalingSize = new Size(width, width);
			}
		}

		private void MyAgentTree_Load(object sender, EventArgs e)
		{
			// Uses the department XML the client already holds, since the LSDEPARTMENTTREE event
			// may have fired before this control existed.
			if (!string.IsNullOrEmpty(MyApp.AppClient.LastDepartmentXml))
			{
				LoadDepartments(MyApp.AppClient.LastDepartmentXml);
			}

			MyApp.AppClient.AllEvent += AppClient_AllEvent;
			// Unsubscribing on dispose stops the long-lived client from holding this control and
			// calling into it after it is gone.
			this.Disposed += (a, b) =>
			{
				MyApp.AppClient.AllEvent -= AppClient_AllEvent;
			};

			// Hides admin-only items right away; it returns early until MyInfo is known and runs
			// again on each MYINFO event.
			UpdateMenuItems();

		}

		/// <summary>
		/// Every condition is tested separately, not as else-if; RAWSTCMSG events carry a string
		/// array in info1 whose first element holds the payload or return code.
		/// </summary>
		void AppClient_AllEvent(string name, string type, object info1, object info2, object info3)
		{
			if (name == "RAWSTCMSG" && type == "LSDEPARTMENTTREE")
			{
				string xml = ((string[]) info1)[0];
				LoadDepartments(xml);
			}
			// The server's answer to an AddAgent request naming an unknown user arrives here, so
			// the error is reported asynchronously after addAgentToolStripMenuItem_Click has
			// returned.
			if (name == "RAWSTCMSG" && type == "COMMAND_RETURN" && ((string[]) info1)[0] == "MESSAGE_ADDAGENT_NOUSER")
			{
				MyApp.Alert(AddAgentNotFoundMessage, "Error");
			}
			if (name == "RAWSTCMSG" && type == "USER_MESSAGE")
			{
				// A whisper from another agent opens the whisper window with that agent.
				Forms.AgentInstantForm.ShowWhisper((string[]) info1);
			}
			// A change to the current user can alter both node text and admin rights, so both the
			// nodes and the menu visibility are refreshed.
			if (name == "MYINFO")
			{
				UpdateAgentNodes();
				UpdateMenuItems();
			}
			if (name == "USER")
			{
				UpdateAgentNodes();
			}
			// A status other than SERVICE is also treated as removal inside UpdateCustomerNodes,
			// so only the REMOVED type and that status take a node away.
			if (name == "CUSTOMER")
			{
				ChatCustomer customer = info1 as ChatCustomer;
				if (customer != null)
					UpdateCustomerNodes(customer, type == "REMOVED");
			}
		}

		/// <summary>
		/// Full rebuild: the old top-level nodes are kept aside before clearing so FillNodes can
		/// carry each department's expanded state over to the new node.
		/// </summary>
		private void LoadDepartments(string xml)
		{
			List<TreeNode> oldnodes = new List<TreeNode>();
			foreach (TreeNode node in treeView1.Nodes) oldnodes.Add(node);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);

			// BeginUpdate suspends repainting while every node is recreated; EndUpdate at the end
			// redraws once.
			treeView1.BeginUpdate();
			treeView1.Nodes.Clear();

			FillNodes(doc.DocumentElement, treeView1.Nodes, oldnodes);

			// New agent nodes only carry their XML name until this pass applies live status,
			// colours and the current user's menu.
			UpdateAgentNodes();

			// Clearing the tree also dropped all customer nodes, so every known customer is placed
			// again under its agent.
			foreach (ChatCustomer customer in MyApp.AppClient.Customers)
				UpdateCustomerNodes(customer, false);

			treeView1.EndUpdate();
		}

		/// <summary>
		/// Recursive: departments may contain departments, and each level is matched against the
		/// children of the old node found one level up, or against null when that department is
		/// new.
		/// </summary>
		private void FillNodes(XmlElement parent, TreeNodeCollection nodecoll, IList oldnodes)
		{
			foreach (XmlElement depEl in parent.SelectNodes("department"))
			{
				TreeNode depNode = new TreeNode();
				depNode.Tag = depEl;
				depNode.Text = depEl.GetAttribute("name");
				depNode.SelectedImageKey = depNode.ImageKey = "department";
				depNode.ContextMenuStrip = departmentMenu;
				nodecoll.Add(depNode);

				TreeNode oldnode = null;
				if (oldnodes != null)
				{
					// For each old node the name is compared first, then departmentid, and the
					// first old node matching either wins; a renamed department keeps its expanded
					// state through the id match.
					foreach (TreeNode innernode in oldnodes)
					{
						XmlElement innerEl = innernode.Tag as XmlElement;
						if (innerEl != null)
						{
							if (depEl.GetAttribute("name") == innerEl.GetAttribute("name"))
							{
								oldnode = innernode;
								break;
							}
							if (depEl.GetAttribute("departmentid") == innerEl.GetAttribute("departmentid"))
							{
								oldnode = innernode;
								break;
							}
						}
					}
				}

				// Sub-departments are added before the agents, so in each department the nested
				// departments come first.
				FillNodes(depEl, depNode.Nodes, (oldnode == null) ? null : oldnode.Nodes);
				foreach (XmlElement agentEl in depEl.SelectNodes("agent"))
				{
					TreeNode agentNode = new TreeNode();
					agentNode.Tag = agentEl;
					agentNode.Text = agentEl.GetAttribute("name");
					agentNode.SelectedImageKey = agentNode.ImageKey = "agent";
					agentNode.ContextMenuStrip = agentMenu;
					depNode.Nodes.Add(agentNode);
				}
				// A department with no old counterpart, for example on the first load, starts
				// expanded; a matched one stays collapsed if it was collapsed.
				if (oldnode == null || oldnode.IsExpanded) depNode.Expand();

				// Runs after the agents are added, since the label depends on them.
				UpdateDepOnlineOffline(depNode);
			}
		}

		private void UpdateAgentNodes()
		{
			foreach (TreeNode depNode in treeView1.Nodes)
			{
				UpdateAgentNode(depNode);
			}
		}

		/// <summary>
		/// Appends "(Offline)" to a department label unless at least one direct child agent has a
		/// user whose status is ONLINE; agents in nested departments are not counted, and each of
		/// those departments gets its own label.
		/// </summary>
		private void UpdateDepOnlineOffline(TreeNode node)
		{
			if (node == null) return;
			XmlElement depEl = node.Tag as XmlElement;
			if (depEl == null || depEl.LocalName != "department") return;

			bool isAnyOnline = false;
			foreach (TreeNode subnode in node.Nodes)
			{
				XmlElement agentEl = subnode.Tag as XmlElement;
				if (agentEl != null && agentEl.LocalName == "agent")
				{
					string userId = agentEl.GetAttribute("userid");
					ChatUser user = MyApp.AppClient.FindUser(userId);

					if (user != null && user.OnlineStatus == "ONLINE")
					{
						isAnyOnline = true;
					}
				}
			}

			string text = depEl.GetAttribute("name");
			if (!isAnyOnline) text += "(Offline)";
			// Writing Text only when it differs avoids repainting nodes whose label is unchanged.
			if (node.Text != text) node.Text = text;
		}

		/// <summary>
		/// Recursive over the whole subtree from the given node; for agent nodes it also refreshes
		/// the parent department's label, since an agent's status change can flip it.
		/// </summary>
		private void UpdateAgentNode(TreeNode node)
		{
			XmlElement agentEl = node.Tag as XmlElement;
			if (agentEl != null && agentEl.LocalName == "agent")
			{
				string userId = agentEl.GetAttribute("userid");
				ChatUser user = MyApp.AppClient.FindUser(userId);
				UpdateDepOnlineOffline(node.Parent);
				// An agent with no live user entry is shown grey with its XML name, not a display
				// name, and keeps agentMenu.
				if (user == null)
				{
					node.ForeColor = Color.Gray;
					node.Text = agentEl.GetAttribute("name") + " (offline)";
				}
				else if (MyApp.AppClient.IsMyInfo(user))
				{
					// The current user's node swaps agentMenu for myinfoMenu and is drawn red and
					// bold; its text comes from MyInfo rather than the looked-up user.
					node.ContextMenuStrip = myinfoMenu;
					node.ForeColor = Color.Red;
					node.NodeFont = new Font(treeView1.Font, FontStyle.Bold);
					// AppearOffline is checked before OnlineStatus, so it wins whatever status the
					// user also has.
					if (MyApp.AppClient.MyInfo.AppearOffline)
					{
						node.Text = MyApp.AppClient.MyInfo.DisplayName + " (" + TextAppearOffline + ")";
					}
					else if (MyApp.AppClient.MyInfo.OnlineStatus == "ONLINE")
					{
						node.Text = MyApp.AppClient.MyInfo.DisplayName;
					}
					else if (MyApp.AppClient.MyInfo.OnlineStatus == "AWAY")
					{
						node.Text = MyApp.AppClient.MyInfo.DisplayName + " (" + TextAway + ")";
					}
					else if (MyApp.AppClient.MyInfo.OnlineStatus == "BUSY")
					{
						node.Text = MyApp.AppClient.MyInfo.DisplayName + " (" + TextBusy + ")";
					}
					else
					{
						node.Text = MyApp.AppClient.MyInfo.DisplayName + " (" + MyApp.AppClient.MyInfo.OnlineStatus + ")";
					}
				}
				else if (user.AppearOffline)
				{
					node.ForeColor = Color.Black;
					node.Text = user.DisplayName + " (appear offline)";
				}
				else if (user.OnlineStatus == "ONLINE")
				{
					node.ForeColor = Color.Blue;
					node.Text = user.DisplayName;
				}
				else if (user.OnlineStatus == "AWAY")
				{
					node.ForeColor = Color.Black;
					node.Text = user.DisplayName + " (away)";
				}
				else if (user.OnlineStatus == "BUSY")
				{
					node.ForeColor = Color.Black;
					node.Text = user.DisplayName + " (busy)";
				}
				else
				{
					node.ForeColor = Color.Black;
					// Any other status is lower-cased, for example OFFLINE gives "Name (offline)";
					// a null status yields "Name ()".
					node.Text = user.DisplayName + " (" + (user.OnlineStatus ?? "").ToLower() + ")";
				}
			}

			foreach (TreeNode subnode in node.Nodes)
			{
				UpdateAgentNode(subnode);
			}
		}

		private void UpdateCustomerNodes(ChatCustomer customer, bool remove)
		{
			// Only customers in SERVICE are shown, so any other status removes the customer's
			// nodes even when the caller asked to add.
			if (customer.Status != "SERVICE")
				remove = true;

			foreach (TreeNode depNode in treeView1.Nodes)
			{
				UpdateCustomerNode(customer, remove, depNode);
			}
		}

		/// <summary>
		/// Walks the tree until it reaches agent nodes; an agent listed in several departments gets
		/// the customer under each of its nodes.
		/// </summary>
		private void UpdateCustomerNode(ChatCustomer customer, bool remove, TreeNode node)
		{
			XmlElement agentEl = node.Tag as XmlElement;
			if (agentEl != null && agentEl.LocalName == "agent")
			{
				string userId = agentEl.GetAttribute("userid");
				// Case-insensitive match of the customer's assigned agent against this node's
				// userid decides whether the customer belongs here.
				bool needAdd = string.Equals(customer.AgentUserId, userId, StringComparison.InvariantCultureIgnoreCase);

				TreeNode oldnode = null;
				// Iterates over a copy because Remove changes node.Nodes during the loop.
				foreach (TreeNode subnode in new ArrayList(node.Nodes))
				{
					ChatCustomer subcustomer = subnode.Tag as ChatCustomer;
					if (subcustomer != null && string.Equals(subcustomer.UserId, customer.UserId, StringComparison.InvariantCultureIgnoreCase))
					{
						// A matching node also goes when the customer now belongs to another
						// agent, so a transfer moves the node from the old agent to the new one.
						if (remove || !needAdd)
						{
							subnode.Remove();
						}
						else
						{
							oldnode = subnode;
						}
					}
				}

				if (!remove)
				{
					if (needAdd && oldnode == null)
					{
						oldnode = new TreeNode();
						oldnode.SelectedImageKey = oldnode.ImageKey = "customer";
						oldnode.ContextMenuStrip = customerMenu;
						node.Nodes.Add(oldnode);
						// Expands the agent when this is its first customer; later additions leave
						// the chosen expansion alone.
						if (node.Nodes.Count == 1) node.Expand();
					}
					if (oldnode != null)
					{
						// Tag and Text are refreshed on existing nodes too, so menus read the
						// latest ChatCustomer object and name.
						oldnode.Tag = customer;
						oldnode.Text = customer.DisplayName;
					}
				}
			}
			else
			{
				foreach (TreeNode subnode in node.Nodes)
				{
					UpdateCustomerNode(customer, remove, subnode);
				}
			}
		}

		/// <summary>
		/// A customer node opens its details; an agent node other than the current user opens a
		/// whisper, and the user's own node does nothing.
		/// </summary>
		private void treeView1_DoubleClick(object sender, EventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;

			if (node.Tag is ChatCustomer)
			{
				detailsToolStripMenuItem_Click(sender, e);
				return;
			}

			XmlElement agentEl = node.Tag as XmlElement;
			if (agentEl != null && agentEl.LocalName == "agent")
			{
				if (!string.Equals(MyApp.AppClient.MyInfo.UserId, agentEl.GetAttribute("userid"), StringComparison.InvariantCultureIgnoreCase))
				{
					whisperToolStripMenuItem_Click(sender, e);
				}
			}
		}

		/// <summary>
		/// Only visibility changes here; non-admins never see department management, agent
		/// management, chat limits, forced offline or monitoring.
		/// </summary>
		private void UpdateMenuItems()
		{
			if (MyApp.AppClient.MyInfo == null) return;

			bool isAdmin = MyApp.AppClient.MyInfo.IsAdmin;
			newDepartmentToolStripMenuItem.Visible = isAdmin;
			renameToolStripMenuItem.Visible = isAdmin;
			addAgentToolStripMenuItem.Visible = isAdmin;
			removeAgentToolStripMenuItem.Visible = isAdmin;
			setCustomerLimitToolStripMenuItem.Visible = isAdmin;
			changeToOfflineToolStripMenuItem.Visible = isAdmin;
			monitorToolStripMenuItem.Visible = isAdmin;
			deleteDepartmentToolStripMenuItem.Visible = isAdmin;
		}

		/// <summary>
		/// Whisper and forced offline need a live user, so both are disabled for agents that
		/// FindUser cannot resolve.
		/// </summary>
		private void agentMenu_Opening(object sender, CancelEventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			XmlElement agentEl = node.Tag as XmlElement;
			if (agentEl == null || agentEl.LocalName != "agent") return;

			if (MyApp.AppClient.FindUser(agentEl.GetAttribute("userid")) == null)
			{
				whisperToolStripMenuItem.Enabled = false;
				changeToOfflineToolStripMenuItem.Enabled = false;
			}
			else
			{
				whisperToolStripMenuItem.Enabled = true;
				changeToOfflineToolStripMenuItem.Enabled = true;
			}
		}

		/// <summary>
		/// Rebuilds the invite and transfer submenus on every opening from the current user list,
		/// leaving out the customer's own agent.
		/// </summary>
		private void customerMenu_Opening(object sender, CancelEventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			ChatCustomer customer = node.Tag as ChatCustomer;
			if (customer == null) return;

			bool sameAgent = string.Equals(customer.AgentUserId, MyApp.AppClient.MyInfo.UserId, StringComparison.InvariantCultureIgnoreCase);
			List<ChatUser> availableAgents = new List<ChatUser>();
			foreach (ChatUser user in MyApp.AppClient.Users)
			{
				if (!string.Equals(customer.AgentUserId, user.UserId, StringComparison.InvariantCultureIgnoreCase))
				{
					availableAgents.Add(user);
				}
			}

			inviteToolStripMenuItem.DropDownItems.Clear();
			transferToolStripMenuItem.DropDownItems.Clear();
			// Enabled only when the current user is the chat's agent or an admin and there is at
			// least one other agent to choose.
			if ((sameAgent || MyApp.AppClient.MyInfo.IsAdmin) && availableAgents.Count > 0)
			{
				inviteToolStripMenuItem.Enabled = true;
				transferToolStripMenuItem.Enabled = true;

				// Puts the current user first, then sorts the rest by display name.
				availableAgents.Sort(
					(ChatUser u1, ChatUser u2) =>
					{
						if (u1.UserId == u2.UserId) return 0;
						if (u1.UserId == MyApp.AppClient.MyInfo.UserId) return -1;
						if (u2.UserId == MyApp.AppClient.MyInfo.UserId) return 1;
						return string.Compare(u1.DisplayName, u2.DisplayName);
					}
					);

				foreach (ChatUser user in availableAgents)
				{
					string name = user.DisplayName;
					if (user.OnlineStatus != "ONLINE")
					{
						name = name + "(" + user.OnlineStatus.ToLower() + ")";
					}

					// Each agent gets two items, one per submenu, both tagged with the same
					// ChatUser; InviteTransferAgent_Click tells them apart by OwnerItem.
					ToolStripMenuItem invite1 = new ToolStripMenuItem(name, Properties.Resources.agent, InviteTransferAgent_Click);
					invite1.Tag = user;
					inviteToolStripMenuItem.DropDownItems.Add(invite1);

					ToolStripMenuItem invite2 = new ToolStripMenuItem(name, invite1.Image, InviteTransferAgent_Click);
					invite2.Tag = user;
					transferToolStripMenuItem.DropDownItems.Add(invite2);
				}
			}
			else
			{
				inviteToolStripMenuItem.Enabled = false;
				transferToolStripMenuItem.Enabled = false;
			}
		}

		/// <summary>
		/// These status handlers only send the request; the node text changes when a MYINFO event
		/// arrives and UpdateAgentNodes runs.
		/// </summary>
		private void readyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			MyApp.AppClient.SetOnlineStatus("ONLINE");
		}

		private void awayToolStripMenuItem_Click(object sender, EventArgs e)
		{
			MyApp.AppClient.SetOnlineStatus("AWAY");
		}

		private void busyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			MyApp.AppClient.SetOnlineStatus("BUSY");
		}

		private void appearOfflineToolStripMenuItem_Click(object sender, EventArgs e)
		{
			MyApp.AppClient.SetOnlineStatus("APPEAROFFLINE");
		}

		private void removeMeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			XmlElement agentEl = node.Tag as XmlElement;
			if (agentEl == null || agentEl.LocalName != "agent") return;

			if (!MyApp.Confirm(this, String.Format(DeleteAgentMessage, agentEl.GetAttribute("name")), DeleteAgentTitle))
				return;

			// The department is taken from the agent's parent in the XML held in the Tag, and the
			// request names it by its name attribute.
			XmlElement depEl = (XmlElement)agentEl.ParentNode;

			MyApp.AppClient.RemoveAgent(depEl.GetAttribute("name"), agentEl.GetAttribute("userid"));
		}

		/// <summary>
		/// Remove Me is enabled only for admins whose own agent node appears in more than one
		/// department, so at least one membership remains; only direct children of top-level
		/// department nodes are counted.
		/// </summary>
		private void myinfoMenu_Opening(object sender, CancelEventArgs e)
		{
			if (MyApp.AppClient.MyInfo.IsAdmin)
			{
				int cnt = 0;
				foreach (TreeNode depNode in treeView1.Nodes)
					foreach (TreeNode node in depNode.Nodes)
					{
						XmlElement agentEl = node.Tag as XmlElement;
						if (agentEl != null && agentEl.LocalName == "agent" && string.Equals(agentEl.GetAttribute("userid"), MyApp.AppClient.MyInfo.UserId, StringComparison.OrdinalIgnoreCase)) cnt++;
					}

				removeMeToolStripMenuItem.Enabled = cnt > 1;
			}
			else
			{
				removeMeToolStripMenuItem.Enabled = false;
			}
		}

		private void newDepartmentToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// A cancelled prompt, an empty answer or one of only spaces creates nothing; otherwise
			// the trimmed name is sent.
			string newname = MyApp.Prompt(this, DepartmentNameMessage, CreateDepartmentTitle);
			if (string.IsNullOrEmpty(newname)) return;

			newname = newname.Trim();
			if (newname.Length == 0) return;

			MyApp.AppClient.NewDepartment(newname);
		}

		private void renameToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			XmlElement depEl = node.Tag as XmlElement;
			if (depEl == null || depEl.LocalName != "department") return;

			// The prompt starts with the current name, and the server is given the old name to
			// find the department, since requests identify departments by name.
			string newname = MyApp.Prompt(this, DepartmentNameMessage, RenameDepartmentTitle, depEl.GetAttribute("name"));
			if (string.IsNullOrEmpty(newname)) return;

			newname = newname.Trim();
			if (newname.Length == 0) return;

			MyApp.AppClient.RenameDepartment(depEl.GetAttribute("name"), newname);
		}

		private void deleteDepartmentToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			XmlElement depEl = node.Tag as XmlElement;
			if (depEl == null || depEl.LocalName != "department") return;

			if (!MyApp.Confirm(this, String.Format(DeleteDepartmentMessage, depEl.GetAttribute("name")), DeleteDepartmentTitle))
				return;

			MyApp.AppClient.DeleteDepartment(depEl.GetAttribute("name"));
		}

		private void setCustomerLimitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			XmlElement agentEl = node.Tag as XmlElement;
			if (agentEl == null || agentEl.LocalName != "agent") return;

			// The modal form is disposed by the using block once it closes.
			using (SetAgentForm form = new SetAgentForm())
			{
				form.SetAgent(agentEl.GetAttribute("userid"), agentEl.GetAttribute("name"));
				form.ShowDialog(this);
			}
		}

		private void addAgentToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			XmlElement depEl = node.Tag as XmlElement;
			if (depEl == null || depEl.LocalName != "department") return;

			string newname = MyApp.Prompt(this, AgentNameMessage, CreateAgentTitle);
			if (string.IsNullOrEmpty(newname)) return;

			newname = newname.Trim();
			if (newname.Length == 0) return;

			// Sends the typed name as entered after trimming; an unknown user is reported later
			// through the MESSAGE_ADDAGENT_NOUSER return in AppClient_AllEvent.
			MyApp.AppClient.AddAgent(depEl.GetAttribute("name"), newname);
		}

		private void removeAgentToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			XmlElement agentEl = node.Tag as XmlElement;
			if (agentEl == null || agentEl.LocalName != "agent") return;

			if (!MyApp.Confirm(this, String.Format(DeleteAgentMessage, agentEl.GetAttribute("name")), DeleteAgentTitle))
				return;

			XmlElement depEl = (XmlElement)agentEl.ParentNode;

			MyApp.AppClient.RemoveAgent(depEl.GetAttribute("name"), agentEl.GetAttribute("userid"));
		}

		private void changeToOfflineToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			XmlElement agentEl = node.Tag as XmlElement;
			if (agentEl == null || agentEl.LocalName != "agent") return;

			// Requests that the server set this agent offline by userid; the menu item is disabled
			// when the agent has no live user entry.
			MyApp.AppClient.ChangeToOffline(agentEl.GetAttribute("userid"));
		}

		private void monitorToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			ChatCustomer customer = node.Tag as ChatCustomer;
			if (customer == null) return;

			// Monitor and Join differ only in the flag passed to ChatWith, true here and false for
			// Join; nothing happens when no chat tab group exists.
			if (MyApp.ChatTabGroup != null)
			{
				MyApp.ChatTabGroup.ChatWith(customer, true);
			}
		}

		private void detailsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			ChatCustomer customer = node.Tag as ChatCustomer;
			if (customer == null) return;

			using (CustomerDetailsForm form = new CustomerDetailsForm(customer))
			{
				// Shown modally and centred on screen; the using block disposes the form
				// afterwards.
				form.StartPosition = FormStartPosition.CenterScreen;
				form.ShowDialog(this);
			}
		}

		private void joinToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			ChatCustomer customer = node.Tag as ChatCustomer;
			if (customer == null) return;

			if (MyApp.ChatTabGroup != null)
			{
				MyApp.ChatTabGroup.ChatWith(customer, false);
			}
		}

		private void whisperToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			XmlElement agentEl = node.Tag as XmlElement;
			if (agentEl == null || agentEl.LocalName != "agent") return;

			ChatUser agent = MyApp.AppClient.FindUser(agentEl.GetAttribute("userid"));
			// The current user is excluded, so there is no whisper window with oneself, even
			// though the double-click path already filters it.
			if (agent != null && !MyApp.AppClient.IsMyInfo(agent))
			{
				Forms.AgentInstantForm.ActiveAgentInstantForm(agent);
			}
		}

		/// <summary>
		/// The parent items only open their submenus; the work happens in
		/// InviteTransferAgent_Click.
		/// </summary>
		private void inviteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// do nothing
		}

		private void transferToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// do nothing
		}

		private void InviteTransferAgent_Click(object sender, EventArgs e)
		{
			TreeNode node = treeView1.SelectedNode;
			if (node == null) return;
			ChatCustomer customer = node.Tag as ChatCustomer;
			if (customer == null) return;
			// The sender is always one of the items built in customerMenu_Opening, whose Tag holds
			// the target ChatUser.
			ToolStripMenuItem menu = (ToolStripMenuItem)sender;
			ChatUser agent = (ChatUser)menu.Tag;

			// Asks for confirmation only when the target is not ONLINE and is someone other than
			// the current user; declining cancels the request.
			if (agent.OnlineStatus != "ONLINE" && !MyApp.AppClient.IsMyInfo(agent) && !MyApp.Confirm(this, String.Format(AgentNotReadyMessage, agent.DisplayName), AgentNotReadyTitle))
				return;

			// OwnerItem shows which submenu the click came from, and that picks an invite or a
			// transfer of the customer's session.
			if (menu.OwnerItem == inviteToolStripMenuItem)
			{
				MyApp.AppClient.InviteToSession(customer.UserId, agent.UserId);
			}
			if (menu.OwnerItem == transferToolStripMenuItem)
			{
				MyApp.AppClient.TransferToSession(customer.UserId, agent.UserId);
			}
		}

	}
}

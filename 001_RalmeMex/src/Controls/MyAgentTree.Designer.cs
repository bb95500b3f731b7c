namespace RalmeMex.Controls
{
	partial class MyAgentTree
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Node3");
			System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Node4");
			System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Node0", new System.Windows.Forms.TreeNode[] {
			treeNode1,
			treeNode2});
			System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Node5");
			System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Node6");
			System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Node1", new System.Windows.Forms.TreeNode[] {
			treeNode4,
			treeNode5});
			System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Node2");
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.treeMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.departmentMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.agentMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.setCustomerLimitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.customerMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.myinfoMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.newDepartmentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addAgentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteDepartmentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.whisperToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.removeAgentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.changeToOfflineToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.detailsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.joinToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.monitorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.inviteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.transferToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.readyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.awayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.busyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.appearOfflineToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.removeMeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.treeMenu.SuspendLayout();
			this.departmentMenu.SuspendLayout();
			this.agentMenu.SuspendLayout();
			this.customerMenu.SuspendLayout();
			this.myinfoMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeView1
			// 
			this.treeView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.treeView1.ContextMenuStrip = this.treeMenu;
			this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView1.Location = new System.Drawing.Point(0, 0);
			this.treeView1.Name = "treeView1";
			treeNode1.Name = "Node3";
			treeNode1.Text = "Node3";
			treeNode2.Name = "Node4";
			treeNode2.Text = "Node4";
			treeNode3.Name = "Node0";
			treeNode3.Text = "Node0";
			treeNode4.Name = "Node5";
			treeNode4.Text = "Node5";
			treeNode5.Name = "Node6";
			treeNode5.Text = "Node6";
			treeNode6.Name = "Node1";
			treeNode6.Text = "Node1";
			treeNode7.Name = "Node2";
			treeNode7.Text = "Node2";
			this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
			treeNode3,
			treeNode6,
			treeNode7});
			this.treeView1.ShowNodeToolTips = true;
			this.treeView1.Size = new System.Drawing.Size(307, 335);
			this.treeView1.TabIndex = 0;
			this.treeView1.DoubleClick += new System.EventHandler(this.treeView1_DoubleClick);
			// 
			// treeMenu
			// 
			this.treeMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.newDepartmentToolStripMenuItem});
			this.treeMenu.Name = "treeMenu";
			this.treeMenu.Size = new System.Drawing.Size(198, 26);
			// 
			// departmentMenu
			// 
			this.departmentMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.addAgentToolStripMenuItem,
			this.renameToolStripMenuItem,
			this.deleteDepartmentToolStripMenuItem});
			this.departmentMenu.Name = "departmentMenu";
			this.departmentMenu.Size = new System.Drawing.Size(256, 70);
			// 
			// agentMenu
			// 
			this.agentMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.whisperToolStripMenuItem,
			this.removeAgentToolStripMenuItem,
			this.changeToOfflineToolStripMenuItem,
			this.setCustomerLimitToolStripMenuItem});
			this.agentMenu.Name = "agentMenu";
			this.agentMenu.Size = new System.Drawing.Size(188, 92);
			this.agentMenu.Opening += new System.ComponentModel.CancelEventHandler(this.agentMenu_Opening);
			// 
			// setCustomerLimitToolStripMenuItem
			// 
			this.setCustomerLimitToolStripMenuItem.Name = "setCustomerLimitToolStripMenuItem";
			this.setCustomerLimitToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
			this.setCustomerLimitToolStripMenuItem.Text = "Set Max # of Chats";
			this.setCustomerLimitToolStripMenuItem.Click += new System.EventHandler(this.setCustomerLimitToolStripMenuItem_Click);
			// 
			// customerMenu
			// 
			this.customerMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.detailsToolStripMenuItem,
			this.joinToolStripMenuItem,
			this.monitorToolStripMenuItem,
			this.inviteToolStripMenuItem,
			this.transferToolStripMenuItem});
			this.customerMenu.Name = "customerMenu";
			this.customerMenu.Size = new System.Drawing.Size(125, 114);
			this.customerMenu.Opening += new System.ComponentModel.CancelEventHandler(this.customerMenu_Opening);
			// 
			// myinfoMenu
			// 
			this.myinfoMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.readyToolStripMenuItem,
			this.awayToolStripMenuItem,
			this.busyToolStripMenuItem,
			this.appearOfflineToolStripMenuItem,
			this.removeMeToolStripMenuItem});
			this.myinfoMenu.Name = "myinfoMenu";
			this.myinfoMenu.Size = new System.Drawing.Size(162, 114);
			this.myinfoMenu.Opening += new System.ComponentModel.CancelEventHandler(this.myinfoMenu_Opening);
			// 
			// newDepartmentToolStripMenuItem
			// 
			this.newDepartmentToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.group;
			this.newDepartmentToolStripMenuItem.Name = "newDepartmentToolStripMenuItem";
			this.newDepartmentToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
			this.newDepartmentToolStripMenuItem.Text = "Create a department";
			this.newDepartmentToolStripMenuItem.Click += new System.EventHandler(this.newDepartmentToolStripMenuItem_Click);
			// 
			// addAgentToolStripMenuItem
			// 
			this.addAgentToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.group_add;
			this.addAgentToolStripMenuItem.Name = "addAgentToolStripMenuItem";
			this.addAgentToolStripMenuItem.Size = new System.Drawing.Size(255, 22);
			this.addAgentToolStripMenuItem.Text = "Add agents to this department";
			this.addAgentToolStripMenuItem.Click += new System.EventHandler(this.addAgentToolStripMenuItem_Click);
			// 
			// renameToolStripMenuItem
			// 
			this.renameToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.group_edit;
			this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
			this.renameToolStripMenuItem.Size = new System.Drawing.Size(255, 22);
			this.renameToolStripMenuItem.Text = "Rename this department";
			this.renameToolStripMenuItem.Click += new System.EventHandler(this.renameToolStripMenuItem_Click);
			// 
			// deleteDepartmentToolStripMenuItem
			// 
			this.deleteDepartmentToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.group_delete;
			this.deleteDepartmentToolStripMenuItem.Name = "deleteDepartmentToolStripMenuItem";
			this.deleteDepartmentToolStripMenuItem.Size = new System.Drawing.Size(255, 22);
			this.deleteDepartmentToolStripMenuItem.Text = "Delete this department";
			this.deleteDepartmentToolStripMenuItem.Click += new System.EventHandler(this.deleteDepartmentToolStripMenuItem_Click);
			// 
			// whisperToolStripMenuItem
			// 
			this.whisperToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.agent_chat;
			this.whisperToolStripMenuItem.Name = "whisperToolStripMenuItem";
			this.whisperToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
			this.whisperToolStripMenuItem.Text = "Whisper";
			this.whisperToolStripMenuItem.Click += new System.EventHandler(this.whisperToolStripMenuItem_Click);
			// 
			// removeAgentToolStripMenuItem
			// 
			this.removeAgentToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.agent_delete;
			this.removeAgentToolStripMenuItem.Name = "removeAgentToolStripMenuItem";
			this.removeAgentToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
			this.removeAgentToolStripMenuItem.Text = "Remove Agent";
			this.removeAgentToolStripMenuItem.Click += new System.EventHandler(this.removeAgentToolStripMenuItem_Click);
			// 
			// changeToOfflineToolStripMenuItem
			// 
			this.changeToOfflineToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.im_blocked_busy;
			this.changeToOfflineToolStripMenuItem.Name = "changeToOfflineToolStripMenuItem";
			this.changeToOfflineToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
			this.changeToOfflineToolStripMenuItem.Text = "Change To Offline";
			this.changeToOfflineToolStripMenuItem.Click += new System.EventHandler(this.changeToOfflineToolStripMenuItem_Click);
			// 
			// detailsToolStripMenuItem
			// 
			this.detailsToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.option;
			this.detailsToolStripMenuItem.Name = "detailsToolStripMenuItem";
			this.detailsToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
			this.detailsToolStripMenuItem.Text = "Details";
			this.detailsToolStripMenuItem.Click += new System.EventHandler(this.detailsToolStripMenuItem_Click);
			// 
			// joinToolStripMenuItem
			// 
			this.joinToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.icon_members;
			this.joinToolStripMenuItem.Name = "joinToolStripMenuItem";
			this.joinToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
			this.joinToolStripMenuItem.Text = "Join";
			this.joinToolStripMenuItem.Click += new System.EventHandler(this.joinToolStripMenuItem_Click);
			// 
			// monitorToolStripMenuItem
			// 
			this.monitorToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.monitor_window;
			this.monitorToolStripMenuItem.Name = "monitorToolStripMenuItem";
			this.monitorToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
			this.monitorToolStripMenuItem.Text = "Monitor";
			this.monitorToolStripMenuItem.Click += new System.EventHandler(this.monitorToolStripMenuItem_Click);
			// 
			// inviteToolStripMenuItem
			// 
			this.inviteToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.invite;
			this.inviteToolStripMenuItem.Name = "inviteToolStripMenuItem";
			this.inviteToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
			this.inviteToolStripMenuItem.Text = "Invite";
			this.inviteToolStripMenuItem.Click += new System.EventHandler(this.inviteToolStripMenuItem_Click);
			// 
			// transferToolStripMenuItem
			// 
			this.transferToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.transfer;
			this.transferToolStripMenuItem.Name = "transferToolStripMenuItem";
			this.transferToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
			this.transferToolStripMenuItem.Text = "Transfer";
			this.transferToolStripMenuItem.Click += new System.EventHandler(this.transferToolStripMenuItem_Click);
			// 
			// readyToolStripMenuItem
			// 
			this.readyToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.im_online;
			this.readyToolStripMenuItem.Name = "readyToolStripMenuItem";
			this.readyToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
			this.readyToolStripMenuItem.Text = "Ready";
			this.readyToolStripMenuItem.Click += new System.EventHandler(this.readyToolStripMenuItem_Click);
			// 
			// awayToolStripMenuItem
			// 
			this.awayToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.im_away;
			this.awayToolStripMenuItem.Name = "awayToolStripMenuItem";
			this.awayToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
			this.awayToolStripMenuItem.Text = "Away";
			this.awayToolStripMenuItem.Click += new System.EventHandler(this.awayToolStripMenuItem_Click);
			// 
			// busyToolStripMenuItem
			// 
			this.busyToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.im_blocked;
			this.busyToolStripMenuItem.Name = "busyToolStripMenuItem";
			this.busyToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
			this.busyToolStripMenuItem.Text = "Busy";
			this.busyToolStripMenuItem.Click += new System.EventHandler(this.busyToolStripMenuItem_Click);
			// 
			// appearOfflineToolStripMenuItem
			// 
			this.appearOfflineToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.im_offline;
			this.appearOfflineToolStripMenuItem.Name = "appearOfflineToolStripMenuItem";
			this.appearOfflineToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
			this.appearOfflineToolStripMenuItem.Text = "Appear Offline";
			this.appearOfflineToolStripMenuItem.Click += new System.EventHandler(this.appearOfflineToolStripMenuItem_Click);
			// 
			// removeMeToolStripMenuItem
			// 
			this.removeMeToolStripMenuItem.Image = global::RalmeMex.Properties.Resources.delete;
			this.removeMeToolStripMenuItem.Name = "removeMeToolStripMenuItem";
			this.removeMeToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
			this.removeMeToolStripMenuItem.Text = "Remove Me";
			this.removeMeToolStripMenuItem.Click += new System.EventHandler(this.removeMeToolStripMenuItem_Click);
			// 
			// MyAgentTree
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.treeView1);
			this.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Name = "MyAgentTree";
			this.Size = new System.Drawing.Size(307, 335);
			this.Load += new System.EventHandler(this.MyAgentTree_Load);
			this.treeMenu.ResumeLayout(false);
			this.departmentMenu.ResumeLayout(false);
			this.agentMenu.ResumeLayout(false);
			this.customerMenu.ResumeLayout(false);
			this.myinfoMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.ContextMenuStrip treeMenu;
		private System.Windows.Forms.ContextMenuStrip departmentMenu;
		private System.Windows.Forms.ContextMenuStrip agentMenu;
		private System.Windows.Forms.ContextMenuStrip customerMenu;
		private System.Windows.Forms.ContextMenuStrip myinfoMenu;
		private System.Windows.Forms.ToolStripMenuItem readyToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem awayToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem busyToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem appearOfflineToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem detailsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newDepartmentToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem renameToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addAgentToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem removeAgentToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteDepartmentToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem inviteToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem transferToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem monitorToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem whisperToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem joinToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem removeMeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem changeToOfflineToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem setCustomerLimitToolStripMenuItem;
	}
}

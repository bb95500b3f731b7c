/*
 * Splits the window into four titled panes across three split containers: agents, request queue,
 * visitor list and conversations, with the left column at a fixed width. LoadControls builds the
 * panes 400 ms after Load, scales the left column for DPI, and places an arrow button that
 * collapses or expands the visitor list. AddInto reserves a padded top strip that panel_Paint
 * fills with the title, a divider and a border. ToggleCustomerList and the SplitterMoved handler
 * share the collapse threshold and the remembered _lastdist.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Runtime.CompilerServices;
using RalmeMex.Controls;
using RalmeMex.Properties;

namespace RalmeMex
{
	public class MainLayout : System.Windows.Forms.UserControl
	{
		#region ui
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private System.Windows.Forms.SplitContainer splitContainer3;

		public string DepartmentTitle  = "Departments/Agents";
		public string RequestTitle  = "Request Queue";
		public string CustomerTitle  = "Current Visitors";
		public string ConversationTitle  = "Conversations";

		#endregion
		
		/// <summary>
		/// Splitter distance restored when the visitor list is expanded again; it starts unscaled
		/// at 240.
		/// </summary>
		int _lastdist = 240;

		PictureBox pb = new PictureBox();
		MyCustomerList custlist = new MyCustomerList();
		MyChatTabGroup tabgroup = new MyChatTabGroup();

		public MainLayout()
		{
			InitializeComponent();

			MyApp.Init(this);
			this.DoubleBuffered = true;

		}

		private void MainLayout_Load(object sender, EventArgs e)
		{
			AsyncManager.SetTimeout(TimeSpan.FromMilliseconds(400), LoadControls);
		}

		private void LoadControls()
		{
			MyNotifyList list = new MyNotifyList();
			this.Controls.Add(list);
			// Reading Handle creates the list's window before it is hidden, so it has a handle
			// while invisible.
			IntPtr x = list.Handle;
			list.Visible = false;
		
			if (MyApp.RealDPI > 100)
			{

				// Above 100 DPI the left column is scaled, so the designer's 266 becomes
				// CalcSizeByDPI(266).
				this.splitContainer1.SplitterDistance = MyApp.CalcSizeByDPI(this.splitContainer1.SplitterDistance);
			}
	
			AddInto(splitContainer2.Panel1, new MyAgentTree(), DepartmentTitle, Resources.task_da);
			AddInto(splitContainer2.Panel2, new MyVisitorQueue(), RequestTitle, Resources.task_rq);
			AddInto(splitContainer3.Panel1, custlist, CustomerTitle, Resources.task_cl);
			AddInto(splitContainer3.Panel2, tabgroup, ConversationTitle, Resources.task_cs);
		
			custlist.Focus();

			//pb
			{
				pb.BackColor = Color.Transparent;
				pb.SizeMode = PictureBoxSizeMode.Zoom;
				pb.Dock = DockStyle.None;
				pb.Anchor = AnchorStyles.Top | AnchorStyles.Right;
				pb.Image = Resources.up;
				this.splitContainer3.Panel1.Controls.Add(pb);
				// Sits 20 scaled pixels from the right edge of the visitor pane; the top-right
				// anchor keeps it there when the pane resizes.
				pb.Left = this.splitContainer3.Panel1.ClientSize.Width - MyApp.CalcSizeByDPI(20);
				pb.Top = MyApp.CalcSizeByDPI(3);
				pb.Width = MyApp.CalcSizeByDPI(16);
				pb.Height = MyApp.CalcSizeByDPI(16);
				pb.Cursor = Cursors.Hand;
				ToolTip tt = new ToolTip();
				tt.SetToolTip(pb, "Collapse/Expand visitor list");
				pb.Paint += (object sender2, PaintEventArgs e2) =>
				{
					string s = tt.ToString();
				};
				pb.Click += (object a, EventArgs b) =>
				{
					ToggleCustomerList();
				};
			}
		}

		void ToggleCustomerList()
		{
			// Below 36 scaled pixels counts as collapsed, the same limit SplitterMoved uses to hide the list and
			// swap the arrow; keep the two in step.
			if (this.splitContainer3.SplitterDistance < MyApp.CalcSizeByDPI(36))
			{
				this.splitContainer3.SplitterDistance = _lastdist;
			}
			else
			{
				_lastdist = this.splitContainer3.SplitterDistance;
				// Collapsing sets the distance to the title-strip padding of 22 scaled pixels,
				// which is under the 36 limit, so SplitterMoved hides the list and shows the down
				// arrow.
				this.splitContainer3.SplitterDistance = this.splitContainer3.Panel1.Padding.Top;
			}
		}

		private void splitContainer3_SplitterMoved(object sender, SplitterEventArgs e)
		{
			if (this.splitContainer3.SplitterDistance < MyApp.CalcSizeByDPI(36))
			{
				custlist.Visible = false;
				pb.Image = Resources.down;
			}
			else
			{
				custlist.Visible = true;
				pb.Image = Resources.up;
			}

		}

		void AddInto(Control panel, Control child, string title, Icon boxicon)
		{
			panel.Text = title;
			child.BackColor = SystemColors.Control;

			// The top padding reserves the title strip, and the one-pixel sides leave room for the
			// border, because the Fill child is laid out inside the padding.
			int upper = MyApp.CalcSizeByDPI(22);
			int bottom = 1, left = 1, right = 1;
			panel.Padding = new Padding(left, upper, right, bottom);
			child.Dock = DockStyle.Fill;

			panel.Controls.Add(child);

			panel.Paint += new PaintEventHandler(panel_Paint);
			// The panel is already shown, so it is painted again for the title just added.
			panel.Invalidate();
		}

		/// <summary>
		/// One brush and one font are kept for the control's life and shared by every pane's paint.
		/// </summary>
		System.Drawing.Brush titlecolor = new SolidBrush(Color.FromArgb(85, 85, 85));
		System.Drawing.Font titlefont = new System.Drawing.Font(SystemFonts.MessageBoxFont, FontStyle.Bold);
		private void panel_Paint(object sender, PaintEventArgs e)
		{
			Control ctrl = (Control)sender;
			Rectangle rect = ctrl.ClientRectangle;

			// The title fill is 28 scaled pixels, taller than the 22 of padding, so the child
			// covers its lower part.
			Rectangle rcTitle = new Rectangle(rect.Left, rect.Top, rect.Width, MyApp.CalcSizeByDPI(28));
			ColorSet.Current.Paint(e.Graphics, rcTitle, ColorTarget.Title);

			Pen pen2 = new Pen(ColorSet.Current.Border,1);
			int top2 = ctrl.Padding.Top;
			// The divider lies one row above the padding edge, just over where the child begins.
			e.Graphics.DrawLine(pen2, rect.Left, rect.Top + top2 - 1, rect.Left + rect.Width, rect.Top + top2 - 1);
			
			pen2.Dispose();

			ColorSet.Current.PaintBorder(e.Graphics, rect, 1);

			e.Graphics.DrawString(ctrl.Text, titlefont, titlecolor, new Point(MyApp.CalcSizeByDPI(8), MyApp.CalcSizeByDPI(6) - 4));
			
		}
		#region designer

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				
			}
			base.Dispose( disposing );
		}
		
		private void InitializeComponent()
		{
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.splitContainer3 = new System.Windows.Forms.SplitContainer();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			this.splitContainer3.SuspendLayout();
			this.SuspendLayout();
			// 
			// MainLayout
			// 
			this.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer1.Location = new System.Drawing.Point(4, 4);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.splitContainer3);
			this.splitContainer1.Size = new System.Drawing.Size(638, 456);
			this.splitContainer1.SplitterDistance = 266;
			this.splitContainer1.TabIndex = 0;
			// 
			// splitContainer2
			// 
			this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer2.Location = new System.Drawing.Point(0, 0);
			this.splitContainer2.Name = "splitContainer2";
			this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitContainer2.Size = new System.Drawing.Size(266, 456);
			this.splitContainer2.SplitterDistance = 221;
			this.splitContainer2.TabIndex = 0;
			// 
			// splitContainer3
			// 
			this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer3.Location = new System.Drawing.Point(0, 0);
			this.splitContainer3.Name = "splitContainer3";
			this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitContainer3.Size = new System.Drawing.Size(368, 456);
			this.splitContainer3.SplitterDistance = 221;
			this.splitContainer3.TabIndex = 0;
			this.splitContainer3.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer3_SplitterMoved);
			// 
			// MainLayout
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.Controls.Add(this.splitContainer1);
			this.Name = "MainLayout";
			this.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.Size = new System.Drawing.Size(646, 464);
			this.Load += new System.EventHandler(this.MainLayout_Load);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.splitContainer2.ResumeLayout(false);
			this.splitContainer3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		
	}
}

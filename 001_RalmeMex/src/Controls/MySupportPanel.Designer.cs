namespace RalmeMex.Controls
{
    partial class MySupportPanel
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

        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.detailsPage = new System.Windows.Forms.TabPage();
            this.button_tagsnotes = new System.Windows.Forms.Button();
            this.htmlControl1 = new RalmeMex.Controls.HtmlControl();
            this.geomapPage = new System.Windows.Forms.TabPage();
            this.pushurlPage = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.tb_cobrowseurl = new System.Windows.Forms.TextBox();
            this.buttonStartPushUrl = new System.Windows.Forms.Button();
            this.lognotePage = new System.Windows.Forms.TabPage();
            this.cannedmsgpage = new System.Windows.Forms.TabPage();
            this.tabControl1.SuspendLayout();
            this.detailsPage.SuspendLayout();
            this.pushurlPage.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.detailsPage);
            this.tabControl1.Controls.Add(this.geomapPage);
            this.tabControl1.Controls.Add(this.pushurlPage);
            this.tabControl1.Controls.Add(this.lognotePage);
            this.tabControl1.Controls.Add(this.cannedmsgpage);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(1, 1);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(589, 475);
            this.tabControl1.TabIndex = 2;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // detailsPage
            // 
            this.detailsPage.Controls.Add(this.button_tagsnotes);
            this.detailsPage.Controls.Add(this.htmlControl1);
            this.detailsPage.Location = new System.Drawing.Point(4, 24);
            this.detailsPage.Name = "detailsPage";
            this.detailsPage.Padding = new System.Windows.Forms.Padding(3);
            this.detailsPage.Size = new System.Drawing.Size(581, 447);
            this.detailsPage.TabIndex = 0;
            this.detailsPage.Text = "Info";
            this.detailsPage.UseVisualStyleBackColor = true;
            // 
            // button_tagsnotes
            // 
            this.button_tagsnotes.Image = global::RalmeMex.Properties.Resources.tag;
            this.button_tagsnotes.Location = new System.Drawing.Point(6, 4);
            this.button_tagsnotes.Name = "button_tagsnotes";
            this.button_tagsnotes.Size = new System.Drawing.Size(140, 23);
            this.button_tagsnotes.TabIndex = 2;
            this.button_tagsnotes.Text = "Tags && Notes";
            this.button_tagsnotes.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.button_tagsnotes.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.button_tagsnotes.UseVisualStyleBackColor = true;
            this.button_tagsnotes.Visible = false;
            this.button_tagsnotes.Click += new System.EventHandler(this.button_tagsnotes_Click);
            // 
            // htmlControl1
            // 
            this.htmlControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.htmlControl1.ApplyControlStyle = true;
            this.htmlControl1.Location = new System.Drawing.Point(3, 4);
            this.htmlControl1.Margin = new System.Windows.Forms.Padding(0);
            this.htmlControl1.Name = "htmlControl1";
            this.htmlControl1.Size = new System.Drawing.Size(575, 438);
            this.htmlControl1.TabIndex = 1;
            // 
            // geomapPage
            // 
            this.geomapPage.Location = new System.Drawing.Point(4, 22);
            this.geomapPage.Name = "geomapPage";
            this.geomapPage.Padding = new System.Windows.Forms.Padding(3);
            this.geomapPage.Size = new System.Drawing.Size(581, 449);
            this.geomapPage.TabIndex = 1;
            this.geomapPage.Text = "GeoMap";
            this.geomapPage.UseVisualStyleBackColor = true;
            // 
            // pushurlPage
            // 
            this.pushurlPage.Controls.Add(this.panel1);
            this.pushurlPage.Location = new System.Drawing.Point(4, 22);
            this.pushurlPage.Name = "pushurlPage";
            this.pushurlPage.Size = new System.Drawing.Size(581, 449);
            this.pushurlPage.TabIndex = 2;
            this.pushurlPage.Text = "Push Page";
            this.pushurlPage.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.tb_cobrowseurl);
            this.panel1.Controls.Add(this.buttonStartPushUrl);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(581, 449);
            this.panel1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label1.Location = new System.Drawing.Point(28, 95);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(536, 55);
            this.label1.TabIndex = 2;
            this.label1.Text = "To push a link to customer, enter the URL and click the push button.";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tb_cobrowseurl
            // 
            this.tb_cobrowseurl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tb_cobrowseurl.Location = new System.Drawing.Point(28, 153);
            this.tb_cobrowseurl.Multiline = true;
            this.tb_cobrowseurl.Name = "tb_cobrowseurl";
            this.tb_cobrowseurl.Size = new System.Drawing.Size(536, 50);
            this.tb_cobrowseurl.TabIndex = 1;
            // 
            // buttonStartPushUrl
            // 
            this.buttonStartPushUrl.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonStartPushUrl.Location = new System.Drawing.Point(222, 217);
            this.buttonStartPushUrl.Name = "buttonStartPushUrl";
            this.buttonStartPushUrl.Size = new System.Drawing.Size(119, 27);
            this.buttonStartPushUrl.TabIndex = 0;
            this.buttonStartPushUrl.Text = "Start pushing";
            this.buttonStartPushUrl.UseVisualStyleBackColor = true;
            this.buttonStartPushUrl.Click += new System.EventHandler(this.buttonStartPushUrl_Click);
            // 
            // lognotePage
            // 
            this.lognotePage.Location = new System.Drawing.Point(4, 22);
            this.lognotePage.Name = "lognotePage";
            this.lognotePage.Padding = new System.Windows.Forms.Padding(3);
            this.lognotePage.Size = new System.Drawing.Size(581, 449);
            this.lognotePage.TabIndex = 3;
            this.lognotePage.Text = "Transcripts";
            this.lognotePage.UseVisualStyleBackColor = true;
            // 
            // cannedmsgpage
            // 
            this.cannedmsgpage.Location = new System.Drawing.Point(4, 22);
            this.cannedmsgpage.Name = "cannedmsgpage";
            this.cannedmsgpage.Padding = new System.Windows.Forms.Padding(3);
            this.cannedmsgpage.Size = new System.Drawing.Size(581, 449);
            this.cannedmsgpage.TabIndex = 4;
            this.cannedmsgpage.Text = "Canned Messages";
            this.cannedmsgpage.UseVisualStyleBackColor = true;
            // 
            // MySupportPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.tabControl1);
            this.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Name = "MySupportPanel";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.Size = new System.Drawing.Size(591, 477);
            this.Load += new System.EventHandler(this.MySupportPanel_Load);
            this.tabControl1.ResumeLayout(false);
            this.detailsPage.ResumeLayout(false);
            this.pushurlPage.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        private HtmlControl htmlControl1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage detailsPage;
        private System.Windows.Forms.TabPage geomapPage;
        private System.Windows.Forms.TabPage pushurlPage;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button buttonStartPushUrl;
        private System.Windows.Forms.TabPage lognotePage;
        private System.Windows.Forms.TabPage cannedmsgpage;
        private System.Windows.Forms.TextBox tb_cobrowseurl;
        private System.Windows.Forms.Button button_tagsnotes;
        private System.Windows.Forms.Label label1;
    }
}

using System;
using System.Drawing;
using System.ComponentModel;

using System.Windows.Forms;

namespace RalmeMex {
    /// <summary>
    /// Summary description for ChannelForm.
    /// </summary>
    public class ChannelForm : System.Windows.Forms.Form {
        /// <summary>
        /// MyApp.Init runs after InitializeComponent, so the designer-created controls already
        /// exist when it is called.
        /// </summary>
        public ChannelForm() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            MyApp.Init(this);
        }

        string oldtext;

        private void ChannelForm_Load(object sender, System.EventArgs e) {
            oldtext = this.Text;
        }



        /// <summary>
        /// The title is captured again before loading, so the counter suffix is appended to the
        /// title in effect at load time.
        /// </summary>
        public void LoadChannel(string location) {
            oldtext = this.Text;            
            channelMsg1.LoadChannel(location);
        }

        bool activated;

        int newitemcount;

        /// <summary>
        /// Events are counted only while the form is inactive. The third such event shows
        /// "Channel(3)" for a title of "Channel".
        /// </summary>
        private void channelMsg1_NewEvent(object sender, EventArgs e) {
            if (activated) return;
            newitemcount++;
            this.Text = oldtext + "(" + newitemcount.ToString() + ")";
        }

        /// <summary>
        /// Activation clears the count and restores the saved title, so the suffix only counts
        /// events since focus was last lost.
        /// </summary>
        protected override void OnActivated(EventArgs e) {
            activated = true;
            newitemcount = 0;
            this.Text = oldtext;
            base.OnActivated(e);
        }

        protected override void OnDeactivate(EventArgs e) {
            activated = false;
            base.OnDeactivate(e);
        }

        private System.ComponentModel.IContainer components = null;
        private ChannelMsg channelMsg1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }



        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChannelForm));
            this.channelMsg1 = new RalmeMex.ChannelMsg();
            this.SuspendLayout();
            this.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            // 
            // channelMsg1
            // 
            this.channelMsg1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.channelMsg1.Location = new System.Drawing.Point(0, 0);
            this.channelMsg1.Name = "channelMsg1";
            this.channelMsg1.Size = new System.Drawing.Size(428, 278);
            this.channelMsg1.TabIndex = 2;
            this.channelMsg1.NewEvent += new System.EventHandler(this.channelMsg1_NewEvent);
            // 
            // ChannelForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(428, 278);
            this.Controls.Add(this.channelMsg1);
            this.Name = "ChannelForm";
            this.RightToLeftLayout = true;
            this.Text = "Channel";
            this.Load += new System.EventHandler(this.ChannelForm_Load);
            this.ResumeLayout(false);

        }
        #endregion
    }
}

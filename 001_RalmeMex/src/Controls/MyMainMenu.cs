/*
 * A top-docked user control holding the console's menu bar, a right-aligned connection/status
 * strip and a hidden toolbar. The constructor builds the Display Language submenu from the XML
 * files found in the Languages folder. On load it subscribes to the app client's MYINFO and
 * CONNECTION events, and each event re-runs UpdateMyInfoUI, which shows either the connect button
 * and a warning, or the status dropdown. Menu handlers mostly pass straight through to MyApp:
 * connecting, setting an online status code, or opening forms. The call items build a caller link
 * and a visitor link that share one generated call id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace RalmeMex.Controls
{
    public partial class MyMainMenu : UserControl
    {
        /// <summary>
        /// Shown in statusLabel while connected with any status other than a plain ONLINE. Like the
        /// other text fields it is public and can be replaced before the UI refreshes.
        /// </summary>
        public string ToBeOnlineMessage = "Please change status to online if you are ready to chat.";
        /// <summary>
        /// Shown in statusLabel when the client is neither connecting nor connected.
        /// </summary>
        public string ToConnectMessage = "You have disconnected the server . ";
        /// <summary>
        /// These four replace the raw status codes in the status dropdown text.
        /// </summary>
        public string TextStatusAppearOffline = "appear offline";
        public string TextStatusReady = "ready";
        public string TextStatusAway = "away";
        public string TextStatusBusy = "busy";
        /// <summary>
        /// viewToolStripMenuItem_DropDownOpening picks one of these two captions, based on whether
        /// the agents chat is open.
        /// </summary>
        public string TextHideAgentsChat = "Hide Console";
        public string TextShowAgentsChat = "Show Console";

        /// <summary>
        /// Shown when XmlDocument.Load throws on the file the user picked.
        /// </summary>
        public string InvalidLanguageFileMessage = "The selected file have no corect xml format.";
        public string LanguageFileImportedMessage = "Display language is changed. You need to restart the application to have the new language take effect.";
        /// <summary>
        /// Shown after a language is picked from the Display Language submenu.
        /// </summary>
        public string LanguageChangedMessage = "Display language is changed. You need to restart the application to have the new language take effect.";
        string descKey = "CHANGEME";

        public MyMainMenu()
        {
            // These are set before InitializeComponent and match the DefaultValue attributes on
            // the AutoSize and Dock overrides below.
            this.Dock = DockStyle.Top;
            this.AutoSize = true;

            InitializeComponent();

            // Runs after InitializeComponent, so every designer-built child item already exists
            // when MyApp.Init receives the control.
            MyApp.Init(this);
            this.BackColor = Color.Transparent;

            // Hidden until UpdateMyInfoUI decides which connection state to show.
            this.statusLabel.Visible = false;

            this.menuStrip1.Paint += new PaintEventHandler(menuStrip1_Paint);
            this.toolStrip1.Paint += new PaintEventHandler(toolStrip1_Paint);
            this.toolStrip1.BackColor = Color.Transparent;

            // menuStrip1 is docked left and toolStrip1 fills the rest of panel1, so toolStrip1
            // starts where the menu strip's width ends.
            this.toolStrip1.Left = this.menuStrip1.ClientSize.Width;


            // Display names for these two tags override culture.DisplayName. The keys are
            // lowercase and the dictionary compares case-sensitively, so a file named "zh-CN.xml"
            // falls back to DisplayName.
            Dictionary<string, string> specialCases = new Dictionary<string, string>();
            specialCases["zh-cn"] = "Chinese (simplified)";
            specialCases["zh-tw"] = "Chinese (traditional)";

            List<ToolStripMenuItem> items = new List<ToolStripMenuItem>();

            // Each "*.xml" file name is taken as a culture tag. If the Languages folder does not
            // exist, GetFiles throws and construction fails.
            foreach (string xmlfile in Directory.GetFiles(MyApp.CombineBaseDir("Languages"), "*.xml"))
            {
                // For example, "de.xml" gives "de" and "zh-cn.xml" gives "zh-cn".
                string tagName = Path.GetFileNameWithoutExtension(xmlfile);

                System.Globalization.CultureInfo culture;
                try
                {
                    // GetCultureInfo throws for a name it does not recognise. Such files are
                    // silently skipped, so they get no menu item.
                    culture = System.Globalization.CultureInfo.GetCultureInfo(tagName);
                }
                catch
                {
                    continue;
                }

                string name;
                if (!specialCases.TryGetValue(tagName, out name))
                {
                    name = culture.DisplayName;
                }

                // Tag keeps the culture so the DropDownOpened handler can tell which item to
                // check.
                ToolStripMenuItem item = new ToolStripMenuItem(name);
                item.Tag = culture;
                // culture is declared inside the loop, so each item's handler captures its own
                // culture. The order is: drop any imported language file, switch, persist, then
                // tell the user a restart is needed.
                item.Click += delegate
                {
                    Localizer.Instance.ClearLanguageFile();
                    Localizer.Instance.ChangeLanguage(culture);
                    Localizer.Instance.SaveLanguage();
                    MyApp.Alert(this, LanguageChangedMessage, "Language");
                };
                items.Add(item);
            }

            // English always sorts first; the rest sort by String.CompareTo on their text. For
            // example, German, English, French becomes English, French, German. Equal texts return
            // 0, which the comparer needs.
            items.Sort(delegate(ToolStripMenuItem item1, ToolStripMenuItem item2)
            {
                if (item1.Text == item2.Text)
                    return 0;

                if (item1.Text == "English")
                    return -1;

                if (item2.Text == "English")
                    return 1;

                return item1.Text.CompareTo(item2.Text);
            });

            foreach (ToolStripMenuItem item in items)
            {
                this.languageToolStripMenuItem.DropDownItems.Add(item);
            }

            // Runs on every opening, so the check mark follows the current Localizer culture even
            // after a change made elsewhere. CultureInfo.Name is normalised (the "zh-cn" file
            // gives "zh-CN"), and == compares case-sensitively against
            // Localizer.Instance.CultureName.
            this.languageToolStripMenuItem.DropDownOpened += delegate
            {
                foreach (ToolStripMenuItem item in items)
                {
                    if (((System.Globalization.CultureInfo)item.Tag).Name == Localizer.Instance.CultureName)
                    {
                        item.Checked = true;
                    }
                    else
                    {
                        item.Checked = false;
                    }
                }
            };
        }

       

        private void label1_Paint(object sender, PaintEventArgs e)
        {

        }

        void toolStrip1_Paint(object sender, PaintEventArgs e)
        {

        }

        void menuStrip1_Paint(object sender, PaintEventArgs e)
        {
            // The width is widened to the whole control rather than just the strip, so ColorSet
            // fills the menubar background over the full bar width; anything drawn outside the
            // strip's own area is clipped.
            Rectangle rect = ((Control)sender).ClientRectangle;
            rect.Width = this.Width;
            ColorSet.Current.Paint(e.Graphics, rect, ColorTarget.Menubar);
        }

        /// <summary>
        /// Overridden only to attach DefaultValue(true), matching the constructor, so the designer
        /// does not serialize the value.
        /// </summary>
        [DefaultValue(true)]
        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
                base.AutoSize = value;
            }
        }

        /// <summary>
        /// Overridden only to attach DefaultValue(DockStyle.Top), matching the constructor.
        /// </summary>
        [DefaultValue(DockStyle.Top)]
        public override DockStyle Dock
        {
            get
            {
                return base.Dock;
            }
            set
            {
                base.Dock = value;
            }
        }

        void MyMainMenu_Load(object sender, EventArgs e)
        {
            // In the designer there is no live app client, so none of the event wiring below runs
            // there.
            if (MyUtility.IsDesignMode(this))
                return;

            // debug menu
            this.debugToolStripMenuItem.Visible = false;

            // Both events go to the same handler, which tells them apart by name.
            MyApp.AppClient.AttachChatEvent("MYINFO", AppClient_AllEvent);
            MyApp.AppClient.AttachChatEvent("CONNECTION", AppClient_AllEvent);

            // Detaching on Disposed stops the client from calling UpdateMyInfoUI on a control that
            // no longer exists.
            this.Disposed += delegate(object a, EventArgs b)
            {
                MyApp.AppClient.DetachChatEvent("MYINFO", AppClient_AllEvent);
                MyApp.AppClient.DetachChatEvent("CONNECTION", AppClient_AllEvent);
            };

            // Sets the initial state, because no event may arrive until the connection changes.
            this.UpdateMyInfoUI();
        }

        /// <summary>
        /// Chooses between three states. While connecting, all three right-side items are hidden.
        /// When disconnected, the connect button and ToConnectMessage are shown. When connected,
        /// the status dropdown is shown, along with statusLabel unless showStatus became true.
        /// </summary>
        void UpdateMyInfoUI()
        {
            // Becomes true only for ONLINE without AppearOffline, so that is the only connected
            // case that hides the warning label. If MyInfo is null it stays false, and the label
            // shows.
            bool showStatus = false;
            if (MyApp.AppClient.IsConnecting())
            {
                this.statusLabel.Visible = false;
                this.mystatusMenu.Visible = false;
                this.btnConnect.Visible = false;
            }
            else if (!MyApp.AppClient.IsConnected())
            {
                this.statusLabel.Visible = true;
                this.mystatusMenu.Visible = false;
                this.btnConnect.Visible = true;
                this.statusLabel.Text = this.ToConnectMessage;
            }
            else
            {
                if (MyApp.AppClient.MyInfo != null)
                {
                    string status = MyApp.AppClient.MyInfo.OnlineStatus;

                    // The fallback icon: a status code matching none of the three below keeps its
                    // raw text and shows the away icon.
                    Image statusImage = this.awayToolStripMenuItem.Image;

                    // AppearOffline takes priority over whatever OnlineStatus holds.
                    if (MyApp.AppClient.MyInfo.AppearOffline)
                    {
                        status = this.TextStatusAppearOffline;
                        statusImage = this.appearOfflineToolStripMenuItem.Image;
                    }
                    else
                    {
                        if (status == "ONLINE")
                        {
                            status = this.TextStatusReady;
                            showStatus = true;
                            statusImage = this.readyToolStripMenuItem.Image;
                        }

                        if (status == "AWAY")
                        {
                            status = this.TextStatusAway;
                            statusImage = this.awayToolStripMenuItem.Image;

                        }
                        if (status == "BUSY")
                        {
                            status = this.TextStatusBusy;
                            statusImage = this.busyToolStripMenuItem.Image;
                        }
                    }

                    this.mystatusMenu.Text = status;
                    this.mystatusMenu.Image = statusImage;
                    this.statusToolStripMenuItem.Image = statusImage;

                    // A value of "1" means triggers are disabled; the check mark shows the enabled
                    // state, so it is the inverse.
                    bool disable = MyApp.AppClient.MyInfo.PrivateProperties["DISABLETRIGGER"] == "1";
                    disableTriggersToolStripMenuItem.Checked = !disable;
                    disableTriggersToolStripMenuItem.Text = disable ? "Trigger Disabled" : "Trigger Enabled";
                }
                this.statusLabel.Visible = !showStatus;
                this.mystatusMenu.Visible = true;
                this.btnConnect.Visible = false;
                this.statusLabel.Text = this.ToBeOnlineMessage;
            }
        }

        void AppClient_AllEvent(string name, string type, object info1, object info2, object info3)
        {
            if (name == "MYINFO")
                this.UpdateMyInfoUI();

            if (name == "CONNECTION")
            {
                // CONNECTION events are skipped while IsConnectedRetry returns true; the UI is
                // refreshed by the next event that gets through.
                if (MyApp.AppClient.IsConnectedRetry())
                    return;

                this.UpdateMyInfoUI();
            }
        }
        
        private void consoleToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Evaluated on each opening, so exactly one of Connect and Disconnect is enabled.
            this.connectToolStripMenuItem.Enabled = !MyApp.AppClient.IsConnected();
            this.disconnectToolStripMenuItem.Enabled = MyApp.AppClient.IsConnected();
        }

        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MyApp.AppClient_Connect();
        }

        private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MyApp.AppClient.Disconnect(true);
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MyApp.MainForm.CloseAndExit();
        }


        private void showDebugFormToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MyApp.ShowDebugForm();
        }

        private void showAppClientToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MyApp.ShowPropertyGrid("AppClient", MyApp.AppClient);
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // With Ctrl held, About opens the resource generator instead of the About form.
            if ((Control.ModifierKeys & Keys.Control) != 0)
            {
                using (Forms.ResourceGenerator form = new Forms.ResourceGenerator())
                {
                    form.StartPosition = FormStartPosition.CenterParent;
                    form.ShowDialog(this);
                }
                return;
            }

            using (Forms.AboutForm form = new Forms.AboutForm())
            {
                form.ShowDialog(this);
            }
        }

        private void viewVisitorsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MyApp.ShowSingletonForm<Forms.VisitorsForm>();
        }

        private void viewSessionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The form is shown first and its mode is set afterwards, from MyInfo.IsAdmin:
            // non-admins get agent mode, and everyone else gets admin mode.
            Forms.SessionsForm form = MyApp.ShowSingletonForm<Forms.SessionsForm>();
            /*
             * Determine the admin mode or agent mode
             */
            if (MyApp.AppClient.MyInfo.IsAdmin == false)
            {
                form.SetAgentMode();
                return;
            }
            form.SetAdminMode();
        }

        private void viewFeedbacksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MyApp.ShowSingletonForm<Forms.FeedbacksForm>();
        }

        private void logOffToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The flag is set before CloseAndExit, so the shutdown path can see that this is a log
            // off rather than a plain exit.
            MyApp.Logoff = true;
            MyApp.MainForm.CloseAndExit();
        }

        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OptionsForm form = new OptionsForm())
            {
                form.ShowDialog(this);
            }
        }

        private void readyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The status handlers change no UI themselves; the dropdown text and icon change only
            // when UpdateMyInfoUI runs on a later event. The codes are "ONLINE", "AWAY", "BUSY"
            // and "AppearOffline".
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
            MyApp.AppClient.SetOnlineStatus("AppearOffline");
        }

        private void viewToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Relabels the console item on each opening so it describes the action a click would
            // take.
            if (MyApp.ChatTabGroup.HasAgentsChat())
            {
                this.showAgentsChatToolStripMenuItem.Text = TextHideAgentsChat;
            }
            else
            {
                this.showAgentsChatToolStripMenuItem.Text = TextShowAgentsChat;
            }
        }

        private void showAgentsChatToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Toggles: closes the agents chat if it is open, otherwise opens it.
            if (MyApp.ChatTabGroup.HasAgentsChat())
            {
                MyApp.ChatTabGroup.CloseAgentsChat();
            }
            else
            {
                MyApp.ChatTabGroup.OpenAgentsChat();
            }
        }

        private void organizeCannedMessagesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RalmeMex.Forms.CannedForm frmCanned = new RalmeMex.Forms.CannedForm();
            frmCanned.ShowDialog(this);
        }

        private void sendAnnouncementToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (RalmeMex.Management.SendAnnouncementForm form = new RalmeMex.Management.SendAnnouncementForm())
            {
                form.StartPosition = FormStartPosition.CenterParent;
                form.ShowDialog(this);
            }
        }

        private void monitorServerStatusToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (RalmeMex.Management.MonitorServerStatusForm form = new RalmeMex.Management.MonitorServerStatusForm())
            {
                form.StartPosition = FormStartPosition.CenterParent;
                form.ShowDialog(this);
            }
        }

        private void generateResourcesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (Forms.ResourceGenerator form = new Forms.ResourceGenerator())
            {
                form.StartPosition = FormStartPosition.CenterParent;
                form.ShowDialog(this);
            }
        }

        private void findSessionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.SessionsForm form = MyApp.ShowSingletonForm<Forms.SessionsForm>();
            /*
             * Determine the admin mode or agent mode
             */
            if (MyApp.AppClient.MyInfo.IsAdmin == false)
            {
                form.SetAgentMode();
                return;
            }
            form.SetAdminMode();
        }

        /// <summary>
        /// The Status menu items send the same codes as the toolbar status dropdown.
        /// </summary>
        private void readyToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            MyApp.AppClient.SetOnlineStatus("ONLINE");
        }

        private void awayToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            MyApp.AppClient.SetOnlineStatus("AWAY");
        }

        private void busyToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            MyApp.AppClient.SetOnlineStatus("BUSY");

        }

        private void appearOfflineToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            MyApp.AppClient.SetOnlineStatus("AppearOffline");
        }

        string Encrypt(string pToEncrypt)
        {
            string sKey = descKey;
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(pToEncrypt);
                des.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
                des.IV = System.Text.Encoding.ASCII.GetBytes(sKey);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        cs.FlushFinalBlock();
                        cs.Close();
                    }
                    string str = Convert.ToBase64String(ms.ToArray());
                    ms.Close();
                    return str;
                }
            }
        }

        string Decrypt(string pToDecrypt)
        {
            string sKey = descKey;
            byte[] inputByteArray = Convert.FromBase64String(pToDecrypt);
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                des.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
                des.IV = System.Text.Encoding.ASCII.GetBytes(sKey);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        cs.FlushFinalBlock();
                        cs.Close();
                    }
                    string str = Encoding.UTF8.GetString(ms.ToArray());
                    ms.Close();
                    return str;
                }
            }
        }

        /// <summary>
        /// Does the same as the Console &gt; Connect item.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            MyApp.AppClient_Connect();
        }

        private void statusLabel_Click(object sender, EventArgs e)
        {

        }

        private void homePageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the home page through the shell's default handler.
            System.Diagnostics.Process.Start("http://www.supportdesk.example/");
        }

        private void hideToolbarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Toggles the toolbar, then relabels the item from the new visibility.
            this.theToolbar.Visible = !this.theToolbar.Visible;

            this.hideToolbarToolStripMenuItem.Text = this.theToolbar.Visible ? "Hide Toolbar" : "Show Toolbar";
        }

        private void loadLanguageFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "RalmeMex console language file|*.xml";
                if (dlg.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
                    return;

                XmlDocument doc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities referenced by
                // the file.
                doc.XmlResolver = null;
                try
                {
                    doc.Load(dlg.FileName);
                }
                catch
                {
                    MyApp.Alert(this, this.InvalidLanguageFileMessage, "InvalidFile");
                    return;
                }

                foreach (XmlElement resource in doc.DocumentElement.SelectNodes("resource"))
                {
                    resource.InnerText = "TEXT";
                }
                // The Localizer receives the path and reads the file itself.
                Localizer.Instance.ImportLanguageFile(dlg.FileName);

                MyApp.Alert(this, this.LanguageFileImportedMessage, "Import");
            }
        }

        private void licenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LicenseForm form = new LicenseForm();
            form.ShowDialog(this);
        }

        private void viewBanListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A plain modal window whose size comes from MyApp.CalcSizeByDPI, so it scales with
            // the screen DPI.
            Form form = new Form() 
            {
                AutoScaleMode = AutoScaleMode.None,
                StartPosition = FormStartPosition.CenterParent, 
                Width = MyApp.CalcSizeByDPI(600), 
                Height = MyApp.CalcSizeByDPI(400) 
            };

            WebBrowser wb = new WebBrowser();
            wb.Dock = DockStyle.Fill;
            form.Controls.Add(wb);

            MyApp.Init(form);

            // The page address comes from MyApp.LoginToSubsiteUrl, and the window title from the
            // CS_MENU_BANLIST localized string.
            wb.Navigate(MyApp.LoginToSubsiteUrl("/webconsole/dialogs/aspx/ban.aspx"));
            form.Text = Localizer.Instance.GetString("CS_MENU_BANLIST");
            form.ShowDialog(this);
        }

        private void cSMENULANGTEXTToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the language text configuration page in the default browser.
            System.Diagnostics.Process.Start("https://www.supportdesk.example/dashboard/config_langtext.ascx");
        }

        private void disableTriggersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Flips the property: "1" becomes "0", and any other value becomes "1".
            bool disable = MyApp.AppClient.MyInfo.PrivateProperties["DISABLETRIGGER"] == "1";
            MyApp.AppClient.SetPrivateProperty("DISABLETRIGGER",
                disable ? "0" : "1");
        }

        private void statusToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {

        }

        private void voiceCallToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LaunchCall("voice");
        }

        private void videoCallToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LaunchCall("video");
        }

        private void LaunchCall(string mode)
        {
            try
            {
                // The "N" format gives 32 hex digits with no dashes, and the first 18 are kept, so
                // the id is always 20 characters, such as "c-" followed by 18 hex digits.
                string callId = "c-" + Guid.NewGuid().ToString("N").Substring(0, 18);
                string baseUrl = ResolveCallBaseUrl();
                // A null or empty base stops here with a warning, before anything is copied or
                // opened.
                if (string.IsNullOrEmpty(baseUrl))
                {
                    System.Windows.Forms.MessageBox.Show(
                        "Could not resolve subsite URL. Check your account settings.",
                        "Voice / video call",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }

                // The two links share the call id and differ only in role and remote label, so the
                // caller page and the visitor page join the same call.
                string callerUrl = baseUrl + "webrtc-call.aspx?call_id=" + callId +
                                   "&role=caller&mode=" + mode + "&remote=Visitor";
                string visitorUrl = baseUrl + "webrtc-call.aspx?call_id=" + callId +
                                    "&role=callee&mode=" + mode + "&remote=Operator";

                // A clipboard failure, such as the clipboard being held by another process, is
                // ignored so the call still opens; the message box below also shows the visitor
                // link.
                try { System.Windows.Forms.Clipboard.SetText(visitorUrl); } catch { }

                // UseShellExecute lets the shell open the URL in the default browser.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = callerUrl,
                    UseShellExecute = true
                });

                System.Windows.Forms.MessageBox.Show(
                    "The call window will open in your default browser.\r\n\r\n" +
                    "The visitor's join link has been copied to your clipboard — paste it into the chat:\r\n\r\n" +
                    visitorUrl,
                    mode == "video" ? "Video call started" : "Voice call started",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(
                    "Could not start call: " + ex.Message,
                    "Voice / video call",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns a fixed base ending in "/", so LaunchCall appends the page name directly.
        /// </summary>
        private string ResolveCallBaseUrl()
        {
            return "https://www.supportdesk.example/livechat3/";
        }
    }
}

/*
 * Shows one chat visitor in an agent-side tabbed panel. SetInfo must be called first with the
 * customer, the chat client and the message control, because the handlers read _customer and
 * _client. SetInfo subscribes to events on the chat client and on the shared MyApp.AppClient and
 * asks the server for stored customer data. It then queues a callback that loads an HTML template,
 * fills it through SetHtmlText and adds buttons to the message control's toolbar. Incoming events
 * refresh the tab title, the notes and the co-browse URL, and the GeoMap, transcript and
 * canned-message pages are built only when first selected. The push-URL page opens and closes a
 * co-browse session held in the cobrowser field, and each step is sent to the visitor as an
 * LSAGENT_COMMAND message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using RalmeMex.Forms;
using mshtml;
using RalmeMex.IPLocation;

namespace RalmeMex.Controls
{
    public partial class MySupportPanel : UserControl
    {
        public MySupportPanel()
        {
            InitializeComponent();

            MyApp.Init(this);
        }
        /// <summary>
        /// Both are set only by SetInfo; before that they are null, and UpdateStatus, the dialogs
        /// and the push-URL handlers dereference them.
        /// </summary>
        ChatCustomer _customer = null;
        ChatClient _client = null;

        /// <summary>
        /// Public caption and message strings. The toolbar captions are read when SetInfo's queued
        /// callback builds the buttons, so any change must be made before that callback runs.
        /// </summary>
        public string RatingLevel0 = "Not Rated";
        public string RatingLevel5 = "Very Good";
        public string RatingLevel4 = "Good";
        public string RatingLevel3 = "Normal";
        public string RatingLevel2 = "Bad";
        public string RatingLevel1 = "Very Bad";
        public string EmailRequireConnectMessage = "You need to connect to server for this function";
        public string EmailTypeAddressMessage = "Please specify the email address";
        public string CancelPushUrlConfirmMessage = "Are you sure you want to cancel the push url function?";
        public string NudgeText = "Nudge";
        public string DetailsText = "Details";
        public string NotesText = "Notes";
        public string PushUrlText = "Push URL";
        void MySupportPanel_Load(object sender, EventArgs e)
        {

        }
        public void SetInfo(ChatCustomer customer, ChatClient client, ChannelMsg msgctrl)
        {
            this._customer = customer;
            this._client = client;

            // Prefills the push-URL box with the page the visitor is on.
            tb_cobrowseurl.Text = customer.Url;
            UpdateStatus();
            // Removing a new ChatEventHandler works because delegates compare equal by target and
            // method, so the Disposed handler detaches exactly these two subscriptions. Without
            // it, the shared AppClient would keep a reference to this panel and keep calling into
            // it after disposal.
            client.AllEvent += new ChatEventHandler(client_AllEvent);
            MyApp.AppClient.AllEvent += new ChatEventHandler(AppClient_AllEvent);
            this.Disposed += delegate
            {
                client.AllEvent -= new ChatEventHandler(client_AllEvent);
                MyApp.AppClient.AllEvent -= new ChatEventHandler(AppClient_AllEvent);
            };

            // The reply comes back as a CUSTOMERDATA event on AppClient, which AppClient_AllEvent
            // turns into the Notes field.
            MyApp.AppClient.PushCTSMessage("LSAGENT_COMMAND", null, "LOADCUSTOMERDATA", this._customer.UserId);

            // Everything below touches the HTML control and the message control's toolbar, and it
            // is handed to AsyncManager rather than run inline.
            AsyncManager.AddCallback(delegate
            {
                string templateName = "customerinfo.html";
                // Visitors with OAuth data get the OAuth variant of the template.
                if (!string.IsNullOrEmpty(customer.OAuthInfo))
                {
                    templateName = "customerinfo_oauth.html";
                }
                // SetHtmlText calls a script function defined by the template, so the document has
                // to be loaded here before any field is set.
                htmlControl1.LoadDocument(MyApp.CombineBaseDir("templates/" + templateName), true);

                htmlControl1.ApplyDPIZoom = false;
                // The body is zoomed by RealDPI/100 and its width shrunk by the same ratio, so the
                // zoomed page still fits the window. For example, at a RealDPI of 200 the zoom is
                // 2 and the width 50%, and 50% zoomed twice fills the width.
                if (MyApp.RealDPI > 101) { 
                    var style = (mshtml.IHTMLStyle3)((mshtml.DispHTMLDocument)htmlControl1.Document).body.style;
                    style.zoom = Convert.ToString(MyApp.RealDPI/ 100);
                    ((mshtml.DispHTMLDocument)htmlControl1.Document).body.style.width =  (10000/MyApp.RealDPI).ToString()+"%";
                }
                // Each first argument is the field key that the template's _set_property receives.
                this.SetHtmlText("Subsite", MyApp.SiteUrl);
                this.SetHtmlText("Mainsite", MyApp.RalmeMexWebsite);

                this.SetHtmlText("UserId", customer.UserId);
                this.SetHtmlText("UserName", customer.UserName);
                this.SetHtmlText("DisplayName", customer.DisplayName);
                this.SetHtmlText("Email", customer.Email);
                // SetHtmlText takes only strings, so counts and flags are converted with ToString
                // here and below.
                this.SetHtmlText("SessionCount", customer.SessionCount.ToString());
                this.SetHtmlText("Department", customer.Department);
                this.SetHtmlText("Question", customer.Question);
                this.SetHtmlText("Platform", customer.Platform);
                this.SetHtmlText("Browser", customer.Browser);
                this.SetHtmlText("Culture", customer.Culture);
                this.SetHtmlText("IPAddress", customer.IPAddress);
                this.SetHtmlText("Url", customer.Url);
                this.SetHtmlText("Hostname", customer.CalcHostname());
                this.SetHtmlText("Referrer", customer.Referrer);
                this.SetHtmlText("UserAgent", customer.UserAgent);
                this.SetHtmlText("ScreenSize", customer.ScreenSize);
                this.SetHtmlText("PageTitle", customer.PageTitle);
                this.SetHtmlText("ProductKey", customer.ProductKey);
                this.SetHtmlText("ProductName", customer.ProductName);
                this.SetHtmlText("ContextData", customer.ContextData);
                this.SetHtmlText("CustomData", customer.CustomData);

                this.SetHtmlText("OAuthInfo", customer.OAuthInfo);
                this.SetHtmlText("OAuthWebsite", customer.OAuthWebsite);
                this.SetHtmlText("OAuthUserID", customer.OAuthUserID);
                this.SetHtmlText("OAuthAccountID", customer.OAuthAccountID);
                this.SetHtmlText("OAuthAvatarIsDefault", customer.OAuthAvatarIsDefault.ToString());
                this.SetHtmlText("OAuthAvatarUrl", customer.OAuthAvatarUrl);
                this.SetHtmlText("OAuthDisplayName", customer.OAuthDisplayName);
                this.SetHtmlText("OAuthEmail", customer.OAuthEmail);
                this.SetHtmlText("OAuthHomePage", customer.OAuthHomePage);

                // When IPData is null, the geo fields keep whatever the template holds.
                if (customer.IPData != null)
                {
                    this.SetHtmlText("CountryCode", customer.IPData.CountryCode);
                    this.SetHtmlText("CountryName", customer.IPData.CountryName);
                    this.SetHtmlText("RegionCode", customer.IPData.RegionCode);
                    this.SetHtmlText("RegionName", customer.IPData.RegionName);
                    this.SetHtmlText("City", customer.IPData.City);
                    this.SetHtmlText("Latitude", customer.IPData.Latitude);
                    this.SetHtmlText("Longitude", customer.IPData.Longitude);
                }
                // Only the time of day is shown, in 24-hour form, e.g. 14:05:09.
                this.SetHtmlText("BeginTime", customer.BeginTime.ToString("HH:mm:ss"));

                // Numbered Url fields are filled in reverse array order, and only when there are
                // at least two. With three URLs, Urls[0], Urls[1] and Urls[2] go to Url2, Url1 and
                // Url0, so Url0 is the last entry.
                if (customer.Urls != null && customer.Urls.Length > 1)
                {
                    for (int i = 0; i < customer.Urls.Length; i++)
                    {
                        this.SetHtmlText("Url" + (customer.Urls.Length - i - 1).ToString(), customer.Urls[i]);
                    }
                }

                // Settings are written last, so a setting whose key matches a field name above
                // overwrites that field.
                foreach (var keyvalue in MyApp.Settings)
                {
                    this.SetHtmlText(keyvalue.Key, keyvalue.Value);
                }

                IPInfo ipinfo = new IPInfo(customer.IPAddress, customer.IPData);
                // The handler writes the location, hostname and map link, and sets Done as its
                // last field.
                ipinfo.RunUpdateHandler(delegate
                {
                    SetHtmlText("Location", ipinfo.CountryAndCity);
                    SetHtmlText("IPHostname", ipinfo.Hostname);
                    SetHtmlText("MapUrl", ipinfo.GetMapPageUrl());
                    SetHtmlText("Done", "Done");
                }, true);

                var sendmail = new ToolStripButton();
                sendmail.DisplayStyle = ToolStripItemDisplayStyle.Image;
                sendmail.Text = "Email Chat Transcript";
                sendmail.Image = RalmeMex.Properties.Resources.mail;
                sendmail.Click += delegate
                {
                    // No address is asked for while the shared client is disconnected.
                    if (!MyApp.AppClient.IsConnected())
                    {
                        MyApp.Alert(this, EmailRequireConnectMessage,  "Error");
                        return;
                    }

                    string email = MyApp.PromptEmail(this, sendmail.Text, EmailTypeAddressMessage);
                    if (string.IsNullOrEmpty(email))
                    {
                        return;
                    }
                    // An entry without '@' is dropped without any message.
                    if (email.IndexOf("@") == -1)
                    {
                        return;
                    }
                    // The confirmation box appears as soon as the request is pushed; it does not
                    // wait for a reply.
                    MyApp.AppClient.PushCTSMessage("LSAGENT_COMMAND", null, "SENDMAIL", email, "Customer", customer.UserId);
                    System.Windows.Forms.MessageBox.Show("The chat transcript has been sent.");

                };

                // The mail button's handler holds this panel and customer, so it keeps working for
                // this visitor for as long as the toolbar holds it.
                msgctrl.HtmlBox.ToolBar.Items.Add(sendmail);
                // The panel's other actions on the visitor stand beside it.
                msgctrl.HtmlBox.ToolBar.Items.Add(new ToolStripButton(NudgeText, null, nudgeToolStripMenuItem_Click, "nudgeButton"));
                msgctrl.HtmlBox.ToolBar.Items.Add(new ToolStripButton(DetailsText, null, detailsToolStripMenuItem_Click, "detailsButton"));
                msgctrl.HtmlBox.ToolBar.Items.Add(new ToolStripButton(NotesText, null, notesToolStripMenuItem_Click, "notesButton"));
                msgctrl.HtmlBox.ToolBar.Items.Add(new ToolStripButton(PushUrlText, null, pushURLToolStripMenuItem_Click, "pushUrlButton"));
            });
        }

        /// <summary>
        /// Runs the template's _set_property(name, text) in the page. Both values are passed
        /// through EncodeJScript because they sit inside single-quoted script literals, where a
        /// stray quote or line break would end the string and break the call. The loaded document
        /// must define that function.
        /// </summary>
        void SetHtmlText(string name, string text)
        {
            var doc = (mshtml.DispHTMLDocument)htmlControl1.Document;

            doc.parentWindow.execScript("_set_property('" + EncodeJScript(name) + "','" + EncodeJScript(text) + "')", "JavaScript");

        }
        /// <summary>
        /// Makes a string fit to embed in a JavaScript string literal by replacing backslash, both
        /// quote kinds, &lt;, &gt;, &amp; and CR/LF with \xNN escapes; null becomes an empty
        /// string. For example, O'Hara becomes O\x27Hara.
        /// </summary>
        public static string EncodeJScript(string str)
        {
            if (str == null)
                return "";

            string[] hex = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" };

            System.Text.StringBuilder sb = null;

            int len = str.Length;
            for (int i = 0; i < len; ++i)
            {
                char c = str[i];

                if (c == '\\' || c == '"' || c == '\'' || c == '>' || c == '<' || c == '&'
                    || c == '\r' || c == '\n')
                {
                    // The builder is created only at the first character that needs escaping, and
                    // the untouched prefix is copied in. A string with nothing to escape is
                    // returned as the same instance, with no allocation.
                    if (sb == null)
                    {
                        sb = new System.Text.StringBuilder();
                        if (i > 0)
                            sb.Append(str, 0, i);
                    }

                    if (c == '\\')
                        sb.Append("\\x5C");
                    else if (c == '\"')
                        sb.Append("\\x22");
                    else if (c == '\'')
                        sb.Append("\\x27");
                    else if (c == '\r')
                        sb.Append("\\x0D");
                    else if (c == '\n')
                        sb.Append("\\x0A");
                    else if (c == '<')
                        sb.Append("\\x3C");
                    else if (c == '>')
                        sb.Append("\\x3E");
                    else if (c == '&')
                        sb.Append("\\x26");
                    else
                    {
                        byte b = Convert.ToByte(c);
                        int y = b & 0xF;
                        int x = (b & 0xF0) / 16;
                        sb.Append("\\x");
                        sb.Append(hex[x]);
                        sb.Append(hex[y]);
                    }
                }
                else
                    if (sb != null) sb.Append(c);

            } // for

            if (sb != null)
                return sb.ToString();
            else
                return str;
        }
        /// <summary>
        /// Works like the IPInfo step in SetInfo. When IPInfo.ShowMap is on and a position is
        /// known, it also inserts a hidden, absolutely positioned map image at the start of the
        /// body, and clicking the image opens the map page.
        /// </summary>
        void InitMap(ChatCustomer customer)
        {
            IHTMLElement img = null;
            IPInfo ipinfo = new IPInfo(customer.IPAddress, customer.IPData);
            ipinfo.RunUpdateHandler(delegate
            {
                SetHtmlText("Location", ipinfo.CountryAndCity);
                SetHtmlText("IPHostname", ipinfo.Hostname);

                if (!IPInfo.ShowMap)
                {
                    return;
                }
                if (string.IsNullOrEmpty(ipinfo.Position))
                {
                    return;
                }

                var url = ipinfo.GetMapImageUrl();
                var href = ipinfo.GetMapPageUrl();

                img = ((mshtml.DispHTMLDocument)htmlControl1.Document).createElement("IMG");
                img.setAttribute("src", url, 1);
                img.setAttribute("title", ipinfo.CountryAndCity + "\r\n" + url, 1);
                img.setAttribute("onclick", "window.open('" + href + "')", 1);
                img.style.width = "100%";
                img.style.height = "100%";
                img.style.display = "none";
                img.style.cursor = "pointer";
                ((mshtml.IHTMLStyle2)img.style).position = "absolute";

                ((mshtml.IHTMLElement2)((mshtml.DispHTMLDocument)htmlControl1.Document).body).insertAdjacentElement("AfterBegin", img);
            });
        }
        /// <summary>
        /// AppClient is shared by all chats. Customer data is accepted only when the user id in
        /// parameters[1] matches this panel's customer; its notes go to the Info page.
        /// </summary>
        void AppClient_AllEvent(string name, string type, object info1, object info2, object info3)
        {
            if (name == "RAWSTCMSG" && type == "LSAGENT_COMMAND")
            {
                // The command and its arguments arrive in info1 as a string array: [0] the
                // command, [1] the user id, [2] the XML data.
                var parameters = (string[])info1;
                if (parameters[0] == "CUSTOMERDATA" && parameters[1] == _customer.UserId)
                {
                    var data = new CustomerData();
                    data.FromXml(parameters[2]);
                    var notes = new StringBuilder();
                    foreach (CustomerData.NoteRow row in data.Note.Rows)
                        notes.Append(row.NoteText).Append("\r\n");
                    SetHtmlText("Notes", notes.ToString().Trim());
                }
            }
            // This check does not compare user ids, so every panel with an open session on the
            // shared client takes the URL in info1.
            if (type == "COBROWSE_UPDATE")
            {
                if (this.cobrowser != null)
                {
                    cobrowser.Url = (string)info1;
                }
            }
        }
        void client_AllEvent(string name, string type, object info1, object info2, object info3)
        {
            if (name == "USER")
            {
                // When a user is added, a running push session is announced again so the visitor
                // receives the current page. Every USER event also refreshes the tab title.
                if (type == "ADDED")
                {
                    ResentStartPushUrl();
                }
                UpdateStatus();
            }
            if (name == "RAWSTCMSG")
            {
                var parameters = (string[])info1;
                var israting = type == "LSAGENTRATING";
            }
        }

        /// <summary>
        /// The Info page's tab shows the visitor's name. A known user is marked with their status
        /// only when it is not ONLINE. A user the client cannot find is marked Offline.
        /// </summary>
        void UpdateStatus()
        {
            // For example, "Ann" with status AWAY gives "Ann(AWAY)", and a user who cannot be
            // found gives "Ann(Offline)".
            var text = _customer.DisplayName;
            var user = _client.FindUser(_customer.UserId);
            if (user != null)
            {
                if (user.OnlineStatus != "ONLINE")
                {
                    text += "(" + user.OnlineStatus + ")";
                }
            }
            else
            {
                text += "(Offline)";
            }
            detailsPage.Text = text;
        }
        private void detailsToolStripButton_Click(object sender, EventArgs e)
        {
            using (CustomerDetailsForm dlg = new CustomerDetailsForm(_customer))
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.ShowDialog(this);
            }
        }
        private void notetextButton_Click(object sender, EventArgs e)
        {

            using (var note = new CustomerDataForm())
            {
                note.LoadCustomer(_customer);
                note.ShowDialog(this);
            }

        }
  
        /// <summary>
        /// Opens the details dialog modally, centred on this panel; the using block disposes it
        /// once it closes.
        /// </summary>
        private void detailsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (CustomerDetailsForm dlg = new CustomerDetailsForm(_customer))
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.ShowDialog(this);
            }
        }
        /// <summary>
        /// Opens CustomerDataForm loaded with this customer, modally over the panel.
        /// </summary>
        private void notesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var note = new CustomerDataForm())
            {
                note.LoadCustomer(_customer);
                note.ShowDialog(this);
            }
        }


        /// <summary>
        /// Raised by the Push URL toolbar button. The panel does nothing else on that click and
        /// leaves it to subscribers.
        /// </summary>
        public event EventHandler CoBrowseClick;

        private void detailsToolStripButton_MouseHover(object sender, EventArgs e)
        {
        }

        private void detailsToolStripButton_MouseLeave(object sender, EventArgs e)
        {
        }

        private void nudgeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Sends a BUZZ emotion through this chat's client.
            _client.SendEmotion("BUZZ");
        }
        private void pushURLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (CoBrowseClick != null)
            {
                CoBrowseClick(this, EventArgs.Empty);
            }
        }

        void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Pages are filled on first selection, and the Controls.Count check builds each page's
            // control only once. The Info and Push Page tabs already hold designer controls, so
            // nothing is added to them here.
            if (tabControl1.SelectedTab.Controls.Count == 0)
            {
                if (tabControl1.SelectedTab == geomapPage)
                {
                    var map = new GeoMap(_customer);
                    map.Dock = DockStyle.Fill;
                    geomapPage.Controls.Add(map);
                }
                if (tabControl1.SelectedTab == lognotePage)
                {
                    var note = new CustomerLognote(_customer);
                    note.Dock = DockStyle.Fill;
                    lognotePage.Controls.Add(note);
                }
                if (tabControl1.SelectedTab == cannedmsgpage)
                {
                    var note = new CannedMsgPanel(_client);
                    note.Dock = DockStyle.Fill;
                    cannedmsgpage.Controls.Add(note);
                }
            }
        }
        /// <summary>
        /// The open co-browse session, or null when there is none. While it is set, a second start
        /// is refused, and user re-adds and URL changes are sent to the visitor.
        /// </summary>
        CoBrowseCtrl cobrowser = null;

        void buttonStartPushUrl_Click(object sender, EventArgs e)
        {
            if (cobrowser != null)
            {
                return;
            }
            var url = this.tb_cobrowseurl.Text;
            var co = new CoBrowseCtrl(_client);
            // For URLs that GetShowWarning flags, the agent must confirm HttpsWarning before
            // anything is pushed.
            if (co.GetShowWarning(url))
            {
                if (!MyApp.Confirm(this, co.HttpsWarning, "SSL"))
                {
                    return;
                }
            }

            cobrowser = co;
            cobrowser.UrlChanged += new EventHandler(cobrowser_UrlChanged);
            cobrowser.CancelCoBrowse += new EventHandler(cobrowser_CancelCoBrowse);
            cobrowser.Url = url;
            cobrowser.CoStart();
            cobrowser.Dock = DockStyle.Fill;
            pushurlPage.Controls.Add(cobrowser);
            // Index 0 puts the browser at the front of the z-order, so, docked to fill like
            // panel1, it covers the URL entry panel.
            pushurlPage.Controls.SetChildIndex(cobrowser, 0);
            // The visitor is told to start and is then given the first URL. ResentStartPushUrl
            // repeats the same pair.
            _client.PushCTSMessage("LSAGENT_COMMAND", null, "COBROWSE_START");
            _client.PushCTSMessage("LSAGENT_COMMAND", null, "COBROWSE_UPDATE", url);
        }

        void cobrowser_CancelCoBrowse(object sender, EventArgs e)
        {
            // Declining leaves the session running. Clearing cobrowser afterwards lets the start
            // button open a new session.
            if (MyApp.Confirm(this, CancelPushUrlConfirmMessage, "Cancel"))
            {
                _client.PushCTSMessage("LSAGENT_COMMAND", null, "COBROWSE_STOP");
                cobrowser.CoStop();
                pushurlPage.Controls.Remove(cobrowser);
                cobrowser = null;
            }
        }
        void cobrowser_UrlChanged(object sender, EventArgs e)
        {
            // Each navigation inside the co-browser is sent to the visitor as a new URL.
            _client.PushCTSMessage("LSAGENT_COMMAND", null, "COBROWSE_UPDATE", cobrowser.Url);
        }
        void ResentStartPushUrl()
        {
            if (cobrowser != null)
            {
                _client.PushCTSMessage("LSAGENT_COMMAND", null, "COBROWSE_START");
                _client.PushCTSMessage("LSAGENT_COMMAND", null, "COBROWSE_UPDATE", cobrowser.Url);
            }
        }


        private void button_tagsnotes_Click(object sender, EventArgs e)
        {
            // The button is hidden in the designer. It opens CustomerDataForm for this user id via
            // LoadSession2.
            using (var note = new CustomerDataForm())
            {
                note.LoadSession2(_customer.UserId);
                note.ShowDialog(this);
            }
        }
    }
}

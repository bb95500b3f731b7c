/*
 * Lets an agent search, inspect and delete stored chat session records. The Search button sends
 * the filter fields as a SEARCHAGENTSESSIONS command, and incoming AGENTSESSION START and NEW
 * events clear and refill the session list. Picking a row loads an HTML template into the details
 * pane and fills its fields one at a time through a page script, with EncodeJScript escaping each
 * value. Agent and department names come from the client's last department XML. Load parses it
 * into the filter drop-downs, and a static cache shared by all instances holds it for the name
 * lookups. SetAgentMode and SetAdminMode restrict or reopen the agent filter and the delete
 * button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using RalmeMex.Controls;

namespace RalmeMex.Forms
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SessionsForm : Form
    {
        /// <summary>
        /// Text for the yes/no prompt that buttonDelete_Click shows before it sends the delete
        /// command.
        /// </summary>
        string DeleteSessionConfirmMessage = "Are you sure you want to delete the records that match the specified search criteria?";
        
        /// <summary>
        /// Static cache built by EnsureDoc and shared by every instance and by the static Find
        /// methods; _daxml holds the XML text the cache was built from, so a changed string
        /// triggers a rebuild.
        /// </summary>
        static XmlDocument _dadoc;
        static string _daxml;
        /// <summary>
        /// Agent elements in document order, so an agent listed under several departments appears
        /// once per department.
        /// </summary>
        static List<XmlElement> _agents;
        static List<XmlElement> _deps;

        /// <summary>
        /// Filter entries keyed by id. A later XML node with an id already seen replaces the
        /// earlier entry, so each id shows once in its combo box.
        /// </summary>
        Dictionary<string, DropDownItem> agents = new Dictionary<string, DropDownItem>();
        Dictionary<string, DropDownItem> departments = new Dictionary<string, DropDownItem>();

        private IContainer components = null;
        private ToolStrip toolStrip1;
        private ToolStripButton noteButton;
        private GroupBox groupBox3;
        private GroupBox groupBox4;
        private Label label1;
        private TextBox customerTextBox;
        private Label label2;
        private Label label3;
        private ComboBox departmentList;
        private TextBox emailTextBox;
        private Label label4;
        private Label label5;
        private DateTimePicker startDate;
        private DateTimePicker endDate;
        private Label label6;
        private ComboBox agentList;
        private TextBox ipaddrTextBox;
        private Label label7;
        private Button searchButton;
        private TextBox cultureTextBox;
        private Label label8;
        private Button buttonDelete;
        private ToolStripButton mailButton;
        private GroupBox groupBox1;
        private HtmlControl hc_info;
        private SessionList sessionList1;

        public SessionsForm()
        {
            InitializeComponent();
            MyApp.Init(this);
            sessionList1.SelectedSessionChanged += new EventHandler(sessionList1_SelectedSessionChanged);
            sessionList1.NoLoadSessionPermission += new EventHandler(sessionList1_NoLoadSessionPermission);
        }

        private void SessionsForm_Load(object sender, EventArgs e)
        {
            // The default search range starts at midnight seven days before today; endDate is left
            // unchanged.
            startDate.Value = DateTime.Now.Date.AddDays(-7);
            MyApp.AppClient.AllEvent += new ChatEventHandler(HandleChatEvent);
            // Removing a new delegate works because delegates compare equal by target and method,
            // so this unhooks the one added above. Without it the client would keep calling
            // HandleChatEvent on a disposed form.
            this.Disposed += delegate
            {
                MyApp.AppClient.AllEvent -= new ChatEventHandler(HandleChatEvent);
            };

            // Parsed separately from the static cache. "//agent" and "//department" match elements
            // at any depth, whereas EnsureDoc only looks at the root's departments and their
            // agents.
            XmlDocument dadoc = new XmlDocument();
            // An empty string is replaced by an empty <xml/> document, so both lists hold only the
            // "(All)" entry instead of LoadXml throwing on empty input.
            if (string.IsNullOrEmpty(MyApp.AppClient.LastDepartmentXml))
            {
                dadoc.LoadXml("<xml/>");
            }
            else
            {
                dadoc.LoadXml(MyApp.AppClient.LastDepartmentXml);
            }
            foreach (XmlElement agentNode in dadoc.SelectNodes("//agent"))
            {
                DropDownItem a = new DropDownItem();
                a.Id = agentNode.GetAttribute("userid");
                a.Name = agentNode.GetAttribute("name");
                agents[a.Id] = a;
            }
            foreach (XmlElement deptnode in dadoc.SelectNodes("//department"))
            {
                DropDownItem a = new DropDownItem();
                a.Id = deptnode.GetAttribute("departmentid");
                a.Name = deptnode.GetAttribute("name");
                departments[a.Id] = a;
            }

            // "(All)" keeps a null Id, which search and delete send as the agent or department
            // filter. The same instance heads both combo boxes.
            DropDownItem all = new DropDownItem();
            all.Name = " (All) ";
            agentList.Items.Add(all);
            foreach (DropDownItem user in agents.Values)
            {
                agentList.Items.Add(user);
            }
            // Selecting the first entry keeps SelectedItem non-null for the casts in the search
            // and delete handlers.
            agentList.SelectedIndex = 0;

            departmentList.Items.Add(all);
            foreach (DropDownItem user in departments.Values)
            {
                departmentList.Items.Add(user);
            }
            departmentList.SelectedIndex = 0;
        }



        /// <summary>
        /// Asks for an address, prefilled with the agent's own Email property, and sends a SENDMAIL
        /// command carrying the selected session's id. It does nothing without a selection and
        /// stops on an empty answer or one lacking "@"; a missing connection gets an alert.
        /// </summary>
        public void Email()
        {
            if (sessionList1.GetSelectedSession() == null) return;
            if (!MyApp.AppClient.IsConnected())
            {
                MyApp.Alert(this, "You need to connect to server for this function", "Error");
                return;
            }
            string email;
            email = MyApp.Prompt(this,"Please specify the email address", "Send Mail", 
                MyApp.AppClient.MyInfo.PrivateProperties["Email"]);
            if (string.IsNullOrEmpty(email)) return;
            if (email.IndexOf("@") == -1) return;
            MyApp.AppClient.PushCTSMessage("LSAGENT_COMMAND", null, "SENDMAIL", email, "Session", sessionList1.GetSelectedSession().SessionId.ToString());
            // The confirmation appears right after the command is pushed; no reply is awaited.
            MessageBox.Show("The email has been sent.");
        }

        

        /// <summary>
        /// Clears and disables the agent filter, then selects the entry whose Id the client reports
        /// as its own.
        /// </summary>
        public void SetAgentMode()
        {
            agentList.SelectedIndex = -1;
            agentList.Enabled = false;
            foreach (DropDownItem item in agentList.Items)
            {
                if (MyApp.AppClient.IsMyInfo(item.Id))
                {
                    agentList.SelectedItem = item;
                    // The early return leaves buttonDelete as it was. The line below runs only
                    // when no entry matched, with the selection still at -1.
                    return;
                }
            }
            buttonDelete.Visible = false;
        }

        /// <summary>
        /// Reopens the agent filter at "(All)" and shows the delete button; buttonDelete_Click
        /// still checks the admin flag itself.
        /// </summary>
        public void SetAdminMode()
        {
            agentList.Enabled = true;
            agentList.SelectedIndex = 0;
            buttonDelete.Visible = true;
        }

        /// <summary>
        /// Dispatches client events by name and type. info1 carries a SupportSession for
        /// AGENTSESSION NEW and a string array for raw LSAGENT_COMMAND messages.
        /// </summary>
        void HandleChatEvent(string name, string type, object info1, object info2, object info3)
        {
            if (name == "AGENTSESSION")
            {
                // START empties the list so the next rows replace the previous result set. It does
                // not return, but the checks below do not match this name.
                if (type == "START")
                {
                    sessionList1.ClearRows();
                }
                if (type == "NEW")
                {
                    sessionList1.AddSession((SupportSession)info1);
                    return;
                }
            }
            if (name == "RAWSTCMSG" && type == "LSAGENT_COMMAND")
            {
                string[] parts = (string[])info1;
                // For SESSIONDATA, parts[1] is a session id and parts[2] the customer data XML.
                // The data is applied only if that session is among the listed rows; otherwise it
                // is ignored.
                if (parts[0] == "SESSIONDATA")
                {
                    foreach (SupportSession session in sessionList1.GetSessions())
                    {
                        if (parts[1] == session.SessionId.ToString())
                        {
                            CustomerData cd = new CustomerData();
                            cd.FromXml(parts[2]);
                            if (cd.Note.Count == 0)
                            { noteButton.Text = "Notes"; noteButton.ToolTipText = ""; }
                            else
                            {
                                // The label shows the last note row. Texts longer than 12
                                // characters are cut to 10 plus "..": "Customer called back" (20
                                // characters) becomes "Customer c..", while a 12-character note
                                // stays whole.
                                string t = cd.Note[cd.Note.Count - 1].NoteText.Trim();
                                if (t.Length > 12) t = t.Substring(0, 10) + "..";
                                noteButton.Text = t;
                                // The tooltip lists every note, one per line, with the trailing
                                // line break trimmed off.
                                StringBuilder sb = new StringBuilder();
                                foreach (CustomerData.NoteRow row in cd.Note.Rows)
                                    sb.Append(row.NoteText).Append("\r\n");
                                noteButton.ToolTipText = sb.ToString().Trim();
                            }
                            return;
                        }
                    }
                    return;
                }
            }
        }

        private void noteButton_Click(object sender, EventArgs e)
        {
            if (sessionList1.GetSelectedSession() == null) return;
            // The using block disposes the dialog once ShowDialog returns.
            using (CustomerDataForm f = new CustomerDataForm())
            {
                f.LoadSession(sessionList1.GetSelectedSession());
                f.ShowDialog(this);
            }
        }

        private void mailButton_Click(object sender, EventArgs e)
        {
            if (sessionList1.GetSelectedSession() == null) return;
            using (SendMailForm f = new SendMailForm())
            {
                // Prefills the recipient with the session's email and the subject with "To:" plus
                // its display name.
                f.SendTo = sessionList1.GetSelectedSession().Email;
                f.Subject = "To:" + sessionList1.GetSelectedSession().DisplayName;
                f.ShowDialog(this);
            }
        }

        /// <summary>
        /// Sends the filters in a fixed order: start, end, agent id, department id, name, email,
        /// IP, culture. Dates go as yyyy-MM-dd with the time dropped, and empty text boxes go as
        /// empty strings.
        /// </summary>
        private void searchButton_Click(object sender, EventArgs e)
        {
            string d1 = startDate.Value.ToString("yyyy-MM-dd");
            string d2 = endDate.Value.ToString("yyyy-MM-dd");
            string uid = ((DropDownItem)agentList.SelectedItem).Id;
            string depid = ((DropDownItem)departmentList.SelectedItem).Id;
            string customer = customerTextBox.Text.Trim();
            string email = emailTextBox.Text.Trim();
            string ipaddr = ipaddrTextBox.Text.Trim();
            string culture = cultureTextBox.Text.Trim();

            // Nothing comes back from this call; the list changes only through AGENTSESSION
            // events.
            MyApp.AppClient.PushCTSMessage("LSAGENT_COMMAND", null, "SEARCHAGENTSESSIONS",
                d1, d2, uid, depid, customer, email, ipaddr, culture);
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            // The admin flag is checked here regardless of whether the button is visible.
            if (!MyApp.AppClient.MyInfo.IsAdmin)
            {
                MessageBox.Show(Localizer.Instance.GetString("CS_MESSAGE_DELETESESSIONADMINONLY"));
                return;
            }
            if (!MyApp.Confirm(this, DeleteSessionConfirmMessage, "Delete")) return;
            // Uses the same filters and argument order as searchButton_Click, with
            // DELETEAGENTSESSIONS as the command.
            string d1 = startDate.Value.ToString("yyyy-MM-dd");
            string d2 = endDate.Value.ToString("yyyy-MM-dd");
            string uid = ((DropDownItem)agentList.SelectedItem).Id;
            string depid = ((DropDownItem)departmentList.SelectedItem).Id;
            string customer = customerTextBox.Text.Trim();
            string email = emailTextBox.Text.Trim();
            string ipaddr = ipaddrTextBox.Text.Trim();
            string culture = cultureTextBox.Text.Trim();
            MyApp.AppClient.PushCTSMessage("LSAGENT_COMMAND", null, "DELETEAGENTSESSIONS",
               d1, d2, uid, depid, customer, email, ipaddr, culture);
            // The list is cleared locally right after sending, without waiting for any answer.
            sessionList1.ClearRows();
        }

        private void sessionList1_NoLoadSessionPermission(object sender, EventArgs e)
        {
            hc_info.LoadAboutBlank("Access Denied.");
        }

        /// <summary>
        /// A cleared selection blanks the pane. Otherwise the template is reloaded on every change
        /// before any field is set, since SetHtmlText calls a script function that the page must
        /// define.
        /// </summary>
        private void sessionList1_SelectedSessionChanged(object sender, EventArgs e)
        {
            SupportSession session = sessionList1.GetSelectedSession();
            if (session == null)
            {
                hc_info.LoadAboutBlank("");
                return;
            }

            hc_info.LoadDocument(MyApp.CombineBaseDir("templates/sessioninfo.html"), true);
            // The control's own DPI zoom is turned off. Above 101 DPI, the body instead gets a CSS
            // zoom of RealDPI/100, and its width shrinks by the same factor so the zoomed body
            // still fits: at 150, zoom 1.5 and width about 66%.
            hc_info.ApplyDPIZoom = false;
            if (MyApp.RealDPI > 101)
            {
                ((mshtml.IHTMLStyle3)((mshtml.DispHTMLDocument)hc_info.Document).body.style).zoom = Convert.ToString(MyApp.RealDPI / 100f);
                ((mshtml.DispHTMLDocument)hc_info.Document).body.style.width = ((10000 / MyApp.RealDPI).ToString() + "%");
            }

            SetHtmlText("Subsite", MyApp.SiteUrl);
            SetHtmlText("Mainsite", MyApp.RalmeMexWebsite);
            SetHtmlText("UserId", session.CustomerId);
            SetHtmlText("UserName", session.DisplayName);
            SetHtmlText("DisplayName", session.DisplayName);
            SetHtmlText("Email", session.Email);
            SetHtmlText("Department", FindDepartmentName(session.DepartmentId.ToString()));
            SetHtmlText("Question", session.Question);
            SetHtmlText("Platform", session.Platform);
            SetHtmlText("Browser", session.Browser);
            SetHtmlText("Culture", session.Culture);
            SetHtmlText("IPAddress", session.IPAddress);
            SetHtmlText("Url", session.PageUrl);
            SetHtmlText("Hostname", session.CalcHostname());
            SetHtmlText("Referrer", session.Referrer);
            SetHtmlText("PageTitle", session.PageTitle);
            SetHtmlText("ProductKey", session.ProductKey);
            SetHtmlText("ProductName", session.ProductName);
            SetHtmlText("ContextData", session.ContextData);
            SetHtmlText("CustomData", session.CustomData);
            // Geodata fields are set only when the session carries IPData; otherwise the template
            // keeps whatever it shows.
            if (session.IPData != null)
            {
                SetHtmlText("CountryCode", session.IPData.CountryCode);
                SetHtmlText("CountryName", session.IPData.CountryName);
                SetHtmlText("RegionName", session.IPData.RegionCode);
                SetHtmlText("RegionName", session.IPData.RegionName);
                SetHtmlText("City", session.IPData.City);
                SetHtmlText("Latitude", session.IPData.Latitude);
                SetHtmlText("Longitude", session.IPData.Longitude);
            }
            string ratinghtml = "";
            // The rating div is 16 px per rating point with a non-repeating background, so its
            // width crops the image: a rating of 3 gives 48 px. Zero or less leaves the field
            // empty.
            if (session.AgentRating > 0)
            {
                ratinghtml = "<div style='display:inline-block;width:" + (session.AgentRating * 16) + "px;height:16px;background-image:url(" +
                    MyApp.GetMainSiteUrlBase() + "/images/star_5.gif);background-repeat:no-repeat;'></div>";
            }
            SetHtmlText("AgentRatingHTML", ratinghtml);
            SetHtmlText("Department", FindDepartmentName(session.DepartmentId.ToString()));
            SetHtmlText("BeginTime", session.BeginTime.ToString("yyyy-MM-dd HH:mm:ss"));
            SetHtmlText("ActiveTime", session.ActiveTime.ToString("yyyy-MM-dd HH:mm:ss"));
            // Duration uses only the hours, minutes and seconds parts, so whole days drop out: 1
            // day 2 h 5 min 3 s shows "02:05:03".
            TimeSpan ts = session.ActiveTime - session.BeginTime;
            string tss = ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00");
            SetHtmlText("Duration", tss);

            // Each app setting is also sent as a field, after the session fields, so a setting
            // with the same key overwrites the session value.
            foreach (KeyValuePair<string, string> kv in MyApp.Settings)
            {
                SetHtmlText(kv.Key, kv.Value);
            }

            // The update callback may run after the user has picked another row. Comparing against
            // the current selection keeps a late lookup from writing into a different session's
            // page.
            IPInfo ipinfo = new IPInfo(session.IPAddress, session.IPData);
            ipinfo.RunUpdateHandler(delegate {
                if (sessionList1.GetSelectedSession() != session) return;
                SetHtmlText("Location", ipinfo.CountryAndCity);
                SetHtmlText("IPHostname", ipinfo.Hostname);
                SetHtmlText("MapUrl", ipinfo.GetMapPageUrl());
                SetHtmlText("Done", "Done");
            }, true);
        }

        /// <summary>
        /// Builds the call _set_property('name','text') and runs it in the page. Both parts go
        /// through EncodeJScript, so quotes or line breaks in a value cannot end the string
        /// literal.
        /// </summary>
        private void SetHtmlText(string name, string text)
        {
            ((mshtml.DispHTMLDocument)hc_info.Document).parentWindow.execScript("_set_property('" + EncodeJScript(name) + "','" + EncodeJScript(text) + "')", "JavaScript");
        }

        /// <summary>
        /// Returns "" for null, and the input itself when it has no special characters. The
        /// StringBuilder is created only at the first special character, copying everything before
        /// it. Backslash, both quote marks, CR, LF, &lt;, &gt; and &amp; become \xHH escapes, so
        /// "a'b" becomes "a\x27b"; every other character, non-ASCII included, passes through
        /// unchanged.
        /// </summary>
        public static string EncodeJScript(string str)
        {
            if (str == null) return "";
            string baseCharSet = "0123456789ABCDEF";

            StringBuilder sb = null;
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];

                if (c == '\\' || c == '"' || c == '\'' || c == '>' || c == '<' || c == '&' || c == '\r' || c == '\n') // special char
                {
                    if (sb == null)
                    {
                        sb = new StringBuilder();
                        if (i > 0)
                            sb.Append(str, 0, i);
                    }
                    if (c == '\\')
                    {
                        sb.Append(@"\x5C");
                    }
                    else if (c == '\"')
                    {
                        sb.Append(@"\x22");
                    }
                    else if (c == '\'')
                    {
                        sb.Append(@"\x27");
                    }
                    else if (c == '\r')
                    {
                        sb.Append(@"\x0D");
                    }
                    else if (c == '\n')
                    {
                        sb.Append(@"\x0A");
                    }
                    else if (c == '<')
                    {
                        sb.Append(@"\x3C");
                    }
                    else if (c == '>')
                    {
                        sb.Append(@"\x3E");
                    }
                    else if (c == '&')
                    {
                        sb.Append(@"\x26");
                    }
                    else {
                        char t = c;   // t is a char value to encode
                        int a1 = t & 0xf;
                        int a2 = (t & 0xf0) / 0x10;
                        sb.Append(@"\x");
                        sb.Append(baseCharSet[a2]);
                        sb.Append(baseCharSet[a1]);
                    }
                }
                else if (sb != null)
                {
                    sb.Append(c);
                }
            }

            if (sb != null)
            {
                return (sb.ToString());
            }
            else
            {
                return (str);
            }
        }




        /// <summary>
        /// Rebuilds the static cache only when LastDepartmentXml differs from the cached text; an
        /// empty string clears all four fields. Only the root's department children, and the agent
        /// children of those, are collected.
        /// </summary>
        static void EnsureDoc()
        {
            string xml = MyApp.AppClient.LastDepartmentXml;
            if (string.IsNullOrEmpty(xml))
            {
                _dadoc = null;
                _daxml = null;
                _agents = null;
                _deps = null;
                return;
            }
            if (_dadoc != null && _daxml == xml) return;
            // The lists are dropped before parsing, so if LoadXml throws, the finders see no lists
            // rather than lists from older XML. The other fields are stored only after a full
            // parse.
            _agents = null;
            _deps = null;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            List<XmlElement> agents = new List<XmlElement>();
            List<XmlElement> deps = new List<XmlElement>();
            foreach (XmlElement dep in doc.DocumentElement.SelectNodes("department"))
            {
                deps.Add(dep);
                foreach (XmlElement agent in dep.SelectNodes("agent"))
                {
                    agents.Add(agent);
                }
            }
            _daxml = xml;
            _dadoc = doc;
            _agents = agents;
            _deps = deps;
        }

        /// <summary>
        /// Matches userid case-insensitively against the cached agents. The first match wins, and
        /// "" comes back when there is no data or no match.
        /// </summary>
        public static string FindAgentName(string agentid)
        {
            EnsureDoc();
            if (_agents == null) return "";
            foreach (XmlElement agent in _agents)
            {
                if (string.Equals(agent.GetAttribute("userid"), agentid, StringComparison.OrdinalIgnoreCase))
                {
                    return agent.GetAttribute("name");
                }
            }
            return "";
        }

        /// <summary>
        /// Same lookup over departments, but it returns the id itself when nothing matches, so the
        /// details pane shows the raw id instead of a blank.
        /// </summary>
        public static string FindDepartmentName(string depid)
        {
            EnsureDoc();
            if (_deps == null) return depid;
            foreach (XmlElement dep in _deps)
            {
                if (string.Equals(dep.GetAttribute("departmentid"), depid, StringComparison.OrdinalIgnoreCase))
                {
                    return dep.GetAttribute("name");
                }
            }
            return depid;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The search group is docked at the top with the filters and the Search
        /// and Delete buttons. The details group is docked right, holding the toolbar and the HTML
        /// pane. The records group is anchored on all sides around the session list. Fonts are set
        /// in pixels with AutoScaleMode.None, so nothing is scaled automatically.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SessionsForm));
            this.toolStrip1 = new ToolStrip();
            this.noteButton = new ToolStripButton();
            this.mailButton = new ToolStripButton();
            this.groupBox3 = new GroupBox();
            this.buttonDelete = new Button();
            this.searchButton = new Button();
            this.cultureTextBox = new TextBox();
            this.label8 = new Label();
            this.ipaddrTextBox = new TextBox();
            this.label7 = new Label();
            this.endDate = new DateTimePicker();
            this.label6 = new Label();
            this.startDate = new DateTimePicker();
            this.label5 = new Label();
            this.emailTextBox = new TextBox();
            this.label4 = new Label();
            this.customerTextBox = new TextBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.agentList = new ComboBox();
            this.departmentList = new ComboBox();
            this.label3 = new Label();
            this.groupBox4 = new GroupBox();
            this.hc_info = new HtmlControl();
            this.groupBox1 = new GroupBox();
            this.sessionList1 = new SessionList();
            this.toolStrip1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = SystemColors.MenuBar;
            this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.noteButton, this.mailButton });
            this.toolStrip1.Location = new Point(3, 19);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = ToolStripRenderMode.System;
            this.toolStrip1.Size = new Size(376, 25);
            this.toolStrip1.TabIndex = 4;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // noteButton
            // 
            this.noteButton.Image = RalmeMex.Properties.Resources.tag;
            this.noteButton.ImageTransparentColor = Color.Magenta;
            this.noteButton.Name = "noteButton";
            this.noteButton.Size = new Size(109, 22);
            this.noteButton.Text = "Tags && Notes";
            this.noteButton.Click += new EventHandler(this.noteButton_Click);
            // 
            // mailButton
            // 
            this.mailButton.Image = RalmeMex.Properties.Resources.mail;
            this.mailButton.ImageTransparentColor = Color.Magenta;
            this.mailButton.Name = "mailButton";
            this.mailButton.Size = new Size(92, 22);
            this.mailButton.Text = "Send Email";
            this.mailButton.Click += new EventHandler(this.mailButton_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.buttonDelete);
            this.groupBox3.Controls.Add(this.searchButton);
            this.groupBox3.Controls.Add(this.cultureTextBox);
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.ipaddrTextBox);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.endDate);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.startDate);
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Controls.Add(this.emailTextBox);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.customerTextBox);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.agentList);
            this.groupBox3.Controls.Add(this.departmentList);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Dock = DockStyle.Top;
            this.groupBox3.Location = new Point(4, 4);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(1047, 78);
            this.groupBox3.TabIndex = 5;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Search";
            // 
            // buttonDelete
            // 
            this.buttonDelete.Image = RalmeMex.Properties.Resources.delete;
            this.buttonDelete.Location = new Point(736, 44);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new Size(90, 22);
            this.buttonDelete.TabIndex = 23;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
            // 
            // searchButton
            // 
            this.searchButton.Image = RalmeMex.Properties.Resources.search;
            this.searchButton.Location = new Point(736, 17);
            this.searchButton.Name = "searchButton";
            this.searchButton.Size = new Size(90, 22);
            this.searchButton.TabIndex = 22;
            this.searchButton.Text = "Search";
            this.searchButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.searchButton.UseVisualStyleBackColor = true;
            this.searchButton.Click += new EventHandler(this.searchButton_Click);
            // 
            // cultureTextBox
            // 
            this.cultureTextBox.Location = new Point(606, 43);
            this.cultureTextBox.Name = "cultureTextBox";
            this.cultureTextBox.Size = new Size(112, 23);
            this.cultureTextBox.TabIndex = 15;
            // 
            // label8
            // 
            this.label8.Location = new Point(548, 43);
            this.label8.Name = "label8";
            this.label8.Size = new Size(52, 18);
            this.label8.TabIndex = 15;
            this.label8.Text = "Culture";
            this.label8.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // ipaddrTextBox
            // 
            this.ipaddrTextBox.Location = new Point(430, 43);
            this.ipaddrTextBox.Name = "ipaddrTextBox";
            this.ipaddrTextBox.Size = new Size(112, 23);
            this.ipaddrTextBox.TabIndex = 13;
            // 
            // label7
            // 
            this.label7.ImageAlign = ContentAlignment.MiddleLeft;
            this.label7.Location = new Point(372, 43);
            this.label7.Name = "label7";
            this.label7.Size = new Size(52, 18);
            this.label7.TabIndex = 13;
            this.label7.Text = "IP";
            this.label7.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // endDate
            // 
            this.endDate.Format = DateTimePickerFormat.Short;
            this.endDate.Location = new Point(254, 43);
            this.endDate.Name = "endDate";
            this.endDate.Size = new Size(112, 23);
            this.endDate.TabIndex = 11;
            // 
            // label6
            // 
            this.label6.Location = new Point(215, 43);
            this.label6.Name = "label6";
            this.label6.Size = new Size(27, 18);
            this.label6.TabIndex = 10;
            this.label6.Text = "End";
            this.label6.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // startDate
            // 
            this.startDate.Format = DateTimePickerFormat.Short;
            this.startDate.Location = new Point(56, 43);
            this.startDate.Name = "startDate";
            this.startDate.Size = new Size(112, 23);
            this.startDate.TabIndex = 9;
            // 
            // label5
            // 
            this.label5.Location = new Point(6, 43);
            this.label5.Name = "label5";
            this.label5.Size = new Size(49, 18);
            this.label5.TabIndex = 8;
            this.label5.Text = "Start";
            this.label5.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // emailTextBox
            // 
            this.emailTextBox.Location = new Point(606, 18);
            this.emailTextBox.Name = "emailTextBox";
            this.emailTextBox.Size = new Size(112, 23);
            this.emailTextBox.TabIndex = 7;
            // 
            // label4
            // 
            this.label4.Location = new Point(548, 18);
            this.label4.Name = "label4";
            this.label4.Size = new Size(42, 18);
            this.label4.TabIndex = 6;
            this.label4.Text = "Email";
            this.label4.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // customerTextBox
            // 
            this.customerTextBox.Location = new Point(430, 18);
            this.customerTextBox.Name = "customerTextBox";
            this.customerTextBox.Size = new Size(112, 23);
            this.customerTextBox.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.Location = new Point(372, 18);
            this.label2.Name = "label2";
            this.label2.Size = new Size(52, 18);
            this.label2.TabIndex = 2;
            this.label2.Text = "Name";
            this.label2.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label1
            // 
            this.label1.Location = new Point(7, 18);
            this.label1.Name = "label1";
            this.label1.Size = new Size(49, 18);
            this.label1.TabIndex = 0;
            this.label1.Text = "Agent";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // agentList
            // 
            this.agentList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.agentList.FormattingEnabled = true;
            this.agentList.Location = new Point(56, 18);
            this.agentList.Name = "agentList";
            this.agentList.Size = new Size(112, 23);
            this.agentList.TabIndex = 1;
            // 
            // departmentList
            // 
            this.departmentList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.departmentList.FormattingEnabled = true;
            this.departmentList.Location = new Point(254, 18);
            this.departmentList.Name = "departmentList";
            this.departmentList.Size = new Size(112, 23);
            this.departmentList.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.Location = new Point(174, 18);
            this.label3.Name = "label3";
            this.label3.Size = new Size(80, 18);
            this.label3.TabIndex = 4;
            this.label3.Text = "Department";
            this.label3.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.hc_info);
            this.groupBox4.Controls.Add(this.toolStrip1);
            this.groupBox4.Dock = DockStyle.Right;
            this.groupBox4.Location = new Point(669, 82);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new Size(382, 500);
            this.groupBox4.TabIndex = 6;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Details";
            // 
            // hc_info
            // 
            this.hc_info.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.hc_info.Location = new Point(6, 45);
            this.hc_info.Name = "hc_info";
            this.hc_info.Size = new Size(370, 452);
            this.hc_info.TabIndex = 5;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.sessionList1);
            this.groupBox1.Location = new Point(4, 82);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(665, 500);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Records";
            // 
            // sessionList1
            // 
            this.sessionList1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.sessionList1.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.sessionList1.Location = new Point(3, 17);
            this.sessionList1.Name = "sessionList1";
            this.sessionList1.Size = new Size(656, 483);
            this.sessionList1.TabIndex = 0;
            // 
            // SessionsForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(1055, 586);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.Name = "SessionsForm";
            this.Padding = new Padding(4);
            this.Text = "Chat Records";
            this.Load += new EventHandler(this.SessionsForm_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        
        #region View
        /// <summary>
        /// Combo box entry. ToString returns Name, which is what the combo boxes display; Id stays
        /// null for "(All)".
        /// </summary>
        public class DropDownItem
        {
            private string _id;
            private string _name;
            public string Id { get { return _id; } set { _id = value; } }
            public string Name { get { return _name; } set { _name = value; } }
            public override string ToString()
            {
                return _name; 
            }
        }

        #endregion View
    }
}

/*
 * A Windows Forms control that shows chat visitors waiting for an agent in an HTML table, alerts
 * the agent about them, and can accept or invite visitors automatically. Customer events from
 * MyApp.AppClient pass through AppClient_Event_Customer, which adds, refreshes or removes
 * VisitorRow entries and calls ShowRequestNotify and AutoInviteOrAccept. ShowRequestNotify records
 * per-visitor alert state in the static waitdict, which a 3-second timer walks again to re-alert
 * visitors still in WAIT. Buttons drawn in each row's detail HTML call back into ItemCommand
 * through the table's external script target.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using mshtml;
using DLLItem;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using RalmeMex.Forms;
using System.Threading;
using System.Drawing.Drawing2D;

namespace RalmeMex.Controls
{
    /// <summary>
    /// Exposing this control to COM lets the detail-row script call
    /// window.external.Target.ItemCommand, since ExternalTarget is set to this instance.
    /// </summary>
    [ComVisible(true)]
    public class MyVisitorQueue : UserControl
    {
        /// <summary>
        /// Hosts the visitor rows; every row added to it in this control is a VisitorRow, which the
        /// casts in the comparers and loops depend on.
        /// </summary>
        private TableControl _tablecontrol;

        public string TextIgnored = "(Ignored)";

        /// <summary>
        /// Static, so all queue controls share it; keyed by UserId without regard to case and
        /// stamped each time a WAIT event for that visitor gets past the department-data check.
        /// </summary>
        public static Dictionary<string, DateTime> LastWaitTimeMap = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Builds the table and its three columns, docks it to fill the area left by the bottom
        /// button panel, and starts the re-alert timer.
        /// </summary>
        public MyVisitorQueue()
        {
            InitializeComponent();

            MyApp.Init(this);


            TableOption tableopt = new TableOption();
            _tablecontrol = new TableControl(tableopt);
            // The Compare delegates below order rows by display name, department and start time,
            // with sorting switched off through DisableSort.
            _tablecontrol.DisableSort();

            _tablecontrol.AddColumn("Name", Localizer.Instance.GetString("CS_COLUMN_NAME")).Compare = (r1, r2) =>
                {
                    var row1 = (VisitorRow)r1;
                    var row2 = (VisitorRow)r2;

                    return String.Compare(row1._cust.DisplayName, row2._cust.DisplayName);
                };

            _tablecontrol.AddColumn("Department", Localizer.Instance.GetString("CS_COLUMN_DEPARTMENT")).Compare = (r1, r2) =>
            {
                var row1 = (VisitorRow)r1;
                var row2 = (VisitorRow)r2;

                return String.Compare(row1._cust.Department, row2._cust.Department);
            };

            _tablecontrol.AddColumn("Duration", Localizer.Instance.GetString("CS_COLUMN_DURATION")).Compare = (r1, r2) =>
                {
                    var row1 = (VisitorRow)r1;
                    var row2 = (VisitorRow)r2;

                    return row1._cust.BeginTime.CompareTo(row2._cust.BeginTime);
                }; 
 
            _tablecontrol.Dock = DockStyle.Fill;
            // Makes this control the object behind window.external.Target for the HTML buttons
            // built in AddDetailButton.
            _tablecontrol.ExternalTarget = this;
            Controls.Add(_tablecontrol);
            // Index 0 puts the table first in the z-order, so the bottom-docked panel is laid out
            // before the fill-docked table takes the remaining space.
            Controls.SetChildIndex(_tablecontrol, 0);
            _tablecontrol.ShowDetails = true;


            // Text the table shows when it has no rows.
            _tablecontrol.GetNoDataDiv().innerText = Localizer.Instance.GetString("CS_LABEL_EMPTYQUEUE");


            // This timer is not added to components, so Dispose does not release it; the Tick
            // handler disposes it once the control is gone.
            checkfreqtimer = new System.Windows.Forms.Timer();

            checkfreqtimer.Interval = 3000;
            checkfreqtimer.Tick += new System.EventHandler(this.checkfreqtimer_Tick);
            checkfreqtimer.Start();
        }

        /// <summary>
        /// Alert state per visitor, keyed by UserId without regard to case and shared by every
        /// instance; written under a lock in ShowRequestNotify.
        /// </summary>
        private static Dictionary<string, WaitInfo> waitdict = new Dictionary<string, WaitInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// How often and when a visitor was last announced, so ShowRequestNotify can enforce the
        /// minimum interval and the repeat limit.
        /// </summary>
        private class WaitInfo
        {
            public ChatCustomer Customer;
            public DateTime ActiveTime;
            public DateTime NotifyTime;
            public int NotifyCount;
        }

        System.Windows.Forms.Timer checkfreqtimer;

        /// <summary>
        /// Every 3 seconds, refreshes each tracked visitor from the client and re-alerts those
        /// still in WAIT without marking them active.
        /// </summary>
        void checkfreqtimer_Tick(object sender, EventArgs e)
        {
            // Stops and releases this timer once the control is disposed, as nothing else disposes
            // it.
            if (IsDisposed)
            {
                checkfreqtimer.Dispose();
                return;
            }

            // Walks a copy because ShowRequestNotify may replace entries in waitdict, and changing
            // a dictionary while enumerating it throws.
            foreach (var item in new List<WaitInfo>(waitdict.Values))
            {
                // Visitors the client no longer knows about are skipped but keep their entry.
                var cust = MyApp.AppClient.FindCustomer(item.Customer.UserId);
                if (cust != null)
                {
                    item.Customer = cust;

                    if (item.Customer.Status == "WAIT")
                    {
                        ShowRequestNotify(item.Customer,false);
                    }
                }
            }
        }

        /// <summary>
        /// Runs a row command sent by the detail-row buttons: "accept", "details" or "block". Each
        /// row with a matching UserId gets the command, and unknown command names do nothing.
        /// </summary>
        public void ItemCommand(string custid,string cmdname)
        {
            var rows = _tablecontrol.GetRows();
            foreach (VisitorRow row in rows)
            {
                if (row._cust.UserId != custid)
                    continue;

                switch (cmdname)
                {
                    case "accept":
                        MyApp.DoAcceptCustomer(custid);
                        break;
                    case "details":
                        // Modal details dialog centred on screen; the using block disposes it when
                        // it closes.
                        using (var form = new CustomerDetailsForm(row._cust))
                        {
                            form.Owner = this.FindForm();
                            form.StartPosition = FormStartPosition.CenterScreen;
                            form.ShowDialog();
                        }
                        break;
                    case "block":

                        // Builds a sized dialog holding a WebBrowser that loads the ban page for
                        // this visitor, with the visitor's IP address in the title.
                        var form1 = new Form() { AutoScaleMode = AutoScaleMode.None, StartPosition = FormStartPosition.CenterParent, Width = MyApp.CalcSizeByDPI(600), Height = MyApp.CalcSizeByDPI(400) };
                        var web1 = new WebBrowser();
                        web1.Dock = DockStyle.Fill;
                        form1.Controls.Add(web1);
                        MyApp.Init(form1);

                        web1.Navigate(MyApp.LoginToSubsiteUrl("/webconsole/dialogs/aspx/ban.aspx?userid=" + row._cust.UserId));


                        form1.Text = "Ban " + row._cust.IPAddress;
                        form1.ShowDialog(this);
                        break;
                }
            }
        }

        /// <summary>
        /// Hooks client events on load and unhooks them in Disposed, so a disposed control is no
        /// longer called by the client.
        /// </summary>
        private void MyVisitorQueue_Load(object sender, EventArgs e)
        {
            MyApp.AppClient.Connected += AppClient_Connected;

            // Attach to all chat events
            MyApp.AppClient.AttachChatEvent("CUSTOMER", AppClient_Event_Customer);
            MyApp.AppClient.AttachChatEvent("MYINFO", AppClient_Event_MyInfo);

            this.Disposed += (a, b) =>
                {
                    MyApp.AppClient.Connected -= AppClient_Connected;

                    // Detach from all chat events
                    MyApp.AppClient.DetachChatEvent("CUSTOMER", AppClient_Event_Customer);
                    MyApp.AppClient.DetachChatEvent("MYINFO", AppClient_Event_MyInfo);

                };

            // When the client is already connected the Connected event has passed, so the table is
            // filled now.
            if (MyApp.AppClient.IsConnected())
            {
                AppClient_Connected(sender, e);
            }
        }

        /// <summary>
        /// Rebuilds the table from the client's current customer list by replaying WAIT and VISIT
        /// customers as "ADDED" events.
        /// </summary>
        private void AppClient_Connected(object sender, EventArgs e)
        {
            _tablecontrol.ClearRows();
            foreach (var cust in MyApp.AppClient.Customers)
            {
                // WAIT customers get a row; VISIT customers take the else branch in
                // AppClient_Event_Customer, which only runs auto-invite and removes any row they
                // have.
                if (cust.Status == "WAIT")
                {
                    AppClient_Event_Customer("CUSTOMER", "ADDED", cust, null, null);
                }

                if (cust.Status == "VISIT")
                {
                    AppClient_Event_Customer("CUSTOMER", "ADDED", cust, null, null);
                }
            }

            // With no rows there is nothing for Accept First One to accept.
            buttonAcceptFirst.Enabled = _tablecontrol.RowCount > 0;
        }


        private static bool IsMatch(string stringParts, string stringToCheck, bool matchword)
        {
            if (stringParts == null || stringParts.Length == 0)
                return false;

            if (stringToCheck == null || stringToCheck.Length == 0)
                return false;

            stringToCheck = stringToCheck.ToLower();
            // Empty pieces from doubled separators such as "a||b" are skipped, so they cannot
            // match every string through Contains("").
            foreach (var itemstr in stringParts.Split('|', ',', '/', '\r', '\n'))
            {
                var it = itemstr.Trim().ToLower();
                if (it.Length == 0)
                    continue;

                if (matchword)
                {
                    if (stringToCheck.Equals(it))
                        return true;
                }
                else
                {
                    if (stringToCheck.Contains(it))
                        return true;
                }
            }

            return false;
        }


        private void AppClient_Event_MyInfo(string name, string type, object info1, object info2, object info3)
        {
        }

        /// <summary>
        /// Central handler for CUSTOMER events: VISIT customers go to auto-invite, WAIT customers
        /// not being removed are added or refreshed and announced, and anything else loses its row.
        /// </summary>
        private void AppClient_Event_Customer(string name, string type, object info1, object info2, object info3)
        {
            var cust = info1 as ChatCustomer;
            if (cust == null)
                return;

            if (cust.Status == "VISIT")
            {
                AutoInviteOrAccept(type, cust);
            }

            // A "REMOVED" event for a waiting customer takes the else branch and so drops the row.
            if (cust.Status == "WAIT" && type != "REMOVED")
            {
                // No department data means no WAIT customer is shown, notified or updated here.
                if (String.IsNullOrEmpty(MyApp.AppClient.LastDepartmentXml))
                    return;

                LastWaitTimeMap[cust.UserId] = DateTime.Now;

                // An existing row is refreshed in place instead of a second row being added for
                // the same visitor.
                foreach (VisitorRow item in _tablecontrol.Rows)
                {
                    if (String.Equals(item._cust.UserId, cust.UserId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        item._cust = cust;
                        item.UpdateAll();
                        // Ignored visitors stay in the table but get no alert and no auto-accept.
                        if (IgnoreForm.IsIgnore(cust))
                        {
                            return;
                        }

                        ShowRequestNotify(cust, true);
                        AutoInviteOrAccept(type, cust);
                        return;
                    }
                }

                // 如果是根据用户资料自动显示的话,那么不是该部门的就不显示
                var opt = MyApp.AppClient.GetProperty("LS_ShowAllCustomers");
                // Under "False" or "Strict", a visitor whose department is set but not one of the
                // agent's is left out; a visitor with no department is always shown.
                if (opt == "False" || opt == "Strict")
                {
                    if (!String.IsNullOrEmpty(cust.Department))
                    {
                        if (!MyApp.AppClient.FastGetIsInDepartment(cust.Department))
                        {
                            return;
                        }
                    }
                }

                // Ignored visitors are still added, so they show in the table even though they get
                // no alert.
                _tablecontrol.AddRow(new VisitorRow(cust), true);


                buttonAcceptFirst.Enabled = true;

                if (IgnoreForm.IsIgnore(cust))
                {
                    return;
                }

                ShowRequestNotify(cust, true);
                AutoInviteOrAccept(type, cust);
            }
            else
            {
                // Removes at most one matching row, then resets the button state from the
                // remaining count.
                foreach (VisitorRow item in _tablecontrol.Rows)
                {
                    if (String.Equals(item._cust.UserId, cust.UserId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        _tablecontrol.RemoveRow(item);
                        buttonAcceptFirst.Enabled = _tablecontrol.RowCount > 0;

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Plays the ring sound and shows a balloon for a waiting visitor, rate-limited per visitor
        /// by RequestNotifyFrequency (default 5000 ms) and RequestNotifyRepeatTimes (default
        /// 10000000). activte marks the visitor as newly active. Settings that are not numbers make
        /// Int32.Parse throw.
        /// </summary>
        static void ShowRequestNotify(ChatCustomer cust, bool activte)
        {
            int freqMillis = 5000;
            var strFreqMillis = MyApp.AppClient.MyInfo.PrivateProperties["RequestNotifyFrequency"];
            if (!String.IsNullOrEmpty(strFreqMillis))
                freqMillis = Int32.Parse(strFreqMillis);

            int repeat = 10000000;
            var strRepeat = MyApp.AppClient.MyInfo.PrivateProperties["RequestNotifyRepeatTimes"];
            if (!String.IsNullOrEmpty(strRepeat))
                repeat = Int32.Parse(strRepeat);

            WaitInfo waititem;
            lock (waitdict)
            {
                // An entry last activated before the customer's BeginTime is replaced with a fresh
                // one, which resets NotifyCount and NotifyTime for the new wait.
                if (waitdict.TryGetValue(cust.UserId, out waititem) && waititem.ActiveTime < cust.BeginTime)
                {
                    waititem = null;
                }

                if (waititem == null)
                {
                    waititem = new WaitInfo();
                    waitdict[cust.UserId] = waititem;
                }
                waititem.Customer = cust;
            }


            // Event-driven calls pass true and timer calls pass false, so only events move
            // ActiveTime.
            if (activte)
                waititem.ActiveTime = DateTime.Now;

            // Example: with RequestNotifyRepeatTimes "3", the fourth call for the same wait
            // returns here.
            if (waititem.NotifyCount >= repeat)
                return;

            // A new entry has NotifyTime at DateTime.MinValue, so its first alert always passes.
            // With the 5000 ms default and the 3-second timer, a visitor alerted at 0 s is skipped
            // at 3 s and alerted again at 6 s.
            if (DateTime.Now - waititem.NotifyTime < TimeSpan.FromMilliseconds(freqMillis))
                return;

            waititem.NotifyCount++;
            waititem.NotifyTime = DateTime.Now;

            // Balloon display time in milliseconds, 10000 unless BalloonTimeoutWaiting is set.
            int timeout = 10000;
            var strTmp = MyApp.AppClient.MyInfo.PrivateProperties["BalloonTimeoutWaiting"];
            if (!String.IsNullOrEmpty(strTmp))
                timeout = Int32.Parse(strTmp);

            MyApp.PlaySound("ring");
            // Compares the raw setting text, so only exactly "90000" also brings the main window
            // forward.
            if (strTmp == "90000")
            {
                ShowAndActive();
            }

            // Under 20 seconds the message shows the name and hostname; otherwise it shows the
            // floored wait, so 47.8 s shows as 47.
            var waitsecs = DateTime.Now - cust.BeginTime;
            if (waitsecs.TotalSeconds < 20)
            {
                MyApp.ShowBalloonInfo(timeout, cust.CalcHostname(), String.Format(
                    Localizer.Instance.GetString("CS_MESSAGE_VISITORISWAITING")
                , cust.DisplayName, cust.CalcHostname()
                    )
                    , (a, b) =>
                {
                    MyApp.MainForm.Show();
                    MyApp.MainForm.Focus();
                }
                );
            }
            else
            {
                MyApp.ShowBalloonInfo(timeout, cust.CalcHostname(), String.Format(
                    Localizer.Instance.GetString("CS_MESSAGE_VISITORWAITFORSEC")
                    , cust.DisplayName, Math.Floor(waitsecs.TotalSeconds))
                , (a, b) =>
                {
                    ShowAndActive();
                }
                );
            }



            // Sets the balloon icon and adds an Accept button that raises the main window and
            // accepts this visitor.
            MyApp.SetBalloonIconName("request");
            MyApp.SetBalloonButton("Accept", (a, b) =>
            {
                ShowAndActive();
                MyApp.DoAcceptCustomer(cust.UserId);
            });
        }

        /// <summary>
        /// Shows the main window, restores a minimized one as maximized, and brings it to the
        /// front.
        /// </summary>
        static void ShowAndActive()
        {
            MyApp.MainForm.Show();

            if (MyApp.MainForm.WindowState == FormWindowState.Minimized)
            {
                MyApp.MainForm.WindowState = FormWindowState.Maximized;
            }

            // Setting TopMost true and then false raises the window above others without leaving
            // it always on top.
            MyApp.MainForm.TopMost = true;
            MyApp.MainForm.Focus();
            MyApp.MainForm.BringToFront();
            MyApp.MainForm.TopMost = false;
            // Processes pending window messages so the window change is drawn before the caller
            // continues.
            Application.DoEvents();
        }

        /// <summary>
        /// Applies the agent's auto rules: WAIT visitors use the "AutoAccept…" settings and VISIT
        /// visitors the "AutoInvite…" ones. "ADDED" matches names and keywords, while "UPDATED"
        /// acts on time waited; both need CanHandleMoreCustomer.
        /// </summary>
        static void AutoInviteOrAccept(string type, ChatCustomer cust)
        {
            if (IgnoreForm.IsIgnore(cust))
            {
                return;
            }

            var myinfo = MyApp.AppClient.MyInfo;

            var cfg = myinfo.PrivateProperties;

            // The prefix builds setting keys such as "AutoAcceptUsernames" or "AutoInviteSeconds";
            // other statuses end here.
            string prefix = null;
            if (cust.Status == "WAIT")
                prefix = "AutoAccept";

            if (cust.Status == "VISIT")
                prefix = "AutoInvite";

            if (prefix == null)
                return;

            // When "…OnlineReady" is "True", nothing happens unless the agent's status is ONLINE.
            if (cfg[prefix + "OnlineReady"] == "True")
            {
                if (MyApp.AppClient.MyInfo.OnlineStatus != "ONLINE")
                    return;
            }

            // Usernames must equal UserName or DisplayName exactly, apart from case; URL and
            // referrer keywords match as substrings. The first rule that matches is enough.
            if (type == "ADDED")
            {
                var matched = false;
                if (IsMatch(cfg[prefix + "Usernames"], cust.UserName, true))
                {
                    matched = true;
                }
                else if (IsMatch(cfg[prefix + "Usernames"], cust.DisplayName, true))
                {
                    matched = true;
                }
                else if (IsMatch(cfg[prefix + "UrlKeywords"], cust.Url, false))
                {
                    matched = true;
                }
                else if (IsMatch(cfg[prefix + "RefKeywords"], cust.Referrer, false))
                {
                    matched = true;
                }

                if (matched)
                {
                    if (MyApp.CanHandleMoreCustomer())
                    {
                        if (cust.Status == "WAIT")
                        {
                            MyApp.DoAcceptCustomer(cust.UserId);
                        }

                        if (cust.Status == "VISIT")
                        {
                            MyApp.DoInviteCustomer(cust.UserId, false);
                            return;
                        }
                    }
                }
            }
            else if (type == "UPDATED")
            {
                // Example: AutoAcceptSeconds "30" and a visitor who began 45 s ago give 45 > 30,
                // so the visitor is accepted. A value that is missing, not a number, or 0 or less
                // turns this rule off.
                int secs;
                if (Int32.TryParse(cfg[prefix + "Seconds"], out secs))
                {
                    if (secs > 0)
                    {
                        if ((DateTime.Now - cust.BeginTime) > TimeSpan.FromSeconds(secs))
                        {
                            if (MyApp.CanHandleMoreCustomer())
                            {
                                if (cust.Status == "WAIT")
                                {
                                    MyApp.DoAcceptCustomer(cust.UserId);
                                }

                                if (cust.Status == "VISIT")
                                {
                                    MyApp.DoInviteCustomer(cust.UserId, false);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One table row per visitor; _cust is replaced when fresher data arrives, and UpdateAll
        /// redraws it.
        /// </summary>
        private class VisitorRow : TableRow
        {
            public ChatCustomer _cust;

            public VisitorRow(ChatCustomer cust)
            {
                this._cust = cust;
            }

            /// <summary>
            /// Cell text, HTML-encoded for names and departments. Duration shows whole minutes,
            /// then seconds padded to two digits: 125 s gives "02:05" and 3725 s gives "62:05".
            /// </summary>
            public override string GetCellHTML(string column, HTMLTableCell cell)
            {
                switch (column)
                {
                    case "Name":
                        return MyUtility.HtmlEncode(_cust.DisplayName);
                    case "Department":
                        return MyUtility.HtmlEncode(_cust.Department);
                    case "Duration":
                        var duration = DateTime.Now - _cust.BeginTime;
                        return Math.Floor(duration.TotalMinutes).ToString().PadLeft(2, '0') + ":" + duration.Seconds.ToString().PadLeft(2, '0');
                }
                return "";
            }

            /// <summary>
            /// Builds the expandable detail area: a table with location, question, URL, referrer
            /// and custom data, followed by the Accept, Details and Ban buttons.
            /// </summary>
            public override string GetDetailHTML()
            {
                string htm = "";
                htm += "<table border=0 cellspacing=0 cellpadding=1 class='detailurltable' style='width:100%;margin-top:3px;'>";
                // Fixed label and separator column widths are used only when RealDPI is below 101.
                if (MyApp.RealDPI < 101)
                {
                    htm += "<colgroup><col style='width:50px;'/><col style='width:10px;text-align:center'/><col/></colgroup>";
                }

                string loc = "";

                var ipdata = _cust.IPData;
                if (ipdata != null)
                {
                    string loccode = ipdata.CountryCode;
                    string locname = ipdata.CountryName;
                    // Adds City and RegionName in front of the country only when City is set, e.g.
                    // "Paris,IDF,France"; a region without a city is left out.
                    if (!string.IsNullOrEmpty(ipdata.City))
                    {
                        if (!string.IsNullOrEmpty(ipdata.RegionName))
                        {
                            locname = ipdata.RegionName + "," + locname;
                        }

                        locname = ipdata.City + "," + locname;
                    }
                    loc = MyUtility.HtmlEncode(locname);

                    // With a country code, a flag image from the main site comes before the name;
                    // the code is URI-escaped and then HTML-encoded.
                    if (!string.IsNullOrEmpty(loccode))
                    {
                        loc = "<img src='" + MyApp.GetMainSiteUrlBase() + "/images/flags/" + MyUtility.HtmlEncode(Uri.EscapeDataString(loccode)) + ".png' style='width:16px;height:11px;margin-bottom:-1px;margin-right:4px;' />" + MyUtility.HtmlEncode(locname);
                    }

                    htm += "<tr><td>" + Localizer.Instance.GetString("CS_COLUMN_LOCATION") + "</td><td>:</td><td>" + loc + "</td></tr>";
                }


                // The question row is always written, even when the question is empty.
                htm += "<tr><td>" + Localizer.Instance.GetString("CS_COLUMN_QUESTION") + "</td><td>:</td><td>" + (MyUtility.HtmlEncode(_cust.Question, true)) + "</td></tr>";


                var imgpath = MyApp.GetMainSiteUrlBase() + "/images/link.png";

                // The link target goes through SafeLinkUrl and HTML encoding, and the link text is
                // the customer's hostname.
                htm += String.Format("<tr><td>URL</td><td>:</td><td><a style='color:black;text-decoration:none;background-repeat:no-repeat;background-position:0% 50% ;background-image:url(" + imgpath + ");padding-left:16px;' title='View this link' href='{0}' target=_blank>{1}</a></nobr></td></tr>", MyUtility.HtmlEncode(SafeLinkUrl(_cust.Url)), MyUtility.HtmlEncode(_cust.CalcHostname()));
                if (!String.IsNullOrEmpty(_cust.Referrer))
                {
                    htm += String.Format("<tr><td>REF</td><td>:</td><td><a style='color:black;text-decoration:none;background-repeat:no-repeat;background-position:0% 50% ;background-image:url(" + imgpath + ");padding-left:16px;' title='View this link' href='{0}' target=_blank>{1}</a></nobr></td></tr>", MyUtility.HtmlEncode(SafeLinkUrl(_cust.Referrer)), MyUtility.HtmlEncode(_cust.CalcReferrerHostname()));
                }


                // Custom data is turned into extra rows by MyUtility.JsonToTableRow and placed
                // before the closing table tag.
                if (!String.IsNullOrEmpty(_cust.CustomData))
                {
                    htm += MyUtility.JsonToTableRow(_cust.CustomData);
                }

                htm += "</table>";



                htm += AddDetailButton(true, "accept", Localizer.Instance.GetString("CS_MENU_ACCEPT"), "agent_chat.png"
                    );

                htm += AddDetailButton(true, "details", Localizer.Instance.GetString("CS_MENU_DETAILS"), "profile.gif"
                    );

                htm += AddDetailButton(true, "block", Localizer.Instance.GetString("CS_MENU_BAN"), "ban.png"
                    );

                return htm;
            }

            /// <summary>
            /// Builds one button whose click runs ItemCommand with this visitor's id and cmdname.
            /// JsonConvert.ToString with '\'' makes a single-quoted script literal with escapes,
            /// e.g. 'abc', which HtmlEncode then makes fit inside the double-quoted onclick
            /// attribute.
            /// </summary>
            private string AddDetailButton(bool enabled, string cmdname, string cmdtext, string cmdimage)
            {
                return "<button class='small' " + (enabled ? "" : "disabled") + " onclick=\"window.external.Target.ItemCommand(" + MyUtility.HtmlEncode(JsonConvert.ToString(_cust.UserId, '\'')) + ",'" + cmdname + "')\"><img src='" + MyApp.GetMainSiteUrlBase() + "/images/" + cmdimage + "' />" + MyUtility.HtmlEncode(cmdtext) + "</button>";
            }

            /// <summary>
            /// Returns the URL unchanged only when it parses as an absolute http or https address;
            /// anything else, including null or relative text, becomes about:blank.
            /// </summary>
            private static string SafeLinkUrl(string url)
            {
                Uri uri;
                if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                    return url;
                return "about:blank";
            }
        }


        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Accepts only the first visitor in table order who is not ignored; with none left,
        /// nothing happens.
        /// </summary>
        private void buttonAcceptFirst_Click(object sender, EventArgs e)
        {
            foreach (VisitorRow item in _tablecontrol.Rows)
            {
                if (!IgnoreForm.IsIgnore(item._cust))
                {
                    MyApp.DoAcceptCustomer(item._cust.UserId);
                    break;
                }
            }
        }

        /// <summary>
        /// Opens the options dialog on its "queue" tab.
        /// </summary>
        private void buttonAutoOption_Click(object sender, EventArgs e)
        {
            using (var form = new OptionsForm())
            {
                // ShowDialog blocks until the dialog closes, so the tab choice is queued with
                // AsyncManager beforehand instead of being written after the call.
                AsyncManager.AddCallback(() =>
                    {
                        form.SetTabPageIndex("queue");
                    });
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Runs every 20 seconds (set in InitializeComponent) to redraw every row, which keeps the
        /// Duration column current.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            foreach (VisitorRow item in _tablecontrol.Rows)
                item.UpdateAll();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button buttonAcceptFirst;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Button buttonAutoOption;

        /// <summary>
        /// components holds timer1, so disposing it stops that timer; checkfreqtimer is not in it
        /// and stops itself on its next tick.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the bottom panel with the accept and options buttons, starts timer1 at 20000
        /// ms, and wires Load to MyVisitorQueue_Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonAcceptFirst = new System.Windows.Forms.Button();
            this.buttonAutoOption = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonAcceptFirst);
            this.panel1.Controls.Add(this.buttonAutoOption);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 292);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(287, 43);
            this.panel1.TabIndex = 1;
            // 
            // buttonAcceptFirst
            // 
            this.buttonAcceptFirst.Image = RalmeMex.Properties.Resources.accept;
            this.buttonAcceptFirst.Location = new System.Drawing.Point(3, 6);
            this.buttonAcceptFirst.Name = "buttonAcceptFirst";
            this.buttonAcceptFirst.Size = new System.Drawing.Size(126, 30);
            this.buttonAcceptFirst.TabIndex = 1;
            this.buttonAcceptFirst.Text = "Accept First One";
            this.buttonAcceptFirst.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonAcceptFirst.UseVisualStyleBackColor = true;
            this.buttonAcceptFirst.Click += new System.EventHandler(this.buttonAcceptFirst_Click);
            // 
            // buttonAutoOption
            // 
            this.buttonAutoOption.Image = RalmeMex.Properties.Resources.user_go;
            this.buttonAutoOption.Location = new System.Drawing.Point(135, 6);
            this.buttonAutoOption.Name = "buttonAutoOption";
            this.buttonAutoOption.Size = new System.Drawing.Size(108, 30);
            this.buttonAutoOption.TabIndex = 6;
            this.buttonAutoOption.Text = "Auto Accept";
            this.buttonAutoOption.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonAutoOption.UseVisualStyleBackColor = true;
            this.buttonAutoOption.Click += new System.EventHandler(this.buttonAutoOption_Click);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 20000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // MyVisitorQueue
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Name = "MyVisitorQueue";
            this.Size = new System.Drawing.Size(287, 335);
            this.Load += new System.EventHandler(this.MyVisitorQueue_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}

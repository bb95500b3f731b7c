using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DLLItem;
using RalmeMex.Controls;
using Xunit;
using static RalmeMex.Tests.StandIn;

namespace RalmeMex.Tests
{
    /// <summary>001's main window under Mono and Xvfb, signed in to the stand-in server (RALMEMEX_SERVER)
    /// as its Program does; the visitor plays through the server's /visitor/ endpoints.</summary>
    [Collection("AppState")]
    public class WinFormsConsoleTests : IDisposable
    {
        MainForm form;
        readonly List<string> visitors = new List<string>();

        /// <summary>Signs alice in, connects and shows the main window until its panels are loaded.</summary>
        MainForm Open()
        {
            Pump.Init();
            Assert.Null(Program.SignIn(Server, "100200", "alice", "alice-pw"));
            MyApp.AppClient.Connect();
            form = new MainForm();
            form.Show();
            Assert.True(Until(() => MyApp.AppClient.IsConnected() && All<TableControl>(form).Any()));
            return form;
        }

        public void Dispose()
        {
            foreach (string id in visitors)
                Visitor("leave?id=" + id);
            if (form != null && !form.IsDisposed)
                form.CloseAndExit();
            MyApp.AppClient?.Disconnect(true);
        }

        /// <summary>Pumps the chat events and the window's messages until the condition holds.</summary>
        /// <summary>The main window's tray icon, which MyApp keeps to itself.</summary>
        static NotifyIcon Tray => (NotifyIcon)typeof(MyApp).GetField("_tray", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        ToolStripItem Item(string name) => All<ToolStrip>(form).SelectMany(s => Items(s.Items)).First(i => i.Name == name);

        /// <summary>A visitor who arrives and asks for a chat (WAIT); returns its id.</summary>
        string Waiting(string name)
        {
            string id = Visitor("arrive?name=" + name + "&department=Sales&question=Any%20news%3F&url=http://shop.test/" + name);
            visitors.Add(id);
            Assert.Equal("WAIT", Visitor("chat?id=" + id));
            return id;
        }

        [Fact]
        public void Main_window_shows_the_signed_in_agent_in_the_tree_and_the_connection_in_the_status_bar()
        {
            Open();
            TreeView tree = All<TreeView>(All<MyAgentTree>(form).Single()).Single();
            Assert.True(Until(() => tree.Nodes.Cast<TreeNode>().Any(d => d.Text.StartsWith("Sales")
                && d.Nodes.Cast<TreeNode>().Any(a => a.Text.StartsWith("Alice")))));
            Assert.True(Until(() => All<StatusStrip>(form).Single().Items["agentLabel"].Text == "Alice (ONLINE)"));
            Assert.Equal("Connected", All<StatusStrip>(form).Single().Items["connectionLabel"].Text);
        }

        [Fact]
        public void Arriving_visitor_shows_in_the_visitors_then_waits_in_the_queue_with_its_alert()
        {
            Open();
            string name = Unique("Vera");
            string id = Visitor("arrive?name=" + name + "&url=http://shop.test/cart");
            visitors.Add(id);
            ListView list = All<ListView>(All<MyCustomerList>(form).Single()).Single();
            Assert.True(Until(() => list.Items.ContainsKey(id) && list.Items[id].SubItems[1].Text == "VISIT"));

            Assert.Equal("WAIT", Visitor("chat?id=" + id));
            Assert.True(Until(() => Tray.BalloonTipText == name + " is waiting for a chat (shop.test)."));
            Assert.Equal(ToolTipIcon.Info, Tray.BalloonTipIcon);
            TableControl queue = All<TableControl>(form).Single();
            Assert.True(Until(() => queue.Rows.Any(r => r.GetCellHTML("Name", null) == name)));
            Assert.True(Until(() => list.Items[id].SubItems[1].Text == "WAIT"));
            // The page's text is shown (no browser engine under Mono), with the row's buttons.
            Assert.True(Until(() => All<Label>(queue).Any(l => l.Text.Contains(name) && l.Text.Contains("shop.test")) && All<Button>(queue).Any(b => b.Text == "Accept")));

            Visitor("leave?id=" + id);
            Assert.True(Until(() => !queue.Rows.Any(r => r.GetCellHTML("Name", null) == name) && !list.Items.ContainsKey(id)));
        }

        [Fact]
        public void Accept_First_One_and_a_rows_Accept_button_take_the_visitors()
        {
            Open();
            var ids = new Dictionary<string, string>();
            foreach (string name in new[] { Unique("Ann"), Unique("Bea") })
                ids[name] = Waiting(name);
            TableControl queue = All<TableControl>(form).Single();
            Assert.True(Until(() => ids.Keys.All(n => queue.Rows.Any(r => r.GetCellHTML("Name", null) == n))));
            string firstName = queue.Rows[0].GetCellHTML("Name", null);

            All<Button>(form).Single(b => b.Name == "buttonAcceptFirst").PerformClick();
            Assert.True(Until(() => MyApp.AppClient.Customers.Any(c => c.DisplayName == firstName && c.Status == "SERVICE" && c.AgentUserId == "1")));

            // The row's own button (under its text) runs its onclick: window.external.Target.ItemCommand(id, 'accept').
            string next = ids.Keys.First(n => n != firstName);
            Control[] page = null;
            Assert.True(Until(() => (page = All<FlowLayoutPanel>(queue).First().Controls.Cast<Control>().ToArray())
                .Any(c => c is Label && c.Text.Contains(next)) && queue.Rows.All(r => r.GetCellHTML("Name", null) != firstName)));
            Control buttons = page.SkipWhile(c => !(c is Label && c.Text.Contains(next))).First(c => c is FlowLayoutPanel);
            All<Button>(buttons).First(b => b.Text == "Accept").PerformClick();
            Assert.True(Until(() => Visitor("read?id=" + ids[next]).StartsWith("STATUS SERVICE Alice")));
        }

        [Fact]
        public void Status_menu_and_toolbar_change_the_agents_status_on_the_server()
        {
            Open();
            Item("awayToolStripMenuItem1").PerformClick();
            Assert.True(Until(() => MyApp.AppClient.MyInfo.OnlineStatus == "AWAY" && Item("mystatusMenu").Text == "away"));
            Item("busyToolStripMenuItem").PerformClick();
            Assert.True(Until(() => MyApp.AppClient.MyInfo.OnlineStatus == "BUSY" && Item("mystatusMenu").Text == "busy"));
            Item("appearOfflineToolStripMenuItem").PerformClick();
            Assert.True(Until(() => MyApp.AppClient.MyInfo.AppearOffline && Item("mystatusMenu").Text == "appear offline"));
            Item("readyToolStripMenuItem1").PerformClick();
            Assert.True(Until(() => MyApp.AppClient.MyInfo.OnlineStatus == "ONLINE" && !MyApp.AppClient.MyInfo.AppearOffline));
        }

        [Fact]
        public void Disconnect_and_Connect_end_and_restore_the_connection()
        {
            Open();
            Item("disconnectToolStripMenuItem").PerformClick();
            Assert.True(Until(() => !MyApp.AppClient.IsConnected() && Item("btnConnect").Visible));
            Item("connectToolStripMenuItem").PerformClick();
            Assert.True(Until(() => MyApp.AppClient.IsConnected() && !Item("btnConnect").Visible && Item("mystatusMenu").Visible));
        }

        /// <summary>Closes the main window and answers the close dialog with the button.</summary>
        void CloseWith(string button)
        {
            Timer timer = new Timer() { Interval = 100 };
            timer.Tick += delegate
            {
                CloseDialog dialog = Application.OpenForms.OfType<CloseDialog>().FirstOrDefault();
                if (dialog == null)
                    return;
                timer.Dispose();
                dialog.Controls.Find(button, false).Cast<Button>().Single().PerformClick();
            };
            timer.Start();
            form.Close();
        }

        [Fact]
        public void Closing_asks_and_cancels_hides_to_the_tray_or_exits()
        {
            Open();
            CloseWith("buttonCancel");
            Assert.True(form.Visible && !form.IsDisposed);
            CloseWith("buttonHide");
            Assert.True(!form.Visible && !form.IsDisposed);
            Assert.True(Until(() => Tray.BalloonTipText == form.RunBackgroundMessage));
            CloseWith("buttonExit");
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void Failed_sign_in_says_why()
        {
            Assert.Equal("You have entered an invalid password.", Program.SignIn(Server, "100200", "bob", "not-bobs"));
            Assert.Equal("You have entered an invalid RalmeMex ID.", Program.SignIn(Server, "999", "bob", "bob-pw"));
        }
    }
}

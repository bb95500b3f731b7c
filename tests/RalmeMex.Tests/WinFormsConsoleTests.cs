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
    public class WinFormsConsoleTests : WinFormsTest
    {
        /// <summary>The main window's tray icon, which MyApp keeps to itself.</summary>
        static NotifyIcon Tray => (NotifyIcon)typeof(MyApp).GetField("_tray", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void Main_window_shows_the_signed_in_agent_in_the_tree_and_the_connection_in_the_status_bar()
        {
            Open();
            TreeView tree = All<TreeView>(All<MyAgentTree>(form).Single()).Single();
            // The agent shows under the "Sales" department once the tree is loaded.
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
            // SubItems[1] is the visitor's status column. The list item is keyed by the visitor id
            // returned from arrive.
            Assert.True(Until(() => list.Items.ContainsKey(id) && list.Items[id].SubItems[1].Text == "VISIT"));

            // The visitor's chat request moves it from VISIT to WAIT.
            Assert.Equal("WAIT", Visitor("chat?id=" + id));
            Assert.True(Until(() => Tray.BalloonTipText == name + " is waiting for a chat (shop.test)."));
            Assert.Equal(ToolTipIcon.Info, Tray.BalloonTipIcon);
            TableControl queue = All<TableControl>(form).Single();
            Assert.True(Until(() => queue.Rows.Any(r => r.GetCellHTML("Name", null) == name)));
            Assert.True(Until(() => list.Items[id].SubItems[1].Text == "WAIT"));
            // The page's text is shown (no browser engine under Mono), with the row's buttons.
            Assert.True(Until(() => All<Label>(queue).Any(l => l.Text.Contains(name) && l.Text.Contains("shop.test")) && All<Button>(queue).Any(b => b.Text == "Accept")));

            Visitor("leave?id=" + id);
            // Leaving removes the visitor from both the queue and the visitor list.
            Assert.True(Until(() => !queue.Rows.Any(r => r.GetCellHTML("Name", null) == name) && !list.Items.ContainsKey(id)));
        }

        [Fact]
        public void Queue_rows_Duration_grows_while_the_visitor_waits()
        {
            Open();
            Waiting(Unique("Ivy"));
            // The queue's 20 s refresh, made quicker.
            ((Timer)typeof(MyVisitorQueue).GetField("timer1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(All<MyVisitorQueue>(form).Single())).Interval = 200;
            Assert.True(Until(() => All<Label>(All<TableControl>(form).Single()).Any(l => l.Text.Contains("00:02"))));
        }

        [Fact]
        public void The_visitor_lists_arrow_collapses_and_expands_it_on_a_display_scaled_to_175_percent()
        {
            FieldInfo dpi = typeof(MyApp).GetField("_realdpi", BindingFlags.NonPublic | BindingFlags.Static);
            // The DPI is set before Open so the window lays out at 175 percent. It is reset to 0
            // in finally so later tests do not inherit it.
            dpi.SetValue(null, 175);
            try
            {
                Open();
                SplitContainer split = All<SplitContainer>(form).Single(s => s.Name == "splitContainer3");
                PictureBox arrow = split.Panel1.Controls.OfType<PictureBox>().Single();
                // OnClick is protected, so the arrow's click is raised through reflection.
                MethodInfo click = typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
                int open = split.SplitterDistance;
                click.Invoke(arrow, new object[] { EventArgs.Empty });
                // The first click collapses the list. The second must restore exactly the same
                // splitter distance.
                Assert.True(split.SplitterDistance < open);
                click.Invoke(arrow, new object[] { EventArgs.Empty });
                Assert.Equal(open, split.SplitterDistance);
            }
            finally { dpi.SetValue(null, 0); }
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
            // The top row's visitor is the one Accept First One must take, served by Alice (user
            // id "1").
            string firstName = queue.Rows[0].GetCellHTML("Name", null);

            All<Button>(form).Single(b => b.Name == "buttonAcceptFirst").PerformClick();
            Assert.True(Until(() => MyApp.AppClient.Customers.Any(c => c.DisplayName == firstName && c.Status == "SERVICE" && c.AgentUserId == "1")));

            // The row's own button (under its text) runs its onclick: window.external.Target.ItemCommand(id, 'accept').
            string next = ids.Keys.First(n => n != firstName);
            Control[] page = null;
            // Waits until the first visitor's row is gone and the other's text is shown, then
            // keeps the panel's controls in order.
            Assert.True(Until(() => (page = All<FlowLayoutPanel>(queue).First().Controls.Cast<Control>().ToArray())
                .Any(c => c is Label && c.Text.Contains(next)) && queue.Rows.All(r => r.GetCellHTML("Name", null) != firstName)));
            // The row's buttons are the first panel that follows the label naming that visitor.
            Control buttons = page.SkipWhile(c => !(c is Label && c.Text.Contains(next))).First(c => c is FlowLayoutPanel);
            All<Button>(buttons).First(b => b.Text == "Accept").PerformClick();
            Assert.True(Until(() => Visitor("read?id=" + ids[next]).StartsWith("STATUS SERVICE Alice")));
        }

        [Fact]
        public void Status_menu_and_toolbar_change_the_agents_status_on_the_server()
        {
            Open();
            Item(form, "awayToolStripMenuItem1").PerformClick();
            // Each status must reach both the client's info and the status menu's lowercase
            // caption.
            Assert.True(Until(() => MyApp.AppClient.MyInfo.OnlineStatus == "AWAY" && Item(form, "mystatusMenu").Text == "away"));
            Item(form, "busyToolStripMenuItem").PerformClick();
            Assert.True(Until(() => MyApp.AppClient.MyInfo.OnlineStatus == "BUSY" && Item(form, "mystatusMenu").Text == "busy"));
            Item(form, "appearOfflineToolStripMenuItem").PerformClick();
            Assert.True(Until(() => MyApp.AppClient.MyInfo.AppearOffline && Item(form, "mystatusMenu").Text == "appear offline"));
            Item(form, "readyToolStripMenuItem1").PerformClick();
            Assert.True(Until(() => MyApp.AppClient.MyInfo.OnlineStatus == "ONLINE" && !MyApp.AppClient.MyInfo.AppearOffline));
        }

        [Fact]
        public void Disconnect_and_Connect_end_and_restore_the_connection()
        {
            Open();
            Item(form, "disconnectToolStripMenuItem").PerformClick();
            // While disconnected, the connect button is shown. Connecting hides it and shows the
            // status menu again.
            Assert.True(Until(() => !MyApp.AppClient.IsConnected() && Item(form, "btnConnect").Visible));
            Item(form, "connectToolStripMenuItem").PerformClick();
            Assert.True(Until(() => MyApp.AppClient.IsConnected() && !Item(form, "btnConnect").Visible && Item(form, "mystatusMenu").Visible));
        }

        /// <summary>Closes the main window and answers the close dialog with the button.</summary>
        void CloseWith(string button) => Modal<CloseDialog>(form.Close, dialog => Click(dialog, button));

        [Fact]
        public void Closing_asks_and_cancels_hides_to_the_tray_or_exits()
        {
            Open();
            CloseWith("buttonCancel");
            // Cancel keeps the window open.
            Assert.True(form.Visible && !form.IsDisposed);
            CloseWith("buttonHide");
            // Hide keeps the window alive but hidden, and the tray shows the background message.
            Assert.True(!form.Visible && !form.IsDisposed);
            Assert.True(Until(() => Tray.BalloonTipText == form.RunBackgroundMessage));
            CloseWith("buttonExit");
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void Failed_sign_in_says_why()
        {
            Assert.Equal("You have entered an invalid password.", Program.SignIn(Server, "100200", "bob", "not-bobs"));
            // An unknown site id fails before the password is checked, even with Bob's correct
            // password.
            Assert.Equal("You have entered an invalid RalmeMex ID.", Program.SignIn(Server, "999", "bob", "bob-pw"));
        }
    }
}

/*
 * Drives the chat window end to end: each test opens the main form, puts a uniquely named visitor
 * in the queue, and reaches the chat by accepting it or through the agent tree. It then clicks the
 * tab's buttons and checks both the tab's controls and what the visitor's side reads back. Accept
 * is the common entry point: it returns only once the selected tab carries the visitor's name and
 * shows the accept line, so later lookups by control name stay inside that chat. Answering, Nodes,
 * Node and MailRecorded are helpers for modal dialogs, the agent tree and the server's mail count.
 * Membership in the "AppState" xUnit collection keeps these tests from running in parallel with
 * other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using RalmeMex.Controls;
using Xunit;
using static RalmeMex.Tests.StandIn;

namespace RalmeMex.Tests
{
    /// <summary>001's chat tabs, chat and support panel under Mono and Xvfb, signed in to the stand-in server
    /// (RALMEMEX_SERVER) as alice; bob is a second agent on a client of his own; visitors play through /visitor/.</summary>
    [Collection("AppState")]
    public class WinFormsChatTests : WinFormsTest
    {
        /// <summary>
        /// Exactly one DragDropTabControl must exist on the form; Single throws otherwise, which
        /// fails the test.
        /// </summary>
        DragDropTabControl Tabs => All<DragDropTabControl>(form).Single();

        /// <summary>The agent accepts the visitor as the queue does; returns the chat's tab once joined.</summary>
        TabPage Accept(string name, string id)
        {
            MyApp.DoAcceptCustomer(id);
            // The selected tab is polled for rather than read once, so a tab that appears some
            // time after the accept call still passes.
            Assert.True(Until(() => Tabs.SelectedTab?.Text == name));
            TabPage tab = Tabs.SelectedTab;
            // The tab is captured first, so this check stays on this chat's list even if another
            // tab is selected later.
            Assert.True(Until(() => Find<TextBox>(tab, "messageList").Text.Contains("Alice has accepted the chat.")));
            return tab;
        }

        /// <summary>Runs the action, answering each modal dialog it opens with OK (a prompt gets the text first).</summary>
        static void Answering(string text, Action action)
        {
            // A WinForms Timer ticks on the UI thread's message loop, so it keeps firing while the
            // action is blocked inside a modal ShowDialog; every 100 ms it looks for a dialog to
            // answer.
            var timer = new Timer() { Interval = 100 };
            timer.Tick += delegate
            {
                // LastOrDefault takes the most recently opened modal form; when none is open the
                // tick does nothing and the timer keeps running.
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dialog == null) return;
                // Every TextBox in the dialog gets the same text, so a prompt with one field is
                // filled before it is accepted.
                foreach (TextBox box in All<TextBox>(dialog)) box.Text = text;
                // Setting DialogResult on a modal form closes it, and ShowDialog returns OK.
                dialog.DialogResult = DialogResult.OK;
            };
            timer.Start();
            // Disposing the timer in finally stops it even when the action throws, so it cannot
            // answer dialogs opened by later tests.
            try { action(); } finally { timer.Dispose(); }
        }

        [Fact]
        public void Accepting_a_visitor_opens_its_tab_where_messages_and_typing_go_both_ways()
        {
            Open();
            string name = Unique("Vera");
            string id = Waiting(name);
            TabPage tab = Accept(name, id);
            TextBox list = Find<TextBox>(tab, "messageList");

            Visitor("typing?id=" + id);
            // The typing notice arrives before any message; once the message is in, the label must
            // be cleared to an empty string.
            Assert.True(Until(() => Find<Label>(tab, "typingLabel").Text == name + " is typing..."));
            Visitor("say?id=" + id + "&text=Hello%20there");
            Assert.True(Until(() => list.Text.Contains(name + ": Hello there") && Find<Label>(tab, "typingLabel").Text == ""));

            TextBox editor = Find<TextBox>(tab, "editor");
            editor.Text = "Hi, let me check";
            // Only setting the editor's text, without sending, must reach the visitor as a typing
            // notice.
            Assert.True(Until(() => Visitor("read?id=" + id).Contains("TYPING Alice")));
            Item(tab, "sendButton").PerformClick();
            Assert.True(Until(() => Visitor("read?id=" + id).Contains("Alice\tHi, let me check") && list.Text.Contains("Alice: Hi, let me check")));
            // After a send the composer must be empty.
            Assert.Equal("", editor.Text);

            // The details page is in the support panel's only TabControl, and its caption is the
            // visitor's name until the visitor leaves.
            TabPage info = All<TabControl>(All<MySupportPanel>(tab).Single()).Single().TabPages["detailsPage"];
            Assert.Equal(name, info.Text);
            Visitor("leave?id=" + id);
            // The two offline captions differ: the tab gets " (offline)" with a space, the details
            // page gets "(Offline)" without one.
            Assert.True(Until(() => tab.Text == name + " (offline)" && editor.ReadOnly && info.Text == name + "(Offline)"));
        }

        [Fact]
        public void Support_panel_shows_the_visitor_its_place_and_puts_a_canned_reply_into_the_composer()
        {
            Open();
            // One folder holding one message, which is the exact shape the tree check later
            // expects: one root node with one child.
            MyApp.AppClient.SaveSetting("CannedMessages", "<cm><folder name=\"Greetings\"><msg name=\"Welcome\">Thanks for waiting.</msg></folder></cm>");
            string name = Unique("Ida");
            string id = Waiting(name);
            // The note is saved before the chat is accepted, and the customer info page must still
            // show it.
            MyApp.AppClient.InvokeConsoleAsync("SaveVisitorNote", id, "Prefers email").Wait();
            TabPage tab = Accept(name, id);
            MySupportPanel panel = All<MySupportPanel>(tab).Single();
            // The page's text under Mono: templates/customerinfo.html filled through its _set_property.
            Assert.True(Until(() => All<Label>(All<HtmlControl>(panel).Single()).Any(l => l.Text.Contains(name + "@shop.test")
                && l.Text.Contains("Where is my order?") && l.Text.Contains("http://shop.test/cart") && l.Text.Contains("Prefers email"))));

            TabControl pages = All<TabControl>(panel).Single();
            pages.SelectedTab = pages.TabPages["geomapPage"];
            Assert.True(Until(() => Find<Label>(panel, "placeLabel").Text.StartsWith("Berlin, Berlin, Germany (DE)" + Environment.NewLine + "52.52,13.40")));

            pages.SelectedTab = pages.TabPages["cannedmsgpage"];
            TreeView canned = null;
            // The TreeView is looked up inside the wait because it may not exist until its page
            // has been shown.
            Assert.True(Until(() => (canned = All<TreeView>(panel).FirstOrDefault()) != null && canned.Nodes.Count == 1 && canned.Nodes[0].Nodes.Count == 1));
            Assert.Equal("Greetings", canned.Nodes[0].Text);
            canned.SelectedNode = canned.Nodes[0].Nodes[0];
            // OnKeyDown is protected, so reflection calls it to press Enter on the selected
            // message node; the message text must then be in the editor.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(canned, new object[] { new KeyEventArgs(Keys.Enter) });
            Assert.Equal("Thanks for waiting.", Find<TextBox>(tab, "editor").Text);
        }

        /// <summary>
        /// Flattens the tree in pre-order, with each node followed by all of its descendants, so a
        /// visitor nested under an agent is found at any depth.
        /// </summary>
        static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));

        /// <summary>The agent tree's node of the visitor under the agent.</summary>
        TreeNode Node(string id, string agentId)
        {
            TreeView tree = All<TreeView>(All<MyAgentTree>(form).Single()).Single();
            TreeNode node = null;
            // A node matches only if its Tag is a ChatCustomer with both this visitor id and this
            // agent id.
            Assert.True(Until(() => (node = Nodes(tree.Nodes).FirstOrDefault(n => n.Tag is ChatCustomer c && c.UserId == id && c.AgentUserId == agentId)) != null));
            // The node is selected before its context menu is used.
            tree.SelectedNode = node;
            return node;
        }

        [Fact]
        public void Monitor_and_Join_from_the_agent_tree_open_another_agents_chat_first_to_read_then_to_write()
        {
            Open();
            Bob();
            string name = Unique("Uma");
            string id = Waiting(name);
            bob.AcceptCustomer(id);

            // Monitor opens the chat read-only with a " (monitor)" suffix on the tab.
            Node(id, "2").ContextMenuStrip.Items["monitorToolStripMenuItem"].PerformClick();
            TabPage tab = Tabs.SelectedTab;
            Assert.Equal(name + " (monitor)", tab.Text);
            Assert.True(Until(() => Find<TextBox>(tab, "messageList").Text.Contains("Bob has accepted the chat.")));
            Assert.True(Find<TextBox>(tab, "editor").ReadOnly);

            Node(id, "2").ContextMenuStrip.Items["joinToolStripMenuItem"].PerformClick();
            // Join must reuse the same tab, drop the suffix and allow sending.
            Assert.Same(tab, Tabs.SelectedTab);
            Assert.Equal(name, tab.Text);
            Type(tab, "editor", "Alice here too");
            Item(tab, "sendButton").PerformClick();
            Assert.True(Until(() => Visitor("read?id=" + id).Contains("Alice\tAlice here too")));
        }

        [Fact]
        public void Invite_and_Transfer_from_the_agent_tree_reach_the_other_agent()
        {
            Open();
            Bob();
            string name = Unique("Ola");
            string id = Waiting(name);
            TabPage tab = Accept(name, id);
            // The same steps run for both commands; the command string picks the submenu and is
            // also what the other agent's event must carry.
            foreach (string command in new[] { "INVITETOSESSION", "TRANSFERTOSESSION" })
            {
                ContextMenuStrip menu = Node(id, "1").ContextMenuStrip;
                // The menu is opened at the form's top-left, as a right-click would do, and closed
                // again after the click.
                menu.Show(form, Point.Empty);
                var submenu = (ToolStripMenuItem)menu.Items[command == "INVITETOSESSION" ? "inviteToolStripMenuItem" : "transferToolStripMenuItem"];
                // Submenu items are tagged with a ChatUser, and exactly one of them must belong to
                // user "2".
                submenu.DropDownItems.Cast<ToolStripItem>().Single(i => ((ChatUser)i.Tag).UserId == "2").PerformClick();
                menu.Close();
                // For these events, index 1 holds the event type and index 2 a string array of the
                // command followed by the visitor id.
                Assert.True(Until(() => bobEvents.Any(e => (string)e[1] == "LSAGENT_COMMAND" && ((string[])e[2])[0] == command && ((string[])e[2])[1] == id)));
            }
            // The chat's own client has heard of the transfer too.
            ChatClient chat = (ChatClient)tab.GetType().GetField("Client").GetValue(tab);
            Assert.True(Until(() => Visitor("read?id=" + id).StartsWith("STATUS SERVICE Bob") && chat.FindCustomer(id)?.AgentUserId == "2"));

            // Closing the tab of a chat that is Bob's now leaves it to him: it is not ended.
            Item(tab, "closeButton").PerformClick();
            // A condition that is never true makes this wait its full 1500 ms, giving an ending
            // time to show before the status is checked.
            Pump.Until(() => false, 1500);
            Assert.StartsWith("STATUS SERVICE Bob", Visitor("read?id=" + id));
        }

        /// <summary>The mails the server has recorded (LOADSERVERSTATUS, alice is an administrator).</summary>
        int MailRecorded()
        {
            string xml = null;
            // Each call adds its own handler, which only records the XML of a SERVERSTATUS event.
            ChatEventHandler status = (name, type, i1, i2, i3) => { if (name == "SERVERSTATUS") xml = (string)i1; };
            MyApp.AppClient.AllEvent += status;
            MyApp.AppClient.LoadServerStatus();
            Assert.True(Until(() => xml != null));
            // The handler is removed so repeated calls do not leave handlers attached.
            MyApp.AppClient.AllEvent -= status;
            // For example, <History><MailRecorded>3</MailRecorded></History> gives 3; if either
            // element is missing, Element returns null and a NullReferenceException follows.
            return int.Parse(XElement.Parse(xml).Element("History").Element("MailRecorded").Value);
        }

        [Fact]
        public void Nudge_Push_Page_and_Email_Chat_Transcript_reach_the_visitor_and_the_server()
        {
            Open();
            string name = Unique("Eve");
            string id = Waiting(name);
            TabPage tab = Accept(name, id);
            MySupportPanel panel = All<MySupportPanel>(tab).Single();

            Item(tab, "nudgeButton").PerformClick();
            // The nudge is sent as the message text "(BUZZ)" and appears on both sides.
            Assert.True(Until(() => Visitor("read?id=" + id).Contains("Alice\t(BUZZ)") && Find<TextBox>(tab, "messageList").Text.Contains("Alice: (BUZZ)")));

            Item(tab, "pushUrlButton").PerformClick();
            // The push URL button switches the support panel to the pushurlPage tab.
            Assert.Equal("pushurlPage", All<TabControl>(panel).Single().SelectedTab.Name);
            Type(panel, "tb_cobrowseurl", "http://shop.test/offers");
            Click(panel, "buttonStartPushUrl");
            Assert.True(Until(() => Visitor("read?id=" + id).Contains("COBROWSE http://shop.test/offers")));
            Type(panel, "addressBox", "http://shop.test/help");
            Click(panel, "goButton");
            Assert.True(Until(() => Visitor("read?id=" + id).Contains("COBROWSE http://shop.test/help")));
            // Any dialog that the stop button opens is answered with OK; afterwards the visitor
            // must no longer read any COBROWSE line.
            Answering(null, () => Click(panel, "stopButton"));
            Assert.True(Until(() => !Visitor("read?id=" + id).Contains("COBROWSE")));

            // The count is taken before sending, so the check expects exactly one more recorded
            // mail.
            int mails = MailRecorded();
            // The item is found by its text across all of the tab's tool strips, and the prompt it
            // opens is given the address.
            Answering("boss@shop.test", () => All<ToolStrip>(tab).SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Text == "Email Chat Transcript").PerformClick());
            Assert.True(Until(() => MailRecorded() == mails + 1));
        }

        [Fact]
        public void Agents_chat_opens_from_the_menu_and_carries_messages_between_two_agents()
        {
            Open();
            Bob();
            ToolStripItem show = Item(form, "showAgentsChatToolStripMenuItem");
            // This menu item toggles: the first click opens the "Agents" tab and the second click
            // removes it.
            show.PerformClick();
            Assert.True(MyApp.ChatTabGroup.HasAgentsChat());
            TabPage room = Tabs.SelectedTab;
            Assert.Equal("Agents", room.Text);

            Type(room, "editor", "Who takes the next one?");
            Item(room, "sendButton").PerformClick();
            // For messages, index 0 holds "MESSAGE" and index 2 holds a ChatMessage, unlike the
            // command events checked at index 1.
            Assert.True(Until(() => bobEvents.Any(e => (string)e[0] == "MESSAGE" && ((ChatMessage)e[2]).Text == "Who takes the next one?")));
            bob.SendMessage("I do", "I do");
            Assert.True(Until(() => Find<TextBox>(room, "messageList").Text.Contains("Bob: I do")));

            show.PerformClick();
            Assert.False(MyApp.ChatTabGroup.HasAgentsChat());
            Assert.DoesNotContain(room, Tabs.TabPages.Cast<TabPage>());
        }

        [Fact]
        public void Closing_the_chat_ends_it_into_the_history_that_the_next_chats_Transcripts_show()
        {
            Open();
            string name = Unique("Ada");
            string id = Waiting(name);
            TabPage tab = Accept(name, id);
            Visitor("say?id=" + id + "&text=Thanks,%20bye");
            Assert.True(Until(() => Find<TextBox>(tab, "messageList").Text.Contains("Thanks, bye")));

            // The agent was writing, then a dialog shown and closed leaves the window's active control in the tab without the focus.
            Find<TextBox>(tab, "editor").Select();
            // After the editor is selected, showing and closing the canned-messages dialog leaves
            // the active control in the tab without focus; the close button must still remove the
            // tab.
            Modal<Forms.CannedForm>(() => Item(form, "organizeCannedMessagesToolStripMenuItem").PerformClick(), canned => Click(canned, "buttonClose"));
            Item(tab, "closeButton").PerformClick();
            Assert.DoesNotContain(tab, Tabs.TabPages.Cast<TabPage>());
            // Unlike the transfer test, where closing left STATUS SERVICE, this close must bring
            // the visitor back to STATUS VISIT.
            Assert.True(Until(() => Visitor("read?id=" + id).StartsWith("STATUS VISIT")));

            // The visitor asks to chat again and gets WAIT; once the app sees the visitor waiting,
            // Accept opens a fresh tab.
            Assert.Equal("WAIT", Visitor("chat?id=" + id));
            Assert.True(Until(() => MyApp.AppClient.FindCustomer(id)?.Status == "WAIT"));
            MySupportPanel panel = All<MySupportPanel>(Accept(name, id)).Single();
            TabControl pages = All<TabControl>(panel).Single();
            pages.SelectedTab = pages.TabPages["lognotePage"];
            ListView sessions = null;
            // Exactly one earlier session, tagged with a SupportSession, must be listed: the chat
            // that was just closed.
            Assert.True(Until(() => (sessions = All<ListView>(panel).FirstOrDefault()) != null && sessions.Items.Count == 1 && sessions.Items[0].Tag is SupportSession));
            sessions.Items[0].Selected = true;
            // Selecting that session must fill transcriptBox with its lines, including the close
            // notice.
            Assert.True(Until(() => Find<TextBox>(panel, "transcriptBox").Text.Contains(name + ": Thanks, bye")
                && Find<TextBox>(panel, "transcriptBox").Text.Contains("Alice has closed the chat.")));
        }
    }
}

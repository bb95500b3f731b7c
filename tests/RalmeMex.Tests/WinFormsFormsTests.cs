using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RalmeMex.Controls;
using RalmeMex.Forms;
using RalmeMex.Management;
using Xunit;
using static RalmeMex.Tests.StandIn;

namespace RalmeMex.Tests
{
    /// <summary>001's forms, opened from where the console opens them, with alice signed in to the
    /// stand-in server (RALMEMEX_SERVER) as its Program does; bob is a second agent beside her.</summary>
    [Collection("AppState")]
    public class WinFormsFormsTests : WinFormsTest
    {
        [Fact]
        public void Chat_records_are_searched_shown_with_their_chat_and_deleted()
        {
            Open();
            string name = Unique("Rita");
            string id = Visitor("arrive?name=" + name + "&email=rita@example.test&url=http://shop.test/records");
            // Until a visitor is accepted, "chat" answers WAIT. Accepting through alice's own
            // client turns "read" into STATUS SERVICE, which arrives later, so it is polled.
            Assert.Equal("WAIT", Visitor("chat?id=" + id));
            MyApp.AppClient.AcceptCustomer(id);
            Assert.True(Until(() => Visitor("read?id=" + id).StartsWith("STATUS SERVICE")));
            Visitor("say?id=" + id + "&text=Where%20is%20my%20parcel");
            Visitor("leave?id=" + id);

            // The records window is not modal: the click returns and the window is then looked up
            // among the open forms.
            Item(form, "viewSessionsToolStripMenuItem").PerformClick();
            SessionsForm records = Application.OpenForms.OfType<SessionsForm>().Single();
            Type(records, "customerTextBox", name);
            Click(records, "searchButton");
            ListView list = Find<ListView>(records, "sessionListView");
            // Column 1 holds the visitor's name and column 3 the serving agent's display name. The
            // unique name makes a count of exactly 1 hold even when earlier runs left records on
            // the same server.
            Assert.True(Until(() => list.Items.Count == 1 && list.Items[0].SubItems[1].Text == name && list.Items[0].SubItems[3].Text == "Alice"));
            list.Items[0].Selected = true;
            // Selecting the row loads the transcript and the details later, so both are polled.
            Assert.True(Until(() => Find<TextBox>(records, "messagesTextBox").Text.Contains(name + ": Where is my parcel")));
            HtmlControl details = Find<HtmlControl>(records, "hc_info");
            Assert.True(Until(() => AllText(details).Contains("rita@example.test")));

            // Delete asks through a message box that would block PerformClick. Ok answers it from
            // inside that box's modal loop.
            Ok(() => Click(records, "buttonDelete"));
            // The row is removed as soon as the box is answered, with no wait.
            Assert.Empty(list.Items);
            var events = new List<object[]>();
            // The handler is added only after the delete, so it sees only the second search.
            // AGENTSESSION END means that search has finished, so the empty list then says the
            // server has no record left, not that results are still coming.
            MyApp.AppClient.AllEvent += (n, t, i1, i2, i3) => events.Add(new[] { n, t, i1 });
            Click(records, "searchButton");
            Assert.True(Until(() => events.Any(e => (string)e[0] == "AGENTSESSION" && (string)e[1] == "END")));
            Assert.Empty(list.Items);
        }

        /// <summary>
        /// The text the details control shows can sit in its child controls, so all levels are
        /// joined.
        /// </summary>
        static string AllText(Control c) => c.Text + string.Concat(c.Controls.Cast<Control>().Select(AllText));

        [Fact]
        public void Whisper_from_the_other_agent_opens_the_window_and_the_answer_goes_back()
        {
            Open();
            Bob();
            bob.SendWhisperMessage("1", "Got a minute?", "Got a minute?");
            AgentInstantForm whisper = null;
            // The window opens when the whisper arrives. SingleOrDefault also fails the test if
            // two windows open.
            Assert.True(Until(() => (whisper = Application.OpenForms.OfType<AgentInstantForm>().SingleOrDefault()) != null));
            TextBox history = Find<TextBox>(whisper, "historyTextBox");
            Assert.Contains("Bob: Got a minute?", history.Text);

            // The agent tree's Whisper on Bob brings the same window up.
            TreeView tree = Find<TreeView>(form, "treeView1");
            TreeNode bobNode = tree.Nodes.Cast<TreeNode>().SelectMany(d => d.Nodes.Cast<TreeNode>()).First(n => n.Text.StartsWith("Bob"));
            tree.SelectedNode = bobNode;
            bobNode.ContextMenuStrip.Items["whisperToolStripMenuItem"].PerformClick();
            // The menu must bring back the open window rather than make a second one.
            Assert.Same(whisper, Application.OpenForms.OfType<AgentInstantForm>().Single());

            Click(whisper, "buttonSend");
            // An empty send is refused on the form with EmptyMessageText.
            Assert.Equal(whisper.EmptyMessageText, Find<Label>(whisper, "errorLabel").Text);
            Type(whisper, "inputTextBox", "Sure, go ahead.");
            Click(whisper, "buttonSend");
            Assert.True(Until(() => bobEvents.Any(e => (string)e[1] == "USER_MESSAGE" && e[2] is string[] a && a[3] == "Sure, go ahead." && a[7] == "1")));
            Assert.True(Until(() => history.Text.Contains("Alice: Sure, go ahead.")));
        }

        [Fact]
        public void Administrator_sets_the_other_agents_chat_limit()
        {
            Open();
            Bob();
            TreeNode bobNode = Find<TreeView>(form, "treeView1").Nodes.Cast<TreeNode>().SelectMany(d => d.Nodes.Cast<TreeNode>()).First(n => n.Text.StartsWith("Bob"));
            bobNode.TreeView.SelectedNode = bobNode;
            // The limit window is a dialog, so its steps run inside Modal. A non-numeric entry
            // keeps it open with NotANumberText; the second OK closes it.
            Modal<SetAgentForm>(() => bobNode.ContextMenuStrip.Items["setCustomerLimitToolStripMenuItem"].PerformClick(), limit =>
            {
                Type(limit, "maxTextBox", "two");
                Click(limit, "buttonOK");
                Assert.Equal(limit.NotANumberText, Find<Label>(limit, "errorLabel").Text);
                Type(limit, "maxTextBox", "2");
                Click(limit, "buttonOK");
            });
            // The limit reaches bob as text under SetAgentForm.PropertyName in his private
            // properties.
            Assert.True(Until(() => bob.MyInfo.PrivateProperties[SetAgentForm.PropertyName] == "2"));
        }

        [Fact]
        public void Canned_reply_is_saved_and_loaded_again()
        {
            Open();
            string title = Unique("Hello");
            Action open = () => Item(form, "organizeCannedMessagesToolStripMenuItem").PerformClick();
            Modal<CannedForm>(open, canned =>
            {
                // Editing starts only once the status label is empty, because the next check reads
                // the same label.
                Assert.True(Until(() => Find<Label>(canned, "statusLabel").Text == ""));
                Type(canned, "messageTextBox", "Hi, how can I help?");
                Click(canned, "buttonSave");
                // Saving without a title is refused and the dialog stays open.
                Assert.Equal(canned.EmptyTitleText, Find<Label>(canned, "statusLabel").Text);
                Type(canned, "folderComboBox", "Greetings");
                Type(canned, "titleTextBox", title);
                Click(canned, "buttonSave");
            });
            // A second opening reads back what the first saved, rather than what was left on the
            // form.
            Modal<CannedForm>(open, canned =>
            {
                TreeView tree = Find<TreeView>(canned, "cannedTree");
                TreeNode node = null;
                // The folder is a top-level node and the reply sits one level below it.
                Assert.True(Until(() => (node = tree.Nodes.Cast<TreeNode>().Where(f => f.Text == "Greetings").SelectMany(f => f.Nodes.Cast<TreeNode>())
                    .FirstOrDefault(n => n.Text == title)) != null));
                tree.SelectedNode = node;
                Assert.Equal("Hi, how can I help?", Find<TextBox>(canned, "messageTextBox").Text);
            });
        }

        [Fact]
        public void Offline_message_is_commented_and_deleted()
        {
            Open();
            string name = Unique("Olga");
            Visitor("message?name=" + name + "&email=olga@example.test&title=Invoice&content=Please%20call%20me");
            Item(form, "viewFeedbacksToolStripMenuItem").PerformClick();
            FeedbacksForm feedbacks = Application.OpenForms.OfType<FeedbacksForm>().Single();
            ListView list = Find<ListView>(feedbacks, "feedbackListView");
            ListViewItem item = null;
            // The unique name in column 1 picks this run's message among those already on the
            // server.
            Assert.True(Until(() => (item = list.Items.Cast<ListViewItem>().FirstOrDefault(i => i.SubItems[1].Text == name)) != null));
            item.Selected = true;
            Assert.Contains("Please call me", Find<TextBox>(feedbacks, "contentTextBox").Text);

            Click(feedbacks, "buttonComment");
            Assert.Equal(feedbacks.EmptyCommentText, Find<Label>(feedbacks, "errorLabel").Text);
            Type(feedbacks, "commentTextBox", "Called back");
            Click(feedbacks, "buttonComment");
            // Column 4 holds the comment and column 5 the agent who wrote it.
            Assert.True(Until(() => item.SubItems[4].Text == "Called back" && item.SubItems[5].Text == "Alice"));

            Ok(() => Click(feedbacks, "buttonDelete"));
            Assert.True(Until(() => list.Items.Cast<ListViewItem>().All(i => i.SubItems[1].Text != name)));
        }

        [Fact]
        public void Options_are_saved_on_the_server_and_read_back()
        {
            Open();
            string words = Unique("pricing");
            Action open = () => Find<Button>(form, "buttonAutoOption").PerformClick();
            Modal<OptionsForm>(open, options =>
            {
                // The options button opens the dialog on the "queue" tab.
                Assert.True(Until(() => Find<TabControl>(options, "tabControl").SelectedTab.Name == "queue"));
                Type(options, "BalloonTimeoutWaiting", "ten");
                Click(options, "buttonOK");
                // The error starts with the field's label in quotes. Only that start is checked.
                Assert.StartsWith("\"Alert shown for (ms)\"", Find<Label>(options, "errorLabel").Text);
                Type(options, "BalloonTimeoutWaiting", "12000");
                Type(options, "AutoInviteUrlKeywords", words);
                Click(options, "buttonOK");
            });
            // Saved options land on the server as private properties of the agent.
            Assert.True(Until(() => MyApp.AppClient.MyInfo.PrivateProperties["AutoInviteUrlKeywords"] == words));
            // Opened again through the menu, the fields must show the saved values.
            Modal<OptionsForm>(() => Item(form, "optionsToolStripMenuItem").PerformClick(), options =>
            {
                Assert.Equal("12000", Find<TextBox>(options, "BalloonTimeoutWaiting").Text);
                Assert.Equal(words, Find<TextBox>(options, "AutoInviteUrlKeywords").Text);
            });
        }

        [Fact]
        public void Announcement_reaches_the_other_agent()
        {
            Open();
            Bob();
            string text = Unique("Meeting at three ");
            Modal<SendAnnouncementForm>(() => Item(form, "sendAnnouncementToolStripMenuItem").PerformClick(), announce =>
            {
                Click(announce, "buttonSend");
                Assert.Equal(announce.EmptyText, Find<Label>(announce, "errorLabel").Text);
                Type(announce, "announcementTextBox", text);
                Click(announce, "buttonSend");
            });
            // Bob receives SYS_ANNOUNCEMENT with the text as the first entry of info1.
            Assert.True(Until(() => bobEvents.Any(e => (string)e[1] == "SYS_ANNOUNCEMENT" && ((string[])e[2])[0] == text)));
        }

        [Fact]
        public void Update_check_is_answered_by_the_main_site()
        {
            // With the main site set to the test server and no version.xml in the base directory,
            // no update is needed. A written version of 0.9 makes one needed.
            AppState.RalmeMexWebsite = Server;
            Assert.False(AutoUpdateUtility.NeedUpdate);
            string installed = MyApp.CombineBaseDir("version.xml");
            File.WriteAllText(installed, "<x version=\"0.9\"/>");
            try { Assert.True(AutoUpdateUtility.NeedUpdate); }
            finally { File.Delete(installed); }
        }

        [Fact]
        public void Lock_stays_until_the_agents_password_is_typed()
        {
            Open();
            LockForm shown = null;
            // ShowLockForm blocks in the lock window's modal loop until it is unlocked.
            Modal<LockForm>(() => form.ShowLockForm("Idle", "Locked by idle timeout."), locked =>
            {
                shown = locked;
                Assert.Equal("Locked by idle timeout.", Find<Label>(locked, "reasonLabel").Text);
                Click(locked, "buttonUnlock");
                Assert.Equal(locked.EmptyPasswordText, Find<Label>(locked, "errorLabel").Text);
                Type(locked, "passwordTextBox", "guess");
                Click(locked, "buttonUnlock");
                Assert.Equal(locked.WrongPasswordText, Find<Label>(locked, "errorLabel").Text);
                // Closing without the right password is refused: the window stays visible.
                locked.Close();
                Assert.True(locked.Visible);
                Type(locked, "passwordTextBox", "alice-pw");
                Click(locked, "buttonUnlock");
            });
            // Only the right password ends the dialog with OK.
            Assert.Equal(DialogResult.OK, shown.DialogResult);
        }
    }
}

using System.Reflection;
using System.Runtime.CompilerServices;
using RalmeMex.Helpers;
using RalmeMex.ViewModels;
using RalmeMex.Views.Controls;
using RalmeMex.Views.Windows;
using Xunit;
using static RalmeMex.WinUI.Tests.App002SignInTests;

namespace RalmeMex.WinUI.Tests;

/// <summary>
/// 002's jobs that have UI-free logic, through its view model and helpers against the stand-in
/// server, and through the UI-free methods of its controls and windows, called as they call them
/// (WinUI can't start here: such a method runs on an instance made without its constructor).
/// </summary>
[Collection("ChatServer")]
public class App002JobTests
{
    private static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

    private static Task<string> Visitor(string call) => LiveServiceTests.Visitor.GetStringAsync("visitor/" + call);

    /// <summary>The main window's view model of a signed-in agent, connected.</summary>
    private static async Task<MainViewModel> Console(string agent)
    {
        // A null dispatcher queue works because only a reconnect would use it.
        var vm = new MainViewModel(null!);
        vm.Initialize(await SignIn(Args("100200", agent, agent + "-pw")));
        vm.Connect();
        // Connected alone is not enough: MyInfo must also have arrived before tests read it.
        Assert.True(RalmeMex.Tests.Pump.Until(() => vm.ConnectionStatus == "Connected" && vm.Client!.MyInfo != null), agent + " connected");
        return vm;
    }

    private static async Task<string> Arrive(string name, string department, bool chat)
    {
        // With chat false the visitor only browses and never enters the queue.
        string id = await Visitor($"arrive?name={name}&email={name}%40example.test&department={department}");
        if (chat) Assert.Equal("WAIT", await Visitor("chat?id=" + id));
        return id;
    }

    private static T Bare<T>()
    {
        // WinUI can't start here, so the constructor is skipped. The finalizer is suppressed so
        // the half-made object's finalizer never runs.
        var control = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        GC.SuppressFinalize(control!);
        return control;
    }

    /// <summary>
    /// Gathers one listing of the named event, START then NEW items then END, fired by request.
    /// </summary>
    private static List<T> Collect<T>(ChatClient client, string name, Action request)
    {
        var items = new List<T>();
        bool end = false;
        ChatEventHandler handler = (n, type, info1, _, _) =>
        {
            if (n != name) return;
            // START clears the items, so only the latest listing is returned. A NEW whose info1 is
            // not a T throws inside the handler.
            if (type == "START") items.Clear();
            else if (type == "NEW") items.Add((T)info1);
            else if (type == "END") end = true;
        };
        // The handler is added before the request so START can't be missed, and removed after so
        // later listings don't add to this one.
        client.AllEvent += handler;
        request();
        Assert.True(RalmeMex.Tests.Pump.Until(() => end), name + " END");
        client.AllEvent -= handler;
        return items;
    }

    [Fact]
    public async Task AcceptNext_TakesTheLongestWaiting()
    {
        var vm = await Console("carol");
        var accepted = new List<string>();
        vm.CustomerAccepted += c => accepted.Add(c.UserId);
        var ids = new List<string>();
        try
        {
            ids.Add(await Arrive("Uma", "Support", true));
            ids.Add(await Arrive("Vic", "Support", true));
            // Both must be queued before the order is read.
            Assert.True(RalmeMex.Tests.Pump.Until(() => ids.All(id => vm.QueueItems.Any(q => q.UserId == id))), "both waiting");
            var queue = vm.QueueItems.Select(q => q.UserId).ToList();
            // The queue is in arrival order, with Uma ahead of Vic.
            Assert.True(queue.IndexOf(ids[0]) < queue.IndexOf(ids[1]));
            vm.AcceptFirstInQueue();
            Assert.True(RalmeMex.Tests.Pump.Until(() => accepted.Contains(queue[0])), "the first in the queue taken");
            // Only one visitor is taken per call.
            Assert.DoesNotContain(queue[1], accepted);
        }
        finally
        {
            vm.Disconnect();
            foreach (var id in ids) await Visitor("leave?id=" + id);
        }
    }

    [Fact]
    public async Task VisitorFilters_AndSort_ReadTheTrackedVisitors()
    {
        var vm = await Console("bob");
        // Ann never asks for a chat, so she stays browsing. Bea asks and waits.
        string browsing = await Arrive("Ann", "Sales", false), waiting = await Arrive("Bea", "Sales", true);
        try
        {
            Assert.True(RalmeMex.Tests.Pump.Until(() => vm.Visitors.Any(v => v.UserId == browsing) && vm.Visitors.Any(v => v.UserId == waiting && v.IsQueueVisitor)), "both tracked");
            VisitorItem Ann = vm.Visitors.Single(v => v.UserId == browsing), Bea = vm.Visitors.Single(v => v.UserId == waiting);
            // Status filter labels, "Active visitors", "Waiting and queued", "Online only", search. A
            // browsing visitor whose page reports no away time (the stand-in's) counts as away.
            Assert.Equal(("Away", false, false, true), (Ann.Status, Ann.IsActiveVisitor, Ann.IsQueueVisitor, Ann.IsAwayVisitor));
            Assert.Equal(("Waiting", true), (Bea.Status, Bea.IsQueueVisitor));
            Assert.Contains("bea@example.test", Bea.SearchText, StringComparison.OrdinalIgnoreCase);

            // The sort runs on a bare control with no constructor, as a private method.
            var list = Bare<CustomerListControl>();
            IEnumerable<string> Sorted(string sort) =>
                ((IEnumerable<VisitorItem>)Run(typeof(CustomerListControl), "ApplySortCore", list, new[] { Ann, Bea }, sort)!).Select(v => v.Name);
            // "Attention" puts the waiting visitor before the browsing one. "Name" sorts
            // alphabetically.
            Assert.Equal(new[] { "Bea", "Ann" }, Sorted("Attention"));
            Assert.Equal(new[] { "Ann", "Bea" }, Sorted("Name"));
        }
        finally
        {
            vm.Disconnect();
            await Visitor("leave?id=" + browsing);
            await Visitor("leave?id=" + waiting);
        }
    }

    [Fact]
    public void PinnedVisitors_AreKeptPerSite()
    {
        string file = Path.Combine(AppData, "RalmeMex", "pinned-visitors", "app002-test.txt");
        try
        {
            PinnedVisitorsHelper.LoadFor("app002-test");
            PinnedVisitorsHelper.Toggle("Guest:1");
            PinnedVisitorsHelper.Toggle("Guest:2");
            // A second toggle unpins. The site's file keeps the ids left, one per line: Guest:1
            // twice, then Guest:2 once, leaves only Guest:2.
            PinnedVisitorsHelper.Toggle("Guest:1");
            Assert.Equal(new[] { "Guest:2" }, File.ReadAllLines(file));
            PinnedVisitorsHelper.LoadFor("another-site");
            // Each site has its own set.
            Assert.False(new VisitorItem { UserId = "Guest:2" }.IsPinned);
            PinnedVisitorsHelper.LoadFor("app002-test");
            // VisitorItem matches ids regardless of case: "guest:2" counts as pinned.
            Assert.Equal((true, false), (new VisitorItem { UserId = "guest:2" }.IsPinned, PinnedVisitorsHelper.IsPinned("Guest:1")));
        }
        finally
        {
            File.Delete(file);
            // LoadFor(null) leaves no site loaded for the other tests.
            PinnedVisitorsHelper.LoadFor(null);
        }
    }

    [Fact]
    public void Drafts_AreFiledPerSiteAndVisitor_AndClearedOnSend()
    {
        var panel = Bare<ChatPanel>();
        typeof(ChatPanel).GetField("_customerId", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(panel, "Guest/9");
        string? site = AppState.SiteId;
        try
        {
            AppState.SiteId = "100200";
            string path = (string)Run(typeof(ChatPanel), "GetDraftFilePath", panel)!;
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The "/" in "Guest/9" becomes "_" in the file name, under drafts and then the site
            // id.
            Assert.Equal(Path.Combine(local, "RalmeMex", "drafts", "100200", "Guest_9.txt"), path);
            File.WriteAllText(path, "half a reply");
            Run(typeof(ChatPanel), "ClearDraft", panel);
            Assert.False(File.Exists(path));
            AppState.SiteId = "";
            // With an empty SiteId there is no draft path.
            Assert.Null(Run(typeof(ChatPanel), "GetDraftFilePath", panel));
        }
        finally
        {
            AppState.SiteId = site;
        }
    }

    [Fact]
    public void CannedLookup_ListsEveryReplyWithItsFolder_AndTheSupportPanelTree()
    {
        string file = Path.Combine(AppData, "RalmeMex", "canned.xml");
        // The user's own canned.xml is kept and written back afterwards.
        byte[]? kept = File.Exists(file) ? File.ReadAllBytes(file) : null;
        var cache = typeof(ChatPanel).GetField("_cannedCache", BindingFlags.NonPublic | BindingFlags.Static)!;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllText(file, "<cm><folder name=\"Greetings\"><msg name=\"hi\">Hello, how can I help?</msg><msg name=\"blank\"> </msg></folder>"
                + "<msg name=\"bye\">Goodbye</msg></cm>");
            // The static cache is emptied so the file is read again, not an earlier load.
            cache.SetValue(null, null);
            // The flat list drops the whitespace-only "blank" and prefixes folder replies with
            // their folder. A top-level reply has no prefix there, but the tree files it under
            // "General".
            Assert.Equal(new[] { "Greetings / Hello, how can I help?", "Goodbye" }, (List<string>)Run(typeof(ChatPanel), "LoadCannedMessagesFromDisk", null)!);
            var tree = (List<CannedMessageCategory>)Run(typeof(ChatPanel), "LoadCannedCategoriesFromDisk", null)!;
            Assert.Equal(new[] { "Greetings: hi, blank", "General: bye" }, tree.Select(c => c.Name + ": " + string.Join(", ", c.Messages.Select(m => m.Title))));
        }
        finally
        {
            cache.SetValue(null, null);
            if (kept != null) File.WriteAllBytes(file, kept);
            else File.Delete(file);
        }
    }

    [Fact]
    public async Task Feedback_MarkedReadAndDeleted_AsTheOfflineMessagesWindowDoes()
    {
        var vm = await Console("alice");
        var client = vm.Client!;
        // The unique title lets Single pick this run's message.
        string title = "Later" + Guid.NewGuid().ToString("N")[..6];
        try
        {
            int before = vm.FeedbackCount;
            await Visitor($"message?name=Kim&email=kim%40example.test&title={title}&content=Call%20me");
            Assert.True(RalmeMex.Tests.Pump.Until(() => vm.FeedbackCount == before + 1), "the offline message");
            int id = client.Feedbacks.Single(f => f.Title == title).FeedbackId;

            // The window marks a message read by setting its comment to "Read".
            client.SetFeedbackComment(id, "Read");
            Assert.True(RalmeMex.Tests.Pump.Until(() => client.Feedbacks.Any(f => f.FeedbackId == id && f.Comment == "Read")), "marked read");
            var history = Collect<SupportFeedback>(client, "FEEDBACKHISTORY", client.LoadFeedbackHistory);
            Assert.Equal("Read", history.Single(f => f.FeedbackId == id).Comment);

            client.DeleteFeedback(id);
            Assert.True(RalmeMex.Tests.Pump.Until(() => vm.FeedbackCount == before), "deleted");
            Assert.DoesNotContain(Collect<SupportFeedback>(client, "FEEDBACKHISTORY", client.LoadFeedbackHistory), f => f.FeedbackId == id);
        }
        finally
        {
            vm.Disconnect();
        }
    }

    [Fact]
    public async Task Sessions_FoundWithTheirTranscript_AndDeleted_AsTheSessionsWindowDoes()
    {
        var vm = await Console("alice");
        var client = vm.Client!;
        string name = "Sid" + Guid.NewGuid().ToString("N")[..6];
        try
        {
            string id = await Arrive(name, "Sales", true);
            Assert.True(RalmeMex.Tests.Pump.Until(() => vm.QueueItems.Any(q => q.UserId == id)), "waiting");
            vm.AcceptCustomer(id);
            Assert.True(RalmeMex.Tests.Pump.Until(() => vm.Visitors.Any(v => v.UserId == id && v.IsChattingVisitor)), "chatting");
            await Visitor($"say?id={id}&text=Hello%20there");
            await Visitor("leave?id=" + id);

            // The window's search: the last 30 days, any agent and department, the name as keyword.
            string from = DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd"), to = DateTime.Now.ToString("yyyy-MM-dd");
            // The window's search takes the keyword fifth. The delete command below carries the
            // same fields separated by tabs, with the name fifth.
            List<SupportSession> Search() => Collect<SupportSession>(client, "AGENTSESSION", () => client.SearchAgentSessions(from, to, "", "", name, "", "", ""));
            var session = Assert.Single(Search());
            var lines = Collect<ChatMessage>(client, "SESSIONMESSAGE", () => client.LoadSessionMessages(session.SessionId));
            // The transcript builder is static, so no window is needed.
            string html = (string)Run(typeof(SessionsWindow), "BuildFullTranscriptHtml", null, session, lines)!;
            Assert.Contains($"<h2>{name}</h2>", html);
            Assert.Contains("<div>Hello there</div>", html);

            client.PushCTSMessage("LSAGENT_COMMAND", null, "DELETEAGENTSESSIONS", $"{from}\t{to}\t\t\t{name}\t\t");
            // Search runs again on each poll until the deletion shows.
            Assert.True(RalmeMex.Tests.Pump.Until(() => Search().Count == 0), "deleted");
        }
        finally
        {
            vm.Disconnect();
        }
    }

    [Fact]
    public async Task ServerStatus_IsRenderedCardByCard()
    {
        var vm = await Console("alice");
        string? xml = null;
        vm.Client!.AllEvent += (name, _, info1, _, _) => { if (name == "SERVERSTATUS") xml = (string)info1; };
        try
        {
            vm.Client.LoadServerStatus();
            Assert.True(RalmeMex.Tests.Pump.Until(() => xml != null), "SERVERSTATUS");
            string html = (string)Run(typeof(ServerStatusWindow), "BuildStatusHtml", null, xml)!;
            Assert.Contains("<h3>Agents</h3>", html);
            Assert.Contains("<span class='label'>SiteId:</span> <span class='value'>100200</span>", html);
            // An unclosed document falls back to a Raw Data section.
            Assert.Contains("<h3>Raw Data</h3>", (string)Run(typeof(ServerStatusWindow), "BuildStatusHtml", null, "<serverstatus>")!);
        }
        finally
        {
            vm.Disconnect();
        }
    }

    [Fact]
    public async Task Whisper_ReachesTheOtherAgentOnly()
    {
        var alice = await Console("alice");
        var bob = await Console("bob");
        var atBob = new List<ChatMessage>();
        var atAlice = new List<ChatMessage>();
        var room = new List<ChatMessage>();
        bob.WhisperMessageReceived += atBob.Add;
        bob.MessageReceived += room.Add;
        alice.WhisperMessageReceived += atAlice.Add;
        try
        {
            // WhisperWindow.SendMessage.
            alice.Client!.SendWhisperMessage(bob.Client!.MyInfo.UserId, "psst", "psst");
            Assert.True(RalmeMex.Tests.Pump.Until(() => atBob.Count == 1), "the whisper at bob");
            Assert.Equal(("Alice", "psst"), (atBob[0].Sender.DisplayName, atBob[0].Text));
            // A fixed one-second wait, so a late copy at alice or in the room would show before
            // the checks.
            RalmeMex.Tests.Pump.Until(() => false, 1000);
            Assert.Empty(atAlice);
            Assert.DoesNotContain(room, m => m.Text == "psst");
        }
        finally
        {
            alice.Disconnect();
            bob.Disconnect();
        }
    }

    [Fact]
    public void IdlePolicy_GoesAwayLocksAndComesBack()
    {
        // Away after 5 minutes and lock after 15, with no disconnect set. Idle times of 1, 6, 10,
        // 40, 0.2, 0.1 and 6 give: nothing, away, nothing (already away), lock, back, nothing
        // (already active), away.
        foreach (var (key, value) in new[] { ("IdlePolicyAwayEnabled", "1"), ("IdlePolicyAwayTimeout", "5"), ("IdlePolicyLockEnabled", "1"), ("IdlePolicyLockTimeout", "15") })
            AppState.Settings[key] = value;
        var idle = new IdlePolicyHelper();
        idle.LoadFromSettings();
        var seen = new List<string>();
        // MainWindow's handlers of these events need its controls, which can't be made here.
        idle.IdleAway += () => seen.Add("away");
        idle.IdleLock += () => seen.Add("lock");
        idle.IdleDisconnect += () => seen.Add("disconnect");
        idle.ActivityResumed += () => seen.Add("back");
        try
        {
            foreach (double minutes in new[] { 1, 6, 10, 40, 0.2, 0.1, 6 })
                idle.Evaluate(minutes);
            Assert.Equal(new[] { "away", "lock", "back", "away" }, seen);
        }
        finally
        {
            // The settings are shared app state and would reach other tests.
            AppState.Settings.Clear();
        }
    }
}

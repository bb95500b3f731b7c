using System.Collections.Concurrent;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using Xunit;
using static RalmeMex.WinUI.Tests.LiveServiceTests;

namespace RalmeMex.WinUI.Tests;

/// <summary>
/// 004's jobs through the services its view model calls for them, against the stand-in server.
/// The view model itself can't be built here: it makes WinUI brushes, which need the Windows runtime.
/// </summary>
[Collection("ChatServer")]
public class WinUI3JobTests
{
    private static async Task<AgentChatClient> Agent(string name)
    {
        // Every test agent's password is its name plus "-pw".
        var agent = (await LiveLoginService.LoginAsync("100200", name, name + "-pw")).CreateAgentClient();
        await agent.ConnectAsync();
        await Until(() => agent.MyInfo is not null, name + "'s info");
        return agent;
    }

    private static async Task<string> WaitingVisitor(AgentChatClient agent, string name)
    {
        // The name goes into the query unescaped, so it must be URL-safe.
        var id = await VisitorCall("arrive", "department=Sales&name=" + name);
        // Arriving alone leaves a visitor browsing; "chat" puts it in the queue as WAIT.
        Assert.Equal("WAIT", await VisitorCall("chat", "id=" + id));
        await Until(() => agent.Customers.Any(c => c.UserId == id && c.Status == "WAIT"), name + " waiting");
        return id;
    }

    [Fact]
    public async Task Presence_ReachesTheOtherAgents_AndAppearOfflineTakesAReconnect()
    {
        await using var alice = await Agent("alice");
        await using var bob = await Agent("bob");
        var aliceId = alice.MyInfo.UserId;
        // Alice's status is read from bob's list, so the checks prove it reached another agent.
        LiveAgent AliceAtBob() => bob.Users.FirstOrDefault(u => u.UserId == aliceId);
        alice.SetOnlineStatus("BUSY");
        await Until(() => AliceAtBob()?.OnlineStatus == "BUSY", "alice busy");
        // Appear-offline is set by connecting again with appearOffline, not through
        // SetOnlineStatus.
        await alice.ConnectAsync("ONLINE", appearOffline: true);
        await Until(() => AliceAtBob()?.OnlineStatus == "APPEAROFFLINE", "alice appearing offline");
    }

    [Fact]
    public async Task ActiveOnly_HidesTheBrowsingVisitorsOnTheServer()
    {
        await using var bob = await Agent("bob");
        // This visitor never calls "chat", so it stays browsing rather than waiting.
        var browsing = await VisitorCall("arrive", "name=Bea");
        var waiting = await WaitingVisitor(bob, "Wes");
        bool Sees(string id) => bob.Customers.Any(c => c.UserId == id);
        await Until(() => Sees(browsing), "the browsing visitor");
        bob.SetHideVisitCustomers(true);
        await Until(() => !Sees(browsing), "the browsing visitor hidden");
        // Hiding browsing visitors must leave the waiting one listed.
        Assert.True(Sees(waiting));
        bob.SetHideVisitCustomers(false);
        await Until(() => Sees(browsing), "the browsing visitor back");
        await VisitorCall("leave", "id=" + browsing);
        await VisitorCall("leave", "id=" + waiting);
    }

    [Fact]
    public async Task Transfer_HandsTheAcceptedChatToAnotherAgent()
    {
        await using var alice = await Agent("alice");
        await using var bob = await Agent("bob");
        var id = await WaitingVisitor(alice, "Tom");
        // The owner is read from bob's list, so the handover is seen by the receiving agent.
        string Owner() => bob.Customers.FirstOrDefault(c => c.UserId == id)?.AgentUserId;
        alice.AcceptCustomer(id);
        await Until(() => Owner() == alice.MyInfo.UserId, "alice's chat");
        alice.TransferToSession(id, bob.MyInfo.UserId);
        await Until(() => Owner() == bob.MyInfo.UserId, "bob's chat");
        await VisitorCall("leave", "id=" + id);
    }

    [Fact]
    public async Task Departments_AreCreatedStaffedRenamedAndDeletedByAnAdmin()
    {
        await using var alice = await Agent("alice");
        // Six random hex digits, so a rerun can't meet a department left from an earlier one.
        var name = "Dept" + Guid.NewGuid().ToString("N")[..6];
        // Null means no such department; an empty list means it exists with no agents.
        List<LiveDepartmentAgent> Agents(string department) => alice.ParseDepartments().FirstOrDefault(d => d.Name == department)?.Agents;
        alice.CreateDepartment(name);
        alice.AddAgentToDepartment(name, "bob");
        await Until(() => Agents(name)?.Count == 1, "bob in the new department");
        alice.RenameDepartment(name, name + "x");
        await Until(() => Agents(name + "x")?.Count == 1, "the renamed department");
        // Agents are added by login name but removed by UserId.
        alice.RemoveAgentFromDepartment(name + "x", Agents(name + "x")[0].UserId);
        await Until(() => Agents(name + "x")?.Count == 0, "bob removed");
        alice.DeleteDepartment(name + "x");
        await Until(() => Agents(name + "x") is null, "the department deleted");
    }

    [Fact]
    public async Task OfflineMessages_ArriveAndAreCommentedListedAndDeleted()
    {
        await using var bob = await Agent("bob");
        // Events arrive off the test thread, and ConcurrentQueue lets Any enumerate while they are
        // added.
        var events = new ConcurrentQueue<(LiveFeedback Feedback, string Mode)>();
        bob.FeedbackEvent += (feedback, mode) => events.Enqueue((feedback, mode));
        // The server answers with the new message's id as text.
        var id = int.Parse(await VisitorCall("message", "name=Olga&email=olga@example.test&title=Invoice&content=Call%20me"));
        // Matching on the id as well as the mode ignores events for other messages.
        bool Seen(string mode, Func<LiveFeedback, bool> test) => events.Any(e => e.Mode == mode && e.Feedback.FeedbackId == id && test(e.Feedback));
        await Until(() => Seen("NEW", f => f.Title == "Invoice" && f.Content == "Call me"), "the offline message");
        bob.SetFeedbackComment(id, "Called back");
        await Until(() => Seen("UPDATE", f => f.Comment == "Called back"), "the comment");
        bob.LoadFeedbackHistory();
        await Until(() => Seen("HISTORY", f => f.Comment == "Called back"), "the history");
        bob.DeleteFeedback(id);
        await Until(() => Seen("DELETE", _ => true), "the deletion");
    }

    [Fact]
    public async Task ChatRecords_ShowAVisitorsPastSession_ItsLinesAndTags()
    {
        var session = await LiveLoginService.LoginAsync("100200", "alice", "alice-pw");
        await using var alice = session.CreateAgentClient();
        var sessions = new ConcurrentBag<LiveSupportSession>();
        var lines = new ConcurrentBag<LiveMessage>();
        // The handlers are attached before ConnectAsync, so no early event is missed.
        alice.SessionHistoryEvent += (s, mode) => { if (mode == "NEW") sessions.Add(s); };
        alice.SessionMessageEvent += (m, mode) => { if (mode == "NEW") lines.Add(m); };
        await alice.ConnectAsync();
        await Until(() => alice.MyInfo is not null, "alice's info");
        var id = await WaitingVisitor(alice, "Rita");
        alice.AcceptCustomer(id);
        await Until(() => alice.Customers.Any(c => c.UserId == id && c.Status == "SERVICE"), "the chat");
        await VisitorCall("say", "id=" + id + "&text=Where%20is%20my%20order%3F");

        // The tags and note the view model keeps with a running chat (PersistSessionMetadata).
        var console = new ConsoleAjaxClient(session);
        // Read while the chat is live; SessionId is a string here but an int for the console
        // calls.
        var sessionId = int.Parse(alice.Customers.First(c => c.UserId == id).SessionId);
        await console.SaveSessionInfoAsync(sessionId, id, "vip", "Wants a refund");
        Assert.Equal("vip", (await console.LoadSessionInfoAsync(id))["Tags"]);

        await VisitorCall("leave", "id=" + id);
        // History is requested after the visitor leaves, when the session is past.
        alice.LoadCustomerSessions(id);
        await Until(() => sessions.Any(s => s.SessionId == sessionId), "the past session");
        alice.LoadSessionMessages(sessionId);
        await Until(() => lines.Any(m => m.Text == "Where is my order?" && m.SenderUserId == id), "its lines");
    }

    [Fact]
    public async Task CannedResponses_AreSavedToAndLoadedFromTheMainSite_BesideTheSiteTemplates()
    {
        var session = await LiveLoginService.LoginAsync("100200", "bob", "bob-pw");
        // Canned responses live on the main site, not on the session's subsite.
        var site = new MainSiteDirectoryService(session.Http, LiveLoginService.MainSiteUrl);
        var xml = "<cm><dir name=\"Billing\"><msg name=\"Refund\" shortcut=\"/refund\">On its way.</msg></dir></cm>";
        await site.SaveXmlFileAsync(session.Hccid, "bob", "bob-pw", "canned.xml", xml);
        // Compared exactly, so the round trip must not reformat the XML.
        Assert.Equal(xml, await site.LoadXmlFileAsync(session.Hccid, "bob", "bob-pw", "canned.xml"));
        Assert.Equal("Hello, how can I help you?", (await new ConsoleAjaxClient(session).LoadTemplatesAsync())["Greeting"]);
    }

    [Fact]
    public void TranscriptExport_WritesOneLinePerMessage_WithTimeAndAuthor()
    {
        ConversationMessage[] messages = [new() { Author = "Vera", Text = "Hi ", Meta = "10:01" }, new() { Author = " ", Text = "Chat closed" }];
        // Title and a blank line, then "Hi " trimmed, no brackets without Meta, and "System" for a
        // blank author.
        var expected = string.Join(Environment.NewLine, "Chat with Vera", "", "[10:01] Vera: Hi", "System: Chat closed");
        Assert.Equal(expected, TranscriptExport.BuildPlainText(messages, "Chat with Vera"));
    }

    [Fact]
    public async Task DraftStore_KeepsUnsentReplies_ButNotBlankOnes()
    {
        using var appData = new TempLocalAppData();
        DraftStore.Persist(new() { ["Guest:1"] = "Half a reply", ["Guest:2"] = " " });
        // The write may land after Persist returns, so Load is polled.
        await Until(() => DraftStore.Load().Count > 0, "the drafts written");
        // The whitespace-only draft for Guest:2 is not kept.
        var draft = Assert.Single(DraftStore.Load());
        Assert.Equal(("Guest:1", "Half a reply"), (draft.Key, draft.Value));
    }
}

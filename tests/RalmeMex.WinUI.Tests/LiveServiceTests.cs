using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using Xunit;

namespace RalmeMex.WinUI.Tests;

/// <summary>
/// 004's own services against the stand-in chat server, whose address RALMEMEX_SERVER gives
/// (LiveLoginService reads it as the main site; the server is its own subsite). The classes that
/// sign in share one collection: two connections of one agent to one place end each other.
/// </summary>
[Collection("ChatServer")]
public class LiveServiceTests
{
    /// <summary>
    /// Read once when the type is first used; an unset variable makes the type fail to initialize,
    /// so every test here fails.
    /// </summary>
    internal static readonly string Server = Environment.GetEnvironmentVariable("RALMEMEX_SERVER")
        ?? throw new InvalidOperationException("RALMEMEX_SERVER must name the stand-in chat server.");

    /// <summary>
    /// One shared client for all visitor calls. Relative paths resolve against this base, so Server
    /// needs a trailing slash or its last segment is replaced.
    /// </summary>
    internal static readonly HttpClient Visitor = new() { BaseAddress = new Uri(Server) };

    /// <summary>
    /// The query is appended as given, so callers pass it already URL-escaped.
    /// </summary>
    internal static async Task<string> VisitorCall(string action, string query) =>
        await Visitor.GetStringAsync("visitor/" + action + "?" + query);

    internal static async Task Until(Func<bool> condition, string what)
    {
        // Polls at most 100 times, 100 ms apart: about 10 s in all.
        for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(100);
        // The condition is checked once more after the loop, so a last-moment success still
        // passes.
        Assert.True(condition(), "Timed out waiting for " + what);
    }

    /// <summary>Local app data (XDG_DATA_HOME here) in a fresh folder until disposed.</summary>
    internal sealed class TempLocalAppData : IDisposable
    {
        /// <summary>
        /// "N" gives 32 hex digits without hyphens, so each instance gets a folder of its own.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ralmemex-winui-" + Guid.NewGuid().ToString("N"));

        public TempLocalAppData()
        {
            // GetFolderPath gives XDG_DATA_HOME only when it exists.
            Directory.CreateDirectory(_folder);
            // The variable is process-wide, so it holds for every thread until Dispose.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _folder);
        }

        public void Dispose()
        {
            // Cleared rather than restored, so any earlier value is lost.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            // Recursive, so whatever the stores wrote is removed too.
            Directory.Delete(_folder, true);
        }
    }

    [Fact]
    public async Task LiveLoginService_SignsIn_AndRefusesAWrongPassword()
    {
        var session = await LiveLoginService.LoginAsync("100200", "alice", "alice-pw");
        // The subsite comes back as the server itself, since RALMEMEX_SERVER is read as the main
        // site.
        Assert.Equal((Server, "alice"), (session.SubsiteUrl, session.AgentLoginName));

        var refused = await Assert.ThrowsAsync<LiveLoginException>(() => LiveLoginService.LoginAsync("100200", "alice", "wrong"));
        Assert.Equal("The password is invalid.", refused.Message);
    }

    [Fact]
    public async Task AgentChatClient_SeesAVisitor_AcceptsAndChats()
    {
        var session = await LiveLoginService.LoginAsync("100200", "alice", "alice-pw");
        await using var agent = session.CreateAgentClient();
        await agent.ConnectAsync();
        // MyInfo arrives by a later event, so it is awaited and not read right after ConnectAsync.
        await Until(() => agent.MyInfo is not null, "MYINFO_UPDATED");

        var visitorId = await VisitorCall("arrive", "name=Vera&email=vera@example.test&department=Sales&question=Prices%3F&url=http%3A%2F%2Fshop.test%2Fprices");
        Assert.Equal("WAIT", await VisitorCall("chat", "id=" + visitorId));
        // Re-reads Customers on every call, so polling sees replaced entries.
        LiveCustomer Customer() => agent.Customers.FirstOrDefault(c => c.UserId == visitorId);
        await Until(() => Customer()?.Status == "WAIT", "the visitor in the queue");
        Assert.Equal("Vera", Customer().DisplayName);

        agent.AcceptCustomer(visitorId);
        await Until(() => Customer()?.Status == "SERVICE", "the accepted chat");
        Assert.Equal(agent.MyInfo.UserId, Customer().AgentUserId);

        await using var chat = session.CreateSessionClient(visitorId);
        var received = new List<LiveMessage>();
        // The handler runs off the test thread, so the list is locked here and when read.
        chat.MessageReceived += m => { lock (received) received.Add(m); };
        await chat.ConnectAsync();
        await VisitorCall("say", "id=" + visitorId + "&text=Hello%20there");
        await Until(() => { lock (received) return received.Any(m => m.Text == "Hello there" && m.SenderUserId == visitorId); }, "the visitor's line");

        chat.SendMessage("How can I help?", "How can I help?");
        // Until takes a synchronous condition, so the visitor's text is fetched with Result on
        // each poll.
        await Until(() => VisitorCall("read", "id=" + visitorId).Result.Contains("How can I help?"), "the agent's line at the visitor");
        await VisitorCall("leave", "id=" + visitorId);
    }

    [Fact]
    public async Task ConsoleAjaxClient_SavesAndLoadsAVisitorNote()
    {
        var session = await LiveLoginService.LoginAsync("100200", "alice", "alice-pw");
        var console = new ConsoleAjaxClient(session);
        // A fresh key per run, so earlier notes on the server can't match.
        var key = "Guest:note-" + Guid.NewGuid().ToString("N");

        Assert.True(await console.SaveVisitorNoteAsync(key, "Prefers e-mail"));
        Assert.Equal("Prefers e-mail", (await console.LoadVisitorNotesAsync(new[] { key }))[key]);
        // Blank text deletes the note.
        Assert.True(await console.SaveVisitorNoteAsync(key, " "));
        // Deleted means absent from the result, not present with empty text.
        Assert.False((await console.LoadVisitorNotesAsync(new[] { key })).ContainsKey(key));
    }

    [Fact]
    public void LoginContextStore_SavesAndLoads_AndForgetsTheIdentityWithoutRememberPassword()
    {
        using var appData = new TempLocalAppData();
        var store = new LoginContextStore();
        // The padded id and lower-case presence show what Save normalizes; SecureConnectionEnabled
        // is left unset.
        var context = new LoginContext
        {
            RalmeMexId = " 100200 ", AgentName = "alice", Presence = "busy", RememberPassword = true, AutoLogin = true,
            UseCustomProxy = true, ProxyHost = "proxy.test", ProxyPort = "8080", WebSocketEnabled = false,
        };
        store.Save(context);
        var loaded = store.Load();
        // The id comes back trimmed and "busy" as "Busy".
        Assert.Equal(("100200", "alice", "Busy", true, true), (loaded.RalmeMexId, loaded.AgentName, loaded.Presence, loaded.RememberPassword, loaded.AutoLogin));
        // SecureConnectionEnabled was never set and still loads as true.
        Assert.Equal(("proxy.test", "8080", false, true), (loaded.ProxyHost, loaded.ProxyPort, loaded.WebSocketEnabled, loaded.SecureConnectionEnabled));

        context.RememberPassword = false;
        store.Save(context);
        loaded = store.Load();
        // Without RememberPassword the id, name and auto-login are dropped, but the proxy settings
        // stay.
        Assert.Equal(("", "", false, "proxy.test"), (loaded.RalmeMexId, loaded.AgentName, loaded.AutoLogin, loaded.ProxyHost));
    }
}

using System.Net;
using System.Reflection;
using RalmeMex.Helpers;
using RalmeMex.ViewModels;
using RalmeMex.Views;
using Xunit;
using static RalmeMex.WinUI.Tests.LiveServiceTests;

namespace RalmeMex.WinUI.Tests;

/// <summary>
/// 002's sign-in (the steps of App.OnLoginRequested, without its windows) and its main view model,
/// against the stand-in chat server (RALMEMEX_SERVER). App's own steps (site id, subsite address,
/// the site cookie, the login result) are its private static methods, called as App calls them.
/// </summary>
[Collection("ChatServer")]
public class App002SignInTests
{
    internal static LoginRequestedEventArgs Args(string siteId, string user, string password) =>
        new() { SiteId = siteId, Username = user, Password = password, OnlineStatus = "ONLINE" };

    /// <summary>A private method of 002, run as its caller runs it: what it throws comes out as is.</summary>
    internal static object? Run(Type type, string method, object? target, params object?[] args)
    {
        try { return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)!.Invoke(target, args); }
        catch (TargetInvocationException ex) { throw ex.InnerException!; }
    }

    private static object? AppStep(string name, params object[] args) => Run(typeof(App), name, null, args);

    /// <summary>OnLoginRequested's server steps, in its order; returns the agent's (unconnected) client.</summary>
    internal static async Task<ChatClient> SignIn(LoginRequestedEventArgs e)
    {
        RalmeMex.Tests.Pump.Init();
        AppState.EnableSSL = e.UseHttps;
        AppState.EnableWebSocket = e.UseWebSocket;
        AppState.SettingProxy = null;
        // App names the live main site here; the tests point it at the stand-in.
        AppState.RalmeMexWebsite = Server;
        AppState.AppCookie = new CookieContainer();

        string siteId = await (Task<string>)AppStep("ResolveSiteIdAsync", e)!;
        string root = await (Task<string>)AppStep("ResolveSubsiteUrlAsync", siteId, e)!;
        AppState.SetupUrlBase(root, AppState.GetDefaultProxy());
        AppStep("AttachHccIdCookie", siteId);
        var login = await SubsiteSupportService.LoginRalmeMexAsync(e.Username, e.Password);
        AppStep("EnsureLoginSucceeded", login, e.Username);
        Assert.True(await SubsiteSupportService.SupportIsLogonAsync());
        AppState.SetServerTime(await SubsiteSupportService.GetServerTimeAsync());
        AppState.Settings.Clear();
        foreach (var setting in await MainSiteAuthService.LoadSettingsAsync(siteId, e.Username, e.Password))
            AppState.Settings[setting.Key] = setting.Value;
        AppState.SiteId = siteId;
        AppState.UserName = e.Username;
        AppState.Password = e.Password;

        var client = new ChatClient(AppState.BaseUrl + "ChatAjax.ashx", "SupportAgent")
        {
            CookieContainer = AppState.AppCookie,
            SyncInterval = TimeSpan.FromMilliseconds(500),
        };
        client.SetOnlineStatus(e.OnlineStatus);
        AppState.AppClient = client;
        return client;
    }

    [Fact]
    public async Task SignIn_ReachesTheSubsite_LoadsSettings_AndTheClientConnects()
    {
        var client = await SignIn(Args("100200", "alice", "alice-pw"));
        try
        {
            Assert.Equal(Server + "livechat/", AppState.BaseUrl);
            Assert.Equal("Hello %%USER%%, this is %%OPERATOR%%. How can I help?", AppState.Settings["GreetingMessage"]);
            client.Connect();
            Assert.True(RalmeMex.Tests.Pump.Until(() => client.IsConnected() && client.MyInfo?.DisplayName == "Alice"), "alice connected");
        }
        finally
        {
            client.Disconnect(true);
        }
    }

    [Fact]
    public async Task SignIn_Refuses_AWrongPassword_AnUnknownSiteId_AndAnAccountEmailAsAgent()
    {
        var wrong = await Assert.ThrowsAsync<InvalidOperationException>(() => SignIn(Args("100200", "alice", "wrong")));
        Assert.Equal("You have entered an invalid password.", wrong.Message);

        var unknown = await Assert.ThrowsAsync<InvalidOperationException>(() => SignIn(Args("999", "alice", "alice-pw")));
        Assert.Equal("You have entered an invalid RalmeMex ID.", unknown.Message);

        // Without a typed id the account e-mail finds the site, but it is no agent.
        var email = await Assert.ThrowsAsync<InvalidOperationException>(() => SignIn(Args("", "owner@ralmemex.test", "x")));
        string? siteCookie = AppState.AppCookie.GetCookies(new Uri(AppState.SiteUrl))["HCCID"]?.Value;
        Assert.Equal(("100200", "You have entered an invalid username. Please use an agent account instead of a RalmeMex account email."),
            (siteCookie, email.Message));
    }

    [Fact]
    public async Task MainViewModel_FedByTheAgentClient_KeepsAgentsQueueVisitorsAndFeedbacks()
    {
        var client = await SignIn(Args("100200", "carol", "carol-pw"));
        // MainViewModel takes the UI thread's DispatcherQueue, which needs WinUI's runtime (Windows
        // only); it uses it only to schedule a reconnect, which no step here reaches.
        var vm = new MainViewModel(null!);
        var requested = new List<string>();
        var accepted = new List<string>();
        vm.CustomerChatRequested += c => requested.Add(c.UserId);
        vm.CustomerAccepted += c => accepted.Add(c.UserId);
        vm.Initialize(client);
        string visitor = "";
        try
        {
            vm.Connect();
            Assert.True(RalmeMex.Tests.Pump.Until(() => vm.ConnectionStatus == "Connected" && vm.AgentName == "Carol"), "carol connected");
            Assert.True(RalmeMex.Tests.Pump.Until(() => vm.Departments.Count == 2), "the department tree");
            AgentNode Carol() => vm.Departments.Single(d => d.Name == "Support").Children.Single(a => a.Name == "Carol");
            Assert.Equal("ONLINE", Carol().Status);

            visitor = await Visitor.GetStringAsync("visitor/arrive?name=Quinn&email=quinn%40example.test&department=Support&question=Hi&url=http%3A%2F%2Fshop.test%2F");
            Assert.Equal("WAIT", await Visitor.GetStringAsync("visitor/chat?id=" + visitor));
            Assert.True(RalmeMex.Tests.Pump.Until(() => vm.QueueItems.Any(q => q.UserId == visitor)), "the visitor in the queue");
            Assert.Equal(("Quinn", "Waiting"), (vm.QueueItems.Single(q => q.UserId == visitor).Name, vm.Visitors.Single(v => v.UserId == visitor).Status));
            Assert.Equal(new[] { visitor }, requested.Where(id => id == visitor));
            Assert.Equal(NotificationType.NewVisitor, vm.Notifications.First(n => n.Title == "Quinn is waiting").Type);

            vm.AcceptCustomer(visitor);
            Assert.True(RalmeMex.Tests.Pump.Until(() => accepted.Contains(visitor)), "the accepted chat");
            Assert.DoesNotContain(vm.QueueItems, q => q.UserId == visitor);
            Assert.Equal("Chatting", vm.Visitors.Single(v => v.UserId == visitor).Status);
            Assert.Contains(Carol().Children, c => c.Type == AgentNodeType.Customer && c.Id == visitor);

            int feedbacks = vm.FeedbackCount;
            await Visitor.GetStringAsync("visitor/message?name=Rae&email=rae%40example.test&title=Later&content=Call%20me");
            Assert.True(RalmeMex.Tests.Pump.Until(() => vm.FeedbackCount == feedbacks + 1), "the offline message counted");
        }
        finally
        {
            vm.Disconnect();
            if (visitor != "") await Visitor.GetStringAsync("visitor/leave?id=" + visitor);
        }
    }
}

/// <summary>
/// The login page's profiles, saved and loaded as App does at sign-in and start. In the collection
/// of the tests that move local app data (XDG_DATA_HOME) while they run.
/// </summary>
[Collection("ChatServer")]
public class App002PreferencesTests
{
    [Fact]
    public void LoginPreferences_AreSavedAndLoaded_WithoutAPasswordInClear_AndMigrateTheOldFile()
    {
        var files = new[] { LoginPreferencesStore.FilePath, LoginPreferencesStore.LegacyFilePath };
        var kept = files.Select(f => File.Exists(f) ? File.ReadAllBytes(f) : null).ToArray();
        try
        {
            var preferences = new LoginPreferences();
            var work = preferences.GetProfile("work");
            work.SiteId = "100200";
            work.Username = "bob";
            work.Password = "bob-pw";
            work.RememberPassword = true;
            work.AutoLogin = true;
            work.ServerUrlOverride = "http://127.0.0.1:5080/";
            work.OnlineStatus = "BUSY";
            preferences.GetProfile("home").Password = "not-remembered";
            preferences.ActiveProfileId = "work";
            LoginPreferencesStore.Save(preferences);

            var loaded = LoginPreferencesStore.Load();
            var active = loaded.GetActiveProfile();
            Assert.Equal(("work", "100200", "bob", true, true, "http://127.0.0.1:5080/", "BUSY", false),
                (active.ProfileId, active.SiteId, active.Username, active.RememberPassword, active.AutoLogin, active.ServerUrlOverride, active.OnlineStatus, loaded.WasMigratedFromLegacy));
            string text = File.ReadAllText(LoginPreferencesStore.FilePath);
            Assert.DoesNotContain("bob-pw", text);
            Assert.DoesNotContain("not-remembered", text);
            Assert.Equal("", loaded.GetProfile("home").Password);
            // Where DPAPI can be had (Windows) the remembered password comes back.
            if (OperatingSystem.IsWindows()) Assert.Equal("bob-pw", active.Password);

            // The older console's single profile, when there is no new file yet.
            File.Delete(LoginPreferencesStore.FilePath);
            File.WriteAllText(LoginPreferencesStore.LegacyFilePath, "{\"SiteId\":\"100200\",\"Username\":\"carol\",\"Password\":\"carol-pw\",\"AutoLogin\":true}");
            var migrated = LoginPreferencesStore.Load();
            Assert.Equal((true, "carol", "carol-pw", true), (migrated.WasMigratedFromLegacy, migrated.GetActiveProfile().Username,
                migrated.GetActiveProfile().Password, migrated.GetActiveProfile().AutoLogin));
        }
        finally
        {
            for (int i = 0; i < files.Length; i++)
            {
                if (kept[i] != null) File.WriteAllBytes(files[i], kept[i]!);
                else File.Delete(files[i]);
            }
        }
    }
}

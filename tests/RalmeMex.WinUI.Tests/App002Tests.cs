using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using RalmeMex.Helpers;
using RalmeMex.ViewModels;
using RalmeMex.Views;
using Xunit;
using static RalmeMex.WinUI.Tests.LiveServiceTests;

namespace RalmeMex.WinUI.Tests;

/// <summary>
/// 002's sign-in (App.OnLoginRequested, run on an App made without its constructor) and its main
/// view model, against the stand-in chat server: App takes the main site from RALMEMEX_SERVER.
/// </summary>
[Collection("ChatServer")]
public class App002SignInTests
{
    /// <summary>The login page's entries, with its defaults (secure connection and WebSocket ticked).</summary>
    internal static LoginRequestedEventArgs Args(string siteId, string user, string password) =>
        new() { SiteId = siteId, Username = user, Password = password, OnlineStatus = "ONLINE", UseHttps = true, UseWebSocket = true };

    /// <summary>A private method of 002, run as its caller runs it: what it throws comes out as is.</summary>
    internal static object? Run(Type type, string method, object? target, params object?[] args)
    {
        try { return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)!.Invoke(target, args); }
        catch (TargetInvocationException ex) { throw ex.InnerException!; }
    }

    /// <summary>
    /// Off Windows, WinRT's first activation (App making the main window) leaves a half-made module
    /// whose finalizer calls into Windows and ends the test process: one without it is put first.
    /// </summary>
    static App002SignInTests()
    {
        var module = typeof(WinRT.IObjectReference).Assembly.GetType("WinRT.WinRTModule")!;
        object instance = RuntimeHelpers.GetUninitializedObject(module);
        GC.SuppressFinalize(instance);
        module.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, instance);
    }

    /// <summary>Tells when the async void method started under it has finished.</summary>
    private sealed class AsyncVoidDone : SynchronizationContext
    {
        public readonly TaskCompletionSource Finished = new();
        public override void OperationCompleted() => Finished.TrySetResult();
    }

    /// <summary>
    /// App.OnLoginRequested with the page's entries; returns the client it hands the main window.
    /// Off Windows the main window can't be made, so App always ends in its crash report, whose
    /// text a refused sign-in throws.
    /// </summary>
    internal static async Task<ChatClient> SignIn(LoginRequestedEventArgs e)
    {
        RalmeMex.Tests.Pump.Init();
        AppState.AppClient = null;
        AppState.AppCookie = new CookieContainer();
        string crash = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "ralmemex_crash.txt");
        File.Delete(crash);
        using (new TempLocalAppData())
        {
            var done = new AsyncVoidDone();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(done);
            try { Run(typeof(App), "OnLoginRequested", RuntimeHelpers.GetUninitializedObject(typeof(App)), null, e); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
            await done.Finished.Task;
        }
        return AppState.AppClient ?? throw new InvalidOperationException(File.ReadAllText(crash));
    }

    [Fact]
    public async Task SignIn_ReachesTheSubsite_LoadsSettings_AndTheClientConnects()
    {
        var client = await SignIn(Args("100200", "alice", "alice-pw"));
        try
        {
            Assert.Equal(Server + "livechat/", AppState.BaseUrl);
            Assert.Equal("Hello %%USER%%, this is %%OPERATOR%%. How can I help?", AppState.Settings["GreetingMessage"]);
            // Help > License asks the same main site, which refuses.
            var licence = await Assert.ThrowsAsync<InvalidOperationException>(MainSiteLicenseService.LoadLicenseAsync);
            Assert.Equal("The licence service refused the request.", licence.Message);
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
        Assert.Contains("InvalidOperationException: You have entered an invalid password.", wrong.Message);

        var unknown = await Assert.ThrowsAsync<InvalidOperationException>(() => SignIn(Args("999", "alice", "alice-pw")));
        Assert.Contains("InvalidOperationException: You have entered an invalid RalmeMex ID.", unknown.Message);

        // Without a typed id the account e-mail finds the site, but it is no agent.
        var email = await Assert.ThrowsAsync<InvalidOperationException>(() => SignIn(Args("", "owner@ralmemex.test", "x")));
        string? siteCookie = AppState.AppCookie.GetCookies(new Uri(AppState.SiteUrl))["HCCID"]?.Value;
        Assert.Equal("100200", siteCookie);
        Assert.Contains("InvalidOperationException: You have entered an invalid username. Please use an agent account instead of a RalmeMex account email.", email.Message);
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
        string visitor = "", banned = "";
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

            // A banned visitor waits in the queue but opens no chat.
            banned = await Visitor.GetStringAsync("visitor/arrive?name=Bo&department=Support");
            RalmeMex.Views.Windows.IgnoreWindow.BanCustomer(new ChatCustomer { UserId = banned });
            Assert.Equal("WAIT", await Visitor.GetStringAsync("visitor/chat?id=" + banned));
            Assert.True(RalmeMex.Tests.Pump.Until(() => vm.QueueItems.Any(q => q.UserId == banned)), "the banned visitor in the queue");
            Assert.DoesNotContain(banned, requested);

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
            if (banned != "") await Visitor.GetStringAsync("visitor/leave?id=" + banned);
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

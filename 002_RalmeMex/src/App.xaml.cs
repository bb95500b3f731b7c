/*
 * Runs startup and the login flow. On launch it starts a repeating dispatcher timer that pumps
 * AsyncManager, then opens a login window whose page raises login and cancel events back into this
 * class. A login request resolves a numeric site ID and a subsite root URL, then configures the
 * shared AppState: protocol, proxy, base URL and cookie. It then logs in through
 * SubsiteSupportService, loads main-site settings when there is no override, and builds a
 * ChatClient. Only after it saves the profile preferences does it swap the login window for the
 * main window. A failure is shown on the login page and written to a text file on the desktop.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using RalmeMex.Helpers;
using RalmeMex.Views;
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using Windows.Foundation;

namespace RalmeMex
{
    public partial class App : Application
    {
        /// <summary>
        /// Set only after a login fully succeeds. While it is non-null, ShowLoginWindow opens
        /// nothing and new login requests are ignored. It is cleared by ReleaseMainWindow or when a
        /// login attempt fails.
        /// </summary>
        Window? _mainWindow;
        /// <summary>
        /// Non-null while the login window is open. It is nulled on cancel or after a successful
        /// login, so ShowLoginWindow can build a fresh window later.
        /// </summary>
        Window? _loginWindow;
        /// <summary>
        /// Created once by EnsureAsyncPump. Its non-null value keeps a second launch from
        /// initializing AsyncManager again or adding another timer.
        /// </summary>
        DispatcherQueueTimer? _asyncPumpTimer;

        public App()
        {
            InitializeComponent();
            // Each exception reported through this event is written to a desktop text file and
            // marked handled, so the process keeps running. The file is overwritten each time, so
            // it only keeps the latest exception.
            UnhandledException += (s, e) =>
            {
                File.WriteAllText(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "ralmemex_crash.txt"),
                    $"{DateTime.Now}\n{e.Exception}\n{e.Exception.StackTrace}\n\nInner: {e.Exception.InnerException}");
                e.Handled = true;
            };
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            try
            {
                // Started before the login window appears, so AsyncManager is already being
                // processed when the page begins its work.
                EnsureAsyncPump();
                ShowLoginWindow();
            }
            catch (Exception ex)
            {
                // A failure here is only recorded to the desktop file and not rethrown. No window
                // may be open afterwards.
                File.WriteAllText(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "ralmemex_crash.txt"),
                    $"{DateTime.Now}\nOnLaunched crash:\n{ex}\n\nInner: {ex.InnerException}");
            }
        }

        private void EnsureAsyncPump()
        {
            if (_asyncPumpTimer is not null)
            {
                return;
            }

            AsyncManager.Initialize();
            // The timer belongs to the current thread's dispatcher queue, so each Tick and its
            // Process call run on that thread. It fires every 25 ms and passes a 50 ms value to
            // Process.
            _asyncPumpTimer = DispatcherQueue.GetForCurrentThread().CreateTimer();
            _asyncPumpTimer.Interval = TimeSpan.FromMilliseconds(25);
            _asyncPumpTimer.IsRepeating = true;
            _asyncPumpTimer.Tick += delegate
            {
                AsyncManager.Process(true, TimeSpan.FromMilliseconds(50));
            };
            _asyncPumpTimer.Start();
        }

        public void ShowLoginWindow()
        {
            // A repeated call only brings the existing login window forward. Once a main window
            // exists, no login window is opened.
            if (_loginWindow is not null)
            {
                _loginWindow.Activate();
                return;
            }
            if (_mainWindow is not null)
            {
                return;
            }

            _loginWindow = new Window
            {
                Title = "RalmeMex - Login",
                Content = new LoginPage(),
            };
            _loginWindow.SystemBackdrop = new Microsoft.UI.Xaml.Media.MicaBackdrop();
            // The window handle is turned into a WindowId to reach the AppWindow, which exposes
            // presenter options and pixel sizing.
            AppWindow appWindow = AppWindow.GetFromWindowId(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(WinRT.Interop.WindowNative.GetWindowHandle(_loginWindow)));
            if (appWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.IsResizable = true;
                presenter.IsMaximizable = true;
                presenter.IsMinimizable = true;
            }
            appWindow.Resize(new Windows.Graphics.SizeInt32(900, 1120));

            // Handlers are attached and saved preferences loaded before Activate, so the page
            // already holds them when it first appears.
            if (_loginWindow.Content is LoginPage loginPage)
            {
                loginPage.LoginRequested += OnLoginRequested;
                loginPage.CancelRequested += OnLoginCancelled;
                LoginPreferences preferences = LoginPreferencesStore.Load();
                loginPage.LoadPreferences(preferences);
            }

            _loginWindow.Activate();

            // Preferences are loaded again to decide auto-login for the active profile. Auto-login
            // needs the flag plus a non-blank site ID, username and password. It is skipped when
            // the preferences were migrated from the legacy format.
            if (_loginWindow.Content is LoginPage autoLoginPage)
            {
                LoginPreferences startupPreferences = LoginPreferencesStore.Load();
                LoginProfilePreferences registeredProfile = startupPreferences.GetActiveProfile();
                bool shouldAutoLogin = !startupPreferences.WasMigratedFromLegacy &&
                    registeredProfile.AutoLogin &&
                    !string.IsNullOrWhiteSpace(registeredProfile.SiteId) &&
                    !string.IsNullOrWhiteSpace(registeredProfile.Username) &&
                    !string.IsNullOrWhiteSpace(registeredProfile.Password);

                if (shouldAutoLogin)
                {
                    // Queued rather than called directly, so BeginAutoLogin runs after this method
                    // returns and the window has been activated.
                    _ = DispatcherQueue.GetForCurrentThread().TryEnqueue(() =>
                    {
                        autoLoginPage.BeginAutoLogin();
                    });
                }
            }
        }

        /// <summary>
        /// Nothing awaits this async void handler, so every exception has to be caught inside it.
        /// </summary>
        private async void OnLoginRequested(object? sender, LoginRequestedEventArgs e)
        {
            if (_mainWindow is not null)
            {
                return;
            }

            if (sender is LoginPage loginPage)
            {
                loginPage.SetConnecting(true);
            }

            try
            {
                // An empty host means no explicit proxy. In that case AppState.GetDefaultProxy is
                // passed when the base URL is set up.
                WebProxy? proxy = null;
                if (!string.IsNullOrEmpty(e.ProxyHost))
                {
                    proxy = new WebProxy(e.ProxyHost, e.ProxyPort);
                }

                AppState.EnableSSL = e.UseHttps;
                AppState.EnableWebSocket = e.UseWebSocket;
                AppState.SettingProxy = proxy;
                // The main site: the environment variable RALMEMEX_SERVER when it is set, as in 004.
                AppState.RalmeMexWebsite = Environment.GetEnvironmentVariable("RALMEMEX_SERVER") is { Length: > 0 } website ? website : "https://www.chatservice.example/";

                // The order matters. The site ID drives the subsite lookup, and the subsite root
                // becomes the base URL. The cookie is added only after SetupUrlBase, because
                // AttachHccIdCookie reads AppState.SiteUrl and AppCookie.
                string siteId = await ResolveSiteIdAsync(e).ConfigureAwait(true);

                string ip = await ResolveSubsiteUrlAsync(siteId, e).ConfigureAwait(true);
                AppState.SetupUrlBase(ip, proxy ?? AppState.GetDefaultProxy());
                AttachHccIdCookie(siteId);

                // A non-zero result code is turned into an exception that carries a user-facing
                // message.
                SupportLoginResult? loginResult = await SubsiteSupportService.LoginRalmeMexAsync(e.Username, e.Password).ConfigureAwait(true);
                EnsureLoginSucceeded(loginResult!, e.Username);

                // Even a zero result code is rejected if the support service does not report a
                // logged-on state.
                bool supportLogonStatus = await SubsiteSupportService.SupportIsLogonAsync().ConfigureAwait(true);
                if (!supportLogonStatus)
                {
                    throw new InvalidOperationException("Login succeeded but the chat support service is not logged on.");
                }

                AppState.SetServerTime(await SubsiteSupportService.GetServerTimeAsync().ConfigureAwait(true));
                // Settings are cleared on every attempt, so values from an earlier login do not
                // remain. They are reloaded from the main site only when no server URL override
                // was given.
                AppState.Settings.Clear();
                if (string.IsNullOrWhiteSpace(e.ServerUrlOverride))
                {
                    System.Collections.Generic.IDictionary<string, string> settings = await MainSiteAuthService.LoadSettingsAsync(siteId, e.Username, e.Password).ConfigureAwait(true);
                    foreach (System.Collections.Generic.KeyValuePair<string, string> setting in settings)
                    {
                        AppState.Settings[setting.Key] = setting.Value;
                    }
                }

                // Credentials go into AppState only after every remote check above has passed.
                AppState.SiteId = siteId;
                AppState.UserName = e.Username;
                AppState.Password = e.Password;

                // The client targets ChatAjax.ashx under the subsite base URL. It shares
                // AppState's cookie container, which holds the HCCID cookie added above.
                ChatClient client = new ChatClient(AppState.BaseUrl + "ChatAjax.ashx", "SupportAgent");
                client.CookieContainer = AppState.AppCookie;
                client.SyncInterval = TimeSpan.FromMilliseconds(500);
                client.SetOnlineStatus(e.OnlineStatus);
                AppState.AppClient = client;

                RalmeMex.Helpers.PinnedVisitorsHelper.LoadFor(siteId.ToString());

                // Preferences are saved only after a successful login, under the request's profile
                // ID, which also becomes the active profile. RememberPassword is forced on when
                // auto-login is chosen, because the startup auto-login check requires a stored
                // password.
                LoginPreferences preferences = LoginPreferencesStore.Load();
                LoginProfilePreferences profilePreferences = preferences.GetProfile(e.ProfileId);
                profilePreferences.SiteId = siteId;
                profilePreferences.Username = e.Username;
                profilePreferences.Password = e.Password;
                profilePreferences.ServerUrlOverride = e.ServerUrlOverride.Trim();
                profilePreferences.RememberPassword = e.RememberMe || e.AutoLogin;
                profilePreferences.AutoLogin = e.AutoLogin;
                profilePreferences.UseHttps = e.UseHttps;
                profilePreferences.UseWebSocket = e.UseWebSocket;
                profilePreferences.ProxyHost = e.ProxyHost;
                profilePreferences.ProxyPort = e.ProxyPort;
                profilePreferences.OnlineStatus = e.OnlineStatus;
                preferences.ActiveProfileId = e.ProfileId;
                LoginPreferencesStore.Save(preferences);

                // The main window is opened before the login window is closed.
                _mainWindow = new MainWindow(client);
                _mainWindow.Activate();
                if (_loginWindow is not null)
                {
                    _loginWindow.Close();
                    _loginWindow = null;
                }
            }
            catch (Exception ex)
            {
                // Resets the window field, returns the page to its idle state and shows the
                // message. For validation and login-code failures, that message is the text built
                // by ResolveSiteIdAsync, ResolveSubsiteUrlAsync or EnsureLoginSucceeded.
                _mainWindow = null;
                if (sender is LoginPage errorPage)
                {
                    errorPage.SetConnecting(false);
                    errorPage.ShowError(ex.Message);
                }
                File.WriteAllText(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "ralmemex_crash.txt"),
                    $"{DateTime.Now}\nLogin crash:\n{ex}\n\nInner: {ex.InnerException}");
            }
        }

        private void OnLoginCancelled(object? sender, EventArgs e)
        {
            // Nulling the field lets a later ShowLoginWindow call create a new login window.
            if (_loginWindow is not null)
            {
                _loginWindow.Close();
                _loginWindow = null;
            }
        }

        public void ReleaseMainWindow(Window window)
        {
            // Clears the field only when the given window is the current main window, so an older
            // window closing later cannot clear a newer one.
            if (ReferenceEquals(_mainWindow, window))
            {
                _mainWindow = null;
            }
        }

        /// <summary>
        /// Null before a login succeeds and after ReleaseMainWindow.
        /// </summary>
        public static Window? MainAppWindow => ((App)Application.Current)._mainWindow;

        private static string NormalizeSiteUrl(string siteUrl, bool useHttps)
        {
            string trimmed = siteUrl.Trim();
            if (string.IsNullOrWhiteSpace(trimmed))
            {
                trimmed = "https://www.chatservice.example/";
            }

            if (trimmed.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
                trimmed.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                return trimmed;
            }

            return (useHttps ? "https://" : "http://") + trimmed;
        }

        private static string NormalizeSubsiteRoot(string siteUrl, bool useHttps)
        {
            string normalized = NormalizeSiteUrl(siteUrl, useHttps).TrimEnd('/', '\\');
            const string liveChatSuffix = "/livechat";
            if (normalized.EndsWith(liveChatSuffix, StringComparison.OrdinalIgnoreCase))
            {
                normalized = normalized[..^liveChatSuffix.Length];
            }

            return normalized + "/";
        }

        private static async System.Threading.Tasks.Task<string> ResolveSiteIdAsync(LoginRequestedEventArgs e)
        {
            // A blank ID is looked up from the main site only when the username contains "@". The
            // result must parse as an int, so a blank ID with a plain username fails with the
            // validation message.
            string siteId = e.SiteId.Trim();
            if (string.IsNullOrWhiteSpace(siteId) && e.Username.Contains("@", StringComparison.Ordinal))
            {
                siteId = await MainSiteAuthService.GetCustomerHccIdAsync(e.Username).ConfigureAwait(true);
            }

            if (!int.TryParse(siteId, out _))
            {
                throw new InvalidOperationException("Please enter a valid RalmeMex ID.");
            }

            return siteId;
        }

        private static async System.Threading.Tasks.Task<string> ResolveSubsiteUrlAsync(string siteId, LoginRequestedEventArgs e)
        {
            // A non-blank override skips the main-site lookup. Both paths go through
            // NormalizeSubsiteRoot, so the returned root ends in "/" with no "/livechat".
            if (!string.IsNullOrWhiteSpace(e.ServerUrlOverride))
            {
                return NormalizeSubsiteRoot(e.ServerUrlOverride, e.UseHttps);
            }

            string? subsiteUrl = await MainSiteAuthService.GetCustomerSubsiteAsync(siteId).ConfigureAwait(true);
            if (string.IsNullOrWhiteSpace(subsiteUrl))
            {
                throw new InvalidOperationException("You have entered an invalid RalmeMex ID.");
            }

            return NormalizeSubsiteRoot(subsiteUrl, e.UseHttps);
        }

        private static void AttachHccIdCookie(string siteId)
        {
            // Skipped when there is no cookie container or no site URL. The cookie is scoped to
            // the site URL's host with path "/".
            if (AppState.AppCookie is null || string.IsNullOrWhiteSpace(AppState.SiteUrl))
            {
                return;
            }

            string host = new Uri(AppState.SiteUrl).Host;
            AppState.AppCookie.Add(new Cookie("HCCID", siteId, "/", host));
        }

        private static void EnsureLoginSucceeded(SupportLoginResult loginResult, string username)
        {
            // Zero means success. For code 2, the message depends on whether the username contains
            // "@". Codes strictly between 6000000 and 6999999 carry the seat limit in the
            // remainder, so 6000025 reports 25 seats. Any other code uses the server's error
            // message when there is one, and otherwise a generic text.
            if (loginResult.ResultCode == 0)
            {
                return;
            }

            string message = loginResult.ResultCode switch
            {
                2 => username.Contains("@", StringComparison.Ordinal)
                    ? "You have entered an invalid username. Please use an agent account instead of a RalmeMex account email."
                    : "You have entered an invalid agent account.",
                3 => "You have entered an invalid password.",
                4 => "You have entered an invalid agent account.",
                5 => "You don't have permission to access the service.",
                11 => "You have entered an invalid RalmeMex ID.",
                12 => "Your account has been disabled.",
                int code when code is > 6000000 and < 6999999 => $"The maximum number of seats ({code - 6000000}) allowed for the account has been reached.",
                _ => !string.IsNullOrWhiteSpace(loginResult.ErrorMessage)
                    ? loginResult.ErrorMessage!
                    : "You have entered an invalid username/password or you don't have permission to access the service."
            };

            throw new InvalidOperationException(message);
        }
    }
}

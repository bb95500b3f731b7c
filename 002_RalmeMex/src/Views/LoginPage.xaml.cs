using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using RalmeMex.Helpers;

namespace RalmeMex.Views;

/// <summary>What the agent asked to sign in with.</summary>
public class LoginRequestedEventArgs : EventArgs
{
    /// <summary>
    /// Used when the form names no profile.
    /// </summary>
    public string ProfileId { get; init; } = LoginPreferences.DefaultProfileId;
    /// <summary>Empty: looked up on the main site from an e-mail in Username.</summary>
    public string SiteId { get; init; } = "";
    public string Username { get; init; } = "";
    public string Password { get; init; } = "";
    /// <summary>The subsite's address; empty to ask the main site for it.</summary>
    public string ServerUrlOverride { get; init; } = "";
    public string ProxyHost { get; init; } = "";
    public int ProxyPort { get; init; }
    public bool UseHttps { get; init; }
    public bool UseWebSocket { get; init; }
    /// <summary>ONLINE, AWAY, BUSY or APPEAROFFLINE.</summary>
    public string OnlineStatus { get; init; } = "ONLINE";
    public bool RememberMe { get; init; }
    public bool AutoLogin { get; init; }
}

/// <summary>
/// The sign-in form. It only collects the entries: App signs in on LoginRequested and answers with
/// SetConnecting and ShowError.
/// </summary>
public sealed partial class LoginPage : Page
{
    private LoginPreferences _preferences = new();
    private bool _loadingProfile;

    public event EventHandler<LoginRequestedEventArgs>? LoginRequested;
    public event EventHandler? CancelRequested;

    public LoginPage()
    {
        InitializeComponent();
    }

    /// <summary>Lists the profiles and fills the form from the active one.</summary>
    public void LoadPreferences(LoginPreferences preferences)
    {
        _preferences = preferences;
        var active = preferences.GetActiveProfile();
        // The flag keeps ProfileBox_SelectionChanged from loading a profile while the list and
        // selection are set. The form is then filled once, from the active profile.
        _loadingProfile = true;
        ProfileBox.ItemsSource = preferences.Profiles.Select(p => p.ProfileId).ToList();
        ProfileBox.SelectedItem = active.ProfileId;
        _loadingProfile = false;
        ShowProfile(active);
    }

    /// <summary>Signs in with the form as it was loaded.</summary>
    public void BeginAutoLogin() => RequestLogin();

    public void SetConnecting(bool connecting)
    {
        ConnectingRing.IsActive = connecting;
        SignInButton.IsEnabled = !connecting;
        ProfileBox.IsEnabled = SiteIdBox.IsEnabled = UsernameBox.IsEnabled = PasswordBox.IsEnabled = !connecting;
        // A new attempt hides the previous attempt's error.
        if (connecting)
            ErrorBar.IsOpen = false;
    }

    public void ShowError(string message)
    {
        ErrorBar.Title = "Sign-in failed";
        ErrorBar.Message = message;
        ErrorBar.IsOpen = true;
    }

    private void ShowProfile(LoginProfilePreferences profile)
    {
        SiteIdBox.Text = profile.SiteId;
        UsernameBox.Text = profile.Username;
        // A password that was not to be remembered is shown blank, even if one is stored.
        PasswordBox.Password = profile.RememberPassword ? profile.Password : "";
        RememberMeCheck.IsChecked = profile.RememberPassword;
        AutoLoginCheck.IsChecked = profile.AutoLogin;
        UseHttpsCheck.IsChecked = profile.UseHttps;
        UseWebSocketCheck.IsChecked = profile.UseWebSocket;
        ServerUrlBox.Text = profile.ServerUrlOverride;
        ProxyHostBox.Text = profile.ProxyHost;
        ProxyPortBox.Value = profile.ProxyPort;
        // The status is matched by Tag, ignoring case; an unknown or empty status selects the
        // first item.
        StatusBox.SelectedItem = StatusBox.Items.OfType<ComboBoxItem>()
            .FirstOrDefault(i => string.Equals((string)i.Tag, profile.OnlineStatus, StringComparison.OrdinalIgnoreCase))
            ?? StatusBox.Items[0];
    }

    private void ProfileBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_loadingProfile && ProfileBox.SelectedItem is string id)
            ShowProfile(_preferences.GetProfile(id));
    }

    private void RequestLogin()
    {
        // An edited (typed) profile name becomes a new profile once the sign-in succeeds.
        string profileId = (ProfileBox.SelectedItem as string) ?? ProfileBox.Text;
        LoginRequested?.Invoke(this, new LoginRequestedEventArgs
        {
            ProfileId = string.IsNullOrWhiteSpace(profileId) ? LoginPreferences.DefaultProfileId : profileId.Trim(),
            SiteId = SiteIdBox.Text ?? "",
            Username = (UsernameBox.Text ?? "").Trim(),
            Password = PasswordBox.Password ?? "",
            ServerUrlOverride = ServerUrlBox.Text ?? "",
            ProxyHost = (ProxyHostBox.Text ?? "").Trim(),
            ProxyPort = double.IsNaN(ProxyPortBox.Value) ? 8080 : (int)ProxyPortBox.Value,
            UseHttps = UseHttpsCheck.IsChecked == true,
            UseWebSocket = UseWebSocketCheck.IsChecked == true,
            OnlineStatus = (StatusBox.SelectedItem as ComboBoxItem)?.Tag as string ?? "ONLINE",
            RememberMe = RememberMeCheck.IsChecked == true,
            AutoLogin = AutoLoginCheck.IsChecked == true,
        });
    }

    private void SignInButton_Click(object sender, RoutedEventArgs e) => RequestLogin();

    private void PasswordBox_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Enter is honoured only while Sign in is enabled, so no second request starts while
        // connecting.
        if (e.Key == global::Windows.System.VirtualKey.Enter && SignInButton.IsEnabled)
            RequestLogin();
    }

    private async void RegisterLink_Click(object sender, RoutedEventArgs e) =>
        await new Dialogs.RegisterDialog { XamlRoot = XamlRoot }.ShowAsync();

    private void CancelButton_Click(object sender, RoutedEventArgs e) => CancelRequested?.Invoke(this, EventArgs.Empty);
}

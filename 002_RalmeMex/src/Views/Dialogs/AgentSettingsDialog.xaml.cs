/*
 * Shows the agent's preferences in a dialog. It reads them from the shared AppState.Settings
 * string dictionary when the dialog is built and writes them back when it is saved. Booleans are
 * stored as "1" or "0" and numbers as integer strings, and a missing key falls back to the default
 * given in LoadSettings. Sound mute, popup suppression and volume go through SoundHelper and
 * NotificationHelper properties instead of the dictionary. Each idle-policy timeout box is enabled
 * only while its toggle is on, both at load and whenever the toggle changes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using RalmeMex.Helpers;

namespace RalmeMex.Views.Dialogs;

public sealed partial class AgentSettingsDialog : ContentDialog
{
    public AgentSettingsDialog()
    {
        InitializeComponent();
        // Runs after InitializeComponent because it writes to the named controls that call
        // creates.
        LoadSettings();
    }

    private void LoadSettings()
    {
        var s = AppState.Settings;

        AgentEmailBox.Text = GetSetting(s, "AgentEmail", "");
        GreetingMessageBox.Text = GetSetting(s, "GreetingMessage", "");
        // Only the exact string "1" turns a toggle on. A missing key uses its default, so
        // SkipGreetingForInvite starts off and NotifyNewVisitor starts on.
        SkipGreetingToggle.IsOn = GetSetting(s, "SkipGreetingForInvite", "0") == "1";
        DisableSoundToggle.IsOn = SoundHelper.IsMuted;
        DisablePopupToggle.IsOn = NotificationHelper.DisablePopup;
        NotifyNewVisitorToggle.IsOn = GetSetting(s, "NotifyNewVisitor", "1") == "1";
        AutoReconnectToggle.IsOn = GetSetting(s, "AutoReconnect", "1") == "1";

        // If the stored text does not parse as a number, the box keeps the value it got from the
        // markup.
        if (double.TryParse(GetSetting(s, "RequestInterval", "15"), out var interval))
            RequestIntervalBox.Value = interval;
        if (double.TryParse(GetSetting(s, "RequestRepeatCount", "3"), out var repeat))
            RequestRepeatBox.Value = repeat;

        IdleAwayToggle.IsOn = GetSetting(s, "IdlePolicyAwayEnabled", "0") == "1";
        // The enabled state is set here because the Toggled handlers below only react to later
        // changes.
        IdleAwayTimeoutBox.IsEnabled = IdleAwayToggle.IsOn;
        if (double.TryParse(GetSetting(s, "IdlePolicyAwayTimeout", "5"), out var awayTimeout))
            IdleAwayTimeoutBox.Value = awayTimeout;

        IdleLockToggle.IsOn = GetSetting(s, "IdlePolicyLockEnabled", "0") == "1";
        IdleLockTimeoutBox.IsEnabled = IdleLockToggle.IsOn;
        if (double.TryParse(GetSetting(s, "IdlePolicyLockTimeout", "15"), out var lockTimeout))
            IdleLockTimeoutBox.Value = lockTimeout;

        IdleDisconnectToggle.IsOn = GetSetting(s, "IdlePolicyDisconnectEnabled", "0") == "1";
        IdleDisconnectTimeoutBox.IsEnabled = IdleDisconnectToggle.IsOn;
        if (double.TryParse(GetSetting(s, "IdlePolicyDisconnectTimeout", "30"), out var discTimeout))
            IdleDisconnectTimeoutBox.Value = discTimeout;

        // Volume is held as a fraction and shown as a percentage, so 0.5 puts the slider at 50.
        // OnSave divides by 100 to turn it back.
        VolumeSlider.Value = SoundHelper.Volume * 100;
    }

    private static string GetSetting(System.Collections.Generic.Dictionary<string, string> s, string key, string defaultVal)
        => s.TryGetValue(key, out var v) ? v : defaultVal;

    /// <summary>
    /// Stores the value as an integer string; an empty box (NaN) keeps the stored value.
    /// </summary>
    private static void SetIntSetting(System.Collections.Generic.Dictionary<string, string> s, string key, double value)
    {
        // The cast truncates toward zero, so a box value of 15.7 is stored as "15".
        if (!double.IsNaN(value))
            s[key] = ((int)value).ToString();
    }

    private void OnSave(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        var s = AppState.Settings;

        s["AgentEmail"] = AgentEmailBox.Text ?? "";
        s["GreetingMessage"] = GreetingMessageBox.Text ?? "";
        s["SkipGreetingForInvite"] = SkipGreetingToggle.IsOn ? "1" : "0";
        SoundHelper.IsMuted = DisableSoundToggle.IsOn;
        NotificationHelper.DisablePopup = DisablePopupToggle.IsOn;
        s["NotifyNewVisitor"] = NotifyNewVisitorToggle.IsOn ? "1" : "0";
        s["AutoReconnect"] = AutoReconnectToggle.IsOn ? "1" : "0";
        SetIntSetting(s, "RequestInterval", RequestIntervalBox.Value);
        SetIntSetting(s, "RequestRepeatCount", RequestRepeatBox.Value);

        s["IdlePolicyAwayEnabled"] = IdleAwayToggle.IsOn ? "1" : "0";
        SetIntSetting(s, "IdlePolicyAwayTimeout", IdleAwayTimeoutBox.Value);
        s["IdlePolicyLockEnabled"] = IdleLockToggle.IsOn ? "1" : "0";
        SetIntSetting(s, "IdlePolicyLockTimeout", IdleLockTimeoutBox.Value);
        s["IdlePolicyDisconnectEnabled"] = IdleDisconnectToggle.IsOn ? "1" : "0";
        SetIntSetting(s, "IdlePolicyDisconnectTimeout", IdleDisconnectTimeoutBox.Value);

        SoundHelper.Volume = VolumeSlider.Value / 100.0;

        try
        {
            // Runs after every control has been copied into s, so the client receives the new
            // values. Every entry is sent, changed or not. If AppClient is null the dictionary is
            // still updated, but nothing is sent.
            foreach (var kvp in s)
                AppState.AppClient?.SaveSetting(kvp.Key, kvp.Value);
        }
        catch { }
    }

        private void IdleAwayToggle_Toggled(object sender, RoutedEventArgs e)
            => IdleAwayTimeoutBox.IsEnabled = IdleAwayToggle.IsOn;

        private void IdleLockToggle_Toggled(object sender, RoutedEventArgs e)
            => IdleLockTimeoutBox.IsEnabled = IdleLockToggle.IsOn;

        private void IdleDisconnectToggle_Toggled(object sender, RoutedEventArgs e)
            => IdleDisconnectTimeoutBox.IsEnabled = IdleDisconnectToggle.IsOn;
}

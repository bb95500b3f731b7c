/*
 * Shows a MainViewModel's connection, agent, visitor and feedback state in a status bar, plus the
 * site's licence. SetViewModel wires it up: it subscribes to StateChanged, shows the current state
 * at once, then starts the licence look-up. Each state change rewrites every text and colours the
 * status dot from the online status.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using RalmeMex.ViewModels;

namespace RalmeMex.Views.Controls;

public sealed partial class StatusBarControl : UserControl
{
    private MainViewModel? _viewModel;

    public StatusBarControl()
    {
        this.InitializeComponent();
    }

    public void SetViewModel(MainViewModel viewModel)
    {
        _viewModel = viewModel;
        viewModel.StateChanged += OnStateChanged;
        // Fills the bar right away rather than waiting for the first StateChanged event.
        OnStateChanged();
        // Fire-and-forget async call, so any failure is handled inside LoadLicenseInfo.
        LoadLicenseInfo();
    }

    /// <summary>The site's licence as the main site's look-up reports it (as Help > License shows it).</summary>
    private async void LoadLicenseInfo()
    {
        try
        {
            var info = await MainSiteLicenseService.LoadLicenseAsync();
            // A blank type reads "Unknown", giving "Unknown license" when there is also no expiry
            // date.
            string type = string.IsNullOrWhiteSpace(info.LicenseType) ? "Unknown" : info.LicenseType;
            LicenseInfoText.Text = info.ExpiryDate is DateTime expiry ? $"{type} license, expires {expiry:yyyy-MM-dd}" : $"{type} license";
        }
        catch
        {
            // Any exception from the look-up ends up here.
            LicenseInfoText.Text = "License unavailable";
        }
    }

    private void OnStateChanged()
    {
        // Guards against calls made before SetViewModel has run.
        if (_viewModel == null) return;
        ConnectionStatusText.Text = _viewModel.ConnectionStatus;
        AgentNameText.Text = _viewModel.AgentName;
        UpdateVisitorCount(_viewModel.VisitorCount);
        UpdateFeedbackCount(_viewModel.FeedbackCount);
        // Both the mixed-case and upper-case spellings match, and any other value, null included,
        // gets the gray offline brush.
        var dotBrush = _viewModel.OnlineStatus switch
        {
            "Ready" or "ONLINE" => FindBrush("StatusOnlineBrush", Colors.LimeGreen),
            "Away" or "AWAY" => FindBrush("StatusAwayBrush", Colors.Gold),
            "Busy" or "BUSY" => FindBrush("StatusBusyBrush", Colors.OrangeRed),
            _ => FindBrush("StatusOfflineBrush", Colors.Gray)
        };
        ConnectionStatusDot.Fill = dotBrush;
    }

    /// <summary>
    /// Find a brush resource. Falls back to a colored brush if resource lookup fails
    /// (UserControl's XamlResourceLocator NoResourceFallback issue).
    /// </summary>
    private Brush FindBrush(string key, global::Windows.UI.Color fallbackColor)
    {
        // Control resources are checked before application resources, and a key whose value isn't
        // a Brush falls through to the next step.
        if (Resources.TryGetValue(key, out var resource) && resource is Brush brush)
            return brush;
        if (Application.Current.Resources.TryGetValue(key, out resource) && resource is Brush appBrush)
            return appBrush;
        return new SolidColorBrush(fallbackColor);
    }

    public void UpdateConnectionStatus(string status, string agentName)
    {
        ConnectionStatusText.Text = status;
        AgentNameText.Text = agentName;
    }

    public void UpdateVisitorCount(int count)
    {
        // A count of 1 shows "1 visitor", while 0 or 2 add an "s".
        VisitorCountText.Text = $"{count} visitor{(count != 1 ? "s" : "")}";
    }

    public void UpdateFeedbackCount(int count)
    {
        // Uses the same plural rule, so 3 shows "3 feedbacks".
        FeedbackCountText.Text = $"{count} feedback{(count != 1 ? "s" : "")}";
    }
}

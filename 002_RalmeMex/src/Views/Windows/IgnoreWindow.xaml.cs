using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;

namespace RalmeMex.Views.Windows;

/// <summary>
/// One row in the ban list; IPAddress is the display key and holds the user id when a banned user
/// has no IP.
/// </summary>
internal class BanEntry
{
    public string IPAddress { get; set; } = "";
    public string Reason { get; set; } = "";
    public string DateAdded { get; set; } = "";
}

public sealed partial class IgnoreWindow : Window
{
    // Shared state
    private static readonly Dictionary<string, BanEntry> _bannedUsers = new();
    /// <summary>
    /// Both maps are static, so bans outlive any one window and are lost when the process ends.
    /// </summary>
    private static readonly Dictionary<string, BanEntry> _bannedIPs = new();
    private readonly ObservableCollection<BanEntry> _displayList = new();

    public IgnoreWindow()
    {
        InitializeComponent();
        Title = "Banned / Ignored Visitors";
        ExtendsContentIntoTitleBar = false;
        SystemBackdrop = new MicaBackdrop();
        RefreshList();
    }

    /// <summary>
    /// Rebuilds the view from both maps; an IP entry is skipped when a user key equals its address,
    /// so a user banned with no IP appears once.
    /// </summary>
    private void RefreshList()
    {
        _displayList.Clear();
        foreach (var ban in _bannedUsers.Values) _displayList.Add(ban);
        foreach (var ban in _bannedIPs.Values)
            if (!_bannedUsers.ContainsKey(ban.IPAddress))
                _displayList.Add(ban);

        BanListView.ItemsSource = _displayList;
    }

    /// <summary>
    /// A customer with both an id and an IP gets two entries, one per map; with neither, nothing is
    /// recorded.
    /// </summary>
    public static void BanCustomer(ChatCustomer customer)
    {
        if (!string.IsNullOrEmpty(customer.UserId))
            _bannedUsers[customer.UserId] = new BanEntry
                { IPAddress = customer.IPAddress ?? customer.UserId, Reason = customer.DisplayName ?? "Banned user", DateAdded = DateTime.Now.ToString("g") };
        if (!string.IsNullOrEmpty(customer.IPAddress))
            _bannedIPs[customer.IPAddress] = new BanEntry
                { IPAddress = customer.IPAddress, Reason = customer.DisplayName ?? "Banned IP", DateAdded = DateTime.Now.ToString("g") };
    }

    /// <summary>
    /// A match on either the user id or the IP counts; empty values never match.
    /// </summary>
    public static bool IsIgnored(ChatCustomer customer)
    {
        if (!string.IsNullOrEmpty(customer.UserId) && _bannedUsers.ContainsKey(customer.UserId)) return true;
        if (!string.IsNullOrEmpty(customer.IPAddress) && _bannedIPs.ContainsKey(customer.IPAddress)) return true;
        return false;
    }

    private async void AddButton_Click(object sender, RoutedEventArgs e)
    {
        var panel = new StackPanel { Spacing = 8 };
        var ipBox = new TextBox { Header = "IP Address", PlaceholderText = "e.g., 192.168.1.100" };
        var reasonBox = new TextBox { Header = "Reason (optional)", PlaceholderText = "Why is this visitor banned?" };
        panel.Children.Add(ipBox);
        panel.Children.Add(reasonBox);

        var dialog = new ContentDialog { Title = "Add Ban Entry", Content = panel, PrimaryButtonText = "Ban", CloseButtonText = "Cancel", XamlRoot = Content.XamlRoot };
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            // A blank or whitespace-only address closes the dialog without adding anything;
            // re-adding an address replaces its entry.
            var ip = ipBox.Text?.Trim();
            if (!string.IsNullOrEmpty(ip))
            {
                _bannedIPs[ip] = new BanEntry { IPAddress = ip, Reason = reasonBox.Text?.Trim() ?? "", DateAdded = DateTime.Now.ToString("g") };
                RefreshList();
            }
        }
    }

    private void RemoveButton_Click(object sender, RoutedEventArgs e)
    {
        if (BanListView.SelectedItem is not BanEntry selected) return;
        // The user map has no IP key, so the first user whose entry shows the same address is
        // found by scan; other users with that address stay banned.
        _bannedIPs.Remove(selected.IPAddress);
        // Also remove from users if IP matches
        string? userKey = null;
        foreach (var kv in _bannedUsers)
            if (kv.Value.IPAddress == selected.IPAddress) { userKey = kv.Key; break; }
        if (userKey != null) _bannedUsers.Remove(userKey);
        RefreshList();
    }
}

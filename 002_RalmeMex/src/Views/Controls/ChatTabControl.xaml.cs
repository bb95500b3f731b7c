using System;
using System.Linq;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using RalmeMex.ViewModels;

namespace RalmeMex.Views.Controls;

/// <summary>
/// The middle of the main window: the System tab (the console log and the agents' room) and a tab
/// per open chat, each holding its ChatPanel. A tab shows its panel's unread count while another
/// tab is selected; closing a tab ends its chat session (ChatPanel.Cleanup).
/// </summary>
public sealed partial class ChatTabControl : UserControl
{
    private MainViewModel? _viewModel;

    public ChatTabControl()
    {
        InitializeComponent();
    }

    /// <summary>The room box sends through the view model's client.</summary>
    public void AttachViewModel(MainViewModel viewModel) => _viewModel = viewModel;

    public void LogSystemEvent(string text) => AppendLog($"[{DateTime.Now:HH:mm:ss}] {text}", null);

    /// <summary>A line of the agents' room.</summary>
    public void LogConsoleMessage(string sender, string text) => AppendLog($"[{DateTime.Now:HH:mm:ss}] {sender}: {text}", FontWeights.SemiBold);

    public bool HasTabForCustomer(string customerId) => FindTab(customerId) != null;

    public void FocusTabForCustomer(string customerId)
    {
        if (FindTab(customerId) is TabViewItem tab)
            ChatTabs.SelectedItem = tab;
    }

    public void RemoveTabForCustomer(string customerId)
    {
        if (FindTab(customerId) is TabViewItem tab)
            CloseTab(tab);
    }

    /// <summary>Adds the chat's tab and selects it.</summary>
    public void AddChatTab(string title, ChatPanel panel)
    {
        var tab = new TabViewItem { Header = title, Content = panel, Tag = title, IconSource = new SymbolIconSource { Symbol = Symbol.Message } };
        panel.UnreadChanged += (_, _) => tab.Header = panel.UnreadCount > 0 ? $"{tab.Tag} ({panel.UnreadCount})" : tab.Tag;
        ChatTabs.TabItems.Add(tab);
        ChatTabs.SelectedItem = tab;
    }

    public void SelectNextTab() => SelectAt(ChatTabs.SelectedIndex + 1);

    public void SelectPreviousTab() => SelectAt(ChatTabs.SelectedIndex - 1);

    /// <summary>1 is the System tab; a number past the last tab does nothing.</summary>
    public void SelectTabByIndex(int number)
    {
        if (number >= 1 && number <= ChatTabs.TabItems.Count)
            ChatTabs.SelectedIndex = number - 1;
    }

    /// <summary>Wraps around at both ends.</summary>
    private void SelectAt(int index)
    {
        int count = ChatTabs.TabItems.Count;
        if (count == 0) return;
        ChatTabs.SelectedIndex = ((index % count) + count) % count;
    }

    private TabViewItem? FindTab(string customerId) =>
        ChatTabs.TabItems.OfType<TabViewItem>().FirstOrDefault(t => t.Content is ChatPanel p
            && string.Equals(p.CustomerId, customerId, StringComparison.OrdinalIgnoreCase));

    private void CloseTab(TabViewItem tab)
    {
        if (tab.Content is ChatPanel panel)
            panel.Cleanup();
        ChatTabs.TabItems.Remove(tab);
    }

    private void ChatTabs_TabCloseRequested(TabView sender, TabViewTabCloseRequestedEventArgs args) => CloseTab(args.Tab);

    private void ChatTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        foreach (var tab in ChatTabs.TabItems.OfType<TabViewItem>())
        {
            if (tab.Content is ChatPanel panel)
            {
                panel.IsActiveTab = ReferenceEquals(tab, ChatTabs.SelectedItem);
                if (panel.IsActiveTab)
                    panel.MarkRead();
            }
        }
    }

    private void AppendLog(string line, global::Windows.UI.Text.FontWeight? weight)
    {
        var block = new TextBlock { Text = line, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true };
        if (weight is { } w) block.FontWeight = w;
        SystemLogPanel.Children.Add(block);
        // The log keeps the last 500 lines.
        while (SystemLogPanel.Children.Count > 500)
            SystemLogPanel.Children.RemoveAt(0);
        SystemLogScroller.UpdateLayout();
        SystemLogScroller.ChangeView(null, SystemLogScroller.ScrollableHeight, null);
    }

    private void SendRoomMessage()
    {
        string text = RoomMessageBox.Text?.Trim() ?? "";
        var client = _viewModel?.Client;
        if (text.Length == 0 || client == null || !client.IsConnected()) return;
        client.SendMessage(text, System.Net.WebUtility.HtmlEncode(text));
        // The room echoes it back; MainWindow drops the echo, so it is shown here.
        LogConsoleMessage(_viewModel!.AgentName, text);
        RoomMessageBox.Text = "";
    }

    private void RoomSendButton_Click(object sender, RoutedEventArgs e) => SendRoomMessage();

    private void RoomMessageBox_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == global::Windows.System.VirtualKey.Enter)
        {
            e.Handled = true;
            SendRoomMessage();
        }
    }
}

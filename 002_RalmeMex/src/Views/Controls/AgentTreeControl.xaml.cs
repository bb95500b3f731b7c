/*
 * Shows the view model's departments as a three-level tree of departments, their children and
 * those children's agents, with a right-click menu of agent actions. SetViewModel must be called
 * before anything appears, since it subscribes the tree to department changes and does the first
 * build. A right-tap stores the selected node in _contextNode, which each menu handler reads. All
 * actions go through the view model's Client: whispering, inviting, moving and limiting chats,
 * taking offline and loading sessions.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using RalmeMex.ViewModels;
using RalmeMex.Views.Dialogs;
using RalmeMex.Views.Windows;

namespace RalmeMex.Views.Controls;

public sealed partial class AgentTreeControl : UserControl
{
    private MainViewModel? _viewModel;
    /// <summary>
    /// Set only by a right-tap while a node is selected, so it keeps the previous node until
    /// another right-tap replaces it.
    /// </summary>
    private AgentNode? _contextNode;

    public AgentTreeControl()
    {
        this.InitializeComponent();
    }

    public void SetViewModel(MainViewModel viewModel)
    {
        _viewModel = viewModel;
        // Rebuild tree when departments change
        _viewModel.Departments.CollectionChanged += (s, e) => RebuildTree();
        RebuildTree();
    }

    private void RefreshButton_Click(object sender, RoutedEventArgs e)
    {
        _viewModel?.RefreshAgentTree();
    }

    private void AgentTree_RightTapped(object sender, Microsoft.UI.Xaml.Input.RightTappedRoutedEventArgs e)
    {
        var selectedNode = AgentTree.SelectedNode;
        // This reads the tree's current selection, not the item under the pointer; with nothing
        // selected the old context node and menu visibility stay as they were.
        if (selectedNode?.Content is AgentNode node) _contextNode = node;
        else return;

        bool isAgent = _contextNode.Type == AgentNodeType.Agent;
        // All five items are shown only for agent nodes and collapsed for any other node type.
        MenuSendWhisper.Visibility = isAgent ? Visibility.Visible : Visibility.Collapsed;
        MenuInviteAgent.Visibility = isAgent ? Visibility.Visible : Visibility.Collapsed;
        MenuSetAgent.Visibility = isAgent ? Visibility.Visible : Visibility.Collapsed;
        MenuSetOffline.Visibility = isAgent ? Visibility.Visible : Visibility.Collapsed;
        MenuViewAgentSessions.Visibility = isAgent ? Visibility.Visible : Visibility.Collapsed;
    }

    private void MenuSendWhisper_Click(object sender, RoutedEventArgs e)
    {
        if (_contextNode == null || _contextNode.Type != AgentNodeType.Agent) return;

        WhisperWindow.OpenOrActivate(_contextNode.Id, _contextNode.Name, _contextNode.Status);
    }

    /// <summary>
    /// Invites the agent into one of this agent's own chats, picked from a menu, as the chat
    /// panel's Invite does.
    /// </summary>
    private void MenuInviteAgent_Click(object sender, RoutedEventArgs e)
    {
        if (_contextNode == null || _contextNode.Type != AgentNodeType.Agent || _viewModel?.Client == null) return;

        var client = _viewModel.Client;
        string agentId = _contextNode.Id;
        var chats = new MenuFlyout();
        foreach (var customer in client.Customers)
        {
            // Lists only customers that are in a chat and whose chat agent is the own user.
            if (!MainViewModel.IsInChat(customer) || !client.IsMyInfo(customer.AgentUserId)) continue;
            var item = new MenuFlyoutItem { Text = customer.DisplayName };
            // Copied to a local so the click handler uses the id as it was when the menu was
            // built.
            string customerId = customer.UserId;
            item.Click += (_, _) => client.InviteToSession(customerId, agentId);
            chats.Items.Add(item);
        }
        // A disabled placeholder keeps the flyout from opening empty.
        if (chats.Items.Count == 0)
            chats.Items.Add(new MenuFlyoutItem { Text = "No chats to invite to", IsEnabled = false });
        chats.ShowAt(AgentTree);
    }

    /// <summary>
    /// The agent's department and chat limit. A new department is a move (admin commands); the
    /// limit is the agent's private property MaxCustomers, set directly for the own agent and
    /// through the admin command SETAGENTPROPERTY for another (as 001's SetAgentForm does).
    /// </summary>
    private async void MenuSetAgent_Click(object sender, RoutedEventArgs e)
    {
        if (_contextNode == null || _contextNode.Type != AgentNodeType.Agent || _viewModel?.Client == null) return;

        var agent = _contextNode;
        var client = _viewModel.Client;
        // The department the agent was picked under (an agent may be in several).
        var department = AgentTree.SelectedNode?.Parent?.Content as AgentNode;
        bool isMe = client.IsMyInfo(agent.Id);
        // For another agent, parsing null fails and maxChats stays 0, which Math.Max below turns
        // into 1; for the own agent, "3" gives 3.
        int.TryParse(isMe ? client.MyInfo?.PrivateProperties["MaxCustomers"] : null, out int maxChats);
        var dialog = new SetAgentDialog { XamlRoot = XamlRoot };
        // The site's departments join the dialog's list.
        foreach (var d in _viewModel.Departments)
            dialog.Department = d.Name;
        dialog.LoadAgent(agent.Name, department?.Name ?? "", Math.Max(1, maxChats));
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;

        // The move happens only when a parent node was found and the chosen name differs; it
        // removes the agent and then adds it by user name, falling back to the shown name.
        if (department != null && dialog.Department != department.Name)
        {
            client.RemoveAgent(department.Name, agent.Id);
            client.AddAgent(dialog.Department, client.FindUser(agent.Id)?.UserName ?? agent.Name);
        }
        // The limit is written on every confirmed dialog, even when it is unchanged.
        if (isMe)
            client.SetPrivateProperty("MaxCustomers", dialog.MaxChats.ToString());
        else
            client.PushCTSMessage("LSADMIN_COMMAND", null, "SETAGENTPROPERTY", agent.Id, "MaxCustomers", dialog.MaxChats.ToString());
    }

    private void MenuSetOffline_Click(object sender, RoutedEventArgs e)
    {
        if (_contextNode == null || _viewModel?.Client == null) return;

        if (_contextNode.Type == AgentNodeType.Agent)
            _viewModel.Client.ChangeToOffline(_contextNode.Id);
    }

    private void MenuViewAgentSessions_Click(object sender, RoutedEventArgs e)
    {
        if (_contextNode == null || _viewModel?.Client == null) return;

        if (_contextNode.Type == AgentNodeType.Agent)
        {
            _viewModel.Client.LoadAgentSessions(_contextNode.Id);
            // A new sessions window opens on each click, right after the load is requested.
            new SessionsWindow().Activate();
        }
    }

    private void RebuildTree()
    {
        // Clearing first makes each rebuild replace the tree instead of adding to it.
        AgentTree.RootNodes.Clear();

        // A missing view model and an empty department list both show the empty state.
        if (_viewModel == null || _viewModel.Departments.Count == 0)
        {
            EmptyState.Visibility = Visibility.Visible;
            return;
        }

        EmptyState.Visibility = Visibility.Collapsed;

        foreach (var dept in _viewModel.Departments)
        {
            // Each node's Content is the view model's own node object, which the right-tap handler
            // reads back; only agent leaves start collapsed.
            var deptNode = new TreeViewNode { Content = dept, IsExpanded = true };

            foreach (var grp in dept.Children)
            {
                var grpNode = new TreeViewNode { Content = grp, IsExpanded = true };

                foreach (var agent in grp.Children)
                {
                    grpNode.Children.Add(new TreeViewNode { Content = agent });
                }

                deptNode.Children.Add(grpNode);
            }

            AgentTree.RootNodes.Add(deptNode);
        }
    }
}

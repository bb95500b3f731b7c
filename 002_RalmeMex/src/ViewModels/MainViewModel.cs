using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Microsoft.UI.Dispatching;
using RalmeMex.Helpers;

namespace RalmeMex.ViewModels;

/// <summary>
/// The main window's state, kept from the agent's ChatClient ("SupportAgent" place): connection,
/// own name and status, the department tree with its agents and their chats, the waiting queue,
/// the tracked visitors, the offline-message count and the notification list. ChatClient raises
/// its events on the UI thread (AsyncManager, pumped by App); every one is handed on through
/// ChatEventReceived.
/// </summary>
public sealed class MainViewModel
{
    private readonly DispatcherQueue _dispatcher;
    private DispatcherQueueTimer? _reconnectTimer;
    private bool _userDisconnected;
    private readonly Dictionary<string, DateTime> _waitSince = new(StringComparer.OrdinalIgnoreCase);

    public MainViewModel(DispatcherQueue dispatcher)
    {
        _dispatcher = dispatcher;
    }

    public ChatClient? Client { get; private set; }

    /// <summary>The signed-in agent's display name (the sender name of its own chat lines).</summary>
    public string AgentName { get; private set; } = "";

    /// <summary>Connecting, Connected or Disconnected.</summary>
    public string ConnectionStatus { get; private set; } = "Disconnected";

    /// <summary>ONLINE, AWAY, BUSY or APPEAROFFLINE, as the server last reported it.</summary>
    public string OnlineStatus { get; private set; } = "";

    public int VisitorCount => Visitors.Count;
    public int FeedbackCount { get; private set; }

    /// <summary>Department nodes; their children the department's agents, whose children are the chats they serve.</summary>
    public RangeObservableCollection<AgentNode> Departments { get; } = new();

    /// <summary>Visitors waiting for a chat, longest waiting first.</summary>
    public ObservableCollection<QueueItem> QueueItems { get; } = new();

    public ObservableCollection<VisitorItem> Visitors { get; } = new();

    /// <summary>Newest first.</summary>
    public ObservableCollection<NotificationItem> Notifications { get; } = new();

    public event Action? StateChanged;
    public event Action<string, string, object, object>? ChatEventReceived;
    /// <summary>A chat became this agent's (accepted here, transferred here), or the agent asked to open one.</summary>
    public event Action<ChatCustomer>? CustomerAccepted;
    /// <summary>A visitor started waiting for a chat.</summary>
    public event Action<ChatCustomer>? CustomerChatRequested;
    /// <summary>A whisper from another agent.</summary>
    public event Action<ChatMessage>? WhisperMessageReceived;
    /// <summary>A line of the agents' room.</summary>
    public event Action<ChatMessage>? MessageReceived;

    public void Initialize(ChatClient client)
    {
        Client = client;
        client.AttachAllEvent(OnClientEvent);
    }

    public void Connect()
    {
        if (Client == null) return;
        _userDisconnected = false;
        _reconnectTimer?.Stop();
        ConnectionStatus = "Connecting";
        Client.Connect();
        StateChanged?.Invoke();
    }

    public void Disconnect()
    {
        _userDisconnected = true;
        _reconnectTimer?.Stop();
        Client?.Disconnect(true);
    }

    /// <summary>Stops listening to the client; the window is closing.</summary>
    public void Shutdown()
    {
        _userDisconnected = true;
        _reconnectTimer?.Stop();
        Client?.DetachAllEvent(OnClientEvent);
    }

    public void SetOnlineStatus(string status)
    {
        Client?.SetOnlineStatus(status);
        OnlineStatus = status;
        StateChanged?.Invoke();
    }

    public void AcceptFirstInQueue()
    {
        if (QueueItems.Count > 0)
            AcceptCustomer(QueueItems[0].UserId);
    }

    public void AcceptCustomer(string userId) => Client?.AcceptCustomer(userId);

    /// <summary>Opens (or monitors) the chat of a known visitor, as an accepted one opens.</summary>
    public void OpenCustomerChat(string userId)
    {
        var customer = Client?.FindCustomer(userId);
        if (customer != null)
            CustomerAccepted?.Invoke(customer);
    }

    /// <summary>Rebuilds the tree from the last department tree and the agents and chats now known.</summary>
    public void RefreshAgentTree()
    {
        string xml = Client?.LastDepartmentXml;
        if (string.IsNullOrEmpty(xml))
        {
            Departments.Clear();
            return;
        }

        var doc = new XmlDocument();
        doc.LoadXml(xml);
        ChatCustomer[] chats = Client.Customers.Where(IsInChat).ToArray();
        var departments = new List<AgentNode>();
        foreach (XmlElement dep in doc.DocumentElement.SelectNodes("//department"))
        {
            var department = new AgentNode { Type = AgentNodeType.Department, Name = dep.GetAttribute("name"), Id = dep.GetAttribute("departmentid"), Status = "" };
            foreach (XmlElement agentEl in dep.SelectNodes("agent"))
            {
                string userId = agentEl.GetAttribute("userid");
                ChatUser user = Client.FindUser(userId);
                var agent = new AgentNode
                {
                    Type = AgentNodeType.Agent,
                    Id = userId,
                    Name = string.IsNullOrEmpty(user?.DisplayName) ? agentEl.GetAttribute("name") : user.DisplayName,
                    // An agent not in the place is offline.
                    Status = user == null ? "OFFLINE" : user.OnlineStatus,
                };
                foreach (ChatCustomer c in chats)
                {
                    if (string.Equals(c.AgentUserId, userId, StringComparison.OrdinalIgnoreCase))
                        agent.Children.Add(new AgentNode { Type = AgentNodeType.Customer, Id = c.UserId, Name = c.DisplayName, Status = c.Status });
                }
                department.Children.Add(agent);
            }
            departments.Add(department);
        }
        // One change for the whole tree: the agent tree redraws itself on each change.
        Departments.ReplaceRange(departments);
    }

    /// <summary>Rebuilds the visitor list and the queue from the client's customer table.</summary>
    public void RefreshVisitors()
    {
        Visitors.Clear();
        QueueItems.Clear();
        if (Client == null) return;
        foreach (ChatCustomer c in Client.Customers)
            UpdateCustomer("ADDED", c);
        StateChanged?.Invoke();
    }

    private void OnClientEvent(string name, string type, object info1, object info2, object info3)
    {
        switch (name)
        {
            case "CONNECTION":
                OnConnection(type, info1 as string);
                break;
            case "MYINFO":
                if (Client?.MyInfo is ChatUser me)
                {
                    AgentName = me.DisplayName ?? me.UserName ?? "";
                    OnlineStatus = me.OnlineStatus ?? "";
                }
                break;
            case "USER":
                if (type != "TYPING")
                {
                    if (type == "UPDATED" && info1 is ChatUser user && info2 is ChatUser before
                        && !string.Equals(user.OnlineStatus, before.OnlineStatus, StringComparison.OrdinalIgnoreCase)
                        && Client?.IsMyInfo(user) == false)
                        Notify(NotificationType.AgentStatus, $"{user.DisplayName} is {(user.OnlineStatus ?? "").ToLowerInvariant()}", "", "\uE77B");
                    RefreshAgentTree();
                }
                break;
            case "CUSTOMER":
                if (info1 is ChatCustomer customer)
                    OnCustomer(type, customer, info2 as ChatCustomer);
                break;
            case "FEEDBACK":
                FeedbackCount = Client?.Feedbacks.Length ?? 0;
                break;
            case "MESSAGE":
                if (type == "NEW" && info1 is ChatMessage msg)
                {
                    if (!msg.Whisper)
                        MessageReceived?.Invoke(msg);
                    // Own whispers come back too; the whisper window showed them when sent.
                    else if (msg.Sender != null && Client?.IsMyInfo(msg.Sender.UserId) == false)
                        WhisperMessageReceived?.Invoke(msg);
                }
                break;
            case "RAWSTCMSG":
                OnServerMessage(type, info1 as string[]);
                break;
        }
        ChatEventReceived?.Invoke(name, type, info1, info2);
        StateChanged?.Invoke();
    }

    private void OnConnection(string type, string? message)
    {
        switch (type)
        {
            case "CONNECTING":
            case "READY":
                ConnectionStatus = "Connecting";
                if (type == "READY")
                {
                    // The place's state comes anew with the first data of the connection.
                    Visitors.Clear();
                    QueueItems.Clear();
                    _waitSince.Clear();
                }
                break;
            case "CONNECTED":
                ConnectionStatus = "Connected";
                break;
            case "ERROR":
                // The client keeps trying by itself.
                ConnectionStatus = "Disconnected";
                break;
            case "DISCONNECT":
                ConnectionStatus = "Disconnected";
                break;
            default:
                // The server ended the connection (ANOTHERLOGIN, REJECTED, NOCONNECTION ...).
                ConnectionStatus = "Disconnected";
                Notify(NotificationType.Connection, "Disconnected", string.IsNullOrEmpty(message) ? type : message, "\uE871");
                bool final = type == "ANOTHERLOGIN" || type == "REJECTED";
                if (!final && !_userDisconnected && (!AppState.Settings.TryGetValue("AutoReconnect", out var auto) || auto != "0"))
                    ScheduleReconnect();
                break;
        }
    }

    /// <summary>Connects again after 5 s, unless the agent connects or disconnects first.</summary>
    private void ScheduleReconnect()
    {
        if (_reconnectTimer == null)
        {
            _reconnectTimer = _dispatcher.CreateTimer();
            _reconnectTimer.Interval = TimeSpan.FromSeconds(5);
            _reconnectTimer.IsRepeating = false;
            _reconnectTimer.Tick += (_, _) =>
            {
                if (!_userDisconnected && Client != null && !Client.IsConnected() && !Client.IsConnecting())
                    Connect();
            };
        }
        _reconnectTimer.Stop();
        _reconnectTimer.Start();
    }

    private void OnCustomer(string type, ChatCustomer customer, ChatCustomer? before)
    {
        bool wasWaiting = before?.Status == "WAIT";
        bool wasMine = before != null && IsInChat(before) && Client?.IsMyInfo(before.AgentUserId) == true;
        UpdateCustomer(type, customer);

        if (type != "REMOVED")
        {
            if (customer.Status == "WAIT" && !wasWaiting)
            {
                Notify(NotificationType.NewVisitor, $"{customer.DisplayName} is waiting", customer.Department ?? "", "\uE716");
                // Ignored and banned visitors open no chat, as the queue hides them.
                if (!RalmeMex.Views.Windows.IgnoreWindow.IsIgnored(customer))
                    CustomerChatRequested?.Invoke(customer);
            }
            if (IsInChat(customer) && Client?.IsMyInfo(customer.AgentUserId) == true && !wasMine)
                CustomerAccepted?.Invoke(customer);
        }

        // The tree lists the chats under their agents.
        if (IsInChat(customer) || (before != null && IsInChat(before)))
            RefreshAgentTree();
    }

    /// <summary>Keeps the visitor list and the queue in step with one customer.</summary>
    private void UpdateCustomer(string type, ChatCustomer customer)
    {
        int index = IndexOfVisitor(customer.UserId);
        if (type == "REMOVED")
        {
            if (index >= 0) Visitors.RemoveAt(index);
        }
        else
        {
            var item = VisitorItem.FromCustomer(customer);
            if (index >= 0)
            {
                item.ShowInlineDetails = Visitors[index].ShowInlineDetails;
                Visitors[index] = item;
            }
            else
            {
                Visitors.Add(item);
            }
        }

        var queued = QueueItems.FirstOrDefault(q => string.Equals(q.UserId, customer.UserId, StringComparison.OrdinalIgnoreCase));
        if (type != "REMOVED" && customer.Status == "WAIT")
        {
            if (!_waitSince.ContainsKey(customer.UserId))
                _waitSince[customer.UserId] = DateTime.Now;
            var entry = new QueueItem
            {
                Name = customer.DisplayName ?? "",
                Department = customer.Department ?? "",
                UserId = customer.UserId,
                WaitTime = DateTime.Now - _waitSince[customer.UserId],
            };
            if (queued == null)
                QueueItems.Add(entry);
            else
                QueueItems[QueueItems.IndexOf(queued)] = entry;
        }
        else
        {
            _waitSince.Remove(customer.UserId);
            if (queued != null)
                QueueItems.Remove(queued);
        }
    }

    /// <summary>Transfers and invitations from other agents.</summary>
    private void OnServerMessage(string id, string[]? args)
    {
        if (id == "LSDEPARTMENTTREE")
        {
            RefreshAgentTree();
            return;
        }
        if (id != "LSAGENT_COMMAND" || args == null || args.Length < 4)
            return;
        // TRANSFERTOSESSION|INVITETOSESSION; visitor id; from agent id; from agent name
        string from = args[3];
        var customer = Client?.FindCustomer(args[1]);
        string visitor = customer?.DisplayName ?? args[1];
        if (args[0] == "TRANSFERTOSESSION")
        {
            Notify(NotificationType.Transfer, $"{from} transferred {visitor} to you", "", "\uE72A");
        }
        else if (args[0] == "INVITETOSESSION")
        {
            Notify(NotificationType.Transfer, $"{from} invites you to the chat with {visitor}", "", "\uE710");
            if (customer != null)
                CustomerAccepted?.Invoke(customer);
        }
    }

    private void Notify(NotificationType type, string title, string description, string glyph)
    {
        Notifications.Insert(0, new NotificationItem { Timestamp = DateTime.Now, Title = title, Description = description, Glyph = glyph, Type = type });
        while (Notifications.Count > 100)
            Notifications.RemoveAt(Notifications.Count - 1);
    }

    private int IndexOfVisitor(string userId)
    {
        for (int i = 0; i < Visitors.Count; i++)
            if (string.Equals(Visitors[i].UserId, userId, StringComparison.OrdinalIgnoreCase))
                return i;
        return -1;
    }

    /// <summary>The visitor is in a chat with an agent.</summary>
    public static bool IsInChat(ChatCustomer c) => c.Status == "SERVICE" || c.Status == "GOSERVICE";
}

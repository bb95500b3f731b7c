using RalmeMex.WinUI3.Services;

namespace RalmeMex.WinUI3.Models;

/// <summary>
/// One open conversation in the conversations list, refreshed in place from the live roster and
/// the session messages.
/// </summary>
public sealed class ConversationPreview : ObservableObject
{
    private string _customerName = string.Empty;
    private string _sessionId = string.Empty;
    private string _agentName = string.Empty;
    private string _department = string.Empty;
    private string _duration = string.Empty;
    private string _stage = string.Empty;
    private string _sentiment = string.Empty;
    private string _lastMessage = string.Empty;
    private bool _isTyping;
    private int _unreadCount;
    private DateTimeOffset? _awaitingReplySince;
    private string _waitLabel = string.Empty;
    private Windows.UI.Color _waitColor;

    /// <summary>The visitor's user id; the key of the conversation.</summary>
    public string UserId { get; init; } = string.Empty;
    public string CustomerName { get => _customerName; set => SetProperty(ref _customerName, value); }
    public string SessionId { get => _sessionId; set => SetProperty(ref _sessionId, value); }
    public string AgentName { get => _agentName; set => SetProperty(ref _agentName, value); }
    public string Department { get => _department; set => SetProperty(ref _department, value); }
    public string Duration { get => _duration; set => SetProperty(ref _duration, value); }
    public string Stage { get => _stage; set => SetProperty(ref _stage, value); }
    public string Sentiment { get => _sentiment; set => SetProperty(ref _sentiment, value); }
    public string LastMessage { get => _lastMessage; set => SetProperty(ref _lastMessage, value); }
    public bool IsTyping { get => _isTyping; set => SetProperty(ref _isTyping, value); }
    public int UnreadCount { get => _unreadCount; set => SetProperty(ref _unreadCount, value); }

    /// <summary>When the visitor's unanswered message came in; null once the agent replied.</summary>
    public DateTimeOffset? AwaitingReplySince
    {
        get => _awaitingReplySince;
        set
        {
            // The wait label and colour are recomputed only when SetProperty reports an actual
            // change.
            if (SetProperty(ref _awaitingReplySince, value))
            {
                // This uses the clock at the moment of the change. The label only advances when
                // RefreshWaitDisplay is called again with a later time.
                RefreshWaitDisplay(DateTimeOffset.Now);
            }
        }
    }

    /// <summary>"Waiting 45s" once the reply is overdue by ReplyWaitState's first threshold.</summary>
    public string WaitLabel { get => _waitLabel; private set => SetProperty(ref _waitLabel, value); }
    public Windows.UI.Color WaitColor { get => _waitColor; private set => SetProperty(ref _waitColor, value); }

    /// <summary>
    /// For example, a message awaiting a reply since 10:00:00 and a now of 10:00:45 give elapsed =
    /// 45 seconds. With nothing awaiting a reply, elapsed is 0 and the tier is None whatever now
    /// is.
    /// </summary>
    public void RefreshWaitDisplay(DateTimeOffset now)
    {
        var elapsed = _awaitingReplySince is { } since ? (now - since).TotalSeconds : 0;
        var tier = _awaitingReplySince is null ? ReplyWaitState.Tier.None : ReplyWaitState.TierFor(elapsed);
        WaitLabel = ReplyWaitState.LabelFor(tier, elapsed);
        var (r, g, b) = ReplyWaitState.ColorFor(tier);
        // ColorFor supplies only red, green and blue, so alpha is fixed at 255 and the colour is
        // always opaque.
        WaitColor = new Windows.UI.Color { A = 255, R = r, G = g, B = b };
    }
}

namespace RalmeMex.WinUI3.Models;

/// <summary>An offline message (feedback) a visitor left, as listed in the offline messages window.</summary>
public sealed class OfflineMessageItem : ObservableObject
{
    private bool _isRead;

    public int FeedbackId { get; init; }
    public string VisitorName { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string Department { get; init; } = string.Empty;
    public string Subject { get; init; } = string.Empty;
    public string Preview { get; init; } = string.Empty;
    public string ReceivedAt { get; init; } = string.Empty;

    public bool IsRead
    {
        get => _isRead;
        set
        {
            if (SetProperty(ref _isRead, value))
            {
                // StatusLabel is computed from IsRead, so it is raised here by hand. Without this
                // a row marked read would keep showing "New".
                RaisePropertyChanged(nameof(StatusLabel));
            }
        }
    }

    public string StatusLabel => IsRead ? "Read" : "New";
}

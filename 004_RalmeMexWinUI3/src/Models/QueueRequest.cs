namespace RalmeMex.WinUI3.Models;

/// <summary>
/// A visitor waiting in the request queue, refreshed in place on each roster pass.
/// </summary>
public sealed class QueueRequest : ObservableObject
{
    private string _visitorName = string.Empty;
    private string _waitTime = string.Empty;
    private string _topic = string.Empty;
    private string _priorityLabel = string.Empty;
    private string _department = string.Empty;
    private string _visitorLocation = string.Empty;
    private string _requestedFrom = string.Empty;

    /// <summary>The waiting visitor's user id.</summary>
    public string UserId { get; init; } = string.Empty;
    public string VisitorName { get => _visitorName; set => SetProperty(ref _visitorName, value); }
    public string WaitTime { get => _waitTime; set => SetProperty(ref _waitTime, value); }
    public string Topic { get => _topic; set => SetProperty(ref _topic, value); }
    public string PriorityLabel { get => _priorityLabel; set => SetProperty(ref _priorityLabel, value); }
    public string Department { get => _department; set => SetProperty(ref _department, value); }
    public string VisitorLocation { get => _visitorLocation; set => SetProperty(ref _visitorLocation, value); }
    /// <summary>Path of the page the request came from.</summary>
    public string RequestedFrom { get => _requestedFrom; set => SetProperty(ref _requestedFrom, value); }
}

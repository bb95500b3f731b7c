namespace RalmeMex.WinUI3.Models;

/// <summary>
/// A candidate agent for the Transfer dialog: identity, display name, department and
/// availability text.
/// </summary>
public sealed class TransferTarget : ObservableObject
{
    /// <summary>The candidate's identity handle.</summary>
    public string UserId { get; init; } = string.Empty;

    /// <summary>
    /// UserId is init-only and fixed for the object's life; only Name, Department and Status raise
    /// change notifications, so a row can be refreshed in place.
    /// </summary>
    private string _name = string.Empty;
    private string _department = string.Empty;
    private string _status = string.Empty;

    /// <summary>The candidate's display name.</summary>
    public string Name { get => _name; set => SetProperty(ref _name, value); }

    /// <summary>The candidate's department display name.</summary>
    public string Department { get => _department; set => SetProperty(ref _department, value); }

    /// <summary>The candidate's availability text (e.g. "Online, Free").</summary>
    public string Status { get => _status; set => SetProperty(ref _status, value); }
}

namespace RalmeMex.WinUI3.Models;

/// <summary>A page the visitor opened: its path as title, the full URL and when.</summary>
public sealed class ConversationPageVisit
{
    public string Title { get; init; } = string.Empty;
    public string Url { get; init; } = string.Empty;
    public string TimeLabel { get; init; } = string.Empty;
}

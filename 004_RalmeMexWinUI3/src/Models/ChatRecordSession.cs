namespace RalmeMex.WinUI3.Models;

/// <summary>A past chat session in the chat records window, as the server's session history lists it.</summary>
public sealed class ChatRecordSession
{
    public int SessionId { get; init; }
    /// <summary>
    /// Begin holds the start as a DateTime. StartedLabel and DurationLabel are the ready-formatted
    /// texts that go with it.
    /// </summary>
    public DateTime Begin { get; init; }
    public string StartedLabel { get; init; } = string.Empty;
    public string DurationLabel { get; init; } = string.Empty;
    public string VisitorName { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string AgentUserId { get; init; } = string.Empty;
    public string Location { get; init; } = string.Empty;
    public string Platform { get; init; } = string.Empty;
    public string Culture { get; init; } = string.Empty;
    public string IpAddress { get; init; } = string.Empty;
    public string Question { get; init; } = string.Empty;
    public string PageUrl { get; init; } = string.Empty;
}

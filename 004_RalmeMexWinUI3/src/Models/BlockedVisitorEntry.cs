namespace RalmeMex.WinUI3.Models;

/// <summary>A visitor on the block list: who, from which address, why and when.</summary>
public sealed class BlockedVisitorEntry
{
    public string DisplayName { get; init; } = string.Empty;
    public string UserId { get; init; } = string.Empty;
    public string IpAddress { get; init; } = string.Empty;
    public string Reason { get; init; } = string.Empty;
    public string BlockedAt { get; init; } = string.Empty;
}

namespace RalmeMex.WinUI3.Models;

/// <summary>A labelled fact about the visitor or conversation (e.g. "Email" and its value).</summary>
public sealed class ConversationFact
{
    public string Label { get; init; } = string.Empty;
    public string Value { get; init; } = string.Empty;
}

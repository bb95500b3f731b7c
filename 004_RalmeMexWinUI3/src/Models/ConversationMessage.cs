using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace RalmeMex.WinUI3.Models;

/// <summary>
/// One line of a transcript as a bubble: who wrote it, the text, a meta line (time, state) and
/// the side and colours of the bubble.
/// </summary>
public sealed class ConversationMessage
{
    public string Author { get; init; } = string.Empty;
    public string Text { get; init; } = string.Empty;
    public string Meta { get; init; } = string.Empty;
    public HorizontalAlignment Alignment { get; init; }
    public Brush BubbleBrush { get; init; }
    public Brush TextBrush { get; init; }
}

namespace RalmeMex.WinUI3.Models;

/// <summary>
/// One per-agent scratchpad entry shown as a row in the Notes tab — an editable
/// title, body, and last-updated label.
/// </summary>
public sealed class SessionNoteItem : ObservableObject
{
    /// <summary>
    /// Fields start empty so a newly created note binds as blank.
    /// </summary>
    private string _title = string.Empty;
    private string _content = string.Empty;
    /// <summary>
    /// UpdatedLabel is plain display text set by the caller; nothing here derives it from a
    /// timestamp.
    /// </summary>
    private string _updatedLabel = string.Empty;

    /// <summary>The note title.</summary>
    public string Title { get => _title; set => SetProperty(ref _title, value); }

    /// <summary>The note body text.</summary>
    public string Content { get => _content; set => SetProperty(ref _content, value); }

    /// <summary>Label describing when this note was last updated.</summary>
    public string UpdatedLabel { get => _updatedLabel; set => SetProperty(ref _updatedLabel, value); }
}

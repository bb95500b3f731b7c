namespace RalmeMex.WinUI3.Models;

/// <summary>
/// A single reusable canned response: a display name plus the message text it expands to,
/// with an optional <see cref="Shortcut"/> shown next to the name.
/// </summary>
public sealed class SavedReply : ObservableObject
{
    /// <summary>
    /// Fields start empty, so DisplayLabel on a fresh instance is an empty string, never null.
    /// </summary>
    private string _name = string.Empty;
    private string _text = string.Empty;
    private string _shortcut = string.Empty;

    /// <summary>Preset name, e.g. "Greeting" or "Refund policy".</summary>
    public string Name
    {
        get => _name;
        set
        {
            // DisplayLabel is computed from Name and Shortcut, so each setter must raise its
            // change too, or bound lists keep showing the old label.
            if (SetProperty(ref _name, value))
            {
                RaisePropertyChanged(nameof(DisplayLabel));
            }
        }
    }

    /// <summary>The message text this preset expands to.</summary>
    public string Text
    {
        get => _text;
        set => SetProperty(ref _text, value);
    }

    /// <summary>Optional shortcut for this preset, e.g. /gr. Blank means none.</summary>
    public string Shortcut
    {
        get => _shortcut;
        set
        {
            if (SetProperty(ref _shortcut, value))
            {
                RaisePropertyChanged(nameof(DisplayLabel));
            }
        }
    }

    /// <summary>The list label, e.g. "Greeting (/gr)" when a shortcut is set, else just the name.</summary>
    public string DisplayLabel => string.IsNullOrWhiteSpace(Shortcut) ? Name : $"{Name} ({Shortcut})";
}

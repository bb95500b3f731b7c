namespace RalmeMex.WinUI3.Models;

/// <summary>A saved agent URL shortcut (Title + URL).</summary>
public sealed class SavedUrl : ObservableObject
{
    /// <summary>
    /// Both fields start empty rather than null, so bindings always receive a string.
    /// </summary>
    private string _title = string.Empty;
    private string _url = string.Empty;

    /// <summary>Display title.</summary>
    public string Title { get => _title; set => SetProperty(ref _title, value); }

    /// <summary>The agent URL to invoke.</summary>
    public string Url { get => _url; set => SetProperty(ref _url, value); }
}

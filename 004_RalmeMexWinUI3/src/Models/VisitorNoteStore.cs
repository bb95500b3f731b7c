using RalmeMex.WinUI3.Services;

namespace RalmeMex.WinUI3.Models;

/// <summary>
/// The agents' private notes on visitors, kept on the server (consoleajax LoadVisitorNotes /
/// SaveVisitorNote / DeleteVisitorNote) and cached here per visitor key once loaded or saved.
/// </summary>
public sealed class VisitorNoteStore
{
    private readonly Dictionary<string, string> _notes = new(StringComparer.OrdinalIgnoreCase);

    public bool TryGetCached(string visitorKey, out string text) => _notes.TryGetValue(visitorKey, out text);

    public async Task<string> LoadAsync(ConsoleAjaxClient client, string visitorKey)
    {
        var notes = await client.LoadVisitorNotesAsync(new[] { visitorKey });
        var text = notes.TryGetValue(visitorKey, out var note) ? note : string.Empty;
        _notes[visitorKey] = text;
        return text;
    }

    /// <summary>Blank text deletes the note. The cache changes only when the server accepted it.</summary>
    public async Task<bool> SaveAsync(ConsoleAjaxClient client, string visitorKey, string text)
    {
        if (!await client.SaveVisitorNoteAsync(visitorKey, text))
        {
            return false;
        }

        _notes[visitorKey] = string.IsNullOrWhiteSpace(text) ? string.Empty : text;
        return true;
    }
}

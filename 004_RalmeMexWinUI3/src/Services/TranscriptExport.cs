/*
 * Turns conversation messages into transcript lines "[meta] author: text", or "author: text" when
 * there is no meta. Null messages are skipped and blank authors become "System". BuildPlainText
 * adds an optional title and a blank line first.
 */
using System.Text;
using RalmeMex.WinUI3.Models;

namespace RalmeMex.WinUI3.Services;

public static class TranscriptExport
{
    public static IEnumerable<string> BuildLines(IEnumerable<ConversationMessage> messages)
    {
        foreach (var msg in messages)
        {
            if (msg is null) continue;
            var author = string.IsNullOrWhiteSpace(msg.Author) ? "System" : msg.Author.Trim();
            var time = msg.Meta?.Trim() ?? string.Empty;
            var text = msg.Text?.Trim() ?? string.Empty;
            yield return time.Length > 0 ? $"[{time}] {author}: {text}" : $"{author}: {text}";
        }
    }

    public static string BuildPlainText(IEnumerable<ConversationMessage> messages, string? title = null)
    {
        var sb = new StringBuilder();
        if (!string.IsNullOrWhiteSpace(title))
        {
            sb.AppendLine(title.Trim());
            sb.AppendLine();
        }
        foreach (var line in BuildLines(messages))
            sb.AppendLine(line);
        // TrimEnd drops the final newline. With no title and no messages the result is an empty
        // string.
        return sb.ToString().TrimEnd();
    }
}

/*
 * Builds and splits the text messages sent over the socket. A message is a header followed by
 * ';'-separated slots: the first slot after the header holds a '|'-separated name:value list, and
 * later slots hold item arguments. JoinToMsg and SplitMsg are inverses. They use
 * GetProperties/ParseProperties for the property slot and PropEncode/PropDecode for values, so a
 * separator inside a value never splits it. For example, JoinToMsg("M", null, "a;b") gives
 * "M;;a^1b", and SplitMsg on that gives msgid "M", a null property list and args ["a;b"].
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RalmeMex.WinUI3.Services;

/// <summary>
/// Socket protocol helpers: ';'-separated item arguments (values escaped with '^'), and
/// '|'-separated "name:value" property lists.
/// </summary>
public static class ChatProtocol
{
    /// <summary>
    /// Characters PropEncode escapes; checking for any of them first lets plain strings come back
    /// unchanged without eleven Replace passes.
    /// </summary>
    private static readonly char[] EncodeChars = { '^', ';', ':', '|', '<', '>', '#', '/', '%', '?', '!' };

    /// <summary>Builds a message: header, optional property list, optional element args.</summary>
    public static string JoinToMsg(string msgid, IDictionary<string, string>? nvc, params string[] args)
    {
        // A null or empty dictionary, or one whose values are all null, leaves nvcString null.
        var nvcString = nvc is null || nvc.Count == 0 ? null : GetProperties(nvc);
        if (args is null || args.Length == 0)
            return nvcString is null ? msgid : $"{msgid};{nvcString}";

        var sb = new StringBuilder();
        sb.Append(msgid);
        sb.Append(';');
        // Once there are args, the property slot is always written, even when empty, so SplitMsg
        // finds the arguments after the second ';'.
        sb.Append(nvcString);
        foreach (var arg in args)
        {
            sb.Append(';');
            // A null or empty argument still gets its ';', leaving an empty field so later
            // argument positions do not shift.
            if (!string.IsNullOrEmpty(arg))
                sb.Append(PropEncode(arg));
        }
        return sb.ToString();
    }

    /// <summary>Splits a received message into header, optional NVC (data[0] after the msgid), and optional ItemArgs (data&gt;1).</summary>
    public static void SplitMsg(string msg, out string msgid, out Dictionary<string, string>? nvc, out string[] args)
    {
        nvc = null;
        args = Array.Empty<string>();
        var index = msg.IndexOf(';');
        // A message with no ';' is only a header, with no properties and no args.
        if (index == -1)
        {
            msgid = msg;
            return;
        }
        msgid = msg[..index];
        msg = msg[(index + 1)..];
        index = msg.IndexOf(';');
        if (index == -1)
        {
            nvc = ParseProperties(msg);
            return;
        }
        nvc = ParseProperties(msg[..index]);
        msg = msg[(index + 1)..];
        // Splitting on every ';' is sound here because PropEncode turned any ';' inside a value
        // into "^1".
        var split = msg.Split(';');
        for (var i = 0; i < split.Length; i++)
            if (split[i].IndexOf('^') != -1)
                split[i] = PropDecode(split[i]);
        args = split;
    }

    /// <summary>PropEncode: '^', ';', ':', '|', '<', '>', '#', '/', '%', '?', '!' escaped as "^0".."^a".</summary>
    public static string PropEncode(string str)
    {
        if (str.IndexOfAny(EncodeChars) != -1)
        {
            // '^' must be escaped first; otherwise the '^' that later replacements introduce would
            // itself be escaped again.
            str = str.Replace("^", "^0")
                     .Replace(";", "^1")
                     .Replace(":", "^2")
                     .Replace("|", "^3")
                     .Replace("<", "^4")
                     .Replace(">", "^5")
                     .Replace("#", "^6")
                     .Replace("/", "^7")
                     .Replace("%", "^8")
                     .Replace("?", "^9")
                     .Replace("!", "^a");
        }
        return str;
    }

    /// <summary>
    /// Reverses PropEncode. "^0" is undone last so a restored '^' cannot join the next character
    /// into another escape: "^01", the encoding of a literal "^1", decodes to "^1", not ";".
    /// </summary>
    public static string PropDecode(string str)
    {
        if (str.IndexOf('^') != -1)
        {
            str = str.Replace("^a", "!")
                     .Replace("^9", "?")
                     .Replace("^8", "%")
                     .Replace("^7", "/")
                     .Replace("^6", "#")
                     .Replace("^5", ">")
                     .Replace("^4", "<")
                     .Replace("^3", "|")
                     .Replace("^2", ":")
                     .Replace("^1", ";")
                     .Replace("^0", "^");
        }
        return str;
    }

    /// <summary>
    /// Joins only entries with non-null values as encoded key:value pairs separated by '|', so a
    /// ':' or '|' inside a key or value survives. Returns null when nothing was written, which
    /// JoinToMsg treats as having no property list.
    /// </summary>
    public static string? GetProperties(IDictionary<string, string> props)
    {
        var sb = new StringBuilder();
        foreach (var kv in props)
            if (kv.Value is not null)
            {
                if (sb.Length != 0)
                    sb.Append('|');
                sb.Append(PropEncode(kv.Key)).Append(':').Append(PropEncode(kv.Value));
            }
        return sb.Length == 0 ? null : sb.ToString();
    }

    /// <summary>
    /// Only the first ':' in a token splits key from value, tokens without ':' are dropped, and
    /// keys compare case-insensitively, so a repeated key keeps its last value. Null or empty input
    /// returns null rather than an empty dictionary.
    /// </summary>
    public static Dictionary<string, string>? ParseProperties(string? str)
    {
        if (string.IsNullOrEmpty(str))
            return null;
        var nvc = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var token in str.Split('|'))
        {
            var index = token.IndexOf(':');
            if (index != -1)
                nvc[PropDecode(token[..index])] = PropDecode(token[(index + 1)..]);
        }
        return nvc;
    }

    /// <summary>The property list in the given slot of an item (ItemArgs stands in the core library).</summary>
    public static Dictionary<string, string> ToNvc(this ItemArgs args, int index) =>
        ParseProperties(args[index]) ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
}

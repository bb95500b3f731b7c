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
    /// These are exactly the characters PropEncode replaces; a character added here without a
    /// Replace step only makes the early check pass.
    /// </summary>
    private static readonly char[] EncodeChars = { '^', ';', ':', '|', '<', '>', '#', '/', '%', '?', '!' };

    /// <summary>Builds a message: header, optional property list, optional element args.</summary>
    public static string JoinToMsg(string msgid, IDictionary<string, string>? nvc, params string[] args)
    {
        // An empty or all-null dictionary gives no property section, so a message with no args is
        // just the msgid.
        var nvcString = nvc is null || nvc.Count == 0 ? null : GetProperties(nvc);
        if (args is null || args.Length == 0)
            return nvcString is null ? msgid : $"{msgid};{nvcString}";

        var sb = new StringBuilder();
        sb.Append(msgid);
        sb.Append(';');
        // With args, the property slot is always written, even empty, so args always start at the
        // third field ("id;;a").
        sb.Append(nvcString);
        foreach (var arg in args)
        {
            sb.Append(';');
            // Null and empty args both go out as an empty field, so position is kept but null is
            // not told apart from "".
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
        if (index == -1)
        {
            msgid = msg;
            return;
        }
        msgid = msg[..index];
        // The first ';' ends the msgid, the second ends the property list, and everything after is
        // args.
        msg = msg[(index + 1)..];
        index = msg.IndexOf(';');
        if (index == -1)
        {
            nvc = ParseProperties(msg);
            return;
        }
        nvc = ParseProperties(msg[..index]);
        msg = msg[(index + 1)..];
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
            // '^' must be escaped first, or the '^' added by later steps would be escaped again.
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

    public static string PropDecode(string str)
    {
        if (str.IndexOf('^') != -1)
        {
            // Decoding runs in the reverse order and ends with "^0". Example: "^01" decodes to
            // "^1" and then to "^" + "1", never to ";".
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

    public static string? GetProperties(IDictionary<string, string> props)
    {
        var sb = new StringBuilder();
        // Entries with a null value are skipped, so they are not sent at all.
        foreach (var kv in props)
            if (kv.Value is not null)
            {
                if (sb.Length != 0)
                    sb.Append('|');
                sb.Append(PropEncode(kv.Key)).Append(':').Append(PropEncode(kv.Value));
            }
        return sb.Length == 0 ? null : sb.ToString();
    }

    public static Dictionary<string, string>? ParseProperties(string? str)
    {
        if (string.IsNullOrEmpty(str))
            return null;
        var nvc = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Both sides are split on raw '|' and ':' before decoding, which only works because
        // PropEncode escapes both.
        foreach (var token in str.Split('|'))
        {
            var index = token.IndexOf(':');
            // A token with no ':' is dropped. With a repeated key, the last one wins, and keys are
            // compared case-insensitively.
            if (index != -1)
                nvc[PropDecode(token[..index])] = PropDecode(token[(index + 1)..]);
        }
        return nvc;
    }
}

/// <summary>
/// Element args of one received item, with the message's property list available through GetInfo.
/// </summary>
public sealed class ItemArgs
{
    private string[] _args;
    private readonly Dictionary<string, string>? _nvc;

    public ItemArgs(string[] args, Dictionary<string, string>? nvc)
    {
        _args = args;
        _nvc = nvc;
    }

    public int Length => _args.Length;

    public string this[int index]
    {
        // An index past the end, or a null slot, reads as "", so parsers can read fixed positions
        // from short messages. Setting past the end still throws.
        get => index < _args.Length ? _args[index] ?? string.Empty : string.Empty;
        set => _args[index] = value;
    }

    public string? GetInfo(string name) => _nvc is not null && _nvc.TryGetValue(name, out var value) ? value : null;

    public void MergeItem(ItemArgs other)
    {
        // The array is grown to the other item's length. The new slots start null and are filled
        // from the other item.
        if (_args.Length < other._args.Length)
        {
            var tmp = new string[other._args.Length];
            _args.CopyTo(tmp, 0);
            _args = tmp;
        }
        // Only empty slots are filled, so values already present win over the other item.
        for (var i = 0; i < other._args.Length; i++)
            if (string.IsNullOrEmpty(_args[i]))
                _args[i] = other._args[i];
    }

    public Dictionary<string, string> ToNvc(int index) =>
        ChatProtocol.ParseProperties(this[index]) ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
}

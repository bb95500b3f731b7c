using System;
using System.Collections.Generic;

namespace RalmeMex;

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
}

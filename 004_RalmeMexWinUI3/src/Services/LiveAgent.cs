/*
 * Builds a LiveAgent from one presence item by reading its argument slots in a fixed order.
 */
using System;
using System.Collections.Generic;

namespace RalmeMex.WinUI3.Services;

/// <summary>
/// Parses one item of a page's agent-presence list.
/// </summary>
public sealed class LiveAgent
{
    public string Guid = string.Empty;
    public string UserId = string.Empty;
    public string UserName = string.Empty;
    public string DisplayName = string.Empty;
    public string Description = string.Empty;
    public bool IsAnonymous;
    public bool IsAdmin;
    public bool Moderated;
    public string OnlineStatus = string.Empty;
    public string RemoveReason = string.Empty;
    public Dictionary<string, string> PublicProperties = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, string> PrivateProperties = new(StringComparer.OrdinalIgnoreCase);
    public string IPAddress = string.Empty;
    public bool AppearOffline;
    public bool IsAgent;
    public bool IsOnline;

    public static LiveAgent FromItemArgs(ItemArgs args)
    {
        // Slot 0 is not read. The fields take slots 1 to 14 in the listed order, because object
        // initializer assignments run in textual order. Flags are true only for "1". Slots 11 and
        // 12 become property dictionaries, empty rather than null when the slot is blank.
        var ii = 1;
        var agent = new LiveAgent
        {
            Guid = args[ii++],
            UserId = args[ii++],
            UserName = args[ii++],
            DisplayName = args[ii++],
            Description = args[ii++],
            IsAnonymous = args[ii++] == "1",
            IsAdmin = args[ii++] == "1",
            Moderated = args[ii++] == "1",
            OnlineStatus = args[ii++],
            RemoveReason = args[ii++],
            PublicProperties = args.ToNvc(ii++),
            PrivateProperties = args.ToNvc(ii++),
            IPAddress = args[ii++],
            AppearOffline = args[ii++] == "1",
        };
        agent.IsAgent = args.GetInfo("IsAgent") == "1";
        return agent;
    }
}

/*
 * Agent-side live actions of the workspace view model. They cover private messages, reverse-DNS
 * lookup of visitor IPs, file upload into a conversation, a sign-on link to the server ban page,
 * department and agent administration, and chat invites. They also cover per-conversation
 * operations: nudge, typing, accept, transfer, invite, close and presence. Most public actions
 * check that the agent client exists and is connected, forward one call to it, log an activity
 * entry and return a bool. Per-conversation work goes through session clients keyed by the
 * customer's user id. A presence change that flips appear-offline forces a reconnect guarded by
 * _liveBusy, and ShutdownLive waits on that same flag before disconnecting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using Microsoft.UI.Dispatching;
using RalmeMex.WinUI3;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI;

namespace RalmeMex.WinUI3.ViewModels;

public sealed partial class AgentWorkspaceViewModel : ObservableObject
{
    /// <summary>
    /// Matches &lt;br&gt;, &lt;br/&gt; and &lt;br /&gt; in any letter case.
    /// </summary>
    private static readonly Regex HtmlBreakRegex = new("<br\\s*/?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Matches closing tags of block elements (div, p, li, tr, h1 to h6), allowing whitespace
    /// before the "&gt;".
    /// </summary>
    private static readonly Regex HtmlBlockCloseRegex = new("</(div|p|li|tr|h[1-6])\\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Matches any single tag from "&lt;" to the next "&gt;".
    /// </summary>
    private static readonly Regex HtmlTagRegex = new("<[^>]+>", RegexOptions.Compiled);
    private static readonly TimeSpan TypingExpiry = TimeSpan.FromSeconds(6);
    private static readonly TimeSpan AiPresenceTtl = TimeSpan.FromSeconds(10);
    private static readonly SolidColorBrush OnlineDotBrush =
        new(ColorHelper.FromArgb(0xFF, 0x18, 0xB7, 0xA0));
    private static readonly SolidColorBrush OfflineDotBrush =
        new(ColorHelper.FromArgb(0xFF, 0xB8, 0xB8, 0xB8));
    /// <summary>
    /// Static, so every view model instance shares it. It is keyed by IP without regard to case and
    /// always accessed under a lock on itself. An empty value marks a lookup that is still in
    /// flight.
    /// </summary>
    private static readonly Dictionary<string, string> DnsCache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Private message (whisper) to an agent from the team directory.</summary>
    public bool SendAgentWhisper(AgentTreeEntry agent, string text)
    {
        // Null text becomes empty, and a whitespace-only message is rejected after trimming.
        // Department entries in the tree cannot be whispered to.
        text = (text ?? string.Empty).Trim();
        if (_agentClient is null || !_agentClient.IsConnected || text.Length == 0 || agent.IsDepartment)
        {
            return false;
        }

        // The first connected user wins whose user id or user name matches the agent's user id, or
        // whose display name equals the agent's name ignoring case.
        var target = _agentClient.Users.FirstOrDefault(user =>
            AgentIdsMatch(user.UserId, agent.UserId)
            || AgentIdsMatch(user.UserName, agent.UserId)
            || string.Equals(user.DisplayName, agent.Name, StringComparison.OrdinalIgnoreCase));
        // Only the not-found or offline case sets a banner. The other refusals above return false
        // silently.
        if (target is null || !target.IsOnline)
        {
            WorkspaceBanner = $"{agent.Name} is not online — private messages need a connected agent.";
            return false;
        }

        // The plain text is sent together with an HTML form that is encoded so markup shows
        // literally, with each "\n" turned into <br/>. For example, "a<b\nc" becomes
        // "a&lt;b<br/>c".
        var html = WebUtility.HtmlEncode(text).Replace("\n", "<br/>", StringComparison.Ordinal);
        _agentClient.SendWhisperMessage(target.UserId, target.DisplayName, text, html);
        AddActivity("Private message", $"To {target.DisplayName}: {Truncate(text, 72)}");
        return true;
    }

    private bool IsOtherAgent(TransferTarget target)
    {
        return !string.Equals(target.UserId, _myAgentUserId, StringComparison.OrdinalIgnoreCase);
    }

    // Resolve a visitor's IP to a reverse-DNS name (cached per IP) so the Facts tab shows a readable host.
    private async void ResolveVisitorDns(VisitorSummary visitor)
    {
        var ip = visitor.IpAddress;
        // Nothing to do without an IP, or when a name is already known.
        if (string.IsNullOrEmpty(ip) || !string.IsNullOrEmpty(visitor.DnsName))
        {
            return;
        }

        // A cached value is copied straight to the visitor. That includes the empty placeholder of
        // a lookup still in flight, so a second caller gets an empty DnsName instead of waiting.
        lock (DnsCache)
        {
            if (DnsCache.TryGetValue(ip, out var cachedName))
            {
                visitor.DnsName = cachedName;
                return;
            }
            DnsCache[ip] = string.Empty; // claim the lookup so parallel refreshes don't stack queries
        }

        string host;
        try
        {
            // The lock is released across the await, because a lock block cannot contain an await.
            var entry = await System.Net.Dns.GetHostEntryAsync(ip);
            host = entry.HostName;
        }
        catch
        {
            host = ip; // no PTR record → show the IP itself
        }

        // The IP fallback is cached too, so a failed lookup is not repeated for that address.
        lock (DnsCache)
        {
            DnsCache[ip] = host;
        }

        // Facts are rebuilt only when this visitor is still the selected one; otherwise only its
        // DnsName changes.
        OnUi(() =>
        {
            visitor.DnsName = host;
            if (ReferenceEquals(visitor, SelectedVisitor))
            {
                RebuildVisitorFacts(visitor);
            }
        });
    }

    /// <summary>Uploads a file to the selected visitor's conversation via the widget's upload handler.</summary>
    public async Task<string?> UploadFileToConversationAsync(ConversationPreview conversation, string filePath)
    {
        // Returns null on success and a user-facing error message otherwise.
        if (_liveSession is null || string.IsNullOrEmpty(conversation.UserId))
        {
            return "The desk is not connected.";
        }

        var client = EnsureSessionClient(conversation.UserId);
        if (client is null || !client.IsConnected)
        {
            return "The conversation channel is not connected yet. Try again in a moment.";
        }

        try
        {
            // The whole file is read into memory. Its MD5, Base64-encoded, goes in the hash
            // parameter alongside the file name and the place "SupportSession:" plus the customer
            // id.
            var bytes = await System.IO.File.ReadAllBytesAsync(filePath);
            var fileName = System.IO.Path.GetFileName(filePath);
            var md5 = Convert.ToBase64String(System.Security.Cryptography.MD5.HashData(bytes));
            var uploadUrl = _liveSession.SubsiteUrl.TrimEnd('/')
                + "/livechat/consoleupload.ashx?filename=" + Uri.EscapeDataString(fileName)
                + "&place=" + Uri.EscapeDataString("SupportSession:" + conversation.UserId)
                + "&hash=" + Uri.EscapeDataString(md5);

            using var content = new ByteArrayContent(bytes);
            using var response = await _liveSession.Http.PostAsync(uploadUrl, content);
            var body = await response.Content.ReadAsStringAsync();
            // For example, a 404 response gives "Upload failed (404).".
            if (!response.IsSuccessStatusCode)
            {
                return $"Upload failed ({(int)response.StatusCode}).";
            }
            // A successful HTTP status can still carry a server-side rejection. The text after the
            // six-character "ERROR:" prefix is returned.
            if (body.StartsWith("ERROR:", StringComparison.Ordinal))
            {
                return body.Substring(6);
            }

            // Size uses integer division: 1500 bytes shows as 1 KB, and anything under 1024 bytes
            // shows as 0 KB.
            AddActivity("File sent", $"{conversation.CustomerName}: {fileName} ({bytes.Length / 1024} KB)");
            return null;
        }
        catch (Exception ex)
        {
            // Any exception, such as an unreadable file or a network error, is turned into its
            // message, so nothing propagates to the caller.
            return ex.Message;
        }
    }

    /// <summary>Builds the single-sign-on URL for the server Banned Visitors page (null if not connected).</summary>
    public string? GetServerBanPageUrl(VisitorSummary? visitor)
    {
        if (_liveSession is null)
        {
            return null;
        }

        var subsiteUrl = _liveSession.SubsiteUrl.TrimEnd('/');
        var hcUser = string.Empty;
        // Reads the HCUSER cookie for the subsite root. If several match, the last one wins.
        foreach (Cookie cookie in _liveSession.Cookies.GetCookies(new Uri(subsiteUrl + "/")))
        {
            if (string.Equals(cookie.Name, "HCUSER", StringComparison.OrdinalIgnoreCase))
            {
                hcUser = cookie.Value;
            }
        }
        // Without that cookie the sign-on link cannot be built, so null is returned just as when
        // not connected.
        if (string.IsNullOrEmpty(hcUser))
        {
            return null;
        }

        // Without a visitor, or one lacking a user id, the ban page opens unfiltered. Otherwise
        // the ip and userid query values are added.
        var returnUrl = "dialogs/aspx/ban.aspx";
        if (visitor is not null && !string.IsNullOrEmpty(visitor.UserId))
        {
            returnUrl += "?ip=" + Uri.EscapeDataString(visitor.IpAddress) + "&userid=" + Uri.EscapeDataString(visitor.UserId);
        }

        // The return URL is escaped as one value, so its own "?" and "&" are encoded inside the
        // ReturnUrl parameter rather than splitting the outer query.
        return subsiteUrl
            + "/webconsole/winlogin.aspx?HCCID=" + Uri.EscapeDataString(_liveSession.Hccid)
            + "&HCUSER=" + Uri.EscapeDataString(hcUser)
            + "&ReturnUrl=" + Uri.EscapeDataString(returnUrl);
    }

    /// <summary>True when the signed-in agent is an administrator.</summary>
    public bool IsAdminAgent => _agentClient?.MyInfo?.IsAdmin == true;

    /// <summary>
    /// For this and the admin methods below, false means nothing was sent. True only means the
    /// request was handed to the agent client, not that the server accepted it.
    /// </summary>
    public bool AdminCreateDepartment(string name)
    {
        if (_agentClient is null || !_agentClient.IsConnected || string.IsNullOrWhiteSpace(name))
        {
            return false;
        }
        _agentClient.CreateDepartment(name.Trim());
        AddActivity("Department created", name.Trim());
        return true;
    }

    /// <summary>
    /// Only the new name is checked and trimmed; the department name is passed as given.
    /// </summary>
    public bool AdminRenameDepartment(string department, string newName)
    {
        if (_agentClient is null || !_agentClient.IsConnected || string.IsNullOrWhiteSpace(newName))
        {
            return false;
        }
        _agentClient.RenameDepartment(department, newName.Trim());
        AddActivity("Department renamed", $"{department} → {newName.Trim()}");
        return true;
    }

    public bool AdminDeleteDepartment(string department)
    {
        if (_agentClient is null || !_agentClient.IsConnected)
        {
            return false;
        }
        _agentClient.DeleteDepartment(department);
        AddActivity("Department deleted", department);
        return true;
    }

    public bool AdminAddAgent(string department, string agentName)
    {
        if (_agentClient is null || !_agentClient.IsConnected || string.IsNullOrWhiteSpace(agentName))
        {
            return false;
        }
        _agentClient.AddAgentToDepartment(department, agentName.Trim());
        AddActivity("Agent added", $"{agentName.Trim()} → {department}");
        return true;
    }

    public bool AdminRemoveAgent(string department, string agentUserId)
    {
        if (_agentClient is null || !_agentClient.IsConnected)
        {
            return false;
        }
        _agentClient.RemoveAgentFromDepartment(department, agentUserId);
        AddActivity("Agent removed", $"{agentUserId} from {department}");
        return true;
    }

    /// <summary>Agents assigned to a department.</summary>
    public List<LiveDepartmentAgent> GetDepartmentAgents(string department)
    {
        // Departments are parsed again on each call and matched by name ignoring case. No client
        // or an unknown department gives an empty list, never null.
        return _agentClient?.ParseDepartments()
            .FirstOrDefault(item => string.Equals(item.Name, department, StringComparison.OrdinalIgnoreCase))
            ?.Agents ?? new List<LiveDepartmentAgent>();
    }

    public bool AdminForceAgentOffline(string agentUserId)
    {
        if (_agentClient is null || !_agentClient.IsConnected || string.IsNullOrEmpty(agentUserId))
        {
            return false;
        }
        _agentClient.ChangeToOffline(agentUserId);
        AddActivity("Agent forced offline", agentUserId);
        return true;
    }

    /// <summary>Sends the classic "would you like to chat?" invitation to a visitor.</summary>
    public bool InviteVisitorToChat(VisitorSummary visitor, string? message)
    {
        if (_agentClient is null || !_agentClient.IsConnected || string.IsNullOrEmpty(visitor.UserId))
        {
            return false;
        }
        // A null message is passed through unchanged to the client.
        _agentClient.InviteCustomer(visitor.UserId, message);
        AddActivity("Chat invite sent", $"{visitor.Name} was invited to chat.");
        return true;
    }

    private bool LiveSendNudge(ConversationPreview conversation)
    {
        // Unlike the agent-level actions, there is no IsConnected check here. True only means a
        // session client was obtained.
        var client = EnsureSessionClient(conversation.UserId);
        if (client is null)
        {
            return false;
        }

        client.PushCtsMessage(
            "USER_MESSAGE",
            new Dictionary<string, string> { ["Emotion"] = "BUZZ" },
            new[] { "BUZZ", null, null, null, "0" });
        return true;
    }

    private void LiveNotifyTyping()
    {
        // Applies only to the selected conversation and only when its session client already
        // exists; no client is created here.
        if (SelectedConversation is not null && _sessionClients.TryGetValue(SelectedConversation.UserId, out var client))
        {
            client.SetIsTyping();
        }
    }

    private bool LiveAcceptCustomer(string customerUserId)
    {
        if (_agentClient is null || !_agentClient.IsConnected)
        {
            return false;
        }
        _agentClient.AcceptCustomer(customerUserId);
        return true;
    }

    private bool LiveTransfer(ConversationPreview conversation, TransferTarget target)
    {
        if (_agentClient is null || !_agentClient.IsConnected || string.IsNullOrEmpty(target.UserId))
        {
            return false;
        }

        _agentClient.TransferToSession(conversation.UserId, target.UserId);
        return true;
    }

    private bool LiveInvite(ConversationPreview conversation, TransferTarget target)
    {
        if (_agentClient is null || !_agentClient.IsConnected || string.IsNullOrEmpty(target.UserId))
        {
            return false;
        }

        _agentClient.InviteToSession(conversation.UserId, target.UserId);
        return true;
    }

    private void LiveCloseConversation(string customerUserId)
    {
        // Close is broadcast only if a session client exists. CloseSessionClient runs either way.
        if (_sessionClients.TryGetValue(customerUserId, out var client))
        {
            client.BroadcastAgentClose();
        }

        CloseSessionClient(customerUserId);
    }

    private void LiveSetPresence(string presence)
    {
        if (_agentClient is null || !_agentClient.IsConnected)
        {
            return;
        }

        var (status, wantOffline) = MapPresenceToOnlineStatus(presence);
        // When the appear-offline flag matches the current connection, the new status goes to the
        // agent client and to every open session client.
        if (wantOffline != _connectedAppearOffline)
        {
            // Appear-offline must be set at login — the only way to change it is a reconnect.
            ReconnectLive();
            return;
        }

        _agentClient.SetOnlineStatus(status);
        foreach (var sessionClient in _sessionClients.Values)
        {
            sessionClient.SetOnlineStatus(status);
        }
    }

    private async void ReconnectLive()
    {
        // _liveBusy makes a second call during a running connect or reconnect return immediately.
        if (_agentClient is null || _liveBusy)
        {
            return;
        }

        _liveBusy = true;
        try
        {
            await _agentClient.DisconnectAsync();
            // Presence is read from SelectedPresence at reconnect time, not from the value
            // LiveSetPresence was given.
            var (status, wantOffline) = MapPresenceToOnlineStatus(SelectedPresence);
            // Recorded before connecting so that LiveSetPresence compares against it. It keeps the
            // new value even if ConnectAsync throws.
            _connectedAppearOffline = wantOffline;
            await _agentClient.ConnectAsync(status, wantOffline);
        }
        catch (Exception ex)
        {
            IsConnected = false;
            ConnectionState = "Disconnected";
            WorkspaceBanner = "Reconnect failed: " + ex.Message;
        }
        finally
        {
            // Cleared even after a failure, which also ends ShutdownLive's wait loop.
            _liveBusy = false;
        }
    }

    /// <summary>Window closed — drop the channel now.</summary>
    public async void ShutdownLive()
    {
        _userDisconnected = true;

        // Stop the UI timers first.
        try
        {
            // Each timer is stopped in its own try, so a failure on one does not skip the other.
            _typingExpiryTimer?.Stop();
        }
        catch
        {
        }

        try
        {
            _durationTickTimer?.Stop();
        }
        catch
        {
        }

        // Let a pending connect or reconnect finish before destroying the channel
        // (~10 s at most, then we destroy regardless).
        for (var attempt = 0; attempt < 20 && _liveBusy; attempt++)
        {
            // Polling ends as soon as _liveBusy clears, and DisconnectLive then runs whether or
            // not it has cleared.
            await Task.Delay(500);
        }

        DisconnectLive();
    }

    private int CountOnlineAgents()
    {
        // 0 when there is no agent client.
        return _agentClient?.Users.Count(user => user.IsOnline) ?? 0;
    }

    private ObservableCollection<ConversationMessage> GetTranscriptByKey(string key)
    {
        // An unknown key gets a new empty collection that is stored. Callers then receive the same
        // instance on later calls, so bound views see messages added afterwards.
        if (!_conversationTranscripts.TryGetValue(key, out var collection))
        {
            collection = new ObservableCollection<ConversationMessage>();
            _conversationTranscripts[key] = collection;
        }

        return collection;
    }
}

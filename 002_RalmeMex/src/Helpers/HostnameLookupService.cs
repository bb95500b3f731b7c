using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading.Tasks;

namespace RalmeMex.Helpers;

/// <summary>
/// Reverse DNS names of visitor addresses. A look-up never blocks the caller: a miss starts one
/// background look-up, and the name is there for the next visitor item built from that address.
/// </summary>
public static class HostnameLookupService
{
    // "" marks an address being looked up, or one without a name.
    private static readonly ConcurrentDictionary<string, string> _cache = new(StringComparer.OrdinalIgnoreCase);

    public static bool TryGetCached(string? ip, out string hostname)
    {
        hostname = "";
        if (string.IsNullOrWhiteSpace(ip) || !IPAddress.TryParse(ip, out var address))
            return false;

        if (_cache.TryGetValue(ip, out var cached))
        {
            hostname = cached;
            return cached.Length > 0;
        }

        if (_cache.TryAdd(ip, ""))
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    var entry = await Dns.GetHostEntryAsync(address).ConfigureAwait(false);
                    // A resolver that only echoes the address back has no name for it.
                    if (!string.IsNullOrEmpty(entry.HostName) && entry.HostName != ip)
                        _cache[ip] = entry.HostName;
                }
                catch
                {
                }
            });
        }
        return false;
    }
}

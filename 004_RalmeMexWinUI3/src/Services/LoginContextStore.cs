/*
 * Persists login settings as indented JSON under the user's local application data folder, and
 * rebuilds a LoginContext from that file. Passwords pass through Windows data protection and are
 * stored with a prefix plus base64. Load never throws and returns a default context on any
 * problem. Save applies the remember-password rule before writing and lets file errors reach the
 * caller. A private DTO with nullable fields decouples the file format from LoginContext.
 */
using RalmeMex.WinUI3.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalmeMex.WinUI3.Services;

public sealed class LoginContextStore
{
    private const string ProtectedDataPrefix = "dpapi:";
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        WriteIndented = true,
    };

    private readonly string _filePath;

    public LoginContextStore()
    {
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "RalmeMex.WinUI3");

        _filePath = Path.Combine(folder, "login-context.json");
    }

    public LoginContext Load()
    {
        try
        {
            // A missing file, a JSON literal null, or any exception all yield a fresh default
            // LoginContext.
            if (!File.Exists(_filePath))
            {
                return new LoginContext();
            }

            var json = File.ReadAllText(_filePath);
            var stored = JsonSerializer.Deserialize<StoredLoginContext>(json, SerializerOptions);
            if (stored is null)
            {
                return new LoginContext();
            }

            // Null strings from older or hand-edited files become empty, and auto-login survives
            // only if the password was remembered.
            var context = new LoginContext
            {
                RalmeMexId = stored.RalmeMexId ?? string.Empty,
                AgentName = stored.AgentName ?? string.Empty,
                Password = Unprotect(stored.ProtectedPassword),
                Presence = LoginContext.NormalizePresence(stored.Presence),
                RememberPassword = stored.RememberPassword,
                // A login that disabled its channels comes back with them
                // disabled.
                SecureConnectionEnabled = stored.SecureConnectionEnabled,
                WebSocketEnabled = stored.WebSocketEnabled,
                AutoLogin = stored.RememberPassword && stored.AutoLogin,
                UseCustomProxy = stored.UseCustomProxy,
                ProxyHost = stored.ProxyHost ?? string.Empty,
                ProxyPort = stored.ProxyPort ?? string.Empty,
                ProxyUserName = stored.ProxyUserName ?? string.Empty,
                ProxyPassword = Unprotect(stored.ProtectedProxyPassword),
                ProxyDomain = stored.ProxyDomain ?? string.Empty,
            };

            context.Normalize();
            return context;
        }
        catch
        {
            return new LoginContext();
        }
    }

    public void Save(LoginContext context)
    {
        // Normalization and clearing act on the Clone result before anything is written.
        var safeContext = context.Clone();
        safeContext.Normalize();

        // Without remember-password, the id, name, password and auto-login are blanked. Proxy
        // credentials are still written.
        if (!safeContext.RememberPassword)
        {
            safeContext.RalmeMexId = string.Empty;
            safeContext.AgentName = string.Empty;
            safeContext.Password = string.Empty;
            safeContext.AutoLogin = false;
        }

        var stored = new StoredLoginContext
        {
            RalmeMexId = safeContext.RalmeMexId,
            AgentName = safeContext.AgentName,
            ProtectedPassword = Protect(safeContext.Password),
            Presence = safeContext.Presence,
            RememberPassword = safeContext.RememberPassword,
            AutoLogin = safeContext.AutoLogin,
            SecureConnectionEnabled = safeContext.SecureConnectionEnabled,
            WebSocketEnabled = safeContext.WebSocketEnabled,
            UseCustomProxy = safeContext.UseCustomProxy,
            ProxyHost = safeContext.ProxyHost,
            ProxyPort = safeContext.ProxyPort,
            ProxyUserName = safeContext.ProxyUserName,
            ProtectedProxyPassword = Protect(safeContext.ProxyPassword),
            ProxyDomain = safeContext.ProxyDomain,
        };

        var directory = Path.GetDirectoryName(_filePath);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // File or directory errors are not caught here and propagate to the caller.
        File.WriteAllText(_filePath, JsonSerializer.Serialize(stored, SerializerOptions));
    }

    private static string Protect(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        try
        {
            // The "LOCAL=user" descriptor ties the blob to the current Windows user. Unprotect
            // uses the parameterless constructor, as decryption requires.
            var dataPackageProvider = new Windows.Security.Cryptography.DataProtection.DataProtectionProvider("LOCAL=user");
            var buffer = Windows.Security.Cryptography.CryptographicBuffer.ConvertStringToBinary(
                value,
                Windows.Security.Cryptography.BinaryStringEncoding.Utf8);

            // Blocks the calling thread until the asynchronous protect call completes.
            var protectedBuffer = dataPackageProvider.ProtectAsync(buffer).AsTask().GetAwaiter().GetResult();
            var base64 = Windows.Security.Cryptography.CryptographicBuffer.EncodeToBase64String(protectedBuffer);
            return ProtectedDataPrefix + base64;
        }
        catch
        {
            // Never persist credentials in cleartext if DPAPI protection fails.
            return string.Empty;
        }
    }

    private static string Unprotect(string value)
    {
        // Unprotect returns empty for blank input, an undecodable value, or a failed decrypt, so a
        // broken field reads as no password rather than throwing.
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        try
        {
            if (value.StartsWith(ProtectedDataPrefix, StringComparison.Ordinal))
            {
                var base64 = value[ProtectedDataPrefix.Length..];
                var dataPackageProvider = new Windows.Security.Cryptography.DataProtection.DataProtectionProvider();
                var protectedBuffer = Windows.Security.Cryptography.CryptographicBuffer.DecodeFromBase64String(base64);
                var unprotectedBuffer = dataPackageProvider.UnprotectAsync(protectedBuffer).AsTask().GetAwaiter().GetResult();

                return Windows.Security.Cryptography.CryptographicBuffer.ConvertBinaryToString(
                    Windows.Security.Cryptography.BinaryStringEncoding.Utf8,
                    unprotectedBuffer);
            }

            // Keep compatibility with a possible legacy base64 value if present.
            var fallback = Convert.FromBase64String(value);
            return System.Text.Encoding.UTF8.GetString(fallback);
        }
        catch
        {
            return string.Empty;
        }
    }

    private sealed class StoredLoginContext
    {
        public string? RalmeMexId { get; set; }
        public string? AgentName { get; set; }
        public string? ProtectedPassword { get; set; }
        public string? Presence { get; set; }
        public bool RememberPassword { get; set; }
        public bool AutoLogin { get; set; }
        /// <summary>
        /// These default to true, so a file that lacks the two keys loads with both channels
        /// enabled.
        /// </summary>
        public bool SecureConnectionEnabled { get; set; } = true;
        public bool WebSocketEnabled { get; set; } = true;
        public bool UseCustomProxy { get; set; }
        public string? ProxyHost { get; set; }
        public string? ProxyPort { get; set; }
        public string? ProxyUserName { get; set; }
        public string? ProtectedProxyPassword { get; set; }
        public string? ProxyDomain { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalmeMex.Helpers;

/// <summary>One sign-in profile of the login page.</summary>
public class LoginProfilePreferences
{
    public string ProfileId { get; set; } = LoginPreferences.DefaultProfileId;
    public string SiteId { get; set; } = "";
    public string Username { get; set; } = "";
    /// <summary>Kept only while RememberPassword is set; stored protected for the Windows user.</summary>
    [JsonIgnore]
    public string Password { get; set; } = "";
    public string ProtectedPassword { get; set; } = "";
    public string ServerUrlOverride { get; set; } = "";
    public bool RememberPassword { get; set; }
    public bool AutoLogin { get; set; }
    public bool UseHttps { get; set; } = true;
    public bool UseWebSocket { get; set; } = true;
    public string ProxyHost { get; set; } = "";
    public int ProxyPort { get; set; } = 8080;
    public string OnlineStatus { get; set; } = "ONLINE";
}

/// <summary>The login page's profiles and which one is in use.</summary>
public class LoginPreferences
{
    public const string DefaultProfileId = "default";

    public string ActiveProfileId { get; set; } = DefaultProfileId;
    public List<LoginProfilePreferences> Profiles { get; set; } = new();

    /// <summary>Set by Load when the profile came from the older single-profile file.</summary>
    [JsonIgnore]
    public bool WasMigratedFromLegacy { get; set; }

    public LoginProfilePreferences GetActiveProfile() => GetProfile(ActiveProfileId);

    /// <summary>The profile with this id, added when there is none yet.</summary>
    public LoginProfilePreferences GetProfile(string? profileId)
    {
        string id = string.IsNullOrWhiteSpace(profileId) ? DefaultProfileId : profileId.Trim();
        var profile = Profiles.FirstOrDefault(p => string.Equals(p.ProfileId, id, StringComparison.OrdinalIgnoreCase));
        if (profile == null)
        {
            profile = new LoginProfilePreferences { ProfileId = id };
            Profiles.Add(profile);
        }
        return profile;
    }
}

/// <summary>
/// Keeps the login preferences in %LOCALAPPDATA%\RalmeMex\login-preferences.json. An older
/// console kept one profile, flat, in login.json beside it: that file is read when the new one is
/// missing, and the result is marked WasMigratedFromLegacy.
/// </summary>
public static class LoginPreferencesStore
{
    private const string ProtectedPrefix = "dpapi:";
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    private static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalmeMex");
    public static string FilePath => Path.Combine(Folder, "login-preferences.json");
    public static string LegacyFilePath => Path.Combine(Folder, "login.json");

    /// <summary>A missing or unreadable file gives empty preferences.</summary>
    public static LoginPreferences Load()
    {
        try
        {
            if (File.Exists(FilePath))
            {
                var preferences = JsonSerializer.Deserialize<LoginPreferences>(File.ReadAllText(FilePath), Options) ?? new LoginPreferences();
                preferences.Profiles ??= new();
                foreach (var profile in preferences.Profiles)
                    profile.Password = Unprotect(profile.ProtectedPassword);
                return preferences;
            }
            if (File.Exists(LegacyFilePath))
            {
                var legacy = JsonSerializer.Deserialize<LegacyProfile>(File.ReadAllText(LegacyFilePath), Options);
                if (legacy != null)
                {
                    var preferences = new LoginPreferences { WasMigratedFromLegacy = true };
                    var profile = preferences.GetActiveProfile();
                    profile.SiteId = legacy.SiteId ?? "";
                    profile.Username = legacy.Username ?? "";
                    profile.Password = legacy.Password ?? "";
                    profile.RememberPassword = !string.IsNullOrEmpty(profile.Password);
                    profile.AutoLogin = legacy.AutoLogin;
                    return preferences;
                }
            }
        }
        catch
        {
        }
        return new LoginPreferences();
    }

    /// <summary>A profile that does not remember its password is saved without it.</summary>
    public static void Save(LoginPreferences preferences)
    {
        foreach (var profile in preferences.Profiles)
            profile.ProtectedPassword = profile.RememberPassword ? Protect(profile.Password) : "";
        Directory.CreateDirectory(Folder);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(preferences, Options));
    }

    /// <summary>
    /// DPAPI for the current Windows user. Where it can't be had the password is not written at
    /// all: never in clear text. Off Windows the WinRT call is not tried: its failed start leaves
    /// an object whose finalizer ends the process.
    /// </summary>
    private static string Protect(string password)
    {
        if (string.IsNullOrEmpty(password) || !OperatingSystem.IsWindows())
            return "";
        try
        {
            var provider = new Windows.Security.Cryptography.DataProtection.DataProtectionProvider("LOCAL=user");
            var buffer = Windows.Security.Cryptography.CryptographicBuffer.ConvertStringToBinary(password, Windows.Security.Cryptography.BinaryStringEncoding.Utf8);
            var protectedBuffer = provider.ProtectAsync(buffer).AsTask().GetAwaiter().GetResult();
            return ProtectedPrefix + Windows.Security.Cryptography.CryptographicBuffer.EncodeToBase64String(protectedBuffer);
        }
        catch
        {
            return "";
        }
    }

    private static string Unprotect(string stored)
    {
        if (string.IsNullOrEmpty(stored) || !stored.StartsWith(ProtectedPrefix, StringComparison.Ordinal))
            return "";
        try
        {
            var provider = new Windows.Security.Cryptography.DataProtection.DataProtectionProvider();
            var buffer = Windows.Security.Cryptography.CryptographicBuffer.DecodeFromBase64String(stored.Substring(ProtectedPrefix.Length));
            var plain = provider.UnprotectAsync(buffer).AsTask().GetAwaiter().GetResult();
            return Windows.Security.Cryptography.CryptographicBuffer.ConvertBinaryToString(Windows.Security.Cryptography.BinaryStringEncoding.Utf8, plain);
        }
        catch
        {
            return "";
        }
    }

    private sealed class LegacyProfile
    {
        public string? SiteId { get; set; }
        public string? Username { get; set; }
        public string? Password { get; set; }
        public bool AutoLogin { get; set; }
    }
}

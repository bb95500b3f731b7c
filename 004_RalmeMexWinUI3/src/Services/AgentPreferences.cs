using System.Text.Json;

namespace RalmeMex.WinUI3.Services;

/// <summary>
/// Per-agent client preferences, persisted as JSON in %LOCALAPPDATA%\RalmeMex.WinUI3\preferences.json.
/// </summary>
public sealed class AgentPreferences
{
    public bool DesktopNotifications { get; set; } = true;
    public bool SoundAlerts { get; set; } = true;
    public bool AutoAcceptWaiting { get; set; }

    /// <summary>Switch the connection status to Away when the operator goes idle.</summary>
    public bool IdleAwayEnabled { get; set; } = true;

    /// <summary>Minutes of no input before going Away.</summary>
    public int IdleAwayMinutes { get; set; } = 10;

    /// <summary>Minutes of no input before the console locks.</summary>
    public int IdleLockMinutes { get; set; } = 30;

    /// <summary>Minutes of no input before signing out.</summary>
    public int IdleDisconnectMinutes { get; set; } = 60;

    /// <summary>Remind the operator about a visitor who is still waiting.</summary>
    public bool WaitingReminderEnabled { get; set; } = true;

    /// <summary>Seconds between reminders.</summary>
    public int WaitingReminderSeconds { get; set; } = 30;

    /// <summary>How many reminders to send.</summary>
    public int WaitingReminderMaxRepeats { get; set; } = 5;

    /// <summary>Offer an AI reply draft when a visitor's new message arrives.</summary>
    public bool AiAssist { get; set; } = true;

    /// <summary>Saved width of the departments column, px.</summary>
    public double DepartmentsColumnWidth { get; set; }

    /// <summary>Saved height of the workspace's top row, px.</summary>
    public double WorkspaceTopRowHeight { get; set; }

    /// <summary>Saved width of the visitor-details column, px.</summary>
    public double VisitorDetailColumnWidth { get; set; }

    /// <summary>Client app theme: "system" (default), "light", or "dark".</summary>
    public string AppTheme { get; set; } = "system";

    /// <summary>Display language override (e.g. "ja-JP"); null follows Windows.</summary>
    public string? UiCulture { get; set; }

    /// <summary>Saved visitor-list column layout.</summary>
    public string VisitorColumnLayout { get; set; } = "";

    public int WindowWidth { get; set; }
    public int WindowHeight { get; set; }
    public bool AlwaysOnTop { get; set; }

    // Idle watch: lock the console / hang up after N minutes without any local input.
    public bool IdleLockEnabled { get; set; }
    public bool IdleDisconnectEnabled { get; set; }

    /// <summary>
    /// The file lives under a RalmeMex.WinUI3 folder in local app data; Save creates that folder
    /// when it is missing.
    /// </summary>
    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalmeMex.WinUI3", "preferences.json");

    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    /// <summary>
    /// A missing file, bad JSON or a null result all give a fresh default object, so callers always
    /// receive an instance; properties the file lacks keep their initializer values.
    /// </summary>
    public static AgentPreferences Load() { try { string f = FilePath; if (File.Exists(f)) { var p = JsonSerializer.Deserialize<AgentPreferences>(File.ReadAllText(f), Options); if (p is not null) return p; } } catch (Exception ex) { Diagnostics.Log("AgentPreferences load failed (using defaults): " + ex.Message); } return new(); }   // best-effort; a broken preferences file falls back to defaults
    /// <summary>
    /// Errors are logged and swallowed, so a failed save loses the change without any notice to the
    /// caller.
    /// </summary>
    public void Save() { try { string f = FilePath; Directory.CreateDirectory(Path.GetDirectoryName(f)!); File.WriteAllText(f, JsonSerializer.Serialize(this, Options)); } catch (Exception ex) { Diagnostics.Log("AgentPreferences save failed: " + ex.Message); } }   // a preferences write failure must never break the agent
}

/// <summary>Central access to the client's own application version.</summary>
public static class AppInfo
{
    /// <summary>Formats a version as Major.Minor.Build, or "unknown" when there is none.</summary>
    public static string FormatVersion(Version? version)
        => version is null ? "unknown" : $"{version.Major}.{version.Minor}.{version.Build}";

    /// <summary>The running client version.</summary>
    public static string CurrentVersion => FormatVersion(typeof(AppInfo).Assembly.GetName().Version);
}

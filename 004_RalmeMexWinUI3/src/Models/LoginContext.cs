namespace RalmeMex.WinUI3.Models;

/// <summary>
/// What the agent signs in with: identity, presence, the remember/auto-login choices and the
/// connection options. LoginContextStore persists it in the shape of its StoredLoginContext.
/// </summary>
public sealed class LoginContext
{
    private static readonly string[] PresenceOptions = { "Online", "Away", "Busy", "Appear offline" };

    public string RalmeMexId { get; set; } = string.Empty;
    public string AgentName { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string Presence { get; set; } = "Online";
    public bool RememberPassword { get; set; }
    public bool AutoLogin { get; set; }
    public bool SecureConnectionEnabled { get; set; } = true;
    public bool WebSocketEnabled { get; set; } = true;
    public bool UseCustomProxy { get; set; }
    public string ProxyHost { get; set; } = string.Empty;
    public string ProxyPort { get; set; } = string.Empty;
    public string ProxyUserName { get; set; } = string.Empty;
    public string ProxyPassword { get; set; } = string.Empty;
    public string ProxyDomain { get; set; } = string.Empty;

    public LoginContext Clone() => (LoginContext)MemberwiseClone();

    /// <summary>
    /// One of the four presence words, matched ignoring case; anything else is "Online".
    /// </summary>
    public static string NormalizePresence(string? presence) =>
        PresenceOptions.FirstOrDefault(option => string.Equals(option, presence?.Trim(), StringComparison.OrdinalIgnoreCase)) ?? "Online";

    /// <summary>
    /// Trims the typed fields (the passwords stay as typed), turns nulls into empty strings and
    /// the presence into one of the four words.
    /// </summary>
    public void Normalize()
    {
        RalmeMexId = RalmeMexId?.Trim() ?? string.Empty;
        AgentName = AgentName?.Trim() ?? string.Empty;
        Password ??= string.Empty;
        Presence = NormalizePresence(Presence);
        ProxyHost = ProxyHost?.Trim() ?? string.Empty;
        ProxyPort = ProxyPort?.Trim() ?? string.Empty;
        ProxyUserName = ProxyUserName?.Trim() ?? string.Empty;
        ProxyPassword ??= string.Empty;
        ProxyDomain = ProxyDomain?.Trim() ?? string.Empty;
    }

    public bool TryValidateForLogin(out string validationMessage)
    {
        // The ID may be left empty when the agent name is the account e-mail; LiveLoginService
        // then looks the ID up.
        validationMessage = string.IsNullOrWhiteSpace(AgentName) ? "Please type your agent name."
            : string.IsNullOrEmpty(Password) ? "Please type your password."
            : !RalmeMexId.Trim().All(char.IsDigit) ? "RalmeMex ID should contain digits only."
            : string.Empty;
        return validationMessage.Length == 0;
    }

    /// <summary>
    /// The proxy checks of AgentWorkspaceViewModel.TryApplyConnectionOptions, on the raw text.
    /// </summary>
    public bool TryValidateConnectionOptions(out string validationMessage)
    {
        validationMessage = string.Empty;
        if (!UseCustomProxy)
        {
            return true;
        }

        var host = ProxyHost?.Trim() ?? string.Empty;
        var port = ProxyPort?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(host))
        {
            validationMessage = "Please type a proxy address.";
        }
        else if (string.IsNullOrWhiteSpace(port))
        {
            validationMessage = "Please type a proxy port.";
        }
        else if (!int.TryParse(port, out var portNumber))
        {
            validationMessage = "Proxy port number is not valid.";
        }
        else if (portNumber == 1701 || portNumber == 1723)
        {
            validationMessage = $"{portNumber} is a VPN port. RalmeMex desktop only supports HTTP proxy settings in this flow.";
        }
        else if (!Uri.TryCreate($"http://{host}:{portNumber}/", UriKind.Absolute, out _))
        {
            validationMessage = "The proxy setting is not valid.";
        }

        return validationMessage.Length == 0;
    }
}

namespace RalmeMex.WinUI3.Services;

public static class UpdateChecker
{
    // Both live on the main site, whose address LiveLoginService takes from its setting.
    public static string VersionUrl => LiveLoginService.MainSiteUrl + "download/winui-console-version.txt";
    public static string DownloadUrl => LiveLoginService.MainSiteUrl + "download/RalmeMexConsoleSetup.exe";

    /// <summary>
    /// Returns the new version string when the published version is greater than
    /// <see cref="AppInfo.CurrentVersion"/>, otherwise null (also null on any network error).
    /// </summary>
    public static async Task<string?> CheckForNewerVersionAsync()
    {
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            var raw = (await http.GetStringAsync(VersionUrl).ConfigureAwait(false)).Trim();
            // An unparsable published version counts as no update.
            if (!Version.TryParse(Normalize(raw), out var latest))
                return null;
            if (!Version.TryParse(Normalize(AppInfo.CurrentVersion), out var current))
                return null;
            // The raw published text is returned so the user sees it exactly as published.
            return latest > current ? raw : null;
        }
        catch
        {
            return null;
        }
    }

    private static string Normalize(string value)
    {
        var v = value.Trim();
        // Version.TryParse rejects a bare major number, so "5" becomes "5.0".
        return v.Contains('.') ? v : v + ".0";
    }
}

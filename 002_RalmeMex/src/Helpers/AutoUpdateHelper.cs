using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace RalmeMex.Helpers;

/// <summary>
/// Compares the version the main site publishes (download/winui-console-version.txt on
/// AppState.RalmeMexWebsite) with this console's, and offers the download when it is newer.
/// </summary>
public static class AutoUpdateHelper
{
    public const string InstallerName = "RalmeMexConsoleSetup.exe";

    /// <summary>The published version when it is newer than the running one, else null (also on any error).</summary>
    public static async Task<string?> GetNewerVersionAsync()
    {
        try
        {
            // Ten seconds at most. A timeout is caught below and reads as no update.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            string published = (await http.GetStringAsync(Website + "download/winui-console-version.txt").ConfigureAwait(false)).Trim();
            // Version.TryParse needs at least two parts, so a bare "5" becomes "5.0". If either
            // side won't parse, there is no offer.
            if (!Version.TryParse(Normalize(published), out var latest) || !Version.TryParse(Normalize(CurrentVersion), out var current))
                return null;
            // The published text is returned as written, not normalized.
            return latest > current ? published : null;
        }
        catch
        {
            return null;
        }
    }

    public static async Task CheckForUpdateAsync(Window window)
    {
        string? newer = await GetNewerVersionAsync();
        // ContentDialog needs a XamlRoot, so a window without content gets no dialog.
        if (newer == null || window.Content?.XamlRoot == null) return;

        var dialog = new ContentDialog
        {
            XamlRoot = window.Content.XamlRoot,
            Title = "Update available",
            Content = $"RalmeMex {newer} is available (you have {CurrentVersion}). Download it now?",
            PrimaryButtonText = "Download",
            CloseButtonText = "Later",
            DefaultButton = ContentDialogButton.Primary,
        };
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            await Windows.System.Launcher.LaunchUriAsync(new Uri(Website + "download/DownloadFile.ashx?filename=" + InstallerName));
    }

    /// <summary>AppState.Version when set, else the assembly's major.minor.build.</summary>
    public static string CurrentVersion
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(AppState.Version)) return AppState.Version;
            var v = Assembly.GetExecutingAssembly().GetName().Version;
            // "0.0" when the assembly has no version.
            return v == null ? "0.0" : $"{v.Major}.{v.Minor}.{v.Build}";
        }
    }

    private static string Website
    {
        get
        {
            string site = AppState.RalmeMexWebsite ?? "";
            // An empty website gives "/", so the request fails and counts as no update.
            return site.EndsWith("/") ? site : site + "/";
        }
    }

    private static string Normalize(string value)
    {
        string v = value.Trim();
        return v.Contains('.') ? v : v + ".0";
    }
}

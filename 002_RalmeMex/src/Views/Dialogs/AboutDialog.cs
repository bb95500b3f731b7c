using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using System;
using System.IO;
using System.Reflection;
using Windows.ApplicationModel;
using Windows.Storage;
using Windows.System;
using System.Xml;

namespace RalmeMex.Views.Dialogs;

public sealed partial class AboutDialog : ContentDialog, IComponentConnector
{
    public AboutDialog()
    {
        InitializeComponent();

        // The version may be null; the fallback interpolation then uses empty parts, giving "..".
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        var fallbackVersion = string.IsNullOrWhiteSpace(AppState.Version)
            ? $"{version?.Major}.{version?.Minor}.{version?.Build}"
            : AppState.Version;
        var displayVersion = fallbackVersion;
        VersionText.Text = "Version " + displayVersion;
        BuildText.Text = version == null
            ? "Build information unavailable"
            : $"Build {version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
        WebsiteText.Text = NormalizeWebsite(AppState.RalmeMexWebsite);
        // The Uri constructor needs an absolute address, so this depends on NormalizeWebsite
        // having supplied a scheme.
        WebsiteLinkButton.NavigateUri = new Uri(WebsiteText.Text);
        CopyrightText.Text = "© LorriVex Components Inc. 2003-" + DateTime.Now.Year.ToString();

        // This runs after the fallback text is set, so a valid file overrides it and a missing or
        // unreadable file leaves it.
        var versionFile = Path.Combine(AppContext.BaseDirectory, "version.xml");
        if (File.Exists(versionFile))
        {
            try
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.Load(versionFile);
                // GetAttribute returns an empty string for a missing attribute, and a missing root
                // also gives empty, so both skip the override.
                var xmlVersion = xmlDocument.DocumentElement?.GetAttribute("version") ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(xmlVersion))
                {
                    VersionText.Text = "Version " + xmlVersion;
                }
            }
            catch
            {
                // Keep fallback version text if reading the version file fails.
            }
        }
    }

    private static string NormalizeWebsite(string website)
    {
        if (string.IsNullOrWhiteSpace(website))
            return "https://www.ralmemex.example/";

        website = website.Trim();
        if (!website.Contains("://", StringComparison.Ordinal))
            website = "https://" + website;

        return website.TrimEnd('/', '\\') + "/";
    }
}

/*
 * Applies an app-wide element theme to the main window's root element and keeps the choice in
 * local app settings as an int. Initialize must run first: it stores the window and reapplies the
 * saved theme, which also writes the theme back to settings.
 */
using System;
using Microsoft.UI.Xaml;
using Windows.Storage;

namespace RalmeMex.Helpers;

public static class ThemeHelper
{
    private static Window? _window;
    private static ElementTheme _currentTheme = ElementTheme.Default;
    private const string ThemeSettingKey = "AppTheme";

    public static void Initialize(Window window)
    {
        _window = window ?? throw new ArgumentNullException(nameof(window));
        var savedTheme = LoadThemePreference();
        SetTheme(savedTheme);
    }

    public static void SetTheme(ElementTheme theme)
    {
        _currentTheme = theme;

        // If the window has no content yet, the theme is only remembered and not applied.
        if (_window?.Content is FrameworkElement root)
        {
            root.RequestedTheme = theme;
        }

        SaveThemePreference(theme);
    }

    public static ElementTheme GetCurrentTheme()
    {
        return _currentTheme;
    }

    private static void SaveThemePreference(ElementTheme theme)
    {
        try
        {
            var localSettings = ApplicationData.Current.LocalSettings;
            // The theme is saved on every SetTheme call, including the one made during Initialize.
            localSettings.Values[ThemeSettingKey] = (int)theme;
        }
        catch (Exception)
        {
            // Silently fail if we can't save the preference
        }
    }

    private static ElementTheme LoadThemePreference()
    {
        try
        {
            var localSettings = ApplicationData.Current.LocalSettings;
            if (localSettings.Values.TryGetValue(ThemeSettingKey, out var value))
            {
                // Only an int entry is accepted, and any other stored type falls through to
                // Default.
                if (value is int intValue)
                {
                    return (ElementTheme)intValue;
                }
            }
        }
        catch (Exception)
        {
            // Silently fail if we can't load the preference
        }

        // Default to system theme
        return ElementTheme.Default;
    }
}

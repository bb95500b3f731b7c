namespace RalmeMex.WinUI3.Services;

using Microsoft.UI.Xaml;
using Windows.UI.ViewManagement;

/// <summary>
/// Light / Dark / System theme selection for a WinUI 3 unpackaged window.
/// </summary>
public static class ThemeHelper
{
    public enum Mode { System, Light, Dark }

    /// <summary>Theme currently in effect for the application.</summary>
    public static Mode Current { get; private set; } = Mode.System;

    /// <summary>
    /// Matching ignores case and whitespace; null or any unknown value falls back to System.
    /// </summary>
    public static Mode Parse(string? value) => value?.Trim().ToLowerInvariant() switch
    {
        "light" => Mode.Light,
        "dark"  => Mode.Dark,
        _       => Mode.System
    };

    public static string ToPreference(Mode mode) => mode switch
    {
        Mode.Light => "light",
        Mode.Dark  => "dark",
        _          => "system"
    };

    /// <summary>Reads the Windows personalization background color to tell whether dark mode is on.</summary>
    public static bool DetectSystemDark()
    {
        try
        {
            var bg = new UISettings().GetColorValue(UIColorType.Background);
            // Background is black in dark mode, white in light mode.
            return (5 * bg.G + 2 * bg.R + bg.B) <= 8 * 128;
        }
        catch
        {
            // If the setting can't be read, light is assumed.
            return false;
        }
    }

    /// <summary>
    /// Sets <see cref="Current"/> and the palette darkness <b>synchronously</b>, without touching any
    /// element's RequestedTheme. Call this before building any chat content so the first render is
    /// already in the right colors, with no light->dark flash.
    /// </summary>
    public static void PrimePalette(Mode mode)
    {
        Current = mode;
        // System mode resolves to the current Windows setting at this moment; a later change in
        // Windows does not update IsDark.
        ThemePalette.IsDark = mode == Mode.Dark || (mode != Mode.Light && DetectSystemDark());
    }

    /// <summary>Applies the theme already selected by <see cref="PrimePalette"/> to a window's content
    /// root. No palette math here - it was resolved up front.</summary>
    public static void ApplyToWindowRoot(FrameworkElement root) => ApplyRequestedTheme(root, Current);

    public static void ApplyRequestedTheme(FrameworkElement root, Mode mode)
    {
        root.RequestedTheme = mode switch
        {
            Mode.Light => ElementTheme.Light,
            Mode.Dark  => ElementTheme.Dark,
            _          => ElementTheme.Default   // follow the Windows personalization setting
        };
    }
}

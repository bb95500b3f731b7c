using System.Text.RegularExpressions;
using Microsoft.UI.Xaml.Media;

namespace RalmeMex.WinUI3.Services;

/// <summary>
/// Maps the app's light-mode colors to dark-mode equivalents when <see cref="IsDark"/> is set -
/// <see cref="Brush"/> at the code sites, and <see cref="MapXaml"/> for XAML strings.
///
/// Maps:
///   light background white       -> dark gray           (#FFFFFF -> #141414)
///   light background gainsboro   -> medium gray         (#DCDCDC -> #323232)
///   light panel/table WhiteSmoke -> dark gray           (#F5F5F5 -> #1C1C1C)
///   dark foreground black        -> near white          (#000000 -> #EDEDED)
///   saturated colors -> brightened
/// </summary>
public static class ThemePalette
{
    public static bool IsDark { get; set; }

    /// <summary>Mapped opaque brush for a light-mode color.</summary>
    public static SolidColorBrush Brush(byte r, byte g, byte b)
    {
        var (mr, mg, mb) = Map(r, g, b);
        return new SolidColorBrush(Windows.UI.Color.FromArgb(255, mr, mg, mb));
    }

    /// <summary>Mapped RGB for a light-mode color. Gray-family colors map onto a strict
    /// grayscale dark ladder; saturated colors keep their hue, brightened (via
    /// <see cref="BrightenForDarkSurface"/>) to stay readable on the dark surface.</summary>
    public static (byte R, byte G, byte B) Map(byte r, byte g, byte b)
    {
        if (!IsDark) return (r, g, b);

        var max = Math.Max(r, Math.Max(g, b));
        var min = Math.Min(r, Math.Min(g, b));
        // A channel spread above 28 counts as saturated and keeps its hue; anything closer is
        // treated as gray.
        if (max - min > 28)
            return BrightenForDarkSurface(r, g, b);

        // Every gray-family input maps to one exact grayscale value, inverted for the dark surface.
        int lightness = (r + g + b) / 3;
        int t = 255 - lightness;
        // Inverted and compressed into the range 20 to 237, e.g. white 255 gives 20 (#141414),
        // gainsboro 220 gives 50 (#323232), black 0 gives 237 (#EDEDED).
        byte v = (byte)Math.Clamp((int)Math.Round(20 + t * 0.85), 0, 255);
        return (v, v, v);
    }

    /// <summary>Lifts a saturated color toward white, at most six steps of 12% each, until its
    /// contrast against the dark surface (#141414) is at least 3:1. Colors already at or above
    /// 3:1 are returned unchanged.</summary>
    private static (byte R, byte G, byte B) BrightenForDarkSurface(byte r, byte g, byte b)
    {
        var surfaceL = RelativeLuminance(20, 20, 20); // relative luminance of #141414
        for (int step = 0; step < 6; step++)
        {
            // Contrast ratio (L1+0.05)/(L2+0.05) against the dark surface; stops as soon as 3:1 is
            // reached.
            if (((RelativeLuminance(r, g, b) + 0.05) / (surfaceL + 0.05)) >= 3.0) break;
            // Each step closes 12% of the remaining gap to 255, e.g. 100 becomes 118; after six
            // steps about 46% of the gap is closed.
            r = (byte)Math.Min(255, r + (255 - r) * 0.12);
            g = (byte)Math.Min(255, g + (255 - g) * 0.12);
            b = (byte)Math.Min(255, b + (255 - b) * 0.12);
        }
        return (r, g, b);
    }

    private static double RelativeLuminance(byte r, byte g, byte b)
    {
        static double Channel(byte c)
        {
            var c8 = c / 255.0;
            return c8 <= 0.03928 ? c8 / 12.92 : Math.Pow((c8 + 0.055) / 1.055, 2.4);
        }
        return 0.2126 * Channel(r) + 0.7152 * Channel(g) + 0.0722 * Channel(b);
    }

    /// <summary>Replaces the named colors and every #RRGGBB in a XAML string with their mapped values.</summary>
    public static string MapXaml(string xaml)
    {
        if (!IsDark || string.IsNullOrEmpty(xaml)) return xaml;
        // Only the quoted attribute form is replaced, so these names elsewhere in the text are
        // left alone.
        xaml = xaml
            .Replace("=\"White\"", "=\"#FFFFFF\"", StringComparison.Ordinal)
            .Replace("=\"WhiteSmoke\"", "=\"#F5F5F5\"", StringComparison.Ordinal)
            .Replace("=\"Black\"", "=\"#000000\"", StringComparison.Ordinal)
            .Replace("=\"Gainsboro\"", "=\"#DCDCDC\"", StringComparison.Ordinal);
        // Runs after the named replacements, which produced light-mode hex; for an #AARRGGBB value
        // the alpha digits are kept and only the RGB digits are mapped.
        return Regex.Replace(xaml, "#([0-9A-Fa-f]{2})?([0-9A-Fa-f]{6})(?![0-9A-Fa-f])",
            m => "#" + m.Groups[1].Value + Hex("#" + m.Groups[2].Value).Substring(1));
    }

    /// <summary>Maps a #RRGGBB the same way <see cref="Brush"/> does.</summary>
    public static string Hex(string lightHex)
    {
        // Anything that is not exactly #RRGGBB, including #ARGB forms, is returned as is.
        if (!IsDark || string.IsNullOrEmpty(lightHex) || lightHex.Length != 7 || lightHex[0] != '#') return lightHex;
        try
        {
            var r = Convert.ToByte(lightHex.Substring(1, 2), 16);
            var g = Convert.ToByte(lightHex.Substring(3, 2), 16);
            var b = Convert.ToByte(lightHex.Substring(5, 2), 16);
            var (mr, mg, mb) = Map(r, g, b);
            return $"#{mr:X2}{mg:X2}{mb:X2}";
        }
        catch
        {
            return lightHex;
        }
    }
}

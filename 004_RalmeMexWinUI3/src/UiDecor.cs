/*
 * Builds WinUI content for buttons, headers and dialog titles as an icon beside a label, colored
 * by matching the label text against fixed palettes. GetAccentPalette and TryGetRecommendedSymbol
 * are exact, case-sensitive string switches, so one label string picks both the icon and the
 * accent color. A label outside every palette gets the default palette, and a label with no symbol
 * gets no icon. Most builders end in the StackPanel overload of CreateButtonContent, while
 * FinalizeDialog and CreateDialogSurface give dialogs a titled header and a bordered card.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;

namespace RalmeMex.WinUI3;

internal static class UiDecor
{
    /// <summary>
    /// Returns object so the result can go straight into a Content property. The text also keys the
    /// icon color, so an empty or whitespace text leaves the icon Foreground null.
    /// </summary>
    public static object CreateButtonContent(Symbol symbol, string text, double spacing = 8)
    {
        var textBlock = new TextBlock
        {
            Text = text,
            VerticalAlignment = VerticalAlignment.Center
        };

        return CreateButtonContent(symbol, textBlock, spacing, CreateAccentBrush(text));
    }

    /// <summary>
    /// Icon first, then label, in a horizontal panel. The label can be any element, which lets
    /// dialog titles pass a stacked title and subtitle.
    /// </summary>
    public static StackPanel CreateButtonContent(Symbol symbol, UIElement label, double spacing = 8, Brush? iconForeground = null)
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = spacing,
            VerticalAlignment = VerticalAlignment.Center
        };

        panel.Children.Add(CreateSymbolIcon(symbol, foreground: iconForeground));
        panel.Children.Add(label);
        return panel;
    }

    public static object CreateDialogTitle(Symbol symbol, string title, string? subtitle = null)
    {
        var textStack = new StackPanel
        {
            Spacing = 2,
            VerticalAlignment = VerticalAlignment.Center
        };
        textStack.Children.Add(new TextBlock
        {
            Text = title,
            FontSize = 17,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
        });
        // A null, empty or whitespace subtitle adds no second line, so the stack then holds only
        // the title.
        if (!string.IsNullOrWhiteSpace(subtitle))
        {
            textStack.Children.Add(new TextBlock
            {
                Text = subtitle,
                Opacity = 0.75,
                TextWrapping = TextWrapping.Wrap
            });
        }

        // Wider spacing than the button default (10 against 8), with the icon tinted by the
        // title's accent.
        return CreateButtonContent(symbol, textStack, spacing: 10, iconForeground: CreateAccentBrush(title));
    }

    /// <summary>
    /// Returns the bare string when the label has no mapped symbol, otherwise an icon-and-text
    /// panel. For example, "Save" gets the Save symbol, while "Cancel" has no entry and stays plain
    /// text.
    /// </summary>
    public static object CreateRecommendedButtonContent(string label, double spacing = 8)
    {
        if (TryGetRecommendedSymbol(label) is not { } symbol)
        {
            return label;
        }

        return CreateButtonContent(symbol, label, spacing);
    }

    public static StackPanel CreateHeaderContent(
        Symbol symbol,
        string text,
        double fontSize = 13,
        byte red = 0x33,
        byte green = 0x33,
        byte blue = 0x33,
        double spacing = 6)
    {
        // CreateAccentBrush is null only for null or whitespace text, because every other key at
        // least reaches the default palette. Only in that case do the red, green and blue
        // arguments take effect. The same brush colors both the text and the icon.
        Brush foreground = CreateAccentBrush(text)
            ?? new SolidColorBrush(ColorHelper.FromArgb(255, red, green, blue));

        var textBlock = new TextBlock
        {
            Text = text,
            FontSize = fontSize,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Foreground = foreground,
            VerticalAlignment = VerticalAlignment.Center
        };

        return CreateButtonContent(symbol, textBlock, spacing, foreground);
    }

    /// <summary>
    /// Vertically centered so it lines up with TextBlock labels in horizontal panels.
    /// </summary>
    public static SymbolIcon CreateSymbolIcon(
        Symbol symbol,
        double fontSize = 14,
        Brush? foreground = null)
    {
        return new SymbolIcon
        {
            Symbol = symbol,
            Foreground = foreground,
            VerticalAlignment = VerticalAlignment.Center
        };
    }

    /// <summary>
    /// Uses only the primary color of the palette; the surface and border colors are read by
    /// ApplyAccentButton.
    /// </summary>
    public static Brush? CreateAccentBrush(string? key)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return null;
        }

        var (red, green, blue, _, _, _, _, _, _) = GetAccentPalette(key);
        return new SolidColorBrush(ColorHelper.FromArgb(255, red, green, blue));
    }

    /// <summary>
    /// Always sets the border from the palette's border colors. A null key falls to the default
    /// palette here instead of yielding null as it does in CreateAccentBrush.
    /// </summary>
    public static void ApplyAccentButton(Button button, string? key, bool emphasized = false)
    {
        var palette = GetAccentPalette(key);

        button.BorderBrush = new SolidColorBrush(ColorHelper.FromArgb(255, palette.BorderRed, palette.BorderGreen, palette.BorderBlue));
        // Emphasized buttons get the primary color blended 84% toward white instead of the surface
        // color. For example, a primary component of 100 becomes round(100 × 0.16 + 255 × 0.84) =
        // round(230.2) = 230.
        button.Background = emphasized
            ? new SolidColorBrush(ColorHelper.FromArgb(
                255,
                BlendWithWhite(palette.PrimaryRed, 0.84),
                BlendWithWhite(palette.PrimaryGreen, 0.84),
                BlendWithWhite(palette.PrimaryBlue, 0.84)))
            : new SolidColorBrush(ColorHelper.FromArgb(255, palette.SurfaceRed, palette.SurfaceGreen, palette.SurfaceBlue));
    }

    /// <summary>
    /// Dresses a dialog built elsewhere like the others: a title with its recommended icon (Help
    /// when there is none) and the content on a dialog surface.
    /// </summary>
    public static void FinalizeDialog(ContentDialog dialog, string title, string? subtitle = null)
    {
        // The symbol lookup uses the title alone, so subtitle text never changes the icon or the
        // accent.
        dialog.Title = CreateDialogTitle(TryGetRecommendedSymbol(title) ?? Symbol.Help, title, subtitle);
        // Only element content is wrapped; string or other non-element content is left as is. Call
        // this once per dialog, since each call wraps the current content again and would nest one
        // surface inside another.
        if (dialog.Content is UIElement content)
        {
            dialog.Content = CreateDialogSurface(content);
        }
    }

    /// <summary>
    /// A null padding or margin falls back to the fixed thicknesses below. The background and
    /// border colors come from separate byte channels with defaults.
    /// </summary>
    public static Border CreateDialogSurface(
        UIElement content,
        Thickness? padding = null,
        Thickness? margin = null,
        byte backgroundRed = 0xFF,
        byte backgroundGreen = 0xFF,
        byte backgroundBlue = 0xFF,
        byte borderRed = 0xD7,
        byte borderGreen = 0xDE,
        byte borderBlue = 0xE8)
    {
        return new Border
        {
            Margin = margin ?? new Thickness(4, 0, 4, 8),
            Padding = padding ?? new Thickness(16, 14, 16, 16),
            Background = new SolidColorBrush(ColorHelper.FromArgb(255, backgroundRed, backgroundGreen, backgroundBlue)),
            BorderBrush = new SolidColorBrush(ColorHelper.FromArgb(255, borderRed, borderGreen, borderBlue)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Child = content
        };
    }

    /// <summary>
    /// Three RGB triples: a primary color for icons and text, a surface color for plain button
    /// backgrounds, and a border color.
    /// </summary>
    private readonly record struct AccentPalette(
        byte PrimaryRed,
        byte PrimaryGreen,
        byte PrimaryBlue,
        byte SurfaceRed,
        byte SurfaceGreen,
        byte SurfaceBlue,
        byte BorderRed,
        byte BorderGreen,
        byte BorderBlue);

    private static AccentPalette GetAccentPalette(string? key)
    {
        // Matching is exact and case-sensitive, so "save" or "Save " falls to the default arm. The
        // key sets differ from TryGetRecommendedSymbol: "Visitor List" has a palette but no
        // symbol, and "Send" has a symbol but only the default palette.
        return key switch
        {
            "Visitors" or "View Visitors" or "Current Visitors" or "Visitor List" or "Show Details" or "LegacyVisitorsLabel" or "Session" or "Display Active Visitors" or "GeoMap" =>
                new AccentPalette(0x2E, 0x6F, 0xB5, 0xEC, 0xF3, 0xFC, 0xBC, 0xD3, 0xEE),
            "Conversations" or "Chat Records" or "Records" or "Monitor" or "Search" or "View Chat Records" or "Transcripts" =>
                new AccentPalette(0x1F, 0x7A, 0x74, 0xE9, 0xF5, 0xF2, 0xBE, 0xDD, 0xD8),
            "Offline Messages" or "History" or "E-mail" or "View Offline Messages" or "LegacyOfflineMessagesLabel" or "Email" or "Send Email" or "Attachments / E-mail" =>
                new AccentPalette(0x9A, 0x63, 0x1B, 0xFB, 0xF3, 0xE7, 0xE5, 0xD0, 0xB0),
            "Ban User" or "Ban current visitor" or "Log Off" or "Delete" or "Block" or "Block List" or "Disconnect" or "Remove selected" =>
                new AccentPalette(0xA3, 0x45, 0x4B, 0xFB, 0xED, 0xEE, 0xE6, 0xC2, 0xC5),
            "New note" or "Tags && Notes" or "Canned Responses" or "Export" or "Notes" or "Save Notes" or "Canned Messages" or "Save Transcript" or "Organize Canned Responses" or "Save" =>
                new AccentPalette(0x5C, 0x7B, 0x2F, 0xF1, 0xF6, 0xE8, 0xD0, 0xE0, 0xBB),
            "CurrentAgentName" or "Display Language" or "Options" or "Departments / Agents" or "Info" or "Connection Options" or "Load Language File" or "Customer Facts" =>
                new AccentPalette(0x5A, 0x6B, 0x87, 0xEE, 0xF2, 0xF7, 0xC8, 0xD1, 0xDF),
            "Accept First One" or "Connect" or "Accept" or "Auto Accept" or "LegacyConnectionLabel" or "Ready" or "Login" or "Auto Login" or "Auto Accept On" =>
                new AccentPalette(0x2F, 0x7D, 0x58, 0xE8, 0xF4, 0xEE, 0xBE, 0xD9, 0xCA),
            "Push URL" or "Show Map" or "Request Queue" or "Start pushing" or "Mark all as read" or "Recent Pages" or "Hybrid Desk" or "Queue View" or "Open" or "Follow-up" or "Co-browse" or "Push Page" or "Open Page" or "Map" =>
                new AccentPalette(0x8A, 0x63, 0x14, 0xF7, 0xF1, 0xE4, 0xDF, 0xD0, 0xAE),
            "Register now" or "Show Console" or "Hide Toolbar" or "Show Toolbar" or "Attach" or "Invite" or "Remember Password" or "Insert into reply" or "Insert Link" or "Home" or "Forgotten your password?" =>
                new AccentPalette(0x4B, 0x66, 0x97, 0xEC, 0xF0, 0xF8, 0xC1, 0xCC, 0xDE),
            _ =>
                new AccentPalette(0x5E, 0x65, 0x6D, 0xF2, 0xF4, 0xF6, 0xD2, 0xD8, 0xDD)
        };
    }

    /// <summary>
    /// A linear mix toward 255, where ratio 0 keeps the component and ratio 1 gives 255.
    /// Out-of-range ratios are clamped first, so the result stays between the component and 255 and
    /// fits in a byte.
    /// </summary>
    private static byte BlendWithWhite(byte component, double ratio)
    {
        var clampedRatio = ratio < 0 ? 0 : ratio > 1 ? 1 : ratio;
        return (byte)Math.Round(component * (1 - clampedRatio) + (255 * clampedRatio));
    }

    /// <summary>
    /// Returns null for unmapped labels so each caller picks its own fallback: FinalizeDialog uses
    /// Help, and CreateRecommendedButtonContent shows text only. Several labels share a symbol, for
    /// instance Cancel for "Disconnect", "Exit" and "Close".
    /// </summary>
    public static Symbol? TryGetRecommendedSymbol(string? label)
    {
        return label switch
        {
            "Visitors" or "View Visitors" => Symbol.Contact,
            "Chat Records" or "View Chat Records" => Symbol.Library,
            "Offline Messages" or "View Offline Messages" => Symbol.Mail,
            "Ban User" or "Block List" or "Block" => Symbol.BlockContact,
            "Canned Responses" or "Organize Canned Responses" => Symbol.Page,
            "Options" or "Connection Options" => Symbol.Setting,
            "Hide Toolbar" or "Show Toolbar" => Symbol.List,
            "Show Console" => Symbol.View,
            "Home" or "RalmeMex Home" => Symbol.Home,
            "Log Off" => Symbol.Switch,
            "Connect" => Symbol.Sync,
            "Disconnect" => Symbol.Cancel,
            "Exit" => Symbol.Cancel,
            "Ready" => Symbol.Accept,
            "Away" => Symbol.Clock,
            "Busy" => Symbol.Important,
            "Appear Offline" => Symbol.ContactInfo,
            "Disable Triggers" => Symbol.Stop,
            "Inspect" or "Details" => Symbol.View,
            "Invite" => Symbol.Forward,
            "Accept First One" or "Accept" => Symbol.Accept,
            "Queue View" => Symbol.List,
            "Hybrid Desk" => Symbol.Switch,
            "Follow-up" => Symbol.Clock,
            "Auto Accept On" or "Auto Accept" => Symbol.Forward,
            "Show Map" or "Map" => Symbol.Map,
            "Co-browse" => Symbol.World,
            "Open URL" or "Open" or "Open Page" => Symbol.Forward,
            "Send Email" or "Email" or "E-mail" => Symbol.Mail,
            "Send" => Symbol.Send,
            "Transfer" or "Join" => Symbol.Switch,
            "Close" => Symbol.Cancel,
            "Save Notes" or "Save" or "Save Transcript" or "Export" => Symbol.Save,
            "Monitor" => Symbol.View,
            "Insert Link" => Symbol.Link,
            "Push URL" => Symbol.World,
            "Attach" => Symbol.Attach,
            "Reset" or "Clear" or "Reload" => Symbol.Refresh,
            "History" => Symbol.Clock,
            "Mark all as read" => Symbol.Accept,
            "Delete all" or "Delete" => Symbol.Delete,
            "Ban current visitor" => Symbol.BlockContact,
            "Remove selected" => Symbol.Delete,
            "Insert into reply" => Symbol.Forward,
            "Search" => Symbol.Find,
            "Tags && Notes" => Symbol.Page,
            "New note" => Symbol.Add,
            "Delete note" => Symbol.Delete,
            "Start pushing" => Symbol.World,
            "Display Language" or "Load Language File" => Symbol.World,
            "License" => Symbol.Important,
            "About" => Symbol.Help,
            "Login" => Symbol.Forward,
            _ => null
        };
    }
}

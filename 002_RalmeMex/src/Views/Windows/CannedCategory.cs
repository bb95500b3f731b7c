/*
 * Plain data holders for canned text: a named category owns a list of items, and each item carries
 * a title, a shortcut and its text.
 */
using System.Collections.Generic;
using System.Numerics;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using WinRT.Interop;
using Colors = Microsoft.UI.Colors;
using UserControl = Microsoft.UI.Xaml.Controls.UserControl;
using AXT = Microsoft.UI.Xaml.Automation.AutomationProperties;

namespace RalmeMex.Views.Windows;

// ── Helper data classes ─────────────────────────────────────

internal class CannedCategory
{
    public string Name { get; set; } = "";
    /// <summary>
    /// Items has no setter, so each category keeps one list for its lifetime and callers change its
    /// entries rather than replace it.
    /// </summary>
    public List<CannedItem> Items { get; } = new();
}

internal class CannedItem
{
    /// <summary>
    /// Title, Shortcut and Text start as empty strings rather than null unless a caller assigns
    /// null.
    /// </summary>
    public string Title { get; set; } = "";
    public string Shortcut { get; set; } = "";
    public string Text { get; set; } = "";
}

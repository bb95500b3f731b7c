/*
 * Fills in missing accessibility names for buttons (anything deriving from ButtonBase) and toggle
 * switches by walking the visual tree from a given root. A control whose automation name is empty
 * gets a label from its tooltip. If the tooltip gives nothing, the label comes from the first
 * non-empty TextBlock nested inside the control. A trailing parenthetical hint or " — " suffix is
 * then trimmed off. The walk runs once immediately and again as a low-priority dispatcher task,
 * and both passes swallow every exception.
 */
using System;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Windows.UI.ViewManagement;

namespace RalmeMex.WinUI3.Services;

/// <summary>
/// Walks the visual tree and fills a blank AutomationProperties.Name on buttons and
/// toggle switches from the control's ToolTipService.ToolTip text, or else from the
/// first text label inside the control.
/// </summary>
public static class A11yHelper
{
    /// <summary>
    /// A null root is ignored. Calling this repeatedly is harmless, because controls that already
    /// carry a name are skipped on every pass.
    /// </summary>
    public static void AutoNameFromTooltips(DependencyObject? root)
    {
        if (root is null)
        {
            return;
        }

        // Errors from the first walk are discarded so that the second pass is still queued.
        try { Walk(root); } catch { }

        // Second pass at low priority, for content that mounts later.
        try { DispatcherQueue.GetForCurrentThread()?.TryEnqueue(DispatcherQueuePriority.Low, () => { try { Walk(root); } catch { } }); } catch { }
    }

    /// <summary>
    /// Pre-order depth-first walk: a node is named before its children are visited. Recursion depth
    /// equals the depth of the visual tree.
    /// </summary>
    private static void Walk(DependencyObject node)
    {
        TryName(node);
        var count = VisualTreeHelper.GetChildrenCount(node);
        for (var index = 0; index < count; index++)
        {
            Walk(VisualTreeHelper.GetChild(node, index));
        }
    }

    private static void TryName(DependencyObject node)
    {
        if (node is not (ButtonBase or ToggleSwitch))
        {
            return;
        }
        // A name set in XAML or by an earlier pass wins and is never overwritten.
        if (!string.IsNullOrEmpty(AutomationProperties.GetName(node)))
        {
            return;
        }
        // The inner-label search runs only when the tooltip lookup returns null. An empty tooltip
        // string is not null, so it stops the fallback, and the whitespace check below leaves the
        // control unnamed.
        var label = ExtractTooltipText(node) ?? ExtractInnerLabel(node);
        if (string.IsNullOrWhiteSpace(label))
        {
            return;
        }
        AutomationProperties.SetName(node, StripHint(label));
    }

    private static string? ExtractInnerLabel(DependencyObject node)
    {
        var count = VisualTreeHelper.GetChildrenCount(node);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(node, i);
            // Returns the first TextBlock with non-empty text in child order, searching each
            // branch fully before the next sibling.
            if (child is TextBlock tb && tb.Text is { Length: > 0 } text)
            {
                return text;
            }
            // Nested buttons are not searched, so an inner button's caption is never borrowed as
            // the outer control's name.
            if (child is not ButtonBase)
            {
                var found = ExtractInnerLabel(child);
                if (!string.IsNullOrEmpty(found))
                {
                    return found;
                }
            }
        }
        return null;
    }

    private static string? ExtractTooltipText(DependencyObject node)
    {
        // A ToolTip whose Content is not a string, such as a panel, yields null.
        return ToolTipService.GetToolTip(node) switch
        {
            string text => text,
            ToolTip tooltip => tooltip.Content as string,
            TextBlock block => block.Text,
            _ => null,
        };
    }

    // "Take control (optional private note attached)" -> "Take control"
    private static string StripHint(string text)
    {
        // cut > 0 means a text that begins with " (" is left whole. "Save — Ctrl+S" has no
        // parenthetical, so the second rule gives "Save".
        var cut = text.IndexOf(" (", StringComparison.Ordinal);
        if (cut > 0 && text.EndsWith(")", StringComparison.Ordinal))
        {
            return text[..cut].Trim();
        }
        cut = text.IndexOf(" — ", StringComparison.Ordinal);
        if (cut > 0)
        {
            return text[..cut].Trim();
        }
        return text.Trim();
    }
}

/*
 * Builds pieces of the classic main window: the request-queue toolbar, keyboard shortcuts for
 * moving between conversations, a shortcut help dialog and a row of status filter pills. Shortcuts
 * and pills act only through the view model, by setting ViewModel.SelectedConversation from an
 * index into FilteredConversations or by calling ViewModel.SetStatusPill. Each pill is kept in
 * _statusPills with its key, so RepaintStatusPills can restyle all of them against
 * ViewModel.SelectedStatusPill whenever the selection changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using RalmeMex.WinUI3.ViewModels;
using WinPoint = Windows.Graphics.PointInt32;
using WinSize = Windows.Graphics.SizeInt32;

namespace RalmeMex.WinUI3;

public sealed partial class ClassicMainWindow : Window
{
    /// <summary>
    /// Lays out four buttons in auto-sized columns and hands the toolbar, with _queueListView, to
    /// CreatePane under the queue heading.
    /// </summary>
    private FrameworkElement BuildQueuePane()
    {
        var toolbar = new Grid { Margin = new Thickness(6) };
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Grid.SetColumn is not called here, so this button sits in column 0 by default. Its right
        // margin is the gap before the accept button.
        var inspectButton = new Button { Content = CreateButtonContent(UiText.T("btn.inspect", "Inspect")), Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 0, 8, 0) };
        inspectButton.Click += QueueInspectButton_Click;
        toolbar.Children.Add(inspectButton);

        var acceptButton = new Button { Content = CreateButtonContent(UiText.T("btn.acceptfirst", "Accept First One")), Padding = new Thickness(8, 2, 8, 2) };
        acceptButton.Click += QueueAcceptButton_Click;
        Grid.SetColumn(acceptButton, 1);
        toolbar.Children.Add(acceptButton);

        var sweepButton = new Button { Content = CreateButtonContent("Queue View"), Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(8, 0, 0, 0) };
        sweepButton.Click += QueueSweepButton_Click;
        Grid.SetColumn(sweepButton, 2);
        toolbar.Children.Add(sweepButton);

        var autoAcceptButton = new Button { Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(8, 0, 0, 0) };
        // The content comes from the bound property AutoAcceptButtonLabel rather than fixed text,
        // so the label can follow the view model state.
        autoAcceptButton.Content = CreateBoundButtonContent(Symbol.Forward, "AutoAcceptButtonLabel", "Auto Accept");
        UiDecor.ApplyAccentButton(autoAcceptButton, "Auto Accept", false);
        autoAcceptButton.Click += ToggleAutoAcceptButton_Click;
        Grid.SetColumn(autoAcceptButton, 3);
        toolbar.Children.Add(autoAcceptButton);

        return CreatePane(UiText.T("pane.queue", "Request Queue"), Symbol.List, "LegacyQueueLabel", _queueListView, toolbar);
    }

    /// <summary>
    /// Registers window-level accelerators. Tab with Ctrl steps forward, and with Ctrl+Shift steps
    /// back, through the filtered conversations.
    /// </summary>
    private void RegisterKeyboardShortcuts()
    {
        AddAccelerator(Windows.System.VirtualKey.Tab, Windows.System.VirtualKeyModifiers.Control,
            () => StepConversation(1));
        AddAccelerator(Windows.System.VirtualKey.Tab, Windows.System.VirtualKeyModifiers.Control | Windows.System.VirtualKeyModifiers.Shift,
            () => StepConversation(-1));
        // The digit VirtualKey values match the characters '1' to '9', so '1' + i yields Number1
        // through Number9. These map to list indices 0 through 8.
        for (var i = 0; i < 9; i++)
        {
            // A C# for loop shares one variable across all iterations. Copying it gives each
            // lambda its own value; without the copy, every shortcut would see 9.
            var index = i;
            AddAccelerator((Windows.System.VirtualKey)('1' + i), Windows.System.VirtualKeyModifiers.Control,
                () => JumpToConversation(index));
        }

        // The returned task is discarded because accelerator callbacks are synchronous.
        AddAccelerator(Windows.System.VirtualKey.F1, Windows.System.VirtualKeyModifiers.None,
            () => _ = ShowShortcutCheatSheetAsync());
    }

    /// <summary>
    /// Moves the selection by direction and wraps around both ends. With count 5 and current 0,
    /// stepping -1 gives ((0 - 1) % 5 + 5) % 5 = 4; with current 4, stepping +1 gives 0.
    /// </summary>
    private void StepConversation(int direction)
    {
        var conversations = ViewModel.FilteredConversations;
        var count = conversations.Count;
        if (count == 0)
        {
            return;
        }

        // IndexOf returns -1 when the selected conversation is filtered out. Both that case and a
        // null selection start from an end: forward picks the first item and backward picks the
        // last.
        var current = ViewModel.SelectedConversation == null ? -1 : conversations.IndexOf(ViewModel.SelectedConversation);
        var next = current < 0
            ? (direction > 0 ? 0 : count - 1)
            : ((current + direction) % count + count) % count;
        ViewModel.SelectedConversation = conversations[next];
    }

    /// <summary>
    /// Indices past the end of the filtered list are ignored, so Ctrl+7 with three conversations
    /// does nothing.
    /// </summary>
    private void JumpToConversation(int index)
    {
        if (index >= 0 && index < ViewModel.FilteredConversations.Count)
        {
            ViewModel.SelectedConversation = ViewModel.FilteredConversations[index];
        }
    }

    /// <summary>
    /// Shows a fixed English list of shortcuts in a modal dialog and completes when the dialog
    /// closes.
    /// </summary>
    private async System.Threading.Tasks.Task ShowShortcutCheatSheetAsync()
    {
        var panel = new StackPanel { Spacing = 4 };
        (string Keys, string Action)[] rows =
        [
            ("Ctrl+Tab / Ctrl+Shift+Tab", "Next / previous tab"),
            ("Ctrl+1 … Ctrl+9", "Jump to the nth tab"),
            ("Ctrl+Enter", "Send"),
            ("F2", "Rename the current tab"),
            ("Ctrl+Insert or type a letter", "Canned responses"),
            ("Alt+Left / Alt+Right", "Back / forward"),
            ("F1", "This list"),
        ];
        foreach (var (keys, action) in rows)
        {
            // Each row is a three-column grid. Keys go in a fixed 190-pixel column so the arrows
            // line up from row to row, and the action text fills the remaining star column.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(190) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var keyText = new TextBlock { Text = keys, FontFamily = new FontFamily("Consolas"), FontSize = 12 };
            var arrow = new TextBlock { Text = "→", Opacity = 0.6, FontSize = 12, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(6, 0, 6, 0) };
            var actionText = new TextBlock { Text = action, FontSize = 12, VerticalAlignment = VerticalAlignment.Center };
            grid.Children.Add(keyText);
            grid.Children.Add(arrow); Grid.SetColumn(arrow, 1);
            grid.Children.Add(actionText); Grid.SetColumn(actionText, 2);
            panel.Children.Add(grid);
        }

        // A ContentDialog in a WinUI 3 desktop window needs an explicit XamlRoot. This one is
        // taken from the window content, which must already be set.
        var dialog = new ContentDialog
        {
            Title = "Keyboard Shortcuts",
            Content = panel,
            CloseButtonText = "Close",
            XamlRoot = Content!.XamlRoot,
        };
        await dialog.ShowAsync();
    }

    /// <summary>
    /// Builds one toggle-style button per status key. Each label's text is bound one-way to the
    /// view model property named in the tuple and drawn in that tuple's colour, and each button's
    /// key is also stored in its Tag.
    /// </summary>
    private FrameworkElement BuildStatusPillBar()
    {
        (string Key, string LabelProperty, byte R, byte G, byte B)[] pills =
        [
            ("all", nameof(AgentWorkspaceViewModel.PillAllLabel), 68, 68, 68),
            ("ai", nameof(AgentWorkspaceViewModel.PillAiLabel), 124, 58, 237),
            ("chat", nameof(AgentWorkspaceViewModel.PillChatLabel), 15, 108, 189),
            ("wait", nameof(AgentWorkspaceViewModel.PillWaitLabel), 217, 119, 6),
            ("online", nameof(AgentWorkspaceViewModel.PillOnlineLabel), 24, 155, 80),
            ("away", nameof(AgentWorkspaceViewModel.PillAwayLabel), 100, 116, 139),
        ];
        var bar = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Margin = new Thickness(6, 0, 6, 4) };
        foreach (var (key, labelProperty, r, g, b) in pills)
        {
            var label = new TextBlock { FontSize = 12, Foreground = CreateSolidBrush(r, g, b) };
            Bind(label, TextBlock.TextProperty, labelProperty, BindingMode.OneWay);
            var pill = new Button
            {
                Content = label,
                Padding = new Thickness(10, 3, 10, 3),
                CornerRadius = new CornerRadius(12),
                BorderThickness = new Thickness(1),
                BorderBrush = CreateSolidBrush(213, 213, 213),
                Background = new SolidColorBrush(Colors.Transparent),
                Tag = key,
            };
            ToolTipService.SetToolTip(pill, key == "all" ? "Show every visitor" : "Show only these visitors (click again on All to clear)");
            // The accessible name combines a localized format string with the localized name for
            // the key. "pill." + key is the lookup key, and the raw key is the fallback.
            AutomationProperties.SetName(pill, string.Format(UiText.T("pill.filtername", "Filter visitors: {0}"), UiText.T("pill." + key, key)));
            pill.Click += (_, _) =>
            {
                // The view model changes first, so the repaint that follows reads the new
                // SelectedStatusPill.
                ViewModel.SetStatusPill(key);
                RepaintStatusPills();
            };
            _statusPills.Add((key, pill));
            bar.Children.Add(pill);
        }

        // The first paint highlights whichever pill the view model already has selected.
        RepaintStatusPills();
        return bar;
    }

    private void RepaintStatusPills()
    {
        foreach (var (key, pill) in _statusPills)
        {
            // The ordinal match means a key differing only in case is not treated as selected.
            // Only the matching pill gets a filled background and the accent border; every other
            // pill is reset to transparent with a grey border.
            var selected = string.Equals(ViewModel.SelectedStatusPill, key, StringComparison.Ordinal);
            pill.Background = selected ? CreateSolidBrush(232, 240, 254) : new SolidColorBrush(Colors.Transparent);
            pill.BorderBrush = selected ? CreateSolidBrush(15, 108, 189) : CreateSolidBrush(213, 213, 213);
        }
    }
}

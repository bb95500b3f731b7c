/*
 * Builds the classic window's menu bar (Console, Status, Tools, Help) and the Departments / Agents
 * pane, including the agents chat strip pinned beneath it. Every top-menu entry goes through
 * CreateMenuItem, which adds an icon when one is recommended for the label. The Theme submenu
 * sends the chosen mode to ThemeSelected, which saves the preference and repaints. The pane's
 * ListView is kept in _departmentsListView so that the context-menu handlers can read the current
 * selection through SelectedTreeEntry when they are clicked. Those handlers prompt for text, call
 * a ViewModel method, and show a dialog when it returns false.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using RalmeMex.WinUI3.ViewModels;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace RalmeMex.WinUI3;

public sealed partial class ClassicMainWindow : Window
{
    /// <summary>
    /// Maps a status binding path to its accent key, and any other path passes through unchanged:
    /// "LegacyVisitorsLabel" gives "Visitors", while "Foo" stays "Foo".
    /// </summary>
    private static string GetStatusAccentKey(string bindingPath) => bindingPath switch
    {
        "LegacyConnectionLabel" => "Connect",
        "CurrentAgentName" => "CurrentAgentName",
        "LegacyVisitorsLabel" => "Visitors",
        "LegacyOfflineMessagesLabel" => "Offline Messages",
        "LegacyLicenseLabel" => "License",
        _ => bindingPath
    };

    /// <summary>
    /// No Source is set, so the path resolves against the element's DataContext; the mode defaults
    /// to OneWay, so the element shows changes but never writes back.
    /// </summary>
    private void Bind(FrameworkElement element, DependencyProperty property, string path, BindingMode mode = BindingMode.OneWay)
    {
        element.SetBinding(property, new Binding
        {
            Path = new PropertyPath(path),
            Mode = mode
        });
    }

    // Like Bind, but updates the source as the user edits.
    private void BindLive(FrameworkElement element, DependencyProperty property, string path)
    {
        // With TwoWay alone a TextBox commits only when it loses focus; the PropertyChanged
        // trigger pushes every keystroke to the source.
        element.SetBinding(property, new Binding
        {
            Path = new PropertyPath(path),
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        });
    }

    private Windows.UI.Color ToColor(byte r, byte g, byte b)
    {
        // Alpha is fixed at 255, so every color built here is fully opaque.
        return Windows.UI.Color.FromArgb(255, r, g, b);
    }

    private SolidColorBrush CreateSolidBrush(byte r, byte g, byte b)
    {
        // Map the classic shades onto the theme palette.
        (r, g, b) = ThemePalette.Map(r, g, b);
        // The brush uses the mapped shade, which need not equal the arguments; the agents chat
        // header's 239,239,239 goes through this mapping too.
        return new SolidColorBrush(ToColor(r, g, b));
    }

    /// <summary>
    /// Separators split the items into groups: connection, session, and exit.
    /// </summary>
    private MenuBarItem CreateConsoleMenu() => new()
    {
        Title = UiText.T("menu.console", "Console"),
        Items =
        {
            CreateMenuItem("Connect", ConnectButton_Click),
            CreateMenuItem("Disconnect", DisconnectButton_Click),
            new MenuFlyoutSeparator(),
            CreateMenuItem("Log Off", LogOffButton_Click),
            new MenuFlyoutSeparator(),
            CreateMenuItem("Exit", ExitMenuItem_Click)
        }
    };

    private MenuBarItem CreateStatusMenu() => new()
    {
        Title = UiText.T("menu.status", "Status"),
        Items =
        {
            CreateMenuItem("Ready", ReadyMenuItem_Click),
            CreateMenuItem("Away", AwayMenuItem_Click),
            CreateMenuItem("Busy", BusyMenuItem_Click),
            CreateMenuItem("Appear Offline", AppearOfflineMenuItem_Click),
            new MenuFlyoutSeparator(),
            CreateMenuItem("Lock Console", LockConsoleMenuItem_Click),
            new MenuFlyoutSeparator(),
            CreateMenuItem("Disable Triggers", DisableTriggersMenuItem_Click)
        }
    };

    private MenuBarItem CreateToolsMenu() => new()
    {
        Title = UiText.T("menu.tools", "Tools"),
        Items =
        {
            CreateMenuItem("View Visitors", ViewVisitorsMenuItem_Click),
            CreateMenuItem("View Chat Records", ViewChatRecordsMenuItem_Click),
            CreateMenuItem("View Offline Messages", ViewOfflineMessagesMenuItem_Click),
            CreateMenuItem("Block List", BlockListMenuItem_Click),
            new MenuFlyoutSeparator(),
            CreateMenuItem("Send Announcement", (_, _) => OnSendAgentsAnnouncement()),
            CreateMenuItem("Preferences", OnPreferencesClick),
            CreateMenuItem("Options", OnConnectionOptionsClick),
            CreateMenuItem("Organize Canned Responses", CannedResponsesMenuItem_Click),
            CreateMenuItem("Display Language", DisplayLanguageMenuItem_Click),
            CreateThemeMenu()
        }
    };

    private MenuFlyoutSubItem CreateThemeMenu()
    {
        var theme = new MenuFlyoutSubItem { Text = UiText.T("menu.theme", "Theme") };
        // Each (label, mode) pair becomes one radio item, in the order System, Light, Dark.
        foreach (var (label, mode) in new[]
        {
            (UiText.T("theme.system", "Use system setting"), ThemeHelper.Mode.System),
            (UiText.T("theme.light", "Light"), ThemeHelper.Mode.Light),
            (UiText.T("theme.dark", "Dark"), ThemeHelper.Mode.Dark)
        })
        {
            // The shared GroupName makes the three items mutually exclusive. IsChecked is read
            // once here, from the mode current when the menu is built.
            var item = new RadioMenuFlyoutItem
            {
                Text = label,
                GroupName = "consoletheme",
                IsChecked = ThemeHelper.Current == mode
            };
            // The foreach variable is fresh on each iteration, so each item's lambda passes its
            // own mode.
            item.Click += (_, _) => ThemeSelected(mode);
            theme.Items.Add(item);
        }
        return theme;
    }

    private async void ThemeSelected(ThemeHelper.Mode mode)
    {
        // Returns early only when both the live mode and the saved preference already match. If
        // the app shows Dark but System is saved, picking Dark still saves.
        if (ThemeHelper.Current == mode && _preferences.AppTheme == ThemeHelper.ToPreference(mode))
        {
            return;
        }
        // The preference is written and persisted before the theme is applied.
        _preferences.AppTheme = ThemeHelper.ToPreference(mode);
        _preferences.Save();
        // Prime the palette before repainting.
        ThemeHelper.PrimePalette(mode);
        // The theme is applied only to _rootGrid, which is why the dialog below warns that some
        // panels finish switching after logging back in.
        ThemeHelper.ApplyRequestedTheme(_rootGrid, mode);
        await ShowInfoDialogAsync(UiText.T("menu.theme", "Theme"),
            UiText.T("theme.restart", "Theme saved. Some panels finish switching after you log off and back in."));
    }

    private MenuBarItem CreateHelpMenu() => new()
    {
        Title = UiText.T("menu.help", "Help"),
        Items =
        {
            CreateMenuItem("RalmeMex Home", HomeButton_Click),
            CreateMenuItem("License", LicenseMenuItem_Click),
            CreateMenuItem("About", AboutMenuItem_Click)
        }
    };

    /// <summary>
    /// The text is both the visible label and the key for the icon lookup. Labels here are passed
    /// raw and not through UiText, unlike the menu titles.
    /// </summary>
    private MenuFlyoutItem CreateMenuItem(string text, RoutedEventHandler clickHandler)
    {
        var item = new MenuFlyoutItem
        {
            Text = text
        };

        // The `{ } symbol` pattern matches only a non-null result, so items without a recommended
        // symbol get no icon.
        if (UiDecor.TryGetRecommendedSymbol(text) is { } symbol)
        {
            item.Icon = UiDecor.CreateSymbolIcon(symbol, fontSize: 14);
        }

        item.Click += clickHandler;
        return item;
    }

    private FrameworkElement BuildDepartmentsPane()
    {
        // Each AgentTree entry supplies RowMargin, DotBrush, DotVisibility, TitleWeight, Name and
        // Detail; the right-hand Detail column is Auto, so Name takes the leftover width and is
        // trimmed first.
        var listView = new ListView
        {
            SelectionMode = ListViewSelectionMode.Single,
            ItemsSource = ViewModel.AgentTree,
            ItemTemplate = LoadDataTemplate("""
<DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
    <Grid Margin="{Binding RowMargin}" ColumnSpacing="6">
        <Grid.ColumnDefinitions>
            <ColumnDefinition Width="Auto" />
            <ColumnDefinition Width="*" />
            <ColumnDefinition Width="Auto" />
        </Grid.ColumnDefinitions>
        <Ellipse Width="9" Height="9" VerticalAlignment="Center" Fill="{Binding DotBrush}" Visibility="{Binding DotVisibility}" />
        <TextBlock Grid.Column="1" FontWeight="{Binding TitleWeight}" Text="{Binding Name}" TextTrimming="CharacterEllipsis" />
        <TextBlock Grid.Column="2" Foreground="#666666" FontSize="11" VerticalAlignment="Center" Text="{Binding Detail}" TextTrimming="CharacterEllipsis" />
    </Grid>
</DataTemplate>
""")
        };
        // Stored so that SelectedTreeEntry can read the selection later from the context-menu
        // handlers.
        _departmentsListView = listView;

        // The 24-pixel minimum height and the 2-pixel side padding keep tree rows compact.
        listView.ItemContainerStyle = new Style(typeof(ListViewItem))
        {
            Setters =
            {
                new Setter(FrameworkElement.MinHeightProperty, 24d),
                new Setter(Control.PaddingProperty, new Thickness(2, 0, 2, 0))
            }
        };

        // The flyout is shared by every row. Each handler checks SelectedTreeEntry when clicked,
        // not the row that was right-clicked.
        var menu = new MenuFlyout();
        menu.Items.Add(CreateFlyoutItem("Private Message", AgentWhisperMenuItem_Click));
        menu.Items.Add(new MenuFlyoutSeparator());
        menu.Items.Add(CreateFlyoutItem("New Department", DepartmentCreateMenuItem_Click));
        menu.Items.Add(CreateFlyoutItem("Rename Department", DepartmentRenameMenuItem_Click));
        menu.Items.Add(CreateFlyoutItem("Delete Department", DeleteDepartmentButton_Click));
        menu.Items.Add(new MenuFlyoutSeparator());
        menu.Items.Add(CreateFlyoutItem("Add Agent", DepartmentAddAgentMenuItem_Click));
        menu.Items.Add(CreateFlyoutItem("Remove Agent", DepartmentRemoveAgentMenuItem_Click));
        menu.Items.Add(CreateFlyoutItem("Force Agent Offline", DepartmentForceOfflineMenuItem_Click));
        listView.ContextFlyout = menu;

        // "Agents chat" conversation, pinned under the tree.
        var content = new Grid();
        // The star row gives the tree all the remaining height; the Auto row sizes to the chat
        // strip.
        content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        content.Children.Add(listView);
        // The return value is ignored; the call matters because it assigns _agentChatStrip, which
        // the next two lines use.
        BuildAgentChatStrip();
        Grid.SetRow(_agentChatStrip, 1);
        content.Children.Add(_agentChatStrip);

        return CreatePane(UiText.T("pane.departments", "Departments / Agents"), Symbol.People, "SelectedPresence", content);
    }

    private FrameworkElement BuildAgentChatStrip()
    {
        // MaxHeight 130 keeps the message list from pushing the input row down as messages pile
        // up.
        var messagesList = new ListView
        {
            MaxHeight = 130,
            SelectionMode = ListViewSelectionMode.None,
            ItemsSource = ViewModel.AgentChatMessages,
            ItemTemplate = LoadDataTemplate("""
<DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
    <StackPanel Margin="4,2" Orientation="Horizontal" Spacing="4">
        <TextBlock FontWeight="SemiBold" FontSize="12" Text="{Binding Author}" />
        <RichTextBlock FontSize="12" TextWrapping="Wrap" IsTextSelectionEnabled="True" />
    </StackPanel>
</DataTemplate>
""")
        };
        AttachMessageLinkRendering(messagesList);
        // Scrolls to the newest message on any collection change. The Count check avoids indexing
        // [^1] on an empty list, for example after a Clear, which would throw.
        ViewModel.AgentChatMessages.CollectionChanged += (_, _) =>
        {
            if (ViewModel.AgentChatMessages.Count > 0)
            {
                messagesList.ScrollIntoView(ViewModel.AgentChatMessages[^1]);
            }
        };

        var inputBox = new TextBox
        {
            PlaceholderText = UiText.T("ph.messageagents", "Message all agents"),
            FontSize = 12
        };
        // Enter is marked handled so the TextBox does not process it further. The box is cleared
        // only when the send returns true, so a failed send keeps the draft.
        inputBox.KeyDown += (_, e) =>
        {
            if (e.Key == Windows.System.VirtualKey.Enter)
            {
                e.Handled = true;
                if (ViewModel.SendAgentChatMessage(inputBox.Text))
                {
                    inputBox.Text = string.Empty;
                }
            }
        };
        var sendButton = new Button
        {
            Content = CreateButtonContent(UiText.T("btn.send", "Send")),
            Padding = new Thickness(8, 2, 8, 2)
        };
        // Same send-then-clear rule as the Enter key, so both paths behave alike.
        sendButton.Click += (_, _) =>
        {
            if (ViewModel.SendAgentChatMessage(inputBox.Text))
            {
                inputBox.Text = string.Empty;
            }
        };

        var inputRow = new Grid { ColumnSpacing = 4, Margin = new Thickness(4, 2, 4, 4) };
        inputRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        inputRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        inputRow.Children.Add(inputBox);
        Grid.SetColumn(sendButton, 1);
        inputRow.Children.Add(sendButton);

        // Three Auto rows stacked in order: header, messages, input.
        var stack = new Grid();
        stack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        stack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        stack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var header = new Border
        {
            Padding = new Thickness(6, 4, 6, 4),
            Background = CreateSolidBrush(239, 239, 239),
            BorderBrush = CreateSolidBrush(213, 213, 213),
            BorderThickness = new Thickness(0, 1, 0, 1),
            Child = new TextBlock
            {
                Text = UiText.T("pane.agentschat", "Agents chat"),
                FontSize = 12,
                FontWeight = FontWeights.SemiBold
            }
        };
        stack.Children.Add(header);
        Grid.SetRow(messagesList, 1);
        stack.Children.Add(messagesList);
        Grid.SetRow(inputRow, 2);
        stack.Children.Add(inputRow);

        // BuildDepartmentsPane places this grid through the field, not through the return value.
        _agentChatStrip = stack;
        return stack;
    }

    /// <summary>
    /// Null when the list has not been built, nothing is selected, or the selected item is not an
    /// AgentTreeEntry.
    /// </summary>
    private RalmeMex.WinUI3.Models.AgentTreeEntry? SelectedTreeEntry =>
        (_departmentsListView?.SelectedItem as RalmeMex.WinUI3.Models.AgentTreeEntry);

    /// <summary>
    /// Null when no entry is selected, so the handlers that need a department stop with a prompt to
    /// select one.
    /// </summary>
    private string? SelectedTreeDepartment => SelectedTreeEntry?.DepartmentName;

    private async void AgentWhisperMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var agent = SelectedTreeEntry;
        // A department row is refused because a private message needs a single agent as its
        // target.
        if (agent == null || agent.IsDepartment)
        {
            await ShowInfoDialogAsync("Private Message", "Select an agent in the tree first.");
            return;
        }
        var text = await PromptTextAsync("Private message to " + agent.Name, "Only this agent sees it", string.Empty, _rootGrid.XamlRoot);
        // IsNullOrWhiteSpace also covers null, and the && short-circuits, so SendAgentWhisper is
        // never called with blank text; the failure dialog appears only when the call returns
        // false.
        if (!string.IsNullOrWhiteSpace(text) && !ViewModel.SendAgentWhisper(agent, text))
        {
            await ShowInfoDialogAsync("Private Message", "Could not send — " + agent.Name + " must be online and the desk connected.");
        }
    }

    private async void DepartmentCreateMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var name = await PromptTextAsync("New Department", "Department name", string.Empty, _rootGrid.XamlRoot);
        // A blank or whitespace-only name does nothing. A false result from the ViewModel is
        // reported as a disconnected desk.
        if (!string.IsNullOrWhiteSpace(name) && !ViewModel.AdminCreateDepartment(name))
        {
            await ShowInfoDialogAsync("New Department", "The desk is not connected.");
        }
    }

    private async void DepartmentRenameMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var department = SelectedTreeDepartment;
        if (department == null)
        {
            await ShowInfoDialogAsync("Rename Department", "Select a department first.");
            return;
        }
        // The prompt is pre-filled with the current name, so the user edits it rather than
        // retyping it.
        var name = await PromptTextAsync("Rename Department", "New name", department, _rootGrid.XamlRoot);
        if (!string.IsNullOrWhiteSpace(name) && !ViewModel.AdminRenameDepartment(department, name))
        {
            await ShowInfoDialogAsync("Rename Department", "The desk is not connected.");
        }
    }

    private async void DepartmentAddAgentMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var department = SelectedTreeDepartment;
        if (department == null)
        {
            await ShowInfoDialogAsync("Add Agent", "Select a department first.");
            return;
        }
        // The department is captured before the prompt opens, so the agent goes to the department
        // that was selected when the menu was clicked.
        var agent = await PromptTextAsync("Add agent to " + department, "Agent name", string.Empty, _rootGrid.XamlRoot);
        // Like the other admin actions, blank input is dropped and a false result is shown as a
        // disconnected desk.
        if (!string.IsNullOrWhiteSpace(agent) && !ViewModel.AdminAddAgent(department, agent))
        {
            await ShowInfoDialogAsync("Add Agent", "The desk is not connected.");
        }
    }
}

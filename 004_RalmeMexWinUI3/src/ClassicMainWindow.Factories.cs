/*
 * Builds the window's UI pieces in code: bordered panes with a header strip and optional footer
 * rows, section headers, the presence picker, and the queue, visitor and message lists with their
 * item templates and row styles. Visitor rows come from a preference string that picks and orders
 * columns from a catalog, and their XAML is assembled by placeholder substitution before it is
 * loaded. Realized list containers are post-processed: the first Button in each visitor row is
 * wired to an action dispatcher, and message rows get their RichTextBlock rebuilt with hyperlinks.
 * Row actions and double-taps work through the view model's selection, so the selection is set
 * before acting.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace RalmeMex.WinUI3;

/// <summary>
/// UI partial of <see cref="ClassicMainWindow"/>: the pane, header and list control factories.
/// </summary>
public sealed partial class ClassicMainWindow : Window
{
    /// <summary>
    /// Wraps body in a bordered pane whose row 0 is the header strip and whose row 1 holds the
    /// content; any footerElements are stacked below the body in the order given.
    /// </summary>
    private FrameworkElement CreatePane(string title, Symbol symbol, string rightBinding, FrameworkElement body, params FrameworkElement[] footerElements)
    {
        // The Auto row sizes to the header, and the star row gives everything else to the body.
        var paneGrid = new Grid();
        paneGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        paneGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        // Pane header: toolbar-toned background, glyph title and the bound context badge.
        paneGrid.Children.Add(new Border
        {
            Padding = new Thickness(6, 4, 6, 4),
            Background = CreateSolidBrush(233, 233, 233),
            BorderBrush = CreateSolidBrush(201, 201, 201),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = CreatePaneHeader(title, symbol, rightBinding)
        });

        // With no footers the body goes straight into the pane's star row; otherwise a nested grid
        // is built so footers stay pinned under a body that still fills the remaining height.
        if (footerElements.Length == 0)
        {
            Grid.SetRow(body, 1);
            paneGrid.Children.Add(body);
        }
        else
        {
            // Footer docks to the bottom while the body takes its own row above it.
            var splitGrid = new Grid();
            // Row 0 of the split grid is the body's star row, followed by one Auto row per footer;
            // with two footers the rows are star, Auto, Auto.
            splitGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            foreach (var _ in footerElements)
            {
                splitGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            // The body is never given a row here, so it stays in the default row 0, the star row.
            splitGrid.Children.Add(body);
            // Footer i goes into row i + 1, because row 0 belongs to the body; with two footers
            // they land in rows 1 and 2.
            for (var i = 0; i < footerElements.Length; i++)
            {
                Grid.SetRow(footerElements[i], i + 1);
                splitGrid.Children.Add(footerElements[i]);
            }

            // The whole split grid takes the pane's star row under the header.
            Grid.SetRow(splitGrid, 1);
            paneGrid.Children.Add(splitGrid);
        }

        // Content pane: white background with a toolbar-toned border.
        return new Border
        {
            Background = CreateSolidBrush(255, 255, 255),
            BorderBrush = CreateSolidBrush(201, 201, 201),
            BorderThickness = new Thickness(1),
            Child = paneGrid
        };
    }

    /// <summary>
    /// Lays out a pane header as a two-column grid: the star first column takes the spare width and
    /// the Auto second column sizes to its content.
    /// </summary>
    private FrameworkElement CreatePaneHeader(string title, Symbol symbol, string rightBinding)
    {
        var header = new Grid { ColumnSpacing = 10 };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var heading = UiDecor.CreateHeaderContent(symbol, title, 13, 47, 47, 47, 6);
        header.Children.Add(heading);

        var contextBadge = CreateBoundTextBlock(rightBinding, 1, 0, TextTrimming.None, HorizontalAlignment.Left);
        contextBadge.VerticalAlignment = VerticalAlignment.Center;
        // This assignment replaces the TextTrimming.None passed just above, so a long badge text
        // is cut with an ellipsis.
        contextBadge.TextTrimming = TextTrimming.CharacterEllipsis;
        header.Children.Add(contextBadge);
        return header;
    }

    private FrameworkElement CreateSectionHeader(string text, Symbol symbol)
    {
        // The margin gives the section heading a little space from the content around it.
        var header = (FrameworkElement)UiDecor.CreateHeaderContent(symbol, text, 12, 85, 85, 85, 5);
        header.Margin = new Thickness(6, 2, 6, 4);
        return header;
    }

    /// <summary>
    /// Item template for option lists. The binding has no path, so the whole item goes through the
    /// converter looked up under the key OptionLabelConverter, which has to be reachable when the
    /// template is applied.
    /// </summary>
    private DataTemplate OptionItemTemplate()
    {
        return LoadDataTemplate(
            """
            <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
                <TextBlock Text="{Binding Converter={StaticResource OptionLabelConverter}}" />
            </DataTemplate>
            """);
    }

    /// <summary>
    /// Presence picker: its items come from PresenceOptions, and its selection is two-way bound to
    /// SelectedPresence. SelectionChanged fires on any change of selection, including one pushed in
    /// through the binding, so the handler can run without user input.
    /// </summary>
    private ComboBox CreatePresenceComboBox()
    {
        var combo = new ComboBox
        {
            MinWidth = 136,
            ItemsSource = ViewModel.PresenceOptions,
            ItemTemplate = OptionItemTemplate()
        };
        Bind(combo, Selector.SelectedItemProperty, nameof(ViewModel.SelectedPresence), BindingMode.TwoWay);
        combo.SelectionChanged += PresenceComboBox_SelectionChanged;
        return combo;
    }

    /// <summary>
    /// Queue list: each row shows the visitor name, with a wait-time badge in the Auto column, and
    /// then the topic and the location on full-width rows below. No selection binding or click
    /// wiring is added.
    /// </summary>
    private ListView CreateQueueListView()
    {
        var list = new ListView
        {
            ItemsSource = ViewModel.Queue,
            ItemTemplate = LoadDataTemplate(
                """
                <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
                    <Grid Margin="6,4" ColumnSpacing="6" RowSpacing="1">
                        <Grid.ColumnDefinitions>
                            <ColumnDefinition Width="*" />
                            <ColumnDefinition Width="Auto" />
                        </Grid.ColumnDefinitions>
                        <Grid.RowDefinitions>
                            <RowDefinition Height="Auto" />
                            <RowDefinition Height="Auto" />
                            <RowDefinition Height="Auto" />
                        </Grid.RowDefinitions>
                        <TextBlock FontWeight="SemiBold" Text="{Binding VisitorName}" TextTrimming="CharacterEllipsis" />
                        <Border Grid.Column="1" Padding="6,1" CornerRadius="8" Background="#FDEBD2">
                            <TextBlock FontSize="11" Foreground="#B4690E" Text="{Binding WaitTime}" />
                        </Border>
                        <TextBlock Grid.Row="1" Grid.ColumnSpan="2" FontSize="12" Text="{Binding Topic}" TextWrapping="Wrap" />
                        <TextBlock Grid.Row="2" Grid.ColumnSpan="2" FontSize="12" Foreground="#666666" Text="{Binding VisitorLocation}" TextTrimming="CharacterEllipsis" />
                    </Grid>
                </DataTemplate>
                """)
        };

        return list;
    }

    /// <summary>
    /// Picks the visitor columns from a pipe-separated spec of keys, or from
    /// DefaultVisitorColumnLayoutSpec when the preference is blank.
    /// </summary>
    private VisitorColumn[] ActiveVisitorColumns()
    {
        var spec = string.IsNullOrWhiteSpace(_preferences.VisitorColumnLayout)
            ? DefaultVisitorColumnLayoutSpec
            : _preferences.VisitorColumnLayout;
        // Entries are trimmed and empty ones dropped, so a spec such as " visitor||status " gives
        // the keys "visitor" and "status".
        var keys = spec.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Each key is matched case-insensitively against the catalog; unknown keys give null and
        // are filtered out, and Distinct keeps only the first use of any repeated key. A spec of
        // "visitor|Status|bogus|VISITOR" gives the visitor and status columns, in that order.
        var columns = keys
            .Select(key => Array.Find(VisitorColumnCatalog,
                c => string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase)))
            .Where(col => col != null)
            .Distinct()
            .Select(col => col!)
            .ToArray();
        // The check compares the catalog's own Key values case-sensitively, so the casing of the
        // user's spec does not matter here.
        if (!columns.Any(c => c.Key == "visitor")
            || !columns.Any(c => c.Key == "status"))
        {
            // A layout without a visitor/status column is unusable; fall back to the full catalog.
            columns = VisitorColumnCatalog;
        }

        return columns;
    }

    /// <summary>
    /// Emits one ColumnDefinition per column, with the Width text inserted as written, so each
    /// Width must be valid GridLength XAML text.
    /// </summary>
    private static string BuildVisitorColumnDefsXaml(VisitorColumn[] columns)
    {
        var sb = new System.Text.StringBuilder();
        foreach (var col in columns)
        {
            sb.Append("<ColumnDefinition Width=\"").Append(col.Width).Append("\" />");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Builds the visitor row template. Each column's cell XAML has its __COL__ placeholder
    /// replaced with that column's index, so the cells and the column definitions stay lined up:
    /// with [visitor, status] the visitor cell gets 0 and the status cell gets 1.
    /// </summary>
    private static string BuildVisitorRowTemplateXaml(VisitorColumn[] columns)
    {
        var cells = new System.Text.StringBuilder();
        for (var i = 0; i < columns.Length; i++)
        {
            cells.Append(columns[i].CellXaml.Replace("__COL__", i.ToString()));
        }

        // Cells are substituted before __COLS__ and __CELLS__ are filled in, so the column indices
        // are already fixed when the cells are inserted.
        return """
            <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
                <Grid Margin="4,3" ColumnSpacing="8" VerticalAlignment="Center">
                    <Grid.ColumnDefinitions>__COLS__</Grid.ColumnDefinitions>
                    __CELLS__
                </Grid>
            </DataTemplate>
            """
            .Replace("__COLS__", BuildVisitorColumnDefsXaml(columns))
            .Replace("__CELLS__", cells.ToString());
    }

    /// <summary>
    /// Visitor grid list. The row template is built once here from the current column preference,
    /// so a later change to the preference does not affect this list until a new one is created.
    /// </summary>
    private ListView CreateVisitorsListView()
    {
        var list = new ListView
        {
            IsItemClickEnabled = true,
            ItemsSource = ViewModel.FilteredVisitors,
            ItemContainerStyle = CompactRowStyle(),
            ItemTemplate = LoadDataTemplate(BuildVisitorRowTemplateXaml(ActiveVisitorColumns()))
        };
        // Two-way selection binding; the double-tap handler and the Join action read
        // ViewModel.SelectedVisitor rather than the tapped item.
        Bind(list, Selector.SelectedItemProperty, nameof(ViewModel.SelectedVisitor), BindingMode.TwoWay);

        list.ContextFlyout = CreateVisitorContextFlyout();

        list.DoubleTapped += VisitorRow_DoubleTapped;

        // Wire the row's Action button each time an item container is realized.
        list.ContainerContentChanging += (_, e) =>
        {
            // Only the first Button found depth-first in the row is wired, so a template with
            // several buttons gets only that one connected.
            var root = e.ItemContainer?.ContentTemplateRoot as FrameworkElement;
            var action = root == null ? null : FindDescendantButton(root);
            if (action != null)
            {
                // Removing before adding keeps a recycled container's button from collecting
                // duplicate handlers, which would run the action more than once per click.
                action.Click -= VisitorRowAction_Click;
                action.Click += VisitorRowAction_Click;
            }
        };

        return list;
    }

    /// <summary>
    /// Adds a realization handler that refills each message row's first RichTextBlock with the text
    /// of its message, turning URLs into hyperlinks.
    /// </summary>
    private void AttachMessageLinkRendering(ListView list)
    {
        // Re-runs as item containers are realized/recycled, keeping URLs in recycled rows clickable.
        list.ContainerContentChanging += (_, e) =>
        {
            // Containers being sent to the recycle queue, items that are not messages, and rows
            // with no template root are skipped.
            if (e.InRecycleQueue || e.Item is not ConversationMessage message || e.ItemContainer?.ContentTemplateRoot is not FrameworkElement root)
            {
                return;
            }

            var target = FindDescendant<RichTextBlock>(root);
            if (target != null)
            {
                PopulateMessageLinks(target, message.Text);
            }
        };
    }

    /// <summary>
    /// Rebuilds target as a single paragraph that alternates plain runs and hyperlinks over the
    /// matches of UrlRegex; a null text is treated as empty, which yields an empty paragraph.
    /// </summary>
    private static void PopulateMessageLinks(RichTextBlock target, string text)
    {
        // Clearing matters for recycled rows, which still hold the previous message's inlines.
        target.Blocks.Clear();
        var paragraph = new Paragraph();
        text ??= string.Empty;
        var last = 0;
        foreach (Match match in UrlRegex.Matches(text))
        {
            // Plain text between the end of the previous link and this match becomes its own run.
            if (match.Index > last)
            {
                paragraph.Inlines.Add(new Run { Text = text[last..match.Index] });
            }

            // Trailing punctuation is cut from the link. Because last advances only by the trimmed
            // length, the cut characters are not lost: a match at index 4 of length 12 ending in
            // ")." gives a link of length 10 and last = 14, so those two characters begin the next
            // plain run.
            var url = match.Value.TrimEnd('.', ',', ')', ']', '}', '!', '?', ';', ':');
            // If the text does not parse as an absolute URI, NavigateUri is null and the link
            // still shows its text.
            var link = new Hyperlink { NavigateUri = SafeUri(url) };
            link.Inlines.Add(new Run { Text = url });
            paragraph.Inlines.Add(link);
            last = match.Index + url.Length;
        }

        // Any text after the final link, or the whole text when nothing matched, goes in one last
        // run.
        if (last < text.Length)
        {
            paragraph.Inlines.Add(new Run { Text = text[last..] });
        }

        target.Blocks.Add(paragraph);
    }

    private static Uri? SafeUri(string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri : null;
    }

    /// <summary>
    /// Depth-first, pre-order search below root (root itself is not tested): each child is checked
    /// before its own subtree and before its later siblings, and the first match found is returned,
    /// or null if there is none.
    /// </summary>
    private static T? FindDescendant<T>(DependencyObject root) where T : class
    {
        var count = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < count; i++)
        {
            var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(root, i);
            if (child is T match)
            {
                return match;
            }

            var nested = FindDescendant<T>(child);
            if (nested != null)
            {
                return nested;
            }
        }

        return null;
    }

    /// <summary>
    /// The same depth-first search as FindDescendant, fixed to Button.
    /// </summary>
    private static Button? FindDescendantButton(DependencyObject root)
    {
        var count = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < count; i++)
        {
            var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(root, i);
            if (child is Button match)
            {
                return match;
            }

            var nested = FindDescendantButton(child);
            if (nested != null)
            {
                return nested;
            }
        }

        return null;
    }

    /// <summary>
    /// Dispatches a visitor row's action button on the row item's exact ActionLabel. Labels other
    /// than the four handled here do nothing, and a sender whose DataContext is not a
    /// VisitorSummary is ignored.
    /// </summary>
    private async void VisitorRowAction_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: VisitorSummary visitor })
        {
            return;
        }

        // The row's visitor is selected first, because the Join path finds its conversation
        // through ViewModel.SelectedVisitor rather than through the clicked row.
        ViewModel.SelectedVisitor = visitor;
        switch (visitor.ActionLabel)
        {
            case "Accept":
                // Accept looks for the queue entry with the same UserId, ignoring case; if none is
                // found, nothing is accepted.
                var queueRequest = ViewModel.Queue.FirstOrDefault(item => string.Equals(item.UserId, visitor.UserId, StringComparison.OrdinalIgnoreCase));
                if (queueRequest != null)
                {
                    ViewModel.AcceptQueueRequest(queueRequest);
                }

                break;
            case "Invite":
                InviteVisitorMenuItem_Click(this, new RoutedEventArgs());
                break;
            case "Join":
                await JoinOrMonitorSelectedAsync();
                break;
            case "Take Over":
                ViewModel.RequestAiTakeOver(visitor);
                break;
        }
    }

    /// <summary>
    /// Double-tap works on the current selection. A pending AI handoff is approved instead of
    /// opening the visitor card; with no selection, nothing happens.
    /// </summary>
    private async void VisitorRow_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        var visitor = ViewModel.SelectedVisitor;
        if (visitor == null)
        {
            return;
        }

        // Pending Conversational Agent handoff — the double-click is the visit-monitor request.
        if (IsAiHandoffPending(visitor))
        {
            ApproveAiVisitMonitor(visitor);
            return;
        }

        await ShowVisitorCardDialogAsync(visitor);
    }

    private async Task ShowVisitorInfoDialogAsync(VisitorSummary visitor)
    {
        // Shows the display name, group, platform and SafeIpAddress, one per line.
        await ShowInfoDialogAsync("Visitor", $"{visitor.DisplayName}\nGroup: {visitor.Group}\nPlatform: {visitor.Platform}\nIP: {visitor.SafeIpAddress}");
    }

    private async Task JoinOrMonitorSelectedAsync()
    {
        // Only FilteredConversations is searched, so a conversation hidden by the current filter
        // is reported as missing; the first conversation with the selected visitor's UserId,
        // ignoring case, is used.
        var conversation = ViewModel.FilteredConversations.FirstOrDefault(item =>
            ViewModel.SelectedVisitor != null &&
            string.Equals(item.UserId, ViewModel.SelectedVisitor.UserId, StringComparison.OrdinalIgnoreCase));
        if (conversation == null)
        {
            await ShowInfoDialogAsync("Join", "That visitor does not have an active conversation.");
            return;
        }

        // The found conversation is made the selection before the view model is asked to monitor
        // the selected conversation.
        ViewModel.SelectedConversation = conversation;
        ViewModel.MonitorSelectedConversation();
    }

    /// <summary>
    /// Tab-shaped list item style, parsed from XAML after ThemePalette.MapXaml: rounded top corners
    /// and no bottom border, with the accent bar's opacity raised to 1 only in the three Selected
    /// states, which also force a white background.
    /// </summary>
    private Style ChatTabItemStyle()
    {
        return (Style)XamlReader.Load(ThemePalette.MapXaml(
            """
            <Style xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                   xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"
                   TargetType="ListViewItem">
                <Setter Property="Margin" Value="2,4,0,0" />
                <Setter Property="Padding" Value="0" />
                <Setter Property="MinHeight" Value="0" />
                <Setter Property="VerticalContentAlignment" Value="Stretch" />
                <Setter Property="Background" Value="#F1F1F1" />
                <Setter Property="BorderBrush" Value="#CBCBCB" />
                <Setter Property="BorderThickness" Value="1,1,1,0" />
                <Setter Property="CornerRadius" Value="7,7,0,0" />
                <Setter Property="Template">
                    <Setter.Value>
                        <ControlTemplate TargetType="ListViewItem">
                            <Border x:Name="Root"
                                    Background="{TemplateBinding Background}"
                                    BorderBrush="{TemplateBinding BorderBrush}"
                                    BorderThickness="{TemplateBinding BorderThickness}"
                                    CornerRadius="{TemplateBinding CornerRadius}">
                                <Grid>
                                    <Border x:Name="AccentBar" Height="3" VerticalAlignment="Top"
                                            CornerRadius="7,7,0,0" Background="#0F6FDB" Opacity="0" />
                                    <ContentPresenter Content="{TemplateBinding Content}"
                                                      ContentTemplate="{TemplateBinding ContentTemplate}" />
                                </Grid>
                                <VisualStateManager.VisualStateGroups>
                                    <VisualStateGroup x:Name="CommonStates">
                                        <VisualState x:Name="Normal" />
                                        <VisualState x:Name="PointerOver">
                                            <VisualState.Setters>
                                                <Setter Target="Root.Background" Value="#E8E8E8" />
                                            </VisualState.Setters>
                                        </VisualState>
                                    </VisualStateGroup>
                                    <VisualStateGroup x:Name="SelectionStates">
                                        <VisualState x:Name="Unselected" />
                                        <VisualState x:Name="Selected">
                                            <VisualState.Setters>
                                                <Setter Target="Root.Background" Value="#FFFFFF" />
                                                <Setter Target="AccentBar.Opacity" Value="1" />
                                            </VisualState.Setters>
                                        </VisualState>
                                        <VisualState x:Name="SelectedPointerOver">
                                            <VisualState.Setters>
                                                <Setter Target="Root.Background" Value="#FFFFFF" />
                                                <Setter Target="AccentBar.Opacity" Value="1" />
                                            </VisualState.Setters>
                                        </VisualState>
                                        <VisualState x:Name="SelectedUnfocused">
                                            <VisualState.Setters>
                                                <Setter Target="Root.Background" Value="#FFFFFF" />
                                                <Setter Target="AccentBar.Opacity" Value="1" />
                                            </VisualState.Setters>
                                        </VisualState>
                                    </VisualStateGroup>
                                </VisualStateManager.VisualStateGroups>
                            </Border>
                        </ControlTemplate>
                    </Setter.Value>
                </Setter>
            </Style>
            """));
    }

    /// <summary>
    /// Compact visitor rows: the minimum height is lowered to 32 and the horizontal padding kept
    /// small. Stretching the content lets the row template's star-width columns span the whole row
    /// instead of shrinking to their content.
    /// </summary>
    private Style CompactRowStyle()
    {
        var style = new Style(typeof(ListViewItem));
        style.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 32d));
        style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(2, 0, 2, 0)));
        style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        return style;
    }
}

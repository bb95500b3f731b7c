/*
 * Builds the visitor grid's clickable header and handles most of this window's toolbar, queue,
 * visitor-menu and conversation button events. Header buttons sort visitors through the view
 * model. Their right-click menus move, hide or reset columns. Each such edit produces a
 * pipe-joined key list that PersistVisitorColumnLayout stores in preferences and hands to the view
 * model, then rebuilds the row template and swaps in a fresh header. The live header is kept in
 * _visitorGridHeader so sort-indicator refreshes and rebuilds can find it. The other handlers
 * check for a selected visitor, queue item or conversation, then delegate to the view model,
 * opening links or info dialogs as needed.
 */
using System;
using System.Linq;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using RalmeMex.WinUI3.ViewModels;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;

namespace RalmeMex.WinUI3;

public sealed partial class ClassicMainWindow : Window
{
    /// <summary>
    /// Returns a header grid for the active columns and remembers it in _visitorGridHeader. A
    /// column with an empty Sort key still gets a column definition but no button, so its header
    /// cell stays blank and has no move/hide menu.
    /// </summary>
    private FrameworkElement CreateVisitorGridHeader()
    {
        var cols = ActiveVisitorColumns();
        // The column definitions come from the same cols array the loop walks, so loop index i is
        // also the Grid column the button is placed in. ThemePalette.MapXaml rewrites the markup
        // before XamlReader parses it.
        var header = (Grid)XamlReader.Load(ThemePalette.MapXaml(@$"<Grid xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
      Padding=""8,5"" Background=""#F2F2F2"" ColumnSpacing=""8"" BorderBrush=""#DADADA"" BorderThickness=""0,0,0,1"">
    <Grid.ColumnDefinitions>{BuildVisitorColumnDefsXaml(cols)}</Grid.ColumnDefinitions>
</Grid>"));
        for (int i = 0; i < cols.Length; i++)
        {
            var col = cols[i];
            // Columns without a sort key are skipped entirely, which also means they get no
            // right-click layout menu from the header.
            if (string.IsNullOrEmpty(col.Sort))
                continue;
            var label = UiText.T(col.HeaderKey, col.HeaderFallback);
            var text = new TextBlock
            {
                Text = label + ViewModel.VisitorSortIndicator(col.Sort),
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Foreground = CreateSolidBrush(68, 68, 68),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            // The header doubles as the visitor sort control (click any column to sort) and as the
            // column-layout control (right-click for the move/hide/reset menu).
            var button = new Button
            {
                Content = text,
                Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Left,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Tag = col.Key
            };
            var sortKey = col.Sort;
            // After sorting, only the header texts are rewritten through
            // RefreshVisitorHeaderIndicators; the header itself is not rebuilt.
            button.Click += (_, _) =>
            {
                ViewModel.SortVisitorsBy(sortKey);
                RefreshVisitorHeaderIndicators();
            };
            // Position i and cols.Length decide which move items are enabled; i counts every
            // active column, including the ones skipped above.
            button.ContextFlyout = BuildHeaderContextFlyout(col.Key, i, cols.Length);
            ToolTipService.SetToolTip(button, UiText.T("col.headerhint", "Click to sort · right-click to move or hide this column"));
            AutomationProperties.SetName(button, string.Format(UiText.T("col.sortname", "Sort by {0}"), label));
            Grid.SetColumn(button, i);
            header.Children.Add(button);
        }
        // Keeping this reference lets RefreshVisitorHeaderIndicators and ApplyVisitorColumnLayout
        // find the current header later.
        _visitorGridHeader = header;
        return header;
    }

    /// <summary>
    /// Rewrites each header button's label in place so the sort indicator follows the view model's
    /// current sort. Buttons are matched to VisitorColumnCatalog by the column key stored in Tag;
    /// other children or unknown keys are skipped, and nothing happens before a header exists.
    /// </summary>
    private void RefreshVisitorHeaderIndicators()
    {
        if (_visitorGridHeader == null) return;
        foreach (UIElement child in _visitorGridHeader.Children)
        {
            if (child is not Button button || button.Content is not TextBlock text || button.Tag is not string key) continue;
            var col = Array.Find(VisitorColumnCatalog, c => c.Key == key);
            if (col == null) continue;
            text.Text = UiText.T(col.HeaderKey, col.HeaderFallback) + ViewModel.VisitorSortIndicator(col.Sort);
        }
    }

    /// <summary>
    /// Order matters: the spec is stored and saved in preferences, passed to the view model's
    /// server save, and only then is the UI rebuilt from ActiveVisitorColumns. A spec is the column
    /// keys joined with "|", e.g. "visitor|status|page".
    /// </summary>
    private void PersistVisitorColumnLayout(string spec)
    {
        _preferences.VisitorColumnLayout = spec;
        _preferences.Save();
        ViewModel.SaveVisitorColumnLayoutToServer(spec);
        ApplyVisitorColumnLayout();
    }

    private void MoveVisitorColumn(string key, int delta)
    {
        // Swaps the column with its neighbour. Example: keys visitor, status, page with key "page"
        // and delta -1 give index 2 and target 1, so the saved spec becomes "visitor|page|status".
        // An unknown key (index -1) or a target past either end returns without saving.
        var keys = ActiveVisitorColumns().Select(c => c.Key).ToList();
        int index = keys.FindIndex(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
        int target = index + delta;
        if (index < 0 || target < 0 || target >= keys.Count) return;
        (keys[index], keys[target]) = (keys[target], keys[index]);
        PersistVisitorColumnLayout(string.Join("|", keys));
    }

    private void HideVisitorColumn(string key)
    {
        if (key is "visitor" or "status") return; // the visitor and status columns always stay visible
        // Every key equal to the given one, ignoring case, is dropped. Example: hiding "page" from
        // "visitor|status|page" saves "visitor|status".
        var keys = ActiveVisitorColumns().Select(c => c.Key).Where(k => !string.Equals(k, key, StringComparison.OrdinalIgnoreCase)).ToArray();
        PersistVisitorColumnLayout(string.Join("|", keys));
    }

    /// <summary>
    /// Builds one column's right-click menu. Move left is disabled at position 0 and move right at
    /// count - 1. Hide is offered only for columns other than visitor and status, matching
    /// HideVisitorColumn's early return. Reset persists DefaultVisitorColumnLayoutSpec.
    /// </summary>
    private Microsoft.UI.Xaml.Controls.MenuFlyout BuildHeaderContextFlyout(string key, int position, int count)
    {
        var flyout = new Microsoft.UI.Xaml.Controls.MenuFlyout();
        var moveLeft = new Microsoft.UI.Xaml.Controls.MenuFlyoutItem { Text = UiText.T("col.moveleft", "Move column left"), IsEnabled = position > 0 };
        moveLeft.Click += (_, _) => MoveVisitorColumn(key, -1);
        flyout.Items.Add(moveLeft);
        var moveRight = new Microsoft.UI.Xaml.Controls.MenuFlyoutItem { Text = UiText.T("col.moveright", "Move column right"), IsEnabled = position < count - 1 };
        moveRight.Click += (_, _) => MoveVisitorColumn(key, 1);
        flyout.Items.Add(moveRight);
        if (key is not ("visitor" or "status"))
        {
            var hide = new Microsoft.UI.Xaml.Controls.MenuFlyoutItem { Text = UiText.T("col.hide", "Hide column") };
            hide.Click += (_, _) => HideVisitorColumn(key);
            flyout.Items.Add(hide);
        }
        flyout.Items.Add(new Microsoft.UI.Xaml.Controls.MenuFlyoutSeparator());
        var reset = new Microsoft.UI.Xaml.Controls.MenuFlyoutItem { Text = UiText.T("col.reset", "Reset columns to default") };
        reset.Click += (_, _) => PersistVisitorColumnLayout(DefaultVisitorColumnLayoutSpec);
        flyout.Items.Add(reset);
        return flyout;
    }

    /// <summary>
    /// Applies the current layout. The row template is rebuilt from the active columns. Then the
    /// old header is replaced by a fresh one at the same child index, so its place in the stack is
    /// kept. If the header is not in the stack (index -1), only the template changes.
    /// </summary>
    private void ApplyVisitorColumnLayout()
    {
        _visitorsListView.ItemTemplate = LoadDataTemplate(BuildVisitorRowTemplateXaml(ActiveVisitorColumns()));
        if (_visitorGridStack is not null && _visitorGridHeader is not null)
        {
            int index = _visitorGridStack.Children.IndexOf(_visitorGridHeader);
            if (index >= 0)
            {
                _visitorGridStack.Children.RemoveAt(index);
                // CreateVisitorGridHeader also reassigns _visitorGridHeader, so the next rebuild
                // or indicator refresh targets this new header.
                var fresh = CreateVisitorGridHeader();
                Grid.SetRow(fresh, 0);
                _visitorGridStack.Children.Insert(index, fresh);
            }
        }
    }

    /// <summary>
    /// Lists ViewModel.ReplyPresets by their Name property. Choosing one is handled by
    /// QuickReplyComboBox_SelectionChanged, which clears the selection again afterwards.
    /// </summary>
    private ComboBox CreateQuickReplyComboBox()
    {
        var comboBox = new ComboBox
        {
            PlaceholderText = "Quick reply",
            DisplayMemberPath = "Name",
            ItemsSource = ViewModel.ReplyPresets
        };
        comboBox.SelectionChanged += QuickReplyComboBox_SelectionChanged;
        return comboBox;
    }

    /// <summary>
    /// Both template loaders pass the markup through ThemePalette.MapXaml first. The cast throws if
    /// the parsed root is not the expected template type.
    /// </summary>
    private DataTemplate LoadDataTemplate(string xaml)
    {
        return (DataTemplate)XamlReader.Load(ThemePalette.MapXaml(xaml));
    }

    private ItemsPanelTemplate LoadItemsPanelTemplate(string xaml)
    {
        return (ItemsPanelTemplate)XamlReader.Load(ThemePalette.MapXaml(xaml));
    }

    /// <summary>
    /// Each item's label also picks its icon through CreateFlyoutItem, so renaming a label can
    /// change or drop its icon.
    /// </summary>
    private MenuFlyout CreateVisitorContextFlyout()
    {
        return new MenuFlyout
        {
            Items =
            {
                CreateFlyoutItem("Details", VisitorDetailsMenuItem_Click),
                CreateFlyoutItem("Invite", InviteVisitorMenuItem_Click),
                CreateFlyoutItem("Join", JoinVisitorMenuItem_Click),
                CreateFlyoutItem("Monitor", MonitorVisitorMenuItem_Click),
                CreateFlyoutItem("Follow Up", FollowUpVisitorMenuItem_Click),
                CreateFlyoutItem("History", VisitorHistoryMenuItem_Click),
                CreateFlyoutItem("Open URL", OpenVisitorPageButton_Click),
                CreateFlyoutItem("Show Map", VisitorMapButton_Click),
                CreateFlyoutItem("Ban User", BlockVisitorMenuItem_Click)
            }
        };
    }

    /// <summary>
    /// Needs a selected visitor with a non-empty UserId. Each click opens a new records window for
    /// that id.
    /// </summary>
    private void VisitorHistoryMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var visitor = ViewModel.SelectedVisitor;
        if (visitor is null || string.IsNullOrEmpty(visitor.UserId)) return;
        new LegacyChatRecordsWindow(ViewModel, visitor.UserId).Activate();
    }

    /// <summary>
    /// The icon is looked up from the label text. When UiDecor has no recommended symbol for it,
    /// the item is shown without an icon.
    /// </summary>
    private MenuFlyoutItem CreateFlyoutItem(string text, RoutedEventHandler clickHandler)
    {
        var item = new MenuFlyoutItem { Text = text };
        var iconSymbol = UiDecor.TryGetRecommendedSymbol(text);
        if (iconSymbol.HasValue)
        {
            item.Icon = UiDecor.CreateSymbolIcon(iconSymbol.Value, 14);
        }
        item.Click += clickHandler;
        return item;
    }

    /// <summary>
    /// The text is bound with OneTime mode, so later changes on the bound item do not update it. A
    /// fontSize of zero or below keeps the default size. A non-blank foreground is parsed as a XAML
    /// color value, such as "#444444".
    /// </summary>
    private TextBlock CreateBoundDetail(string path, double fontSize = 0, bool bold = false, string? foreground = null)
    {
        var textBlock = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            LineHeight = 18
        };

        if (fontSize > 0)
        {
            textBlock.FontSize = fontSize;
        }

        if (bold)
        {
            textBlock.FontWeight = Microsoft.UI.Text.FontWeights.SemiBold;
        }

        if (!string.IsNullOrWhiteSpace(foreground))
        {
            textBlock.Foreground = (Brush)XamlReader.Load($"<SolidColorBrush xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" Color=\"{foreground}\" />");
        }

        Bind(textBlock, TextBlock.TextProperty, path, Microsoft.UI.Xaml.Data.BindingMode.OneTime);
        return textBlock;
    }

    /// <summary>
    /// Content passes through CreateButtonContent, and UiDecor.ApplyAccentButton receives the same
    /// string to style the button. rightMargin spaces it from the next control.
    /// </summary>
    private Button CreateActionButton(string content, RoutedEventHandler clickHandler, double rightMargin = 0)
    {
        var button = new Button();
        button.Content = CreateButtonContent(content);
        button.Padding = new Thickness(8, 2, 8, 2);
        button.Margin = new Thickness(0, 0, rightMargin, 0);
        UiDecor.ApplyAccentButton(button, content);
        button.Click += clickHandler;
        return button;
    }

    private Button CreateGridButton(string content, int column, RoutedEventHandler clickHandler, double rightMargin = 0)
    {
        var button = CreateActionButton(content, clickHandler, rightMargin);
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(button, column);
        return button;
    }

    private void ConnectButton_Click(object sender, RoutedEventArgs e)
    {
        // Guarded so this handler only connects; a click while already connected does not toggle
        // the connection off.
        if (!ViewModel.IsConnected)
            ViewModel.ToggleConnection();
    }

    private void DisconnectButton_Click(object sender, RoutedEventArgs e)
    {
        // Guarded so this handler only disconnects and never reconnects.
        if (ViewModel.IsConnected)
            ViewModel.ToggleConnection();
    }

    // Single connect / disconnect button.
    private void TopConnectButton_Click(object sender, RoutedEventArgs e)
    {
        // Routes by the current state, so the one button connects when offline and disconnects
        // when online.
        if (ViewModel.IsConnected) DisconnectButton_Click(sender, e);
        else ConnectButton_Click(sender, e);
    }

    private void HomeButton_Click(object sender, RoutedEventArgs e)
    {
        OpenLink("https://ralmemex.com/");
    }

    private void PresenceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selections that are not strings, including a cleared selection, are ignored. Otherwise
        // the presence is set and then PersistLoginContext is called.
        if (_presenceComboBox.SelectedItem is not string presence)
        {
            return;
        }

        ViewModel.SetPresence(presence);
        PersistLoginContext();
    }

    private void QueueInspectButton_Click(object sender, RoutedEventArgs e)
    {
        if (_queueListView.SelectedItem is QueueRequest request)
        {
            ViewModel.InspectQueueRequest(request);
        }
    }

    private void QueueAcceptButton_Click(object sender, RoutedEventArgs e)
    {
        // Falls back to the first queue entry when nothing is selected; with an empty queue
        // nothing happens.
        var request = _queueListView.SelectedItem as QueueRequest ?? ViewModel.Queue.FirstOrDefault();
        if (request is not null)
        {
            ViewModel.AcceptQueueRequest(request);
        }
    }

    private void QueueSweepButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.StartQueueSweep();
    }

    private void ToggleAutoAcceptButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ToggleAutoAccept();
    }

    private async void VisitorDetailsMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedVisitor is not VisitorSummary visitor)
        {
            return;
        }

        await ShowVisitorCardDialogAsync(visitor);
    }

    private async void AcceptVisitorMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedVisitor is not VisitorSummary visitor)
        {
            return;
        }

        // The queue is matched by visitor name, ignoring case, and the first match wins when names
        // repeat. If nothing matches, an info dialog is shown instead of accepting.
        var queueItem = ViewModel.Queue.FirstOrDefault(item => string.Equals(item.VisitorName, visitor.Name, StringComparison.OrdinalIgnoreCase));
        if (queueItem is null)
        {
            await ShowInfoDialogAsync("Accept Visitor", $"{visitor.Name} is not currently waiting in the queue.");
            return;
        }

        ViewModel.AcceptQueueRequest(queueItem);
    }

    private async void JoinVisitorMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedVisitor is not VisitorSummary visitor)
        {
            return;
        }

        // Only FilteredConversations is searched, so a conversation hidden by the current filters
        // is reported as missing. The first case-insensitive name match is selected.
        var conversation = ViewModel.FilteredConversations.FirstOrDefault(item => string.Equals(item.CustomerName, visitor.Name, StringComparison.OrdinalIgnoreCase));
        if (conversation is null)
        {
            await ShowInfoDialogAsync("Join Conversation", $"{visitor.Name} does not have an active conversation yet.");
            return;
        }

        ViewModel.SelectedConversation = conversation;
    }

    private async void MonitorVisitorMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedVisitor is not VisitorSummary visitor)
        {
            return;
        }

        var conversation = ViewModel.FilteredConversations.FirstOrDefault(item => string.Equals(item.CustomerName, visitor.Name, StringComparison.OrdinalIgnoreCase));
        if (conversation is null)
        {
            await ShowInfoDialogAsync("Monitor Conversation", $"{visitor.Name} does not have an active conversation to monitor.");
            return;
        }

        // The selection is set before the monitor call, which takes no argument.
        ViewModel.SelectedConversation = conversation;
        ViewModel.MonitorSelectedConversation();
    }

    private void FollowUpVisitorMenuItem_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.FlagSelectedVisitor();
    }

    private void BlockVisitorMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // The block-list window is shown first so _blockListWindow is available for the ban. The
        // server ban page is then opened only when the view model returns a non-empty URL for the
        // selected visitor.
        ShowBlockListWindow();
        _blockListWindow?.BanCurrentVisitor();
        var server = ViewModel.GetServerBanPageUrl(ViewModel.SelectedVisitor);
        if (!string.IsNullOrEmpty(server)) OpenLink(server);
    }

    private void VisitorMapButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ShowVisitorMap();
        // This window has no web view for the preview: the map opens in the browser.
        if (ViewModel.ActiveWebUri is { } map) OpenLink(map.ToString());
    }

    private void CoBrowsePreviewButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ShowCoBrowsePreview();
    }

    private void OpenVisitorPageButton_Click(object sender, RoutedEventArgs e)
    {
        // A missing or whitespace page link means there is nothing to open, so the click does
        // nothing.
        var pageUrl = ViewModel.GetSelectedVisitorPageLink();
        if (string.IsNullOrWhiteSpace(pageUrl))
        {
            return;
        }

        OpenLink(pageUrl);
    }

    private void EmailVisitorButton_Click(object sender, RoutedEventArgs e)
    {
        // Blank email links are ignored in the same way as page links.
        var emailLink = ViewModel.GetSelectedVisitorEmailLink();
        if (string.IsNullOrWhiteSpace(emailLink))
        {
            return;
        }

        OpenLink(emailLink);
    }

    private void QuickReplyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_quickReplyComboBox.SelectedItem is not SavedReply reply)
        {
            return;
        }

        // The preset is applied first. The selection is then cleared so the same preset can be
        // picked again; the SelectionChanged that clearing raises is ignored by the type check
        // above.
        ViewModel.UseReplyPreset(reply);
        _quickReplyComboBox.SelectedItem = null;
    }

    private void ResetFiltersButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ResetWorkspaceFilters();
    }

    private void HybridDeskButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.PrepareHybridDesk();
    }

    private void FollowUpReviewButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ReviewFollowUps();
    }

    private void SendReplyButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.SendReply();
    }

    private void MonitorConversationButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.MonitorSelectedConversation();
    }

    private void InsertPushUrlButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.InsertPushUrlIntoReply();
    }

    private void AttachDraftButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.AttachDraftFile();
    }

    private void EmailTranscriptButton_Click(object sender, RoutedEventArgs e)
    {
        // The view model returns a link to open; a blank result means nothing is opened.
        var emailLink = ViewModel.ShareTranscriptByEmail();
        if (!string.IsNullOrWhiteSpace(emailLink))
        {
            OpenLink(emailLink);
        }
    }

    private void SaveSessionMetadataButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.SaveSessionMetadata();
    }

    private void TransferConversationButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.TransferSelectedConversation();
    }

    private void CloseConversationButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.CloseSelectedConversation();
    }

    private void SaveTranscriptButton_Click(object sender, RoutedEventArgs e)
    {
        // The returned path is passed to OpenLink so the saved transcript opens. A blank path
        // skips this.
        var filePath = ViewModel.SaveTranscript();
        if (!string.IsNullOrWhiteSpace(filePath))
        {
            OpenLink(filePath);
        }
    }

    private void CopyTranscriptButton_Click(object sender, RoutedEventArgs e)
    {
        var text = ViewModel.BuildTranscriptClipboardText();
        // Empty transcript text leaves the clipboard unchanged.
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        // Any exception while setting clipboard content is swallowed, so a failed copy leaves no
        // message and the clipboard unchanged.
        try
        {
            var dataPackage = new Windows.ApplicationModel.DataTransfer.DataPackage();
            dataPackage.SetText(text);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dataPackage);
        }
        catch
        {
            // ignore clipboard errors
        }
    }
}

/*
 * Shows a window that lists the workspace view model's offline messages, with a searchable list on
 * the left and the selected message's details on the right. The layout is parsed from an inline
 * XAML string in the constructor, and the named controls are then looked up and wired to handlers.
 * Messages flow from the view model's OfflineMessages into a private snapshot list, then through
 * the search filter into an observable collection bound to the list view. RebuildMessages takes a
 * new snapshot and RefreshList reapplies the filter, while the current selection drives the
 * details pane through RefreshDetails.
 */
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using RalmeMex.WinUI3.ViewModels;
using Windows.System;
using Button = Microsoft.UI.Xaml.Controls.Button;
using Grid = Microsoft.UI.Xaml.Controls.Grid;
using ListView = Microsoft.UI.Xaml.Controls.ListView;
using TextBox = Microsoft.UI.Xaml.Controls.TextBox;
using TextBlock = Microsoft.UI.Xaml.Controls.TextBlock;
using TextWrapping = Microsoft.UI.Xaml.TextWrapping;
using TextChangedEventArgs = Microsoft.UI.Xaml.Controls.TextChangedEventArgs;

namespace RalmeMex.WinUI3;

/// <summary>
/// Window that builds its own control tree and listens to the view model's collection while open;
/// that subscription is removed when the window closes.
/// </summary>
public sealed class LegacyOfflineMessagesWindow : Window
{
    /// <summary>
    /// The x:Name values here must match the strings passed to FindName, or the lookups yield null.
    /// The item template binds by property name to VisitorName, Subject, Email and ReceivedAt on
    /// each item.
    /// </summary>
    private const string LayoutXaml =
        """
        <Grid
            xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
            xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"
            Background="#F3F3F3">
            <Grid.RowDefinitions>
                <RowDefinition Height="Auto" />
                <RowDefinition Height="*" />
            </Grid.RowDefinitions>

            <Border Padding="8,6" Background="#EFEFEF" BorderBrush="#C9C9C9" BorderThickness="0,0,0,1">
                <Grid ColumnSpacing="8">
                    <Grid.ColumnDefinitions>
                        <ColumnDefinition Width="Auto" />
                        <ColumnDefinition Width="Auto" />
                        <ColumnDefinition Width="Auto" />
                        <ColumnDefinition Width="*" />
                        <ColumnDefinition Width="Auto" />
                        <ColumnDefinition Width="Auto" />
                        <ColumnDefinition Width="Auto" />
                    </Grid.ColumnDefinitions>
                    <Button x:Name="HistoryButton" Content="History" Padding="10,3" />
                    <Button x:Name="MarkAllReadButton" Grid.Column="1" Content="Mark all as read" Padding="10,3" />
                    <Button x:Name="DeleteAllButton" Grid.Column="2" Content="Delete" Padding="10,3" />
                    <TextBox x:Name="SearchTextBox" Grid.Column="3" PlaceholderText="Search visitor, subject, or email" />
                    <Button x:Name="ReplyButton" Grid.Column="4" Content="Reply by Email" Padding="10,3" />
                    <Button x:Name="CommentButton" Grid.Column="5" Content="Comment" Padding="10,3" />
                    <Button x:Name="CloseButton" Grid.Column="6" Content="Close" Padding="10,3" />
                </Grid>
            </Border>

            <Grid Grid.Row="1" Margin="8">
                <Grid.ColumnDefinitions>
                    <ColumnDefinition Width="360" />
                    <ColumnDefinition Width="8" />
                    <ColumnDefinition Width="*" />
                </Grid.ColumnDefinitions>

                <Border Grid.Column="0" Background="White" BorderBrush="#C9C9C9" BorderThickness="1">
                    <ListView x:Name="MessagesListView">
                        <ListView.ItemTemplate>
                            <DataTemplate>
                                <StackPanel Margin="8,6" Spacing="2">
                                    <TextBlock FontWeight="SemiBold" Text="{Binding VisitorName}" />
                                    <TextBlock Foreground="#666666" Text="{Binding Subject}" TextWrapping="WrapWholeWords" />
                                    <TextBlock Foreground="#666666" Text="{Binding Email}" />
                                    <TextBlock Text="{Binding ReceivedAt}" />
                                </StackPanel>
                            </DataTemplate>
                        </ListView.ItemTemplate>
                    </ListView>
                </Border>

                <Border Grid.Column="2" Background="White" BorderBrush="#C9C9C9" BorderThickness="1">
                    <StackPanel Margin="12,10,12,12" Spacing="6">
                        <TextBlock x:Name="SenderTextBlock" FontSize="16" FontWeight="SemiBold" Text="No message selected" />
                        <TextBlock x:Name="MetaTextBlock" Foreground="#666666" TextWrapping="WrapWholeWords" />
                        <TextBlock x:Name="SubjectTextBlock" FontWeight="SemiBold" TextWrapping="WrapWholeWords" />
                        <TextBox
                            x:Name="BodyTextBox"
                            AcceptsReturn="True"
                            IsReadOnly="True"
                            MinHeight="320"
                            TextWrapping="Wrap" />
                    </StackPanel>
                </Border>
            </Grid>
        </Grid>
        """;

    private readonly AgentWorkspaceViewModel _viewModel;
    private readonly Grid _rootGrid;
    private readonly TextBox _searchTextBox;
    private readonly ListView _messagesListView;
    private readonly TextBlock _senderTextBlock;
    private readonly TextBlock _metaTextBlock;
    private readonly TextBlock _subjectTextBlock;
    private readonly TextBox _bodyTextBox;
    private readonly Microsoft.UI.Windowing.AppWindow _appWindow;
    /// <summary>
    /// Snapshot of the view model's offline messages, refilled by RebuildMessages; search filtering
    /// reads from this list rather than from the view model.
    /// </summary>
    private readonly List<OfflineMessageItem> _allMessages = [];
    /// <summary>
    /// Filtered subset bound to the list view; it is cleared and refilled on each RefreshList, so
    /// its order follows _allMessages.
    /// </summary>
    private readonly ObservableCollection<OfflineMessageItem> _visibleMessages = [];

    public LegacyOfflineMessagesWindow(AgentWorkspaceViewModel viewModel)
    {
        _viewModel = viewModel;
        // The XAML is mapped by ThemePalette before parsing, and the parsed root becomes the
        // window content before any control is looked up through it.
        _rootGrid = (Grid)XamlReader.Load(ThemePalette.MapXaml(LayoutXaml));
        Content = _rootGrid;
        ThemeHelper.ApplyToWindowRoot(_rootGrid);

        _searchTextBox = FindName<TextBox>("SearchTextBox");
        _messagesListView = FindName<ListView>("MessagesListView");
        _senderTextBlock = FindName<TextBlock>("SenderTextBlock");
        _metaTextBlock = FindName<TextBlock>("MetaTextBlock");
        _subjectTextBlock = FindName<TextBlock>("SubjectTextBlock");
        _bodyTextBox = FindName<TextBox>("BodyTextBox");

        // The plain text content declared in the XAML is replaced with icon-and-label content
        // built by UiDecor.
        FindName<Button>("HistoryButton").Content = UiDecor.CreateButtonContent(Symbol.Clock, "History", 8);
        FindName<Button>("MarkAllReadButton").Content = UiDecor.CreateButtonContent(Symbol.Accept, "Mark all as read", 8);
        FindName<Button>("DeleteAllButton").Content = UiDecor.CreateButtonContent(Symbol.Delete, "Delete", 8);
        FindName<Button>("ReplyButton").Content = UiDecor.CreateButtonContent(Symbol.MailReply, "Reply by Email", 8);
        FindName<Button>("ReplyButton").Click += ReplyButton_Click;
        FindName<Button>("CommentButton").Content = UiDecor.CreateButtonContent(Symbol.Comment, "Comment", 8);
        FindName<Button>("CommentButton").Click += CommentButton_Click;
        FindName<Button>("CloseButton").Content = UiDecor.CreateButtonContent(Symbol.Cancel, "Close", 8);

        // Binding to the observable collection lets the Clear and Add calls in RefreshList update
        // the list without reassigning ItemsSource.
        _messagesListView.ItemsSource = _visibleMessages;
        _messagesListView.SelectionChanged += MessagesListView_SelectionChanged;
        _searchTextBox.TextChanged += SearchTextBox_TextChanged;
        FindName<Button>("HistoryButton").Click += HistoryButton_Click;
        FindName<Button>("MarkAllReadButton").Click += MarkAllReadButton_Click;
        FindName<Button>("DeleteAllButton").Click += DeleteAllButton_Click;
        FindName<Button>("CloseButton").Click += CloseButton_Click;

        // Sizes the window to 980 by 620, resizable and kept out of the taskbar; the returned
        // AppWindow is stored.
        _appWindow = WindowHelpers.ConfigureWindow(this, "Offline Message List", 980, 620, isResizable: true, enableBackdrop: true, showInTaskbar: false);
        // Any change to the view model's collection rebuilds the snapshot; detaching on Closed
        // stops the view model's event from keeping the closed window referenced and calling into
        // it.
        _viewModel.OfflineMessages.CollectionChanged += OfflineMessages_CollectionChanged;
        Closed += (_, _) => _viewModel.OfflineMessages.CollectionChanged -= OfflineMessages_CollectionChanged;
        // The first rebuild runs after the history load, so the initial list reflects whatever
        // OfflineMessages holds by then.
        _viewModel.LoadOfflineMessageHistory();

        RebuildMessages();
    }

    private void OfflineMessages_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Every change kind, whether add, remove or reset, triggers a full rebuild, which keeps
        // the snapshot equal to the view model's collection at the cost of refiltering all items.
        RebuildMessages();
    }

    private void HistoryButton_Click(object sender, RoutedEventArgs e)
    {
        // The explicit rebuild also covers a load that leaves the collection unchanged and so
        // raises no change event.
        _viewModel.LoadOfflineMessageHistory();
        RebuildMessages();
    }

    private void MarkAllReadButton_Click(object sender, RoutedEventArgs e)
    {
        // Marks every snapshot item, including items hidden by the current search, not only the
        // visible ones.
        foreach (var message in _allMessages)
        {
            message.IsRead = true;
        }

        RefreshList();
        RefreshDetails();
    }

    private async void DeleteAllButton_Click(object sender, RoutedEventArgs e)
    {
        // Acts on the selected message only; with nothing selected the click does nothing.
        if (_messagesListView.SelectedItem is not OfflineMessageItem item)
        {
            return;
        }

        // Close is the default button, so the dialog's default action cancels rather than deletes.
        var dialog = new ContentDialog
        {
            XamlRoot = _rootGrid.XamlRoot,
            Title = "Delete offline message",
            Content = new TextBlock
            {
                Text = $"Delete the message from {item.VisitorName} on the server?",
                TextWrapping = TextWrapping.WrapWholeWords
            },
            PrimaryButtonText = "Delete",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };

        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        // The item is dropped from the local snapshot only when the view model call returns false;
        // RebuildMessages then copies OfflineMessages afresh either way.
        if (!_viewModel.DeleteOfflineMessage(item))
        {
            _allMessages.Remove(item);
        }

        RebuildMessages();
        // Details are refreshed because the rebuild may have moved the selection to another item
        // or cleared it.
        RefreshDetails();
    }

    private async void ReplyButton_Click(object sender, RoutedEventArgs e)
    {
        // A reply needs a selected item whose Email is nonblank and contains '@'; otherwise the
        // sender heading shows the prompt until the next RefreshDetails overwrites it.
        if (_messagesListView.SelectedItem is not OfflineMessageItem item || string.IsNullOrWhiteSpace(item.Email) || !item.Email.Contains('@'))
        {
            _senderTextBlock.Text = "Select a message that has a reply address first.";
            return;
        }

        item.IsRead = true;
        // OfflineReply builds a mailto URI from the item, and the launcher hands it to the
        // system's default handler.
        await Launcher.LaunchUriAsync(OfflineReply.BuildReplyMailto(item));
    }

    private async void CommentButton_Click(object sender, RoutedEventArgs e)
    {
        if (_messagesListView.SelectedItem is not OfflineMessageItem item)
        {
            return;
        }

        // Multi-line input box that becomes the dialog's content; its Text is read after the
        // dialog closes.
        var commentBox = new TextBox
        {
            PlaceholderText = "Comment for teammates",
            MinWidth = 320,
            AcceptsReturn = true,
            Height = 90,
            TextWrapping = TextWrapping.Wrap
        };

        // Unlike the delete dialog, Primary is the default button here.
        var dialog = new ContentDialog
        {
            XamlRoot = _rootGrid.XamlRoot,
            Title = $"Comment on the message from {item.VisitorName}",
            Content = commentBox,
            PrimaryButtonText = "Save comment",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary
        };

        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        // Details are refreshed only when CommentOfflineMessage returns false.
        if (!_viewModel.CommentOfflineMessage(item, commentBox.Text))
        {
            RefreshDetails();
        }
    }

    private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // The filter is reapplied on every text change, against the current snapshot.
        RefreshList();
    }

    private void MessagesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selecting an item marks it read; when the selection is cleared, RefreshDetails falls
        // back to the placeholder text.
        if (_messagesListView.SelectedItem is OfflineMessageItem item)
        {
            item.IsRead = true;
        }

        RefreshDetails();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void RebuildMessages()
    {
        // Clearing before copying makes items removed from the view model disappear here too;
        // RefreshList then reapplies the current search.
        _allMessages.Clear();
        _allMessages.AddRange(_viewModel.OfflineMessages);
        RefreshList();
    }

    private void RefreshList()
    {
        // The query is trimmed before matching, so "  ann " searches for "ann"; a null or blank
        // query shows every message.
        var query = _searchTextBox.Text?.Trim() ?? string.Empty;
        IEnumerable<OfflineMessageItem> filtered = _allMessages;

        if (!string.IsNullOrWhiteSpace(query))
        {
            // An item matches if any of the four fields contains the query, ignoring case; for
            // example, the query "SALES" matches Department "Sales", even though Department is not
            // shown in the list template.
            filtered = filtered.Where(item =>
                Contains(item.VisitorName, query) ||
                Contains(item.Subject, query) ||
                Contains(item.Email, query) ||
                Contains(item.Department, query));
        }

        // Clearing the bound collection can clear the ListView selection, so the selection is read
        // before the clear and restored below, after the refill.
        var currentSelection = _messagesListView.SelectedItem as OfflineMessageItem;
        _visibleMessages.Clear();
        foreach (var item in filtered)
        {
            _visibleMessages.Add(item);
        }

        // When items are visible, the previous selection is kept if it survived the filter,
        // otherwise the first item is selected, which raises SelectionChanged whenever the
        // selection changes; with nothing visible, no selection is set.
        if (_visibleMessages.Count > 0)
        {
            if (currentSelection == null || !_visibleMessages.Contains(currentSelection))
            {
                _messagesListView.SelectedIndex = 0;
            }
            else
            {
                _messagesListView.SelectedItem = currentSelection;
            }
        }
    }

    private void RefreshDetails()
    {
        // A missing or cleared selection resets the details pane to its placeholder state.
        var item = _messagesListView.SelectedItem as OfflineMessageItem;
        if (item == null)
        {
            _senderTextBlock.Text = "No message selected";
            _metaTextBlock.Text = string.Empty;
            _subjectTextBlock.Text = string.Empty;
            _bodyTextBox.Text = string.Empty;
            return;
        }

        _senderTextBlock.Text = item.VisitorName;
        _metaTextBlock.Text = $"{item.Email} | {item.Department} | {item.StatusLabel} | {item.ReceivedAt}";
        _subjectTextBlock.Text = item.Subject;
        // The body shows Preview, then a blank line, then a fixed hint; the text box is read-only.
        _bodyTextBox.Text = item.Preview + Environment.NewLine + Environment.NewLine + "Reply from the main console after reconnecting with the visitor or emailing them back.";
    }

    private static bool Contains(string value, string query)
    {
        // Null or blank fields never match, and the blank check runs first, so Contains is never
        // called on a null field.
        return !string.IsNullOrWhiteSpace(value) && value.Contains(query, StringComparison.OrdinalIgnoreCase);
    }

    private T FindName<T>(string name) where T : class
    {
        // Looks up a control by its x:Name in the parsed root and casts it to T; a name that is
        // absent from LayoutXaml yields null.
        return (T)_rootGrid.FindName(name);
    }
}

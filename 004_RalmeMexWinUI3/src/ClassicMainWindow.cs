/*
 * Builds the classic window's chrome in code: a toolbar of navigation buttons around a bound
 * workspace banner, a resizable four-pane workspace and a bottom status strip whose buttons take
 * their text from view-model properties by binding path. The splitter helpers attach pointer
 * handlers that capture the pointer on press, resize one column or row while it moves and clamp
 * the size to a range. The first workspace column and row are the same objects kept in
 * _departmentsColumn and _workspaceTopRow. Composer helpers edit _composerBox directly: they wrap
 * the selection in a marker, insert an emoji at the caret and push color and size into
 * ViewModel.ComposerFontStyle. StartCall asks the view model for a call link and opens it.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage.Pickers;
using Windows.UI;
using Windows.UI.Popups;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using RalmeMex.WinUI3.ViewModels;

namespace RalmeMex.WinUI3;

public sealed partial class ClassicMainWindow : Window
{
    /// <summary>
    /// Lays out nine columns: six auto-sized button columns, a star column at index 6 that takes
    /// the leftover width for the banner, then two auto columns that keep Home and Log Off at the
    /// right edge. The column index passed to each child must match these definitions.
    /// </summary>
    private FrameworkElement BuildToolbar()
    {
        var toolbar = new Grid
        {
            ColumnSpacing = 6,
            Padding = new Thickness(6, 4, 6, 4),
        };
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // Only this column stretches, so a long banner is trimmed instead of pushing the last two
        // buttons out of view.
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        toolbar.Children.Add(CreateToolbarButton(UiText.T("tab.visitors", "Visitors"), 0, ViewVisitorsMenuItem_Click));
        toolbar.Children.Add(CreateToolbarButton(UiText.T("tab.chatrecords", "Chat Records"), 1, ViewChatRecordsMenuItem_Click));
        toolbar.Children.Add(CreateToolbarButton(UiText.T("tab.offline", "Offline Messages"), 2, ViewOfflineMessagesMenuItem_Click));
        toolbar.Children.Add(CreateToolbarButton(UiText.T("tab.blocklist", "Block List"), 3, BlockListMenuItem_Click));
        toolbar.Children.Add(CreateToolbarButton(UiText.T("tab.canned", "Canned Responses"), 4, CannedResponsesMenuItem_Click));
        toolbar.Children.Add(CreateToolbarButton(UiText.T("btn.options", "Options"), 5, OnConnectionOptionsClick));
        // One line with character ellipsis keeps the banner from growing the toolbar's height.
        toolbar.Children.Add(CreateBoundTextBlock("WorkspaceBanner", 6, 1, TextTrimming.CharacterEllipsis, HorizontalAlignment.Left));
        toolbar.Children.Add(CreateToolbarButton(UiText.T("btn.home", "Home"), 7, HomeButton_Click));
        toolbar.Children.Add(CreateToolbarButton(UiText.T("btn.logoff", "Log Off"), 8, LogOffButton_Click));

        return toolbar;
    }

    /// <summary>
    /// Builds a 3x3 grid with departments top-left, queue bottom-left, visitors top-right and
    /// conversations bottom-right; column 1 and row 1 are 4-pixel tracks for the splitters.
    /// </summary>
    private FrameworkElement BuildWorkspace()
    {
        var grid = new Grid
        {
            Margin = new Thickness(4),
        };

        // A saved width is used only inside 140–560, the same range the splitter enforces, so 100
        // or 600 falls back to 266. A saved row height only needs to be at least 120; anything
        // lower falls back to 300.
        double departmentsColWidth = _preferences.DepartmentsColumnWidth is >= 140 and <= 560
            ? _preferences.DepartmentsColumnWidth : 266;
        double workArea = _preferences.WorkspaceTopRowHeight >= 120 ? _preferences.WorkspaceTopRowHeight : 300;

        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(departmentsColWidth) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(workArea) });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4) });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        // These are the same definitions the splitters below resize, so the fields always see the
        // dragged sizes.
        _departmentsColumn = grid.ColumnDefinitions[0];
        _workspaceTopRow = grid.RowDefinitions[0];

        var departmentsBorder = BuildDepartmentsPane();
        Grid.SetRow(departmentsBorder, 0);
        Grid.SetColumn(departmentsBorder, 0);
        grid.Children.Add(departmentsBorder);

        var colSplitterLeft = new SplitterBar(vertical: true) { Background = CreateSolidBrush(213, 213, 213) };
        Grid.SetRow(colSplitterLeft, 0);
        Grid.SetColumn(colSplitterLeft, 1);
        // Spanning all three rows runs the vertical bar the full height. The horizontal bar also
        // covers cell (1,1) and is added later, so it lies on top where they cross.
        Grid.SetRowSpan(colSplitterLeft, 3);
        grid.Children.Add(colSplitterLeft);
        MakeColumnSplitter(colSplitterLeft, grid.ColumnDefinitions[0], 140, 560);

        var rowSplitter = new SplitterBar(vertical: false) { Background = CreateSolidBrush(213, 213, 213) };
        Grid.SetRow(rowSplitter, 1);
        Grid.SetColumn(rowSplitter, 0);
        Grid.SetColumnSpan(rowSplitter, 3);
        grid.Children.Add(rowSplitter);
        // The top row cannot go below 120 or leave less than 150 pixels of container height for
        // the splitter track and bottom panes.
        MakeRowSplitter(rowSplitter, grid, grid.RowDefinitions[0], 120, 150);

        var queueBorder = BuildQueuePane();
        Grid.SetRow(queueBorder, 2);
        Grid.SetColumn(queueBorder, 0);
        grid.Children.Add(queueBorder);

        var visitorsBorder = BuildVisitorsPane();
        Grid.SetRow(visitorsBorder, 0);
        Grid.SetColumn(visitorsBorder, 2);
        grid.Children.Add(visitorsBorder);

        var conversationsBorder = BuildConversationsPane();
        Grid.SetRow(conversationsBorder, 2);
        Grid.SetColumn(conversationsBorder, 2);
        grid.Children.Add(conversationsBorder);

        return grid;
    }

    /// <summary>
    /// Each call keeps its own drag state in captured locals. The new width is the width at press
    /// time plus the pointer's total horizontal travel in window coordinates, not a sum of per-move
    /// deltas. For example, start 266 and move +50 gives 316, while +400 gives 666, which is
    /// clamped to 560. With invert set, the travel is negated so a drag to the left widens the
    /// target.
    /// </summary>
    private static void MakeColumnSplitter(SplitterBar splitter, ColumnDefinition target, double minWidth, double maxWidth, bool invert = false)
    {
        double dragStartX = 0;
        double startWidth = 0;
        bool dragging = false;

        splitter.PointerPressed += (s, e) =>
        {
            // Dragging starts only if capture succeeds; otherwise every later move is ignored.
            dragging = splitter.CapturePointer(e.Pointer);
            dragStartX = e.GetCurrentPoint(null).Position.X;
            // ActualWidth is the rendered size, so this also works for a column whose Width is not
            // a fixed pixel value.
            startWidth = target.ActualWidth;
        };

        splitter.PointerMoved += (s, e) =>
        {
            if (!dragging)
            {
                return;
            }

            double deltaX = e.GetCurrentPoint(null).Position.X - dragStartX;
            if (invert)
            {
                deltaX = -deltaX;
            }

            // The result replaces any star or auto sizing with a fixed pixel width.
            target.Width = new GridLength(Math.Clamp(startWidth + deltaX, minWidth, maxWidth));
        };

        splitter.PointerReleased += (s, e) =>
        {
            dragging = false;
            // Releasing capture lets other elements receive pointer input again after the drag.
            splitter.ReleasePointerCapture(e.Pointer);
        };

        // If capture is taken away without a release, this still ends the drag so stray moves do
        // not resize.
        splitter.PointerCaptureLost += (s, e) => dragging = false;
    }

    /// <summary>
    /// Works like MakeColumnSplitter, but the upper bound is recomputed on every move from the
    /// container's current height minus bottomReserve.
    /// </summary>
    private static void MakeRowSplitter(SplitterBar splitter, Grid container, RowDefinition target, double minHeight, double bottomReserve)
    {
        double dragStartY = 0;
        double startHeight = 0;
        bool dragging = false;

        splitter.PointerPressed += (s, e) =>
        {
            dragging = splitter.CapturePointer(e.Pointer);
            dragStartY = e.GetCurrentPoint(null).Position.Y;
            startHeight = target.ActualHeight;
        };

        splitter.PointerMoved += (s, e) =>
        {
            if (!dragging)
            {
                return;
            }

            var delta = e.GetCurrentPoint(null).Position.Y - dragStartY;
            // Math.Max keeps the maximum at least minHeight, because Math.Clamp throws when min
            // exceeds max. Container 700 with reserve 150 gives a maximum of 550; container 200
            // gives max(120, 50) = 120, which pins the row at 120.
            var maxHeight = Math.Max(minHeight, container.ActualHeight - bottomReserve);
            target.Height = new GridLength(Math.Clamp(startHeight + delta, minHeight, maxHeight));
        };

        splitter.PointerReleased += (s, e) =>
        {
            dragging = false;
            splitter.ReleasePointerCapture(e.Pointer);
        };

        splitter.PointerCaptureLost += (s, e) => dragging = false;
    }

    /// <summary>
    /// Builds a semicolon-joined style string from the chosen color and size, or null when neither
    /// differs from the default. A size within 0.1 of 14 adds nothing. A color value of "#c00000"
    /// and size 16.4 give "color:#c00000;font-size:16px".
    /// </summary>
    private void UpdateComposerFontStyle()
    {
        var parts = new List<string>();
        if (!string.IsNullOrEmpty(_composerColorHex))
        {
            parts.Add("color:" + _composerColorHex);
        }
        if (Math.Abs(_composerFontSize - 14d) > 0.1)
        {
            parts.Add($"font-size:{(int)Math.Round(_composerFontSize)}px");
        }
        ViewModel.ComposerFontStyle = parts.Count == 0 ? null : string.Join(";", parts);
    }

    /// <summary>
    /// The label previews its own effect through weight, italics or decoration. If both underline
    /// and strikethrough are set, only underline is applied.
    /// </summary>
    private Button CreateFormatButton(string label, Windows.UI.Text.FontWeight? weight, string marker, bool italic = false, bool underline = false, bool strikethrough = false)
    {
        var text = new TextBlock
        {
            Text = label,
            FontWeight = weight ?? FontWeights.Normal,
            FontStyle = italic ? Windows.UI.Text.FontStyle.Italic : Windows.UI.Text.FontStyle.Normal,
        };
        if (underline)
        {
            text.TextDecorations = Windows.UI.Text.TextDecorations.Underline;
        }
        else if (strikethrough)
        {
            text.TextDecorations = Windows.UI.Text.TextDecorations.Strikethrough;
        }

        var button = new Button
        {
            Content = text,
            Padding = new Thickness(9, 1, 9, 1),
            MinWidth = 30,
        };
        // The tooltip and the click handler use the same marker, so the hint matches what
        // WrapComposerSelection inserts.
        ToolTipService.SetToolTip(button, $"Wrap the selection in {marker}…{marker}");
        button.Click += (s, e) => WrapComposerSelection(marker);
        return button;
    }

    private Button CreateEmojiPickerButton()
    {
        var button = new Button
        {
            Content = new TextBlock { Text = "😊" },
            Padding = new Thickness(6, 1, 6, 1),
            MinWidth = 30,
        };
        ToolTipService.SetToolTip(button, "Insert emoji");

        // With selection off and item click on, each tap raises ItemClick and no item stays
        // highlighted.
        var grid = new GridView
        {
            ItemsSource = ComposerEmojis,
            SelectionMode = ListViewSelectionMode.None,
            IsItemClickEnabled = true,
            Width = 260,
            ItemTemplate = LoadDataTemplate("""
            <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
                <TextBlock Text="{Binding}" FontSize="20" Width="30" Height="30"
                           HorizontalTextAlignment="Center" TextAlignment="Center" />
            </DataTemplate>
            """),
        };

        var flyout = new Flyout { Content = grid };
        // Only string items are inserted. The flyout is closed after an insert, so one tap adds
        // one emoji.
        grid.ItemClick += (s, e) =>
        {
            if (e.ClickedItem is string emoji)
            {
                InsertComposerEmoji(emoji);
                flyout.Hide();
            }
        };
        button.Flyout = flyout;
        return button;
    }

    /// <summary>
    /// Without a composer box the emoji goes to the view model. Otherwise it is inserted at the
    /// selection start without removing any selected text, and the caret moves after it. The start
    /// is clamped to the text length. emoji.Length counts UTF-16 units, so "hi" with the caret at 2
    /// and "😊" gives "hi😊" with the caret at 4.
    /// </summary>
    private void InsertComposerEmoji(string emoji)
    {
        if (_composerBox is null)
        {
            ViewModel.InsertEmoji(emoji);
            return;
        }

        var start = _composerBox.SelectionStart;
        var text = _composerBox.Text ?? string.Empty;
        _composerBox.Text = text.Insert(Math.Clamp(start, 0, text.Length), emoji);
        _composerBox.SelectionStart = Math.Clamp(start, 0, text.Length) + emoji.Length;
        _composerBox.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// An empty selection inserts a pair of markers and puts the caret between them. A non-empty
    /// one surrounds the selected text and reselects just that text inside the markers. For
    /// example, "hello world" with start 6, length 5 and marker "*" becomes "hello *world*" with
    /// selection start 7, length 5.
    /// </summary>
    private void WrapComposerSelection(string marker)
    {
        if (_composerBox is null)
        {
            return;
        }

        var start = _composerBox.SelectionStart;
        var length = _composerBox.SelectionLength;
        var text = _composerBox.Text ?? string.Empty;

        if (length == 0)
        {
            _composerBox.Text = text.Insert(start, marker + marker);
            _composerBox.SelectionStart = start + marker.Length;
        }
        else
        {
            var selected = text.Substring(start, length);
            _composerBox.Text = text.Remove(start, length).Insert(start, marker + selected + marker);
            _composerBox.SelectionStart = start + marker.Length;
            _composerBox.SelectionLength = length;
        }

        _composerBox.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// The first dialog covers a missing selection. A null or empty link from StartWebRtcCall is
    /// reported as an unconnected channel, and the link is opened only when one is returned.
    /// </summary>
    private async void StartCall(bool video)
    {
        if (ViewModel.SelectedConversation is null)
        {
            await ShowInfoDialogAsync(video ? "Video call" : "Voice call", "Select a conversation first.");
            return;
        }

        var url = ViewModel.StartWebRtcCall(ViewModel.SelectedConversation, video);
        if (string.IsNullOrEmpty(url))
        {
            await ShowInfoDialogAsync(video ? "Video call" : "Voice call",
                "Could not start the call — the conversation channel is not connected.");
            return;
        }
        OpenLink(url);
    }

    /// <summary>
    /// Six auto columns hold the status buttons and separator. The final star column lets the
    /// network label stretch and align right.
    /// </summary>
    private FrameworkElement BuildStatusStrip()
    {
        var grid = new Grid
        {
            ColumnSpacing = 6,
        };

        for (var i = 0; i < 6; i++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        }
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        grid.Children.Add(CreateStatusButton("LegacyConnectionLabel", 0, ConnectionStatusButton_Click));
        grid.Children.Add(CreateStatusButton("CurrentAgentName", 1, AgentStatusButton_Click));
        grid.Children.Add(CreateStatusSeparator(2));
        grid.Children.Add(CreateStatusButton("LegacyVisitorsLabel", 3, VisitorsStatusButton_Click));
        grid.Children.Add(CreateStatusButton("LegacyOfflineMessagesLabel", 4, QueueStatusButton_Click));
        grid.Children.Add(CreateStatusButton("LegacyLicenseLabel", 5, LicenseStatusButton_Click));
        // Passing 0 lines leaves MaxLines unset, so the label is not capped.
        grid.Children.Add(CreateBoundTextBlock("LegacyNetworkLabel", 6, 0, TextTrimming.None, HorizontalAlignment.Right));

        return grid;
    }

    /// <summary>
    /// Draws only the top and/or bottom edge, depending on the flags, in a 1-pixel gray line.
    /// Padding defaults to zero.
    /// </summary>
    private Border AddBorder(UIElement child, bool topBorder = false, bool bottomBorder = false, Thickness? padding = null)
    {
        return new Border
        {
            Background = CreateSolidBrush(239, 239, 239),
            BorderBrush = CreateSolidBrush(201, 201, 201),
            BorderThickness = new Thickness(0, topBorder ? 1 : 0, 0, bottomBorder ? 1 : 0),
            Padding = padding ?? new Thickness(0),
            Child = child,
        };
    }

    private Button CreateToolbarButton(string content, int column, RoutedEventHandler clickHandler)
    {
        var button = new Button
        {
            Content = CreateButtonContent(content),
            Padding = new Thickness(8, 2, 8, 2),
            MinHeight = 28,
        };
        // The button's label also serves as the accent key for its styling.
        UiDecor.ApplyAccentButton(button, content, false);
        button.Click += clickHandler;
        Grid.SetColumn(button, column);
        return button;
    }

    /// <summary>
    /// One binding path drives the button's symbol, accent color and live text. That keeps the icon
    /// and color tied to the property each button shows.
    /// </summary>
    private Button CreateStatusButton(string bindingPath, int column, RoutedEventHandler clickHandler)
    {
        var button = new Button
        {
            Padding = new Thickness(8, 2, 8, 2),
            MinHeight = 26,
        };

        button.Content = CreateBoundButtonContent(GetStatusSymbol(bindingPath), bindingPath, GetStatusAccentKey(bindingPath));
        UiDecor.ApplyAccentButton(button, GetStatusAccentKey(bindingPath), false);
        button.Click += clickHandler;
        Grid.SetColumn(button, column);
        return button;
    }

    private Border CreateStatusSeparator(int column)
    {
        var border = new Border
        {
            Width = 1,
            Height = 18,
            VerticalAlignment = VerticalAlignment.Center,
            Background = CreateSolidBrush(195, 195, 195),
        };
        Grid.SetColumn(border, column);
        return border;
    }

    /// <summary>
    /// The text is bound one-way, so view-model changes update the block but edits never flow back.
    /// A maxLines of 0 or less leaves the default line limit.
    /// </summary>
    private TextBlock CreateBoundTextBlock(string bindingPath, int column, int maxLines = 0, TextTrimming textTrimming = TextTrimming.None, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left)
    {
        var textBlock = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = horizontalAlignment,
            TextTrimming = textTrimming,
        };
        if (maxLines > 0)
        {
            textBlock.MaxLines = maxLines;
        }

        Bind(textBlock, TextBlock.TextProperty, bindingPath, BindingMode.OneWay);
        Grid.SetColumn(textBlock, column);
        return textBlock;
    }

    private object CreateButtonContent(string label)
    {
        return UiDecor.CreateRecommendedButtonContent(label, 8);
    }

    private object CreateBoundButtonContent(Symbol symbol, string bindingPath, string? accentKey = null)
    {
        var textBlock = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Bind(textBlock, TextBlock.TextProperty, bindingPath, BindingMode.OneWay);
        // When no accent key is given, the binding path itself picks the accent brush.
        return UiDecor.CreateButtonContent(symbol, textBlock, 8, UiDecor.CreateAccentBrush(accentKey ?? bindingPath));
    }

    /// <summary>
    /// Maps each status binding path to its icon. Any path not listed gets Symbol.Page.
    /// </summary>
    private static Symbol GetStatusSymbol(string bindingPath)
    {
        return bindingPath switch
        {
            "LegacyConnectionLabel" => Symbol.Sync,
            "CurrentAgentName" => Symbol.Contact,
            "LegacyVisitorsLabel" => Symbol.ContactInfo,
            "LegacyOfflineMessagesLabel" => Symbol.Mail,
            "LegacyLicenseLabel" => Symbol.Important,
            _ => Symbol.Page,
        };
    }
}

/*
 * Builds the visitor pane of the classic window entirely in code. Filter controls at the top are
 * bound two-way to the view model, and a column chooser persists the chosen visitor columns. The
 * visitor list sits under its header in a horizontally scrolling area, beside a resizable detail
 * column that shows the focused visitor's facts, visited pages and a shared note. The method reads
 * ViewModel and _preferences, reuses the existing _visitorsListView field, and stores the detail
 * column and list grid in _visitorDetailColumn and _visitorGridStack for use elsewhere in the
 * class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Dispatching;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Web.WebView2.Core;
using RalmeMex.WinUI3.Services;
using RalmeMex.WinUI3.ViewModels;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;

namespace RalmeMex.WinUI3;

public sealed partial class ClassicMainWindow
{
    /// <summary>
    /// Returns the pane from CreatePane, with visitorLayout as the body and the action buttons and
    /// address hint passed after it. Every control is created again on each call, so any state that
    /// must survive a rebuild lives in the view model or in preferences.
    /// </summary>
    private FrameworkElement BuildVisitorsPane()
    {
        // Each filter combo takes its options from a view-model collection, and its selection is
        // bound back two-way, so changing the selection updates the matching Selected* property.
        var teamCombo = new ComboBox
        {
            MinWidth = 132,
            ItemsSource = ViewModel.TeamViews,
            ItemTemplate = OptionItemTemplate(),
        };
        Bind(teamCombo, Selector.SelectedItemProperty, nameof(AgentWorkspaceViewModel.SelectedTeamView), BindingMode.TwoWay);

        var workloadCombo = new ComboBox
        {
            MinWidth = 156,
            ItemsSource = ViewModel.WorkloadFilters,
            ItemTemplate = OptionItemTemplate(),
        };
        Bind(workloadCombo, Selector.SelectedItemProperty, nameof(AgentWorkspaceViewModel.SelectedWorkloadFilter), BindingMode.TwoWay);

        var filterText = new TextBox
        {
            PlaceholderText = UiText.T("ph.searchvisitors", "Search visitors"),
            MinWidth = 180,
        };
        // The search box is bound two-way like the combos, so typed text reaches VisitorFilterText
        // through the binding rather than through an event handler.
        Bind(filterText, TextBox.TextProperty, nameof(AgentWorkspaceViewModel.VisitorFilterText), BindingMode.TwoWay);

        // The filter row has seven columns once the one added below is counted: team, workload and
        // country (Auto), search text (Star, which takes the leftover width), active-only toggle,
        // Reset and Columns (Auto).
        var filterGrid = new Grid
        {
            Margin = new Thickness(6, 6, 6, 4),
            ColumnSpacing = 6,
        };
        var countryCombo = new ComboBox
        {
            MinWidth = 128,
            ItemsSource = ViewModel.CountryFilters,
            ItemTemplate = OptionItemTemplate(),
        };
        Bind(countryCombo, Selector.SelectedItemProperty, nameof(AgentWorkspaceViewModel.SelectedCountryFilter), BindingMode.TwoWay);
        var activeOnlyToggle = new ToggleButton
        {
            Content = CreateButtonContent(UiText.T("btn.activeonly", "Active only")),
            Padding = new Thickness(8, 2, 8, 2),
        };
        ToolTipService.SetToolTip(activeOnlyToggle, "Hide browsing visitors on the server (waiting/chatting only)");
        // The toggle has no binding, so it only pushes its state into HideBrowsingVisitors; it
        // starts unchecked whatever value the view model holds.
        activeOnlyToggle.Checked += (_, _) => ViewModel.HideBrowsingVisitors = true;
        activeOnlyToggle.Unchecked += (_, _) => ViewModel.HideBrowsingVisitors = false;
        filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        filterGrid.Children.Add(teamCombo);
        Grid.SetColumn(workloadCombo, 1);
        filterGrid.Children.Add(workloadCombo);
        Grid.SetColumn(countryCombo, 2);
        filterGrid.Children.Add(countryCombo);
        Grid.SetColumn(filterText, 3);
        filterGrid.Children.Add(filterText);
        Grid.SetColumn(activeOnlyToggle, 4);
        filterGrid.Children.Add(activeOnlyToggle);
        // CreateGridButton is given column index 5, so Reset sits right of the toggle at index 4.
        filterGrid.Children.Add(CreateGridButton("Reset", 5, ResetFiltersButton_Click));

        // This seventh column gives the Columns menu its own slot at index 6, after Reset.
        filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var columnsMenu = new DropDownButton
        {
            Content = UiText.T("btn.columns", "Columns"),
            FontSize = 12,
            Padding = new Thickness(8, 2, 8, 2),
        };
        var columnsFlyout = new MenuFlyout();
        // Builds one toggle item per catalog column except avatar. Each item starts checked if the
        // column is in the active layout, and its Tag carries the column key that the click
        // handler reads back.
        foreach (var column in VisitorColumnCatalog)
        {
            if (column.Key == "avatar") continue; // visitor photo column is always shown first
            // Items for visitor and status are disabled, so the user cannot change their checked
            // state from this menu.
            var item = new ToggleMenuFlyoutItem
            {
                Text = UiText.T(column.HeaderKey, column.HeaderFallback),
                Tag = column.Key,
                IsChecked = ActiveVisitorColumns().Any(c => c.Key == column.Key),
                IsEnabled = column.Key is not ("visitor" or "status"),
            };
            // Every click rebuilds the whole visible set from all items in the flyout rather than
            // applying only the clicked item, so the saved layout always matches the menu as it
            // stands.
            item.Click += (_, _) =>
            {
                // Keys are compared case-insensitively, and avatar is added on top of the checked
                // items.
                var visible = new HashSet<string>(
                    columnsFlyout.Items.OfType<ToggleMenuFlyoutItem>().Where(t => t.IsChecked).Select(t => (string)t.Tag!),
                    StringComparer.OrdinalIgnoreCase)
                {
                    // The avatar column is always kept in the saved layout.
                    "avatar",
                };
                // The saved order follows VisitorColumnCatalog, not the click order. For a catalog
                // of avatar, visitor, status, country with visitor and status checked, the stored
                // string is "avatar|visitor|status".
                PersistVisitorColumnLayout(string.Join(
                    "|", VisitorColumnCatalog.Where(c => visible.Contains(c.Key)).Select(c => c.Key)));
            };
            columnsFlyout.Items.Add(item);
        }
        columnsMenu.Flyout = columnsFlyout;
        Grid.SetColumn(columnsMenu, 6);
        filterGrid.Children.Add(columnsMenu);

        var filterPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(6, 0, 6, 6),
        };

        filterPanel.Children.Add(CreateActionButton(UiText.T("btn.queueview", "Queue View"), QueueSweepButton_Click));
        filterPanel.Children.Add(CreateActionButton(UiText.T("btn.hybriddesk", "Hybrid Desk"), HybridDeskButton_Click));
        filterPanel.Children.Add(CreateActionButton(UiText.T("btn.followup", "Follow-up"), FollowUpReviewButton_Click, 0));

        // A saved width outside 220 to 520 falls back to 300. For example, 150 gives 300 and 400
        // is kept as 400.
        var detailGrid = new Grid { Padding = new Thickness(6) };
        // Adjustable widths are read from preferences so the layout persists.
        var detailColumnStart = _preferences.VisitorDetailColumnWidth is >= 220 and <= 520
            ? _preferences.VisitorDetailColumnWidth
            : 300;
        // Column 0 (Star) holds the visitor list and takes the space left over, column 1 is the
        // fixed 8-pixel splitter, and column 2 is the detail panel at the chosen width.
        detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
        detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(detailColumnStart) });
        // The detail column is kept in a field so other code in the class can reach it, for
        // example to read its width.
        _visitorDetailColumn = detailGrid.ColumnDefinitions[2];

        // Column header row above the visitor list; both scroll horizontally together.
        var headerRow = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };
        // Row 0 sizes to the header, and row 1 (the Star row held in headerRow) holds the list, so
        // the list gets the remaining height.
        var gridStack = new Grid();
        gridStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        gridStack.RowDefinitions.Add(headerRow);
        var gridHeader = CreateVisitorGridHeader();
        gridStack.Children.Add(gridHeader);
        _visitorGridStack = gridStack;
        // The list view comes from an existing field and is only placed here, in row 1 under the
        // header.
        Grid.SetRow(_visitorsListView, 1);
        gridStack.Children.Add(_visitorsListView);

        // Header and list are in the same scroll content, so they move together horizontally.
        // Vertical scrolling is disabled so the content is held to the viewport height, and the
        // list view does its own vertical scrolling inside its Star row.
        var gridScroll = new ScrollViewer
        {
            Content = gridStack,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
            HorizontalScrollMode = ScrollMode.Auto,
        };
        detailGrid.Children.Add(gridScroll);

        var columnSplitter = new SplitterBar(vertical: true)
        {
            Background = CreateSolidBrush(227, 227, 227),
            Margin = new Thickness(2, 0, 2, 0),
        };
        Grid.SetColumn(columnSplitter, 1);
        detailGrid.Children.Add(columnSplitter);
        // The splitter resizes column 2 between 220 and 520 pixels; it sits left of that column, so
        // the drag is inverted. SaveLayoutPreferences writes the width back on close, and that is
        // what the preference check above reads on the next build.
        MakeColumnSplitter(columnSplitter, detailGrid.ColumnDefinitions[2], 220, 520, invert: true);

        // The detail panel is a vertical stack: identity row, summary, facts, visited pages, then
        // the private note with its save button and status.
        var details = new StackPanel
        {
            Spacing = 4,
        };
        var visitorIdentityRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        var visitorFlag = new Image
        {
            Width = 20,
            Height = 14,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The flag's image and its visibility both come from the view model, so the flag is hidden
        // whenever FocusedVisitorFlagVisibility says so.
        Bind(visitorFlag, Image.SourceProperty, nameof(AgentWorkspaceViewModel.FocusedVisitorFlagImage), BindingMode.OneWay);
        Bind(visitorFlag, UIElement.VisibilityProperty, nameof(AgentWorkspaceViewModel.FocusedVisitorFlagVisibility), BindingMode.OneWay);
        visitorIdentityRow.Children.Add(visitorFlag);
        visitorIdentityRow.Children.Add(CreateBoundDetail(nameof(AgentWorkspaceViewModel.FocusedVisitorName), 15, bold: true));
        details.Children.Add(visitorIdentityRow);
        details.Children.Add(CreateBoundDetail(nameof(AgentWorkspaceViewModel.FocusedVisitorSummary)));

        // Each fact is a label/value pair. Labels get a fixed 92-pixel column, and values wrap and
        // can be selected for copying.
        var factsControl = new ItemsControl
        {
            ItemsSource = ViewModel.VisitorFacts,
            ItemTemplate = LoadDataTemplate("""
            <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
                <Grid ColumnSpacing="8" Margin="0,1,0,1">
                    <Grid.ColumnDefinitions>
                        <ColumnDefinition Width="92" />
                        <ColumnDefinition Width="*" />
                    </Grid.ColumnDefinitions>
                    <TextBlock Foreground="#666666" FontSize="12" Text="{Binding Label}" />
                    <TextBlock Grid.Column="1" FontSize="12" Text="{Binding Value}" TextWrapping="Wrap" IsTextSelectionEnabled="True" />
                </Grid>
            </DataTemplate>
            """),
        };
        details.Children.Add(factsControl);
        details.Children.Add(new TextBlock
        {
            Text = "Visited pages",
            FontWeight = FontWeights.SemiBold,
            FontSize = 12,
            Margin = new Thickness(0, 6, 0, 0),
            Foreground = CreateSolidBrush(51, 51, 51),
        });
        // Page URLs are trimmed with an ellipsis instead of wrapping, which keeps one line per
        // visited page.
        var pagesControl = new ItemsControl
        {
            ItemsSource = ViewModel.VisitorPages,
            ItemTemplate = LoadDataTemplate("""
            <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
                <TextBlock FontSize="12" Foreground="#2E5E9E" Text="{Binding Url}" TextTrimming="CharacterEllipsis" IsTextSelectionEnabled="True" />
            </DataTemplate>
            """),
        };
        details.Children.Add(pagesControl);
        details.Children.Add(new TextBlock
        {
            Text = "Private note",
            FontWeight = FontWeights.SemiBold,
            FontSize = 12,
            Margin = new Thickness(0, 8, 0, 0),
            Foreground = CreateSolidBrush(51, 51, 51),
        });
        var noteBox = new TextBox
        {
            PlaceholderText = "Saved for this visitor, visible to every agent",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 66,
            FontSize = 12,
            Margin = new Thickness(0, 2, 0, 2),
        };
        // The note text uses BindLive rather than Bind. The note is written only when the Save
        // button below calls SaveVisitorNote.
        BindLive(noteBox, TextBox.TextProperty, nameof(AgentWorkspaceViewModel.VisitorNoteText));
        details.Children.Add(noteBox);
        var noteActions = new Grid { ColumnSpacing = 8 };
        noteActions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        noteActions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var noteSaveButton = new Button
        {
            Content = "Save note",
            FontSize = 12,
            Padding = new Thickness(10, 2, 10, 2),
        };
        // The outcome of a save is shown through VisitorNoteStatus in the text beside the button,
        // not by this handler.
        noteSaveButton.Click += (_, _) => ViewModel.SaveVisitorNote();
        noteActions.Children.Add(noteSaveButton);
        var noteStatus = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 11,
            Foreground = CreateSolidBrush(102, 102, 102),
        };
        Bind(noteStatus, TextBlock.TextProperty, nameof(AgentWorkspaceViewModel.VisitorNoteStatus), BindingMode.OneWay);
        Grid.SetColumn(noteStatus, 1);
        noteActions.Children.Add(noteStatus);
        details.Children.Add(noteActions);

        // Horizontal scrolling is disabled so the facts and the note box wrap to the width set by
        // the splitter.
        var detailScroll = new ScrollViewer
        {
            Content = details,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
        Grid.SetColumn(detailScroll, 2);
        detailGrid.Children.Add(detailScroll);

        var statusPillBar = BuildStatusPillBar();

        // Rows from top to bottom are the filter row, the status pills, the view buttons and the
        // list/detail area. Only the last row is Star, so it takes the remaining height.
        var visitorLayout = new Grid();
        visitorLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        visitorLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        visitorLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        visitorLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        visitorLayout.Children.Add(filterGrid);
        Grid.SetRow(statusPillBar, 1);
        visitorLayout.Children.Add(statusPillBar);
        Grid.SetRow(filterPanel, 2);
        visitorLayout.Children.Add(filterPanel);
        Grid.SetRow(detailGrid, 3);
        visitorLayout.Children.Add(detailGrid);

        // These per-visitor actions are passed to CreatePane apart from visitorLayout, as its own
        // argument.
        var statusPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(6, 0, 6, 6),
        };
        statusPanel.Children.Add(CreateActionButton(UiText.T("btn.map", "Map"), VisitorMapButton_Click));
        statusPanel.Children.Add(CreateActionButton(UiText.T("btn.cobrowse", "Co-browse"), CoBrowsePreviewButton_Click));
        statusPanel.Children.Add(CreateActionButton(UiText.T("btn.openpage", "Open Page"), OpenVisitorPageButton_Click));
        statusPanel.Children.Add(CreateActionButton(UiText.T("btn.email", "Email"), EmailVisitorButton_Click, 0));

        var performanceHintText = new TextBlock
        {
            Margin = new Thickness(6, 0, 6, 6),
            TextWrapping = TextWrapping.Wrap,
            Foreground = CreateSolidBrush(102, 102, 102),
        };
        // The hint line displays WebWorkspaceAddress and is refreshed one-way from the view model.
        Bind(performanceHintText, TextBlock.TextProperty, nameof(AgentWorkspaceViewModel.WebWorkspaceAddress), BindingMode.OneWay);

        // The pane is given the LegacyVisitorsLabel name together with its localized title and
        // contact icon.
        return CreatePane(UiText.T("pane.visitors", "Current Visitors"), Symbol.ContactInfo, "LegacyVisitorsLabel", visitorLayout, statusPanel, performanceHintText);
    }
}

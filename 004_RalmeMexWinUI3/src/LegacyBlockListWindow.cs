/*
 * Keeps an in-memory block list of visitors in a window whose layout is parsed from inline XAML at
 * construction. Banning takes the view model's selected visitor, derives a user ID when it has
 * none, skips it if that ID is already listed (ignoring case), and inserts a new entry at the
 * front of a master collection. A second collection holds only the entries the search box lets
 * through and is the list view's source. Every search, ban or removal calls RefreshList, which
 * rebuilds that collection, restores or picks a selection, and then has RefreshDetails fill the
 * detail pane from the selected entry. The master list starts empty and is held only by this
 * window instance.
 */
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using RalmeMex.WinUI3.ViewModels;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RalmeMex.WinUI3;

public sealed class LegacyBlockListWindow : Window
{
    /// <summary>
    /// Elements with an x:Name are looked up by string in the constructor, so renaming one here
    /// means changing the matching FindName call; the button Content strings here are replaced with
    /// icon content after loading.
    /// </summary>
    private const string LayoutXaml = """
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
                <ColumnDefinition Width="*" />
                <ColumnDefinition Width="Auto" />
            </Grid.ColumnDefinitions>
            <Button x:Name="BanCurrentButton" Content="Ban current visitor" Padding="10,3" />
            <Button x:Name="RemoveButton" Grid.Column="1" Content="Remove selected" Padding="10,3" />
            <TextBox x:Name="SearchTextBox" Grid.Column="2" PlaceholderText="Search user ID, IP, or reason" />
            <Button x:Name="CloseButton" Grid.Column="3" Content="Close" Padding="10,3" />
        </Grid>
    </Border>

    <Grid Grid.Row="1" Margin="8">
        <Grid.ColumnDefinitions>
            <ColumnDefinition Width="320" />
            <ColumnDefinition Width="8" />
            <ColumnDefinition Width="*" />
        </Grid.ColumnDefinitions>

        <Border Grid.Column="0" Background="White" BorderBrush="#C9C9C9" BorderThickness="1">
            <ListView x:Name="BlockListView">
                <ListView.ItemTemplate>
                    <DataTemplate>
                        <StackPanel Margin="8,6" Spacing="2">
                            <TextBlock FontWeight="SemiBold" Text="{Binding DisplayName}" />
                            <TextBlock Foreground="#666666" Text="{Binding UserId}" />
                            <TextBlock Foreground="#666666" Text="{Binding IpAddress}" />
                        </StackPanel>
                    </DataTemplate>
                </ListView.ItemTemplate>
            </ListView>
        </Border>

        <Border Grid.Column="2" Background="White" BorderBrush="#C9C9C9" BorderThickness="1">
            <StackPanel Margin="12,10,12,12" Spacing="6">
                <TextBlock x:Name="NameTextBlock" FontSize="16" FontWeight="SemiBold" Text="No blocked visitor selected" />
                <TextBlock x:Name="UserIdTextBlock" Foreground="#666666" />
                <TextBlock x:Name="IpTextBlock" Foreground="#666666" />
                <TextBlock x:Name="BlockedAtTextBlock" Foreground="#666666" />
                <TextBlock x:Name="ReasonTextBlock" TextWrapping="WrapWholeWords" />
            </StackPanel>
        </Border>
    </Grid>
</Grid>
""";

    private readonly AgentWorkspaceViewModel _viewModel;
    private readonly Grid _rootGrid;
    private readonly TextBox _searchTextBox;
    private readonly ListView _blockListView;
    private readonly TextBlock _nameTextBlock;
    private readonly TextBlock _userIdTextBlock;
    private readonly TextBlock _ipTextBlock;
    private readonly TextBlock _blockedAtTextBlock;
    private readonly TextBlock _reasonTextBlock;
    private readonly AppWindow _appWindow;

    /// <summary>
    /// Master list in newest-first order, because bans insert at index 0; removals and bans change
    /// only this collection, and the visible collection is always rebuilt from it.
    /// </summary>
    private readonly ObservableCollection<BlockedVisitorEntry> _allEntries = new();
    /// <summary>
    /// Bound once as the list view's ItemsSource and then only cleared and refilled, so the binding
    /// never has to be reassigned.
    /// </summary>
    private readonly ObservableCollection<BlockedVisitorEntry> _visibleEntries = new();

    public LegacyBlockListWindow(AgentWorkspaceViewModel viewModel)
    {
        _viewModel = viewModel;
        // The root element of LayoutXaml is a Grid, which is why the untyped result of
        // XamlReader.Load can be cast directly.
        _rootGrid = (Grid)XamlReader.Load(ThemePalette.MapXaml(LayoutXaml));
        Content = _rootGrid;
        ThemeHelper.ApplyToWindowRoot(_rootGrid);

        // Each lookup casts to the requested control type, so a type that does not match the XAML
        // element throws in the cast.
        _searchTextBox = FindName<TextBox>("SearchTextBox");
        _blockListView = FindName<ListView>("BlockListView");
        _nameTextBlock = FindName<TextBlock>("NameTextBlock");
        _userIdTextBlock = FindName<TextBlock>("UserIdTextBlock");
        _ipTextBlock = FindName<TextBlock>("IpTextBlock");
        _blockedAtTextBlock = FindName<TextBlock>("BlockedAtTextBlock");
        _reasonTextBlock = FindName<TextBlock>("ReasonTextBlock");
        FindName<Button>("BanCurrentButton").Content = UiDecor.CreateButtonContent(Symbol.BlockContact, "Ban current visitor", 8d);
        FindName<Button>("RemoveButton").Content = UiDecor.CreateButtonContent(Symbol.Delete, "Remove selected", 8d);
        FindName<Button>("CloseButton").Content = UiDecor.CreateButtonContent(Symbol.Cancel, "Close", 8d);

        _blockListView.ItemsSource = _visibleEntries;
        _searchTextBox.TextChanged += SearchTextBox_TextChanged;
        _blockListView.SelectionChanged += BlockListView_SelectionChanged;
        FindName<Button>("BanCurrentButton").Click += BanCurrentButton_Click;
        FindName<Button>("RemoveButton").Click += RemoveButton_Click;
        FindName<Button>("CloseButton").Click += CloseButton_Click;

        // Sets up the window with the title "Block List" and an 820 by 500 size.
        _appWindow = WindowHelpers.ConfigureWindow(
            this,
            "Block List",
            820,
            500,
            true,
            true,
            false);

        // The master list is still empty here, so this first pass leaves the list empty and shows
        // the "No blocked visitor selected" state.
        RefreshList();
    }

    /// <summary>
    /// Runs the same path as the toolbar button, so callers get the same duplicate check and
    /// selection behaviour.
    /// </summary>
    public void BanCurrentVisitor()
    {
        BanCurrentButton_Click(this, new RoutedEventArgs());
    }

    private void BanCurrentButton_Click(object sender, RoutedEventArgs e)
    {
        // With no visitor selected in the view model, the ban does nothing.
        if (_viewModel.SelectedVisitor is not { } visitor)
        {
            return;
        }

        // A null or empty UserId is replaced by a derived ID; for example, the name "Ana Ruiz"
        // gives "VISITOR-ANARUIZ".
        var userId = string.IsNullOrEmpty(visitor.UserId) ? BuildUserId(visitor.Name) : visitor.UserId;
        // Duplicates are detected by user ID alone, ignoring case, so "visitor-anaruiz" matches
        // "VISITOR-ANARUIZ"; in that case the method returns without changing the selection.
        var existing = _allEntries.FirstOrDefault(item =>
            string.Equals(item.UserId, userId, StringComparison.OrdinalIgnoreCase));
        if (existing is not null)
        {
            return;
        }

        // The "g" format records the local date and time as a short date plus short time in the
        // current culture.
        _allEntries.Insert(0, new BlockedVisitorEntry
        {
            DisplayName = visitor.Name,
            UserId = userId,
            IpAddress = visitor.IpAddress,
            Reason = $"Blocked by agent from {visitor.Page}.",
            BlockedAt = DateTime.Now.ToString("g")
        });

        RefreshList();
        // RefreshList may already have selected another item, so the new entry is selected
        // explicitly when the search shows it; it sits at index 0 because it was inserted at the
        // front and a matching search keeps source order.
        if (_visibleEntries.Contains(_allEntries[0]))
        {
            _blockListView.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// After removal the old selection is no longer visible, so RefreshList selects the first
    /// remaining visible entry, or shows the empty state if none remain.
    /// </summary>
    private void RemoveButton_Click(object sender, RoutedEventArgs e)
    {
        if (_blockListView.SelectedItem is not BlockedVisitorEntry selected)
        {
            return;
        }

        _allEntries.Remove(selected);
        RefreshList();
    }

    /// <summary>
    /// Each text change rebuilds the visible list from the master list.
    /// </summary>
    private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        RefreshList();
    }

    /// <summary>
    /// This also fires while RefreshList clears and reselects; RefreshDetails only reads the
    /// current selection, so those extra calls just redraw the details.
    /// </summary>
    private void BlockListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        RefreshDetails();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void RefreshList()
    {
        // The query is trimmed, and a blank or whitespace-only query disables filtering, so every
        // entry is shown.
        var query = _searchTextBox.Text?.Trim() ?? string.Empty;
        IEnumerable<BlockedVisitorEntry> filtered = _allEntries;
        if (!string.IsNullOrWhiteSpace(query))
        {
            // The Where is deferred and runs in the foreach below; it reads the master list rather
            // than the visible one, so clearing the visible list first does not empty the results.
            // A match on any of the four fields counts, so "10.0" matches an entry through its IP
            // address.
            filtered = filtered.Where(item =>
                Contains(item.DisplayName, query) ||
                Contains(item.UserId, query) ||
                Contains(item.IpAddress, query) ||
                Contains(item.Reason, query));
        }

        // The selection is captured before Clear because clearing the item source can reset
        // SelectedItem.
        var selected = _blockListView.SelectedItem as BlockedVisitorEntry;
        _visibleEntries.Clear();
        foreach (var entry in filtered)
        {
            _visibleEntries.Add(entry);
        }

        // Clearing the visible list can drop the selection, so the previous item is selected again
        // when it is still in the filtered results; otherwise the first match is selected instead.
        // With no matches nothing is chosen and the details fall back to the empty state.
        if (_visibleEntries.Count > 0)
        {
            if (selected is null || !_visibleEntries.Contains(selected))
            {
                _blockListView.SelectedIndex = 0;
            }
            else
            {
                _blockListView.SelectedItem = selected;
            }
        }

        RefreshDetails();
    }

    /// <summary>
    /// Draws the detail pane from the list's selected item, prefixing the ID, IP and time with
    /// labels; with no selection every field is blanked except the placeholder name.
    /// </summary>
    private void RefreshDetails()
    {
        if (_blockListView.SelectedItem is not BlockedVisitorEntry item)
        {
            _nameTextBlock.Text = "No blocked visitor selected";
            _userIdTextBlock.Text = string.Empty;
            _ipTextBlock.Text = string.Empty;
            _blockedAtTextBlock.Text = string.Empty;
            _reasonTextBlock.Text = string.Empty;
            return;
        }

        _nameTextBlock.Text = item.DisplayName;
        _userIdTextBlock.Text = $"User ID: {item.UserId}";
        _ipTextBlock.Text = $"IP: {item.IpAddress}";
        _blockedAtTextBlock.Text = $"Blocked: {item.BlockedAt}";
        _reasonTextBlock.Text = item.Reason;
    }

    /// <summary>
    /// Keeps only letters and digits (Unicode included) and upper-cases them invariantly. A name
    /// with none of these yields "VISITOR-0000", so all such visitors share that ID, and after the
    /// first one is banned the rest count as already blocked.
    /// </summary>
    private static string BuildUserId(string name)
    {
        var token = string.Concat(name.Where(char.IsLetterOrDigit)).ToUpperInvariant();
        return string.IsNullOrWhiteSpace(token) ? "VISITOR-0000" : $"VISITOR-{token}";
    }

    /// <summary>
    /// A null or blank field never matches; other fields are checked as case-insensitive ordinal
    /// substrings.
    /// </summary>
    private static bool Contains(string value, string query)
    {
        return !string.IsNullOrWhiteSpace(value) &&
               value.Contains(query, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Looks up a named element under the loaded root grid and casts it to the requested type.
    /// </summary>
    private T FindName<T>(string name) where T : class
        => (T)_rootGrid.FindName(name);
}

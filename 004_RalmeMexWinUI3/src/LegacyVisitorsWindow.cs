using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using RalmeMex.WinUI3.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;

namespace RalmeMex.WinUI3;

/// <summary>
/// The visitors list in a window of its own: the workspace's filtered visitors with the same
/// search, sharing the selection with the main window, and invite, map and open-page actions.
/// </summary>
public sealed class LegacyVisitorsWindow : Window
{
    /// <summary>
    /// The x:Name values here must match the strings passed to FindName in the constructor, because
    /// a missing name gives null and the following call then throws. Each list row binds Name,
    /// StatusBrush, Status, Location, Duration and BrowseUrl on the items of FilteredVisitors.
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
                <ColumnDefinition Width="Auto" />
                <ColumnDefinition Width="*" />
                <ColumnDefinition Width="Auto" />
            </Grid.ColumnDefinitions>
            <Button x:Name="InviteButton" Content="Invite" Padding="10,3" />
            <Button x:Name="MapButton" Grid.Column="1" Content="Show Map" Padding="10,3" />
            <Button x:Name="OpenPageButton" Grid.Column="2" Content="Open Page" Padding="10,3" />
            <TextBox x:Name="SearchTextBox" Grid.Column="3" PlaceholderText="Search visitors" />
            <Button x:Name="CloseButton" Grid.Column="4" Content="Close" Padding="10,3" />
        </Grid>
    </Border>

    <Border Grid.Row="1" Margin="8" Background="White" BorderBrush="#C9C9C9" BorderThickness="1">
        <ListView x:Name="VisitorsListView">
            <ListView.ItemTemplate>
                <DataTemplate>
                    <Grid Margin="6,4" ColumnSpacing="10">
                        <Grid.ColumnDefinitions>
                            <ColumnDefinition Width="170" />
                            <ColumnDefinition Width="110" />
                            <ColumnDefinition Width="150" />
                            <ColumnDefinition Width="70" />
                            <ColumnDefinition Width="*" />
                        </Grid.ColumnDefinitions>
                        <TextBlock FontWeight="SemiBold" Text="{Binding Name}" TextTrimming="CharacterEllipsis" />
                        <TextBlock Grid.Column="1" Foreground="{Binding StatusBrush}" Text="{Binding Status}" />
                        <TextBlock Grid.Column="2" Foreground="#666666" Text="{Binding Location}" TextTrimming="CharacterEllipsis" />
                        <TextBlock Grid.Column="3" Foreground="#666666" Text="{Binding Duration}" />
                        <TextBlock Grid.Column="4" Foreground="#2E5E9E" Text="{Binding BrowseUrl}" TextTrimming="CharacterEllipsis" />
                    </Grid>
                </DataTemplate>
            </ListView.ItemTemplate>
        </ListView>
    </Border>
</Grid>
""";

    private readonly AgentWorkspaceViewModel _viewModel;
    private readonly Grid _rootGrid;

    public LegacyVisitorsWindow(AgentWorkspaceViewModel viewModel)
    {
        _viewModel = viewModel;
        // The markup goes through ThemePalette.MapXaml before it is parsed. The cast assumes the
        // root element stays a Grid.
        _rootGrid = (Grid)XamlReader.Load(ThemePalette.MapXaml(LayoutXaml));
        // The bindings set below name only a Path and no Source, so they resolve against this
        // DataContext.
        _rootGrid.DataContext = viewModel;
        Content = _rootGrid;
        ThemeHelper.ApplyToWindowRoot(_rootGrid);

        var list = FindName<ListView>("VisitorsListView");
        list.ItemsSource = _viewModel.FilteredVisitors;
        // TwoWay makes a click here set SelectedVisitor, which the main window shares, and a
        // change made there moves the selection here.
        list.SetBinding(ListViewBase.SelectedItemProperty, new Binding { Path = new PropertyPath(nameof(AgentWorkspaceViewModel.SelectedVisitor)), Mode = BindingMode.TwoWay });
        // With the PropertyChanged trigger the filter updates on every keystroke, not only when
        // the box loses focus.
        FindName<TextBox>("SearchTextBox").SetBinding(TextBox.TextProperty, new Binding
        {
            Path = new PropertyPath(nameof(AgentWorkspaceViewModel.VisitorFilterText)),
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        });
        // These calls replace the plain Content text from the markup with an icon and label.
        FindName<Button>("InviteButton").Content = UiDecor.CreateButtonContent(Symbol.Forward, "Invite", 8d);
        FindName<Button>("MapButton").Content = UiDecor.CreateButtonContent(Symbol.Map, "Show Map", 8d);
        FindName<Button>("OpenPageButton").Content = UiDecor.CreateButtonContent(Symbol.Forward, "Open Page", 8d);
        FindName<Button>("CloseButton").Content = UiDecor.CreateButtonContent(Symbol.Cancel, "Close", 8d);
        FindName<Button>("InviteButton").Click += (_, _) =>
        {
            // With no visitor selected the button does nothing.
            if (_viewModel.SelectedVisitor is VisitorSummary visitor) _viewModel.InviteVisitorToChat(visitor, null);
        };
        FindName<Button>("MapButton").Click += (_, _) =>
        {
            // ShowVisitorMap has to run first, because it sets ActiveWebUri. With no visitor
            // selected it clears ActiveWebUri, and Open then does nothing.
            _viewModel.ShowVisitorMap();
            Open(_viewModel.ActiveWebUri?.ToString());
        };
        FindName<Button>("OpenPageButton").Click += (_, _) => Open(_viewModel.GetSelectedVisitorPageLink());
        FindName<Button>("CloseButton").Click += (_, _) => Close();

        WindowHelpers.ConfigureWindow(this, "Visitors", 900, 560);
    }

    /// <summary>
    /// UseShellExecute lets the shell open the URL with its default handler. A null or blank URL is
    /// ignored.
    /// </summary>
    private static void Open(string? url)
    {
        if (!string.IsNullOrWhiteSpace(url)) System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
    }

    /// <summary>
    /// A name that is not in the layout returns null. An element of another type makes the cast
    /// throw.
    /// </summary>
    private T FindName<T>(string name) where T : class
        => (T)_rootGrid.FindName(name);
}

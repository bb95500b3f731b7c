using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using RalmeMex.WinUI3.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace RalmeMex.WinUI3;

/// <summary>
/// Chat records: the agent's past sessions (or one visitor's), the messages of the selected one,
/// and mailing its transcript. The lists are the view model's, filled by the server's session
/// history replies.
/// </summary>
public sealed class LegacyChatRecordsWindow : Window
{
    /// <summary>
    /// Parsed at runtime after ThemePalette.MapXaml. Every x:Name here must match a FindName call
    /// in the constructor, and the root must stay a Grid for the cast there.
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
                <ColumnDefinition Width="220" />
                <ColumnDefinition Width="Auto" />
                <ColumnDefinition Width="Auto" />
            </Grid.ColumnDefinitions>
            <Button x:Name="ReloadButton" Content="Reload" Padding="10,3" />
            <Button x:Name="ExportButton" Grid.Column="1" Content="Export" Padding="10,3" />
            <TextBlock x:Name="StatusTextBlock" Grid.Column="2" VerticalAlignment="Center" Foreground="#666666" TextTrimming="CharacterEllipsis" />
            <TextBox x:Name="EmailTextBox" Grid.Column="3" PlaceholderText="E-mail the selected transcript to" />
            <Button x:Name="EmailButton" Grid.Column="4" Content="Send Email" Padding="10,3" />
            <Button x:Name="CloseButton" Grid.Column="5" Content="Close" Padding="10,3" />
        </Grid>
    </Border>

    <Grid Grid.Row="1" Margin="8" ColumnSpacing="8">
        <Grid.ColumnDefinitions>
            <ColumnDefinition Width="360" />
            <ColumnDefinition Width="*" />
        </Grid.ColumnDefinitions>
        <Border Background="White" BorderBrush="#C9C9C9" BorderThickness="1">
            <ListView x:Name="SessionsListView">
                <ListView.ItemTemplate>
                    <DataTemplate>
                        <StackPanel Margin="8,6" Spacing="2">
                            <TextBlock FontWeight="SemiBold" Text="{Binding VisitorName}" />
                            <TextBlock Foreground="#666666" Text="{Binding StartedLabel}" />
                            <TextBlock Foreground="#666666" Text="{Binding Question}" TextTrimming="CharacterEllipsis" />
                        </StackPanel>
                    </DataTemplate>
                </ListView.ItemTemplate>
            </ListView>
        </Border>
        <Border Grid.Column="1" Background="White" BorderBrush="#C9C9C9" BorderThickness="1">
            <Grid Margin="12,10">
                <Grid.RowDefinitions>
                    <RowDefinition Height="Auto" />
                    <RowDefinition Height="*" />
                </Grid.RowDefinitions>
                <TextBlock x:Name="DetailTextBlock" TextWrapping="WrapWholeWords" Foreground="#444444" Text="Select a session to read it." />
                <ListView x:Name="MessagesListView" Grid.Row="1" Margin="0,8,0,0" SelectionMode="None">
                    <ListView.ItemTemplate>
                        <DataTemplate>
                            <StackPanel Margin="0,4" Spacing="1">
                                <TextBlock FontWeight="SemiBold" Text="{Binding Author}" />
                                <TextBlock Text="{Binding Text}" TextWrapping="Wrap" IsTextSelectionEnabled="True" />
                                <TextBlock Foreground="#888888" FontSize="11" Text="{Binding Meta}" />
                            </StackPanel>
                        </DataTemplate>
                    </ListView.ItemTemplate>
                </ListView>
            </Grid>
        </Border>
    </Grid>
</Grid>
""";

    private readonly AgentWorkspaceViewModel _viewModel;
    private readonly string? _visitorUserId;
    private readonly Grid _rootGrid;
    private readonly ListView _sessionsListView;
    private readonly TextBlock _statusTextBlock;
    private readonly TextBlock _detailTextBlock;
    private readonly TextBox _emailTextBox;

    /// <summary>With a visitor id the window lists that visitor's sessions, else the agent's own.</summary>
    public LegacyChatRecordsWindow(AgentWorkspaceViewModel viewModel, string? visitorUserId = null)
    {
        _viewModel = viewModel;
        _visitorUserId = visitorUserId;
        _rootGrid = (Grid)XamlReader.Load(ThemePalette.MapXaml(LayoutXaml));
        Content = _rootGrid;
        ThemeHelper.ApplyToWindowRoot(_rootGrid);

        _sessionsListView = FindName<ListView>("SessionsListView");
        _statusTextBlock = FindName<TextBlock>("StatusTextBlock");
        _detailTextBlock = FindName<TextBlock>("DetailTextBlock");
        _emailTextBox = FindName<TextBox>("EmailTextBox");
        // These calls replace the plain Content text in the layout with an icon and label, so the
        // XAML text is never what shows.
        FindName<Button>("ReloadButton").Content = UiDecor.CreateButtonContent(Symbol.Refresh, "Reload", 8d);
        FindName<Button>("ExportButton").Content = UiDecor.CreateButtonContent(Symbol.Save, "Export", 8d);
        FindName<Button>("EmailButton").Content = UiDecor.CreateButtonContent(Symbol.Mail, "Send Email", 8d);
        FindName<Button>("CloseButton").Content = UiDecor.CreateButtonContent(Symbol.Cancel, "Close", 8d);

        // Both lists bind straight to the view model's collections. This window never adds rows
        // itself, so the rows appear as the server's replies fill those collections.
        _sessionsListView.ItemsSource = _viewModel.ChatRecordSessions;
        FindName<ListView>("MessagesListView").ItemsSource = _viewModel.ChatRecordMessages;
        _sessionsListView.SelectionChanged += SessionsListView_SelectionChanged;
        FindName<Button>("ReloadButton").Click += (_, _) => LoadSessions();
        FindName<Button>("ExportButton").Click += ExportButton_Click;
        FindName<Button>("EmailButton").Click += EmailButton_Click;
        FindName<Button>("CloseButton").Click += (_, _) => Close();

        WindowHelpers.ConfigureWindow(this, visitorUserId is null ? "Chat Records" : "Chat Records - " + visitorUserId, 980, 620);
        // Sessions are requested once on open. Reload repeats the same request.
        LoadSessions();
    }

    private void LoadSessions()
    {
        var sent = _visitorUserId is null
            ? _viewModel.LoadAgentChatRecords()
            : _viewModel.LoadVisitorChatRecords(_visitorUserId);
        // The bool only says whether a request went out. Nothing in this window replaces "Loading
        // sessions ..." when the reply arrives, so it stays until another action here sets the
        // status.
        _statusTextBlock.Text = sent ? "Loading sessions ..." : "The desk is not connected.";
    }

    private void SessionsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Also reached when the selection is cleared, for example when the sessions list is
        // emptied. The detail pane then keeps the last session's text.
        if (_sessionsListView.SelectedItem is not ChatRecordSession session)
        {
            return;
        }

        // Three lines: "#id | started | duration", then visitor, email, location, platform and IP,
        // then the page URL alone.
        _detailTextBlock.Text = $"#{session.SessionId} | {session.StartedLabel} | {session.DurationLabel}\n"
            + $"{session.VisitorName} {session.Email} | {session.Location} | {session.Platform} | {session.IpAddress}\n{session.PageUrl}";
        // On success the status is emptied, which clears an earlier "not connected" message.
        _statusTextBlock.Text = _viewModel.LoadChatRecordMessages(session) ? string.Empty : "The desk is not connected.";
    }

    private void EmailButton_Click(object sender, RoutedEventArgs e)
    {
        if (_sessionsListView.SelectedItem is not ChatRecordSession session)
        {
            _statusTextBlock.Text = "Select a session first.";
            return;
        }

        _statusTextBlock.Text = _viewModel.EmailChatRecordTranscript(_emailTextBox.Text, session)
            ? "Transcript sent to " + _emailTextBox.Text.Trim() + "."
            : "Type an e-mail address, and connect the desk.";
    }

    /// <summary>Puts the listed sessions on the clipboard as CSV.</summary>
    private void ExportButton_Click(object sender, RoutedEventArgs e)
    {
        // Copies whatever sessions are listed at this moment, even while a load is pending. With
        // none listed, the status reads "0 sessions copied as CSV.".
        var data = new Windows.ApplicationModel.DataTransfer.DataPackage();
        data.SetText(RecordsExport.BuildCsv(_viewModel.ChatRecordSessions));
        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(data);
        _statusTextBlock.Text = _viewModel.ChatRecordSessions.Count + " sessions copied as CSV.";
    }

    /// <summary>
    /// A name missing from the layout gives null here rather than an exception, and the first use
    /// of the field then throws. An element of another type makes the cast throw.
    /// </summary>
    private T FindName<T>(string name) where T : class
        => (T)_rootGrid.FindName(name);
}

/*
 * Browses and edits a tree of canned replies loaded as XML through the view model, where dir
 * elements become folders and msg elements become replies. The XML is parsed into CannedEntry
 * nodes held in _roots, which the TreeView shows directly. Choosing a node loads it into the
 * editor boxes, and each edit is written straight back to that node. Save rebuilds the XML from
 * _roots and sends it through the view model. The _dirty flag is shared by edits, adds, deletes,
 * loads and saves, and it lets the window refuse one close while changes are unsaved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using RalmeMex.WinUI3.Services;
using RalmeMex.WinUI3.ViewModels;
using WinRtColor = Windows.UI.Color;

namespace RalmeMex.WinUI3;

/// <summary>
/// Organizes the admin canned-response library. The library is a server-side tree of folders
/// (&lt;dir&gt;) holding responses (&lt;msg&gt;); this window browses it, saves the whole tree
/// back to the server, and can push the selected reply into the agent composer.
/// </summary>
public sealed class LegacyCannedResponsesWindow : Window
{
    /// <summary>
    /// Each x:Name here is looked up by the constructor, so renaming one here means renaming it
    /// there too. The tree's item template binds Children, Glyph, GlyphBrush and DisplayLabel on
    /// CannedEntry.
    /// </summary>
    private const string LayoutXaml = """
<Grid
    xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
    xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"
    Background="#F3F3F3">
    <Grid.RowDefinitions>
        <RowDefinition Height="Auto" />
        <RowDefinition Height="*" />
        <RowDefinition Height="Auto" />
    </Grid.RowDefinitions>

    <Border Padding="8,6" Background="#EFEFEF" BorderBrush="#C9C9C9" BorderThickness="0,0,0,1">
        <StackPanel Orientation="Horizontal" Spacing="8">
            <Button x:Name="NewFolderButton" Content="New Folder" Padding="10,3" />
            <Button x:Name="NewResponseButton" Content="New Response" Padding="10,3" />
            <Button x:Name="DeleteButton" Content="Delete" Padding="10,3" />
            <Button x:Name="SaveButton" Content="Save to Server" Padding="10,3" />
            <Button x:Name="InsertButton" Content="Insert into reply" Padding="10,3" />
            <Button x:Name="CloseButton" Content="Close" Padding="10,3" />
        </StackPanel>
    </Border>

    <Grid Grid.Row="1" Margin="8">
        <Grid.ColumnDefinitions>
            <ColumnDefinition Width="320" />
            <ColumnDefinition Width="8" />
            <ColumnDefinition Width="*" />
        </Grid.ColumnDefinitions>

        <Border Grid.Column="0" Background="White" BorderBrush="#C9C9C9" BorderThickness="1">
            <TreeView x:Name="CannedTreeView" SelectionMode="Single">
                <TreeView.ItemTemplate>
                    <DataTemplate>
                        <TreeViewItem ItemsSource="{Binding Children}" IsExpanded="True">
                            <StackPanel Orientation="Horizontal" Spacing="6">
                                <FontIcon FontSize="13" Glyph="{Binding Glyph}" Foreground="{Binding GlyphBrush}" />
                                <TextBlock Text="{Binding DisplayLabel}" />
                            </StackPanel>
                        </TreeViewItem>
                    </DataTemplate>
                </TreeView.ItemTemplate>
            </TreeView>
        </Border>

        <Border Grid.Column="2" Background="White" BorderBrush="#C9C9C9" BorderThickness="1">
            <Grid Margin="12,10,12,12" RowSpacing="6">
                <Grid.RowDefinitions>
                    <RowDefinition Height="Auto" />
                    <RowDefinition Height="Auto" />
                    <RowDefinition Height="Auto" />
                    <RowDefinition Height="Auto" />
                    <RowDefinition Height="Auto" />
                    <RowDefinition Height="*" />
                </Grid.RowDefinitions>
                <TextBlock x:Name="EditorTitleTextBlock" FontSize="16" FontWeight="SemiBold" Text="Select a folder or response" />
                <TextBlock Grid.Row="1" Foreground="#666666" FontSize="12" Text="Name" />
                <TextBox x:Name="NameTextBox" Grid.Row="2" IsEnabled="False" />
                <TextBlock x:Name="ShortcutLabel" Grid.Row="3" Foreground="#666666" FontSize="12" Text="Shortcut (typed after / in the composer)" />
                <TextBox x:Name="ShortcutTextBox" Grid.Row="4" IsEnabled="False" />
                <TextBox
                    x:Name="ReplyTextBox"
                    Grid.Row="5"
                    AcceptsReturn="True"
                    IsEnabled="False"
                    PlaceholderText="Response text"
                    TextWrapping="Wrap"
                    VerticalAlignment="Stretch" />
            </Grid>
        </Border>
    </Grid>

    <Border Grid.Row="2" Padding="8,4" Background="#EFEFEF" BorderBrush="#C9C9C9" BorderThickness="0,1,0,0">
        <TextBlock x:Name="StatusTextBlock" Foreground="#666666" FontSize="12" Text="Loading canned responses from the server..." />
    </Border>
</Grid>
""";

    private readonly AgentWorkspaceViewModel _viewModel;
    private readonly Grid _rootGrid;
    private readonly TreeView _treeView;
    private readonly TextBox _nameTextBox;
    private readonly TextBox _shortcutTextBox;
    private readonly TextBox _replyTextBox;
    private readonly TextBlock _editorTitleTextBlock;
    private readonly TextBlock _statusTextBlock;
    private readonly AppWindow? _appWindow;
    /// <summary>
    /// Top-level entries, used as the TreeView's ItemsSource, so adding or removing items updates
    /// the tree. Entries in it have a null Parent.
    /// </summary>
    private readonly ObservableCollection<CannedEntry> _roots = new();

    /// <summary>
    /// The node the editor writes to; null when nothing is selected or the selected node was just
    /// deleted.
    /// </summary>
    private CannedEntry? _selected;
    /// <summary>
    /// Set while LoadEditor fills the text boxes so that Editor_TextChanged ignores the TextChanged
    /// events this raises.
    /// </summary>
    private bool _loadingEditor;
    /// <summary>
    /// True after any local edit, add or delete; cleared only by a completed load or a successful
    /// save.
    /// </summary>
    private bool _dirty;

    public LegacyCannedResponsesWindow(AgentWorkspaceViewModel viewModel)
    {
        _viewModel = viewModel;

        // The markup goes through ThemePalette.MapXaml before XamlReader parses it, and every
        // later FindName lookup searches this grid.
        _rootGrid = (Grid)XamlReader.Load(ThemePalette.MapXaml(LayoutXaml));
        Content = _rootGrid;
        ThemeHelper.ApplyToWindowRoot(_rootGrid);

        _treeView = FindName<TreeView>("CannedTreeView");
        _nameTextBox = FindName<TextBox>("NameTextBox");
        _shortcutTextBox = FindName<TextBox>("ShortcutTextBox");
        _replyTextBox = FindName<TextBox>("ReplyTextBox");
        _editorTitleTextBlock = FindName<TextBlock>("EditorTitleTextBlock");
        _statusTextBlock = FindName<TextBlock>("StatusTextBlock");

        FindName<Button>("NewFolderButton").Content = UiDecor.CreateButtonContent(Symbol.NewFolder, "New Folder", 8);
        FindName<Button>("NewResponseButton").Content = UiDecor.CreateButtonContent(Symbol.Add, "New Response", 8);
        FindName<Button>("DeleteButton").Content = UiDecor.CreateButtonContent(Symbol.Delete, "Delete", 8);
        FindName<Button>("SaveButton").Content = UiDecor.CreateButtonContent(Symbol.Save, "Save to Server", 8);
        FindName<Button>("InsertButton").Content = UiDecor.CreateButtonContent(Symbol.Forward, "Insert into reply", 8);
        FindName<Button>("CloseButton").Content = UiDecor.CreateButtonContent(Symbol.Cancel, "Close", 8);

        _treeView.ItemsSource = _roots;
        _treeView.SelectionChanged += TreeView_SelectionChanged;
        // Invoking an item reloads the editor even when that item is already selected, which
        // SelectionChanged alone would not do.
        _treeView.ItemInvoked += (_, args) =>
        {
            if (args.InvokedItem is CannedEntry entry)
            {
                LoadEditor(entry);
            }
        };
        _nameTextBox.TextChanged += Editor_TextChanged;
        _shortcutTextBox.TextChanged += Editor_TextChanged;
        _replyTextBox.TextChanged += Editor_TextChanged;

        FindName<Button>("NewFolderButton").Click += (_, _) => AddEntry(isFolder: true);
        FindName<Button>("NewResponseButton").Click += (_, _) => AddEntry(isFolder: false);
        FindName<Button>("DeleteButton").Click += DeleteButton_Click;
        FindName<Button>("SaveButton").Click += SaveButton_Click;
        FindName<Button>("InsertButton").Click += InsertButton_Click;
        FindName<Button>("CloseButton").Click += (_, _) => Close();

        _appWindow = WindowHelpers.ConfigureWindow(
            this,
            "Organize Canned Responses",
            900,
            600,
            resizable: true,
            minimizable: true,
            alwaysOnTop: false);

        if (_appWindow is not null)
        {
            // The first close with unsaved changes is cancelled and _dirty is cleared, so a second
            // close goes through. Any edit in between sets _dirty again and restarts this cycle.
            _appWindow.Closing += (_, eventArgs) =>
            {
                if (_dirty)
                {
                    eventArgs.Cancel = true;
                    _statusTextBlock.Text = "You have unsaved changes - press Save to Server first, or delete your edits and close again.";
                    _dirty = false; // let the next X press through
                }
            };
        }

        // Started without awaiting; LoadFromServerAsync catches its own exceptions and reports
        // them in the status bar.
        _ = LoadFromServerAsync();
    }

    private async Task LoadFromServerAsync()
    {
        try
        {
            string xml = await _viewModel.LoadCannedXmlAsync();
            // Cleared before parsing, so if the XML fails to parse the tree stays empty and only
            // the error message is shown.
            _roots.Clear();
            if (!string.IsNullOrWhiteSpace(xml))
            {
                XElement root = XElement.Parse(xml);
                // The root element's name is not checked on load; only its children are read, and
                // any that are neither dir nor msg are skipped.
                foreach (XElement element in root.Elements())
                {
                    CannedEntry? entry = ParseEntry(element, parent: null);
                    if (entry is not null)
                    {
                        _roots.Add(entry);
                    }
                }
            }

            _dirty = false;
            _statusTextBlock.Text = $"{CountResponses(_roots)} responses in {_roots.Count} top-level entries. Changes are local until you press Save to Server.";
        }
        catch (Exception error)
        {
            _statusTextBlock.Text = "Could not load the canned library: " + error.Message;
        }
    }

    private static CannedEntry? ParseEntry(XElement element, CannedEntry? parent)
    {
        // Recurses through nested dir elements and sets Parent on each child, which AddEntry and
        // DeleteButton_Click rely on. A missing name falls back to "Folder" or "Reply", and Hidden
        // is true only when hide is exactly "1".
        if (element.Name.LocalName == "dir")
        {
            var folder = new CannedEntry
            {
                IsFolder = true,
                Name = (string?)element.Attribute("name") ?? "Folder",
                Hidden = (string?)element.Attribute("hide") == "1",
                Parent = parent,
            };
            foreach (XElement child in element.Elements())
            {
                CannedEntry? childEntry = ParseEntry(child, folder);
                if (childEntry is not null)
                {
                    folder.Children.Add(childEntry);
                }
            }

            return folder;
        }

        if (element.Name.LocalName == "msg")
        {
            return new CannedEntry
            {
                IsFolder = false,
                Name = (string?)element.Attribute("name") ?? "Reply",
                Shortcut = (string?)element.Attribute("shortcut") ?? string.Empty,
                Hidden = (string?)element.Attribute("hide") == "1",
                Text = element.Value,
                Parent = parent,
            };
        }

        // Unknown elements yield null and are dropped, so they are also missing from the next
        // save.
        return null;
    }

    /// <summary>
    /// Inverse of ParseEntry. A msg always gets a shortcut attribute, even an empty one, while hide
    /// is written only when Hidden is true. The reply text becomes the element's text content and
    /// is escaped by XElement.
    /// </summary>
    private static XElement SerializeEntry(CannedEntry entry)
    {
        if (entry.IsFolder)
        {
            var folder = new XElement("dir", new XAttribute("name", entry.Name));
            if (entry.Hidden)
            {
                folder.Add(new XAttribute("hide", "1"));
            }

            foreach (CannedEntry child in entry.Children)
            {
                folder.Add(SerializeEntry(child));
            }

            return folder;
        }

        var message = new XElement("msg", new XAttribute("name", entry.Name), new XAttribute("shortcut", entry.Shortcut));
        if (entry.Hidden)
        {
            message.Add(new XAttribute("hide", "1"));
        }

        message.Value = entry.Text;
        return message;
    }

    /// <summary>
    /// Folders count zero themselves and add their children. For example, roots [folder{reply,
    /// reply}, reply] give 2 + 1 = 3.
    /// </summary>
    private static int CountResponses(IEnumerable<CannedEntry> entries)
    {
        var count = 0;
        foreach (CannedEntry entry in entries)
        {
            count += entry.IsFolder ? CountResponses(entry.Children) : 1;
        }

        return count;
    }

    private void TreeView_SelectionChanged(TreeView sender, TreeViewSelectionChangedEventArgs args)
    {
        LoadEditor(_treeView.SelectedItem as CannedEntry);
    }

    private void LoadEditor(CannedEntry? entry)
    {
        _selected = entry;
        // try/finally makes sure the guard is cleared even if setting a text box throws; otherwise
        // every later edit would be ignored.
        _loadingEditor = true;
        try
        {
            bool any = _selected is not null;
            // Folders keep only the name box enabled. Their Shortcut and Text stay empty, so the
            // disabled boxes show empty strings.
            bool responseSelected = _selected is { IsFolder: false };
            _nameTextBox.IsEnabled = any;
            _shortcutTextBox.IsEnabled = responseSelected;
            _replyTextBox.IsEnabled = responseSelected;
            _editorTitleTextBlock.Text = _selected is null
                ? "Select a folder or response"
                : _selected.IsFolder ? "Folder: " + _selected.Name : _selected.Name;
            _nameTextBox.Text = _selected?.Name ?? string.Empty;
            _shortcutTextBox.Text = _selected?.Shortcut ?? string.Empty;
            _replyTextBox.Text = _selected?.Text ?? string.Empty;
        }
        finally
        {
            _loadingEditor = false;
        }
    }

    private void Editor_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_loadingEditor || _selected is null)
        {
            return;
        }

        // All three fields are copied on every keystroke in any box. For a folder this writes back
        // the empty shortcut and reply boxes.
        _selected.Name = _nameTextBox.Text;
        // Leading and trailing spaces are removed, then leading slashes. For example, "  /hi " is
        // stored as "hi", and the label shows "Name  (/hi)".
        _selected.Shortcut = _shortcutTextBox.Text.Trim().TrimStart('/');
        _selected.Text = _replyTextBox.Text;
        // Needed because only the Name setter raises DisplayLabel. A shortcut change would not
        // update the tree label without this call. The editor title is not refreshed here.
        _selected.RefreshLabel();
        _dirty = true;
        _statusTextBlock.Text = "Unsaved changes - press Save to Server to publish them to every console.";
    }

    private void AddEntry(bool isFolder)
    {
        var entry = new CannedEntry
        {
            IsFolder = isFolder,
            Name = isFolder ? "New folder" : "New response",
            Text = isFolder ? string.Empty : "Type the reply text here.",
        };
        // If a folder is selected, the new entry goes inside it. If a reply is selected, it
        // becomes that reply's sibling. With nothing selected, or with a top-level reply selected,
        // it goes to _roots. The new entry is not selected automatically.
        CannedEntry? targetParent = _selected is { IsFolder: true } ? _selected : _selected?.Parent;
        if (targetParent is not null)
        {
            entry.Parent = targetParent;
            targetParent.Children.Add(entry);
        }
        else
        {
            _roots.Add(entry);
        }

        _dirty = true;
        _statusTextBlock.Text = (isFolder ? "Folder" : "Response") + " added - select it in the tree to edit, then Save to Server.";
    }

    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        if (_selected is null)
        {
            return;
        }

        CannedEntry? parent = _selected.Parent;
        if (parent is not null)
        {
            // Removing a folder removes its whole subtree, because the children live only in its
            // Children collection.
            parent.Children.Remove(_selected);
        }
        else
        {
            _roots.Remove(_selected);
        }

        _statusTextBlock.Text = $"Deleted {(_selected.IsFolder ? "folder" : "response")} '{_selected.Name}' - press Save to Server to publish.";
        // With _selected null, Editor_TextChanged ignores typing in the boxes, which still show
        // the deleted node's text, until another node is chosen.
        _selected = null;
        _dirty = true;
    }

    private async void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Writes the whole tree, not a diff, so the server copy is replaced by exactly what
            // _roots holds.
            var root = new XElement("cm");
            foreach (CannedEntry entry in _roots)
            {
                root.Add(SerializeEntry(entry));
            }

            _statusTextBlock.Text = "Saving to the server...";
            // DisableFormatting keeps the XML writer from adding indentation whitespace. If this
            // call throws, _dirty keeps its earlier value and the close guard still applies.
            await _viewModel.SaveCannedXmlAsync(root.ToString(SaveOptions.DisableFormatting));
            _dirty = false;
            _statusTextBlock.Text = $"Saved. {CountResponses(_roots)} responses are live for every agent and console.";
        }
        catch (Exception error)
        {
            _statusTextBlock.Text = "Save failed: " + error.Message;
        }
    }

    private void InsertButton_Click(object sender, RoutedEventArgs e)
    {
        // Only replies can be inserted; with a folder or nothing selected, the click does nothing.
        if (_selected is { IsFolder: false })
        {
            _viewModel.UseReplyPreset(new Models.SavedReply
            {
                Name = _selected.Name,
                Text = _selected.Text,
                Shortcut = _selected.Shortcut,
            });
            _statusTextBlock.Text = "'" + _selected.Name + "' was inserted into the reply box.";
        }
    }

    private T FindName<T>(string name) where T : class
    {
        // Uses a direct cast, so an element of the wrong type throws InvalidCastException, while a
        // name that is not found returns null.
        return (T)_rootGrid.FindName(name);
    }

    /// <summary>
    /// One tree node, either a folder or a reply, chosen by IsFolder when the node is created.
    /// Parent and Children are kept in step by the window: ParseEntry and AddEntry set Parent when
    /// adding a child.
    /// </summary>
    public sealed class CannedEntry : ObservableObject
    {
        private string _name = string.Empty;

        public bool IsFolder { get; init; }

        public bool Hidden { get; set; }

        public CannedEntry? Parent { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                // DisplayLabel is derived from Name, so its change is raised only when SetProperty
                // reports that the name actually changed.
                if (SetProperty(ref _name, value))
                {
                    RaisePropertyChanged(nameof(DisplayLabel));
                }
            }
        }

        public string Shortcut { get; set; } = string.Empty;

        public string Text { get; set; } = string.Empty;

        public ObservableCollection<CannedEntry> Children { get; } = new();

        public string DisplayLabel
        {
            get
            {
                if (IsFolder)
                {
                    return Name;
                }

                // Folders show only their name. A reply adds its shortcut after two spaces with
                // one slash, for example "Greeting  (/hi)". Leading slashes are trimmed again here
                // because ParseEntry keeps the attribute as read.
                return string.IsNullOrEmpty(Shortcut) ? Name : Name + "  (/" + Shortcut.TrimStart('/') + ")";
            }
        }

        public string Glyph => IsFolder ? "\uE8B7" : "\uE8BD";

        /// <summary>
        /// A new brush is created on each read; the only difference between folders and replies is
        /// the colour.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Brush GlyphBrush => new Microsoft.UI.Xaml.Media.SolidColorBrush(
            IsFolder
                ? WinRtColor.FromArgb(255, 201, 138, 44)
                : WinRtColor.FromArgb(255, 46, 94, 158));

        /// <summary>
        /// Called after Shortcut changes, since that auto-property raises no change notification of
        /// its own.
        /// </summary>
        public void RefreshLabel()
        {
            RaisePropertyChanged(nameof(DisplayLabel));
        }
    }
}

/*
 * Edits canned responses grouped into categories, stored either as a local XML file under the
 * user's application data folder or as a server setting named CannedMessages. _categories is the
 * one in-memory model. Each load fills it through LoadFromXml or AddDefaultCategory, then
 * RebuildTree redraws the TreeView from it. Each edit changes the model, writes the whole set back
 * with SaveCannedMessages and rebuilds the tree. Shared loading is asynchronous:
 * LoadSharedMessages sends a request and shows a placeholder category until OnChatEvent receives
 * the reply. Tree nodes hold only text, so a selection is mapped back to the model by position and
 * by name.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using WinRT.Interop;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace RalmeMex.Views.Windows
{
    public sealed partial class CannedWindow : Window
    {
        /// <summary>
        /// The model behind the tree. Its order must match CategoriesTreeView.RootNodes, because a
        /// selected message is found by its index in the tree.
        /// </summary>
        private readonly List<CannedCategory> _categories = new();
        /// <summary>
        /// References into _categories, cleared whenever the model is reloaded so an edit never
        /// targets an item that is no longer shown.
        /// </summary>
        private CannedItem? _selectedItem;
        private CannedCategory? _selectedCategory;
        /// <summary>
        /// True reads and writes the local canned.xml; false uses the server setting. OnChatEvent
        /// checks this to ignore a reply that arrives after switching back to local.
        /// </summary>
        private bool _useLocal = true;

        public CannedWindow()
        {
            this.InitializeComponent();
            Title = "Canned Responses";
            ExtendsContentIntoTitleBar = false;
            SystemBackdrop = new MicaBackdrop();

            // The shared set comes back from the server as a setting.
            AppState.AppClient?.AttachAllEvent(OnChatEvent);
            // Unsubscribes when the window closes, so the client's event stops calling into a
            // closed window.
            Closed += (_, _) => AppState.AppClient?.DetachAllEvent(OnChatEvent);

            // Default to local mode
            _useLocal = true;
            // The toggle is set from the field before the first load, so the indicator, the toggle
            // and the loaded data agree from the start.
            LocalModeToggle.IsChecked = _useLocal;
            UpdateModeIndicator();
            LoadCannedMessages();
        }

        private void UpdateModeIndicator()
        {
            // Shared mode is shown with Warning severity because saves there go to the server
            // setting rather than to the local file.
            if (_useLocal)
            {
                ModeInfoBar.Title = "Local";
                ModeInfoBar.Message = "Editing local canned messages";
                ModeInfoBar.Severity = InfoBarSeverity.Informational;
            }
            else
            {
                ModeInfoBar.Title = "Shared";
                ModeInfoBar.Message = "Editing shared server canned messages";
                ModeInfoBar.Severity = InfoBarSeverity.Warning;
            }
        }

        private void LocalModeToggle_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate state (null) counts as shared
            // mode.
            _useLocal = LocalModeToggle.IsChecked == true;
            UpdateModeIndicator();
            LoadCannedMessages();
        }

        // --- Data loading ---

        private void LoadCannedMessages()
        {
            // The tree is cleared here as well as in RebuildTree, so nothing from the previous
            // mode stays visible while the shared request is pending.
            _categories.Clear();
            CategoriesTreeView.RootNodes.Clear();
            _selectedItem = null;
            _selectedCategory = null;

            if (_useLocal)
            {
                LoadLocalMessages();
            }
            else
            {
                LoadSharedMessages();
            }

            RebuildTree();
        }

        private void LoadLocalMessages()
        {
            // Same location that SaveCannedMessages writes to:
            // ApplicationData\RalmeMex\canned.xml.
            var localPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "RalmeMex", "canned.xml");

            if (File.Exists(localPath))
            {
                try
                {
                    var doc = new XmlDocument();
                    doc.Load(localPath);
                    LoadFromXml(doc);
                }
                catch (Exception ex)
                {
                    // Keep a copy of the unreadable file so a later save does not replace the only copy.
                    try { File.Copy(localPath, localPath + ".bak", true); } catch { }
                    // The error text replaces what UpdateModeIndicator set and stays until the
                    // mode is toggled. The window then continues with one empty "General"
                    // category.
                    ModeInfoBar.Title = "Local";
                    ModeInfoBar.Message = $"Could not read local canned messages: {ex.Message}";
                    ModeInfoBar.Severity = InfoBarSeverity.Error;
                    AddDefaultCategory();
                }
            }
            else
            {
                AddDefaultCategory();
            }
        }

        private void LoadSharedMessages()
        {
            // Request shared canned messages from server
            var client = AppState.AppClient;
            // With no client there is no request and no reply, so shared mode keeps only the
            // placeholder. Saving then does nothing, because SaveCannedMessages also uses
            // AppClient?.
            if (client != null)
            {
                // The answer replaces this lone "General" category (OnChatEvent).
                client.LoadSetting("CannedMessages");
            }
            // Added even when a request was sent, so the tree is never empty while waiting for the
            // reply.
            AddDefaultCategory();
        }

        /// <summary>The server's answer to LoadSetting: LSAGENT_COMMAND SETTING CannedMessages xml.</summary>
        private void OnChatEvent(string name, string type, object info1, object info2, object info3)
        {
            // Accepts only a RAWSTCMSG / LSAGENT_COMMAND event whose info1 is a string array
            // ["SETTING", "CannedMessages", xml, ...] while in shared mode. Any other event, or a
            // late reply after switching to local, is dropped before the model is touched.
            if (_useLocal || name != "RAWSTCMSG" || type != "LSAGENT_COMMAND" || info1 is not string[] args
                || args.Length < 3 || args[0] != "SETTING" || args[1] != "CannedMessages")
                return;
            // Drops the placeholder "General" that LoadSharedMessages added, so the reply replaces
            // the model instead of being appended to it.
            _categories.Clear();
            _selectedItem = null;
            _selectedCategory = null;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(args[2]);
                LoadFromXml(doc);
            }
            catch { /* nothing shared yet */ }
            // An empty reply, or one that does not parse, still leaves one "General" category to
            // add responses to.
            if (_categories.Count == 0) AddDefaultCategory();
            RebuildTree();
        }

        /// <summary>
        /// Reads only the direct children of the root element, whatever that root is named. Each
        /// &lt;folder&gt; becomes a category (no name gives "Untitled"). Each &lt;msg&gt; becomes
        /// an item whose missing name or shortcut is read as an empty string. Other elements are
        /// ignored. Example: &lt;cm&gt;&lt;msg name="Hi"&gt;Hello&lt;/msg&gt;&lt;folder
        /// name="A"/&gt;&lt;/cm&gt; gives a "General" category holding Hi, followed by an empty
        /// category A.
        /// </summary>
        private void LoadFromXml(XmlDocument doc)
        {
            var root = doc.DocumentElement;
            if (root == null) return;

            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name == "folder")
                {
                    var category = new CannedCategory
                    {
                        Name = node.Attributes?["name"]?.Value ?? "Untitled"
                    };
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        // Only messages directly inside a folder are read. Deeper nesting is
                        // skipped.
                        if (child.Name == "msg")
                        {
                            category.Items.Add(new CannedItem
                            {
                                Title = child.Attributes?["name"]?.Value ?? "",
                                Shortcut = child.Attributes?["shortcut"]?.Value ?? "",
                                Text = child.InnerText
                            });
                        }
                    }
                    _categories.Add(category);
                }
                else if (node.Name == "msg")
                {
                    // Top-level messages go to the first category
                    if (_categories.Count == 0) AddDefaultCategory();
                    // A top-level message goes into whichever category is first, which may be a
                    // folder read earlier rather than a new "General".
                    _categories[0].Items.Add(new CannedItem
                    {
                        Title = node.Attributes?["name"]?.Value ?? "",
                        Shortcut = node.Attributes?["shortcut"]?.Value ?? "",
                        Text = node.InnerText
                    });
                }
            }
        }

        private void AddDefaultCategory()
        {
            _categories.Add(new CannedCategory { Name = "General" });
        }

        // --- Tree management ---

        private void RebuildTree()
        {
            CategoriesTreeView.RootNodes.Clear();
            foreach (var cat in _categories)
            {
                // Content is only the category name. The tree keeps no link to the CannedCategory
                // object.
                var catNode = new TreeViewNode { Content = cat.Name, IsExpanded = true };
                foreach (var item in cat.Items)
                {
                    // Titles may repeat, so two nodes can show the same text. Selection tells them
                    // apart by position, not by title.
                    var msgNode = new TreeViewNode { Content = item.Title };
                    catNode.Children.Add(msgNode);
                }
                CategoriesTreeView.RootNodes.Add(catNode);
            }
        }

        /// <summary>
        /// Searches categories and items in list order and returns the first item with an equal
        /// title, or null when none matches.
        /// </summary>
        private CannedItem? FindItemByTitle(string? title)
        {
            foreach (var cat in _categories)
                foreach (var item in cat.Items)
                    if (item.Title == title) return item;
            return null;
        }

        /// <summary>
        /// With duplicate names the earliest category in _categories is returned.
        /// </summary>
        private CannedCategory? FindCategoryByName(string? name)
        {
            foreach (var cat in _categories)
                if (cat.Name == name) return cat;
            return null;
        }

        // --- XML operations ---

        private XmlDocument BuildXmlDocument()
        {
            // Writes the format LoadFromXml reads and Import requires: <cm><folder name="..."><msg
            // name="..." shortcut="...">text</msg></folder></cm>.
            var doc = new XmlDocument();
            var root = doc.CreateElement("cm");
            doc.AppendChild(root);

            foreach (var cat in _categories)
            {
                var catEl = doc.CreateElement("folder");
                catEl.SetAttribute("name", cat.Name);
                foreach (var item in cat.Items)
                {
                    var msgEl = doc.CreateElement("msg");
                    msgEl.SetAttribute("name", item.Title);
                    // An empty shortcut is left out entirely and reads back as "", so a save and
                    // load round trip keeps the same value.
                    if (!string.IsNullOrEmpty(item.Shortcut))
                        msgEl.SetAttribute("shortcut", item.Shortcut);
                    // InnerText escapes markup characters, so message text is stored and read back
                    // literally.
                    msgEl.InnerText = item.Text;
                    catEl.AppendChild(msgEl);
                }
                root.AppendChild(catEl);
            }
            return doc;
        }

        /// <summary>
        /// Rewrites the whole set on every edit, with no merging, to the target of the current
        /// mode. Exceptions from Directory.CreateDirectory or doc.Save are not caught here and
        /// reach the calling handler.
        /// </summary>
        private void SaveCannedMessages()
        {
            var doc = BuildXmlDocument();
            if (_useLocal)
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var dir = Path.Combine(appData, "RalmeMex");
                Directory.CreateDirectory(dir);
                doc.Save(Path.Combine(dir, "canned.xml"));
            }
            else
            {
                AppState.AppClient?.SaveSetting("CannedMessages", doc.OuterXml);
            }
        }

        // --- Event handlers ---

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Falls back to the first category when none is selected. It returns only when every
            // category has been deleted.
            var targetCategory = _selectedCategory ?? (_categories.Count > 0 ? _categories[0] : null);
            if (targetCategory == null) return;

            var newItem = new CannedItem
            {
                Title = ResponseTitleBox.Text?.Trim() ?? "New Response",
                Shortcut = ShortcutBox.Text?.Trim() ?? "",
                Text = ResponseTextBox.Text?.Trim() ?? ""
            };
            if (string.IsNullOrEmpty(newItem.Title))
                newItem.Title = "New Response";

            // Appended at the end of the category. The selection and the input boxes are left as
            // they were.
            targetCategory.Items.Add(newItem);
            SaveCannedMessages();
            RebuildTree();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedItem == null) return;

            // Unlike AddButton_Click, no default title is applied here. A blank box stores an
            // empty title.
            _selectedItem.Title = ResponseTitleBox.Text?.Trim() ?? _selectedItem.Title;
            _selectedItem.Shortcut = ShortcutBox.Text?.Trim() ?? "";
            _selectedItem.Text = ResponseTextBox.Text?.Trim() ?? "";

            SaveCannedMessages();
            RebuildTree();
        }

        private async void RenameCategoryButton_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedCategory == null) return;

            // Starts from the current name. Duplicate names are accepted, and FindCategoryByName
            // then resolves them to the earliest category.
            var nameBox = new TextBox
            {
                Text = _selectedCategory.Name,
                PlaceholderText = "Category name"
            };
            nameBox.SelectAll();
            var dialog = new ContentDialog
            {
                Title = "Rename Category",
                Content = nameBox,
                PrimaryButtonText = "Rename",
                CloseButtonText = "Cancel",
                XamlRoot = Content.XamlRoot
            };
            var result = await dialog.ShowAsync();
            if (result == ContentDialogResult.Primary)
            {
                // A blank or whitespace name cancels the rename, the same as pressing Cancel.
                var newName = nameBox.Text?.Trim();
                if (!string.IsNullOrEmpty(newName))
                {
                    _selectedCategory.Name = newName;
                    SaveCannedMessages();
                    RebuildTree();
                }
            }
        }

        private async void DeleteCategoryButton_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedCategory == null) return;

            var dialog = new ContentDialog
            {
                Title = "Delete Category",
                Content = $"Are you sure you want to delete the category \"{_selectedCategory.Name}\" and all its messages?",
                PrimaryButtonText = "Delete",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close,
                XamlRoot = Content.XamlRoot
            };
            var result = await dialog.ShowAsync();
            if (result == ContentDialogResult.Primary)
            {
                // Removed by reference, together with all its items. The list may become empty,
                // and then AddButton_Click does nothing until a category is created.
                _categories.Remove(_selectedCategory);
                _selectedCategory = null;
                _selectedItem = null;
                // The boxes are emptied together with the selection, so a later Save click has no
                // stale item to write to.
                ResponseTitleBox.Text = "";
                ShortcutBox.Text = "";
                ResponseTextBox.Text = "";
                SaveCannedMessages();
                RebuildTree();
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedItem == null) return;

            foreach (var cat in _categories)
            {
                // Removed by reference, so only the selected object goes, even if another item has
                // the same title.
                if (cat.Items.Remove(_selectedItem))
                    break;
            }
            _selectedItem = null;
            ResponseTitleBox.Text = "";
            ShortcutBox.Text = "";
            ResponseTextBox.Text = "";
            SaveCannedMessages();
            RebuildTree();
        }

        private async void AddCategoryButton_Click(object sender, RoutedEventArgs e)
        {
            var nameBox = new TextBox { PlaceholderText = "Category name" };
            var dialog = new ContentDialog
            {
                Title = "New Category",
                Content = nameBox,
                PrimaryButtonText = "Create",
                CloseButtonText = "Cancel",
                XamlRoot = Content.XamlRoot
            };
            var result = await dialog.ShowAsync();
            if (result == ContentDialogResult.Primary)
            {
                var name = nameBox.Text?.Trim();
                if (!string.IsNullOrEmpty(name))
                {
                    _categories.Add(new CannedCategory { Name = name });
                    SaveCannedMessages();
                    RebuildTree();
                }
            }
        }

        private async void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            var picker = new FileOpenPicker { SuggestedStartLocation = PickerLocationId.DocumentsLibrary };
            picker.FileTypeFilter.Add(".xml");
            // A desktop WinUI window must give the picker its window handle before the picker is
            // shown.
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));

            var file = await picker.PickSingleFileAsync();
            if (file != null)
            {
                try
                {
                    var doc = new XmlDocument();
                    doc.Load(file.Path);
                    // Only import checks the root name. Local and shared loading accept any root
                    // element.
                    if (doc.DocumentElement?.Name != "cm")
                    {
                        var errDialog = new ContentDialog
                        {
                            Title = "Import Error",
                            Content = "Invalid canned messages file format. Root element must be <cm>.",
                            CloseButtonText = "OK",
                            XamlRoot = Content.XamlRoot
                        };
                        await errDialog.ShowAsync();
                        return;
                    }
                    // The import replaces the current set instead of merging with it, then saves
                    // it straight to the current mode's target, either the local file or the
                    // server.
                    _categories.Clear();
                    _selectedItem = null;
                    _selectedCategory = null;
                    LoadFromXml(doc);
                    SaveCannedMessages();
                    RebuildTree();
                }
                catch (Exception ex)
                {
                    var errDialog = new ContentDialog
                    {
                        Title = "Import Error",
                        Content = $"Failed to import: {ex.Message}",
                        CloseButtonText = "OK",
                        XamlRoot = Content.XamlRoot
                    };
                    await errDialog.ShowAsync();
                }
            }
        }

        private async void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            var picker = new FileSavePicker { SuggestedStartLocation = PickerLocationId.DocumentsLibrary };
            picker.FileTypeChoices.Add("XML Files", new List<string> { ".xml" });
            picker.SuggestedFileName = "canned-responses";
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));

            var file = await picker.PickSaveFileAsync();
            if (file != null)
            {
                try
                {
                    var doc = BuildXmlDocument();
                    // The whole current set is written to the chosen file, replacing its contents.
                    doc.Save(file.Path);
                }
                catch (Exception ex)
                {
                    var errDialog = new ContentDialog
                    {
                        Title = "Export Error",
                        Content = $"Failed to export: {ex.Message}",
                        CloseButtonText = "OK",
                        XamlRoot = Content.XamlRoot
                    };
                    await errDialog.ShowAsync();
                }
            }
        }

        private void CategoriesTreeView_ItemInvoked(TreeView sender, TreeViewItemInvokedEventArgs args)
        {
            // Nodes hold only display text. Items are resolved by their position in the tree;
            // categories by matching that text, so the first category with an equal name wins.
            if (args.InvokedItem is not TreeViewNode node) return;

            // A node with children or at the top level is a category
            if (node.Children.Count > 0 || CategoriesTreeView.RootNodes.Contains(node))
            {
                // This is a category node
                _selectedCategory = FindCategoryByName(node.Content?.ToString());
                _selectedItem = null;
                ResponseTitleBox.Text = "";
                ShortcutBox.Text = "";
                ResponseTextBox.Text = "";
            }
            else
            {
                // This is a message item
                var parentNode = node.Parent;
                // Example: the third message under the second category gives catIndex 1 and
                // itemIndex 2, which selects _categories[1].Items[2]. This relies on RebuildTree
                // having run after every change to _categories.
                var catIndex = parentNode != null ? CategoriesTreeView.RootNodes.IndexOf(parentNode) : -1;
                var itemIndex = parentNode != null ? parentNode.Children.IndexOf(node) : -1;
                // Any index out of range gives null instead of throwing, and then the boxes keep
                // their previous contents.
                _selectedItem = catIndex >= 0 && catIndex < _categories.Count && itemIndex >= 0
                    && itemIndex < _categories[catIndex].Items.Count
                    ? _categories[catIndex].Items[itemIndex] : null;
                _selectedCategory = FindCategoryByName(node.Parent?.Content?.ToString());

                if (_selectedItem != null)
                {
                    ResponseTitleBox.Text = _selectedItem.Title;
                    ShortcutBox.Text = _selectedItem.Shortcut;
                    ResponseTextBox.Text = _selectedItem.Text;
                }
            }
        }
    }
}

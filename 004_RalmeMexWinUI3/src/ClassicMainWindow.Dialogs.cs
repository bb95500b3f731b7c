/*
 * Builds and shows the window's modal dialogs in code: a free-text prompt, an admin-only broadcast
 * editor, a visitor detail card with a clipboard copy button, a keyboard shortcut table, a plain
 * message box and a password prompt that opens a session. Every dialog is a ContentDialog bound to
 * _rootGrid.XamlRoot, so the root grid must already be in the visual tree when any of them is
 * shown. Results go back into ViewModel: the broadcast calls SendAgentAnnouncement, the visitor
 * card reads VisitorFacts and VisitorPages, and the password prompt calls EnsureSessionAsync and
 * then ScanSelectedAsync. The broadcast path reuses ShowInfoDialogAsync to report a refusal or a
 * failed send.
 */
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Windowing;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics;
using Windows.Storage;
using System.Threading.Tasks;
using WinRT.Interop;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;

namespace RalmeMex.WinUI3;

public sealed partial class ClassicMainWindow : Window
{
    /// <summary>
    /// Returns the trimmed text when OK is chosen and null on Cancel or any other close, so "  abc
    /// " yields "abc". A blank entry yields an empty string rather than null, so callers must tell
    /// empty input apart from cancellation.
    /// </summary>
    private async Task<string?> ShowPromptAsync(string title, string placeholder, string initial)
    {
        TextBox box = new TextBox { Text = initial, PlaceholderText = placeholder, MinWidth = 300 };
        ContentDialog dialog = new ContentDialog
        {
            Title = title,
            Content = box,
            PrimaryButtonText = "OK",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = _rootGrid.XamlRoot
        };
        ContentDialogResult result = await dialog.ShowAsync();
        return result == ContentDialogResult.Primary ? box.Text.Trim() : null;
    }

    /// Broadcast an announcement to every connected agent (admins only).
    private async void OnSendAgentsAnnouncement()
    {
        // The admin check runs before the editor is built, so non-admins get an explanation
        // instead of an editor whose send would fail.
        if (!ViewModel.IsAdminAgent)
        {
            await ShowInfoDialogAsync("Send Announcement",
                "Only an administrator account can broadcast announcements to the team.");
            return;
        }
        // AcceptsReturn lets Enter insert a line break in the message instead of triggering the
        // default Broadcast button.
        TextBox box = new TextBox
        {
            PlaceholderText = "Message shown to every connected agent",
            MinWidth = 380,
            MinHeight = 90,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap
        };
        ContentDialog dialog = new ContentDialog
        {
            Title = "Send announcement to all agents",
            Content = box,
            PrimaryButtonText = "Broadcast",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = _rootGrid.XamlRoot
        };
        // Only the Broadcast button sends. The untrimmed text goes to SendAgentAnnouncement, and a
        // false result from it is shown as a failure dialog.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            if (!ViewModel.SendAgentAnnouncement(box.Text))
                await ShowInfoDialogAsync("Send Announcement",
                    "Could not send — you must be a connected administrator and the message must not be empty.");
        }
    }

    /// Modal that shows the visitor's details plus a copy-to-clipboard action.
    private async Task ShowVisitorCardDialogAsync(VisitorSummary visitor)
    {
        // The dialog title is a horizontal panel with an optional flag image followed by the
        // visitor name, so a visitor with no flag image shows the name alone.
        StackPanel root = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        if (visitor.CountryFlagImage is not null)
        {
            root.Children.Add(new Image
            {
                Width = 22,
                Height = 15,
                Source = visitor.CountryFlagImage,
                VerticalAlignment = VerticalAlignment.Center
            });
        }

        root.Children.Add(new TextBlock
        {
            Text = visitor.Name,
            FontWeight = FontWeights.SemiBold,
            FontSize = 16,
            VerticalAlignment = VerticalAlignment.Center
        });

        StackPanel content = new StackPanel { Spacing = 3, MinWidth = 380 };
        // The rows come from the view model's current VisitorFacts, while the Copy details text is
        // built from the visitor argument through VisitorCard.BuildPlainText.
        foreach (ConversationFact fact in ViewModel.VisitorFacts)
        {
            Grid row = new Grid { ColumnSpacing = 10 };
            // The label column is fixed at 104 pixels and the value column takes the remaining
            // width, wrapping long values and allowing them to be selected.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(104) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.Children.Add(new TextBlock
            {
                Text = fact.Label,
                Foreground = CreateSolidBrush(0x66, 0x66, 0x66),
                FontSize = 12
            });

            TextBlock valueBlock = new TextBlock
            {
                Text = fact.Value,
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                IsTextSelectionEnabled = true
            };
            Grid.SetColumn(valueBlock, 1);
            row.Children.Add(valueBlock);
            content.Children.Add(row);
        }

        // The "Visited pages" heading is added only when at least one page exists, so an empty
        // list leaves no orphan heading.
        if (ViewModel.VisitorPages.Count > 0)
        {
            content.Children.Add(new TextBlock
            {
                Text = "Visited pages",
                FontWeight = FontWeights.SemiBold,
                FontSize = 12,
                Margin = new Thickness(0, 8, 0, 2)
            });
            foreach (ConversationPageVisit visit in ViewModel.VisitorPages)
            {
                content.Children.Add(new TextBlock
                {
                    Text = visit.Url,
                    FontSize = 12,
                    Foreground = CreateSolidBrush(0x2E, 0x5E, 0x9E),
                    TextWrapping = TextWrapping.Wrap,
                    IsTextSelectionEnabled = true
                });
            }
        }

        // MaxHeight caps the card at 460 pixels, and a longer fact or page list scrolls vertically
        // inside the dialog.
        ScrollViewer scroller = new ScrollViewer
        {
            Content = content,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            MaxHeight = 460
        };

        // A "Copy details" action so the whole visitor card can be pasted elsewhere.
        ContentDialog dialog = new ContentDialog
        {
            Title = root,
            Content = scroller,
            PrimaryButtonText = "Copy details",
            CloseButtonText = "Close",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = _rootGrid.XamlRoot
        };
        dialog.PrimaryButtonClick += (_, args) =>
        {
            args.Cancel = true; // keep the dialog open after copying
            // A clipboard failure is swallowed, and the button then keeps its "Copy details" text,
            // so the only sign of failure is the missing confirmation.
            try
            {
                DataPackage data = new DataPackage();
                data.SetText(VisitorCard.BuildPlainText(visitor));
                Clipboard.SetContent(data);
                // The new label stays for the rest of the dialog's life, so later clicks copy
                // again without visibly changing anything.
                dialog.PrimaryButtonText = "Copied ✓";
            }
            catch
            {
            }
        };
        await dialog.ShowAsync();
    }

    private async Task ShowShortcutHelpAsync()
    {
        (string Keys, string Action)[] rows =
        {
            ("Ctrl+Tab / Ctrl+Shift+Tab", "Next / previous conversation"),
            ("Ctrl+1 … Ctrl+9", "Jump to the Nth conversation"),
            ("Enter", "Send the reply (composer / agents chat)"),
            ("F1", "This shortcut list")
        };
        // A two-column grid gets one auto-height row per tuple. Index i places the key text in
        // column 0 and the wrapping action text in column 1 of the same row.
        Grid grid = new Grid { ColumnSpacing = 18, RowSpacing = 6 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        for (int i = 0; i < rows.Length; i++)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TextBlock keys = new TextBlock { Text = rows[i].Keys, FontWeight = FontWeights.SemiBold, FontSize = 13 };
            TextBlock action = new TextBlock { Text = rows[i].Action, FontSize = 13, TextWrapping = TextWrapping.Wrap };
            Grid.SetRow(keys, i);
            Grid.SetRow(action, i);
            Grid.SetColumn(action, 1);
            grid.Children.Add(keys);
            grid.Children.Add(action);
        }

        ContentDialog dialog = new ContentDialog
        {
            Title = UiText.T("dlg.shortcuts", "Keyboard shortcuts"),
            Content = grid,
            CloseButtonText = UiText.T("btn.close", "Close"),
            XamlRoot = _rootGrid.XamlRoot
        };
        // Any exception from ShowAsync is ignored, for example when WinUI refuses because another
        // ContentDialog is already open. In that case the help simply does not appear.
        try { await dialog.ShowAsync(); } catch { }
    }

    private async Task ShowInfoDialogAsync(string title, string content)
    {
        // The title icon is the symbol UiDecor recommends for this title, or Help when
        // TryGetRecommendedSymbol returns no value.
        ContentDialog dialog = new ContentDialog
        {
            Title = UiDecor.CreateDialogTitle(UiDecor.TryGetRecommendedSymbol(title).GetValueOrDefault(Symbol.Help), title, null),
            XamlRoot = _rootGrid.XamlRoot,
            CloseButtonText = "Close"
        };
        // The width is fixed at 500 and horizontal scrolling is disabled, so long messages wrap at
        // word boundaries and scroll vertically beyond 560 pixels.
        dialog.Content = UiDecor.CreateDialogSurface(
            new ScrollViewer
            {
                Width = 500,
                MaxHeight = 560,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = new TextBlock { Text = content, TextWrapping = TextWrapping.WrapWholeWords }
            });
        await dialog.ShowAsync();
    }

    /// <summary>
    /// This is async void and is called fire-and-forget. Exceptions from EnsureSessionAsync are not
    /// caught here, unlike those from the later scan.
    /// </summary>
    private async void PromptPasswordAsync()
    {
        PasswordBox box = new PasswordBox
        {
            PlaceholderText = UiText.T("dlg.password", "Chat password"),
            MinWidth = 300
        };
        ContentDialog dialog = new ContentDialog
        {
            Title = UiText.T("dlg.password.required", "Password required"),
            Content = box,
            PrimaryButtonText = UiText.T("btn.connect", "Connect"),
            CloseButtonText = UiText.T("btn.cancel", "Cancel"),
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = _rootGrid.XamlRoot
        };
        UiDecor.FinalizeDialog(dialog, UiText.T("dlg.password.required", "Password required"), null);
        ContentDialogResult result = await dialog.ShowAsync();
        // Cancel or any non-primary close stops before a session is attempted.
        if (result != ContentDialogResult.Primary) return;
        LiveSession? session = await ViewModel.EnsureSessionAsync(box.Password);
        // A null session ends the flow without a message, and the selected item is scanned only
        // after a session is obtained.
        if (session is null) return;
        // Errors from ScanSelectedAsync are swallowed, so a failed scan leaves the session open
        // and shows nothing to the user.
        try { await ViewModel.ScanSelectedAsync(); } catch { }
    }
}

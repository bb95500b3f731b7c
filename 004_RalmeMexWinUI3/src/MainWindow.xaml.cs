/*
 * Code-behind for the main desk window. It creates the workspace view model, makes it the data
 * context of the root layout, and passes most button clicks straight to one view-model method.
 * Work that touches the window or the system is done here instead: always-on-top, minimize and
 * restore, the clipboard, opening links with the shell, launching calls and loading the embedded
 * web view. These steps are usually followed by a view-model call that records the new state. Two
 * dialogs are built in code, settings and customer notes; each edits copies of view-model values
 * and applies them only when its primary button is pressed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Microsoft.UI.Xaml.Controls;
using WinRT.Interop;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.ViewModels;

namespace RalmeMex.WinUI3;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Holds null when no window handle was available at construction; ApplyAlwaysOnTop and
    /// ApplyBackgroundMode then do nothing.
    /// </summary>
    private readonly AppWindow? _appWindow;

    /// <summary>
    /// Casts the data context on every access, so it depends on the constructor having set it
    /// first. Any other object placed in RootLayout.DataContext would make this cast throw.
    /// </summary>
    private AgentWorkspaceViewModel ViewModel => (AgentWorkspaceViewModel)RootLayout.DataContext;

    public MainWindow()
    {
        // Must run first, because RootLayout and VisitorWebView come from the markup and are null
        // until it runs.
        InitializeComponent();

        var viewModel = new AgentWorkspaceViewModel();
        RootLayout.DataContext = viewModel;
        // Only ActiveWebUri changes are acted on; see ViewModel_PropertyChanged. The handler is
        // removed in MainWindow_Closed.
        viewModel.PropertyChanged += ViewModel_PropertyChanged;

        // Runs after InitializeComponent so the window handle lookup can succeed. A null result
        // only turns off the presenter-based window features.
        _appWindow = TryGetAppWindow();
        Activated += MainWindow_Activated;
        Closed += MainWindow_Closed;
        // PropertyChanged reports only later changes, so the web view is synced once here to match
        // the starting ActiveWebUri.
        RefreshWebWorkspace();
    }

    private void ConnectButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ToggleConnection();
    }

    private void VoiceCallMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // LaunchCallAsync is async void; it catches launch and dialog errors itself, so nothing
        // reaches this handler.
        LaunchCallAsync("voice");
    }

    private void VideoCallMenuItem_Click(object sender, RoutedEventArgs e)
    {
        LaunchCallAsync("video");
    }

    /// <summary>
    /// Builds two links that share one call id and differ in role and remote label. The caller link
    /// opens in the default browser, and the callee link goes to the clipboard so it can be pasted
    /// into chat. Guid format "N" gives 32 hex digits and [..18] keeps the first 18, so a call id
    /// is "c-" plus 18 hex characters, 20 in all. The mode value is placed into the query as given:
    /// "voice" or "video".
    /// </summary>
    private async void LaunchCallAsync(string mode)
    {
        var callId = "c-" + Guid.NewGuid().ToString("N")[..18];
        var baseUrl = ResolveCallBaseUrl();
        var callerUrl = $"{baseUrl}webrtc-call.aspx?call_id={callId}&role=caller&mode={mode}&remote=Visitor";
        var calleeUrl = $"{baseUrl}webrtc-call.aspx?call_id={callId}&role=callee&mode={mode}&remote=Operator";

        // Clipboard failures are swallowed on purpose so the call still launches. The info dialog
        // shows the callee link as text either way, so it can still be copied by hand.
        try
        {
            var pkg = new Windows.ApplicationModel.DataTransfer.DataPackage();
            pkg.SetText(calleeUrl);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(pkg);
        }
        catch { }

        try
        {
            // A bad URI or a launch exception jumps to the catch block. In that case the info
            // dialog is not shown.
            await Windows.System.Launcher.LaunchUriAsync(new Uri(callerUrl));

            // A ContentDialog needs a XamlRoot to show in WinUI 3; here it comes from the window's
            // content.
            var info = new ContentDialog
            {
                Title = mode == "video" ? "Video call started" : "Voice call started",
                Content = $"The call window opened in your default browser.\n\nThe visitor's join link has been copied to your clipboard. Paste it into the chat:\n\n{calleeUrl}",
                CloseButtonText = "OK",
                XamlRoot = Content.XamlRoot
            };
            await info.ShowAsync();
        }
        catch (Exception ex)
        {
            // Shows only the exception message, with no retry. The clipboard may already hold the
            // callee link at this point.
            var error = new ContentDialog
            {
                Title = "Could not start call",
                Content = ex.Message,
                CloseButtonText = "OK",
                XamlRoot = Content.XamlRoot
            };
            await error.ShowAsync();
        }
    }

    /// <summary>
    /// Returns a fixed base that ends with a slash. LaunchCallAsync appends the page name directly,
    /// so the slash must stay.
    /// </summary>
    private string ResolveCallBaseUrl()
    {
        return "https://chat-desk.example/calls/";
    }

    /// <summary>
    /// Every control starts from the current view-model values, and edits change only the controls.
    /// Nothing reaches the view model unless Save passes validation in the PrimaryButtonClick
    /// handler; closing the dialog discards all edits.
    /// </summary>
    private async void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        // Stays collapsed until TryApplyConnectionOptions rejects the input. It then shows the
        // returned error text in red below the proxy fields.
        var proxyValidationText = new TextBlock
        {
            TextWrapping = TextWrapping.WrapWholeWords,
            Foreground = new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(255, 198, 53, 47)),
            Visibility = Visibility.Collapsed
        };

        var ralmeMexIdBox = new TextBox
        {
            Header = "RalmeMex ID",
            PlaceholderText = "e.g. 12345678",
            Text = ViewModel.RalmeMexId
        };

        var secureConnectionToggle = new ToggleSwitch
        {
            Header = "Use secure connection for chat (HTTPS)",
            IsOn = ViewModel.SecureConnectionEnabled
        };

        var webSocketToggle = new ToggleSwitch
        {
            Header = "Enable WebSocket protocol",
            IsOn = ViewModel.WebSocketEnabled
        };

        var useProxyToggle = new ToggleSwitch
        {
            Header = "Use custom proxy",
            IsOn = ViewModel.UseCustomProxy
        };

        var proxyHostBox = new TextBox
        {
            Header = "Proxy address",
            PlaceholderText = "proxy.example.com",
            Text = ViewModel.ProxyHost
        };

        var proxyPortBox = new TextBox
        {
            Header = "Proxy port",
            PlaceholderText = "8080",
            Text = ViewModel.ProxyPort
        };

        var proxyUserNameBox = new TextBox
        {
            Header = "User name",
            Text = ViewModel.ProxyUserName
        };

        var proxyPasswordBox = new PasswordBox
        {
            Header = "Password",
            Password = ViewModel.ProxyPassword
        };

        var proxyDomainBox = new TextBox
        {
            Header = "Domain (optional)",
            Text = ViewModel.ProxyDomain
        };

        // Lists the view model's presence options and preselects the current one. A null selection
        // at save time leaves presence unchanged.
        var presenceCombo = new ComboBox
        {
            Header = "Presence",
            ItemsSource = ViewModel.PresenceOptions,
            SelectedItem = ViewModel.SelectedPresence
        };

        var notificationsToggle = new ToggleSwitch
        {
            Header = "Desktop notifications",
            IsOn = ViewModel.NotificationsEnabled
        };

        var soundToggle = new ToggleSwitch
        {
            Header = "Chat sounds",
            IsOn = ViewModel.SoundEnabled
        };

        var aiAssistToggle = new ToggleSwitch
        {
            Header = "AI assist pilot",
            IsOn = ViewModel.AiAssistEnabled
        };

        // Disables the five proxy fields when the proxy is off, but keeps their text. Those values
        // are still passed to TryApplyConnectionOptions on save.
        void ApplyProxyFieldState()
        {
            var enabled = useProxyToggle.IsOn;
            proxyHostBox.IsEnabled = enabled;
            proxyPortBox.IsEnabled = enabled;
            proxyUserNameBox.IsEnabled = enabled;
            proxyPasswordBox.IsEnabled = enabled;
            proxyDomainBox.IsEnabled = enabled;
        }

        // Starts with the view model's summary text. Once any watched control changes,
        // RefreshConnectionSummary replaces it with the local format.
        var connectionSummaryText = new TextBlock
        {
            Text = ViewModel.ConnectionOptionsSummary,
            TextWrapping = TextWrapping.WrapWholeWords
        };

        // Rebuilds the summary from the live controls. Example: ID " 42 ", HTTPS on, WebSocket
        // off, proxy off gives "Desk 42 | HTTPS chat enabled | WebSocket disabled | Proxy off".
        // With the proxy on, host "p" and port "8080", the last part becomes "Proxy p:8080". A
        // blank or whitespace ID gives "Desk ID not set". User name, password and domain are not
        // part of the summary and have no change handlers.
        void RefreshConnectionSummary()
        {
            var deskLabel = string.IsNullOrWhiteSpace(ralmeMexIdBox.Text)
                ? "Desk ID not set"
                : $"Desk {ralmeMexIdBox.Text.Trim()}";
            var chatLabel = secureConnectionToggle.IsOn ? "HTTPS chat enabled" : "HTTPS chat disabled";
            var socketLabel = webSocketToggle.IsOn ? "WebSocket enabled" : "WebSocket disabled";

            connectionSummaryText.Text = useProxyToggle.IsOn
                ? $"{deskLabel} | {chatLabel} | {socketLabel} | Proxy {proxyHostBox.Text.Trim()}:{proxyPortBox.Text.Trim()}"
                : $"{deskLabel} | {chatLabel} | {socketLabel} | Proxy off";
        }

        // The proxy toggle drives both field enablement and the summary. The other handlers below
        // only refresh the summary.
        useProxyToggle.Toggled += (_, _) =>
        {
            ApplyProxyFieldState();
            RefreshConnectionSummary();
        };
        ralmeMexIdBox.TextChanged += (_, _) => RefreshConnectionSummary();
        secureConnectionToggle.Toggled += (_, _) => RefreshConnectionSummary();
        webSocketToggle.Toggled += (_, _) => RefreshConnectionSummary();
        proxyHostBox.TextChanged += (_, _) => RefreshConnectionSummary();
        proxyPortBox.TextChanged += (_, _) => RefreshConnectionSummary();

        // Called once before the dialog opens so the enabled state of the fields matches the
        // starting toggle value.
        ApplyProxyFieldState();

        var connectionStack = new StackPanel { Spacing = 10 };
        connectionStack.Children.Add(new TextBlock { Text = "CONNECTION OPTIONS" });
        connectionStack.Children.Add(new TextBlock
        {
            Text = "The legacy login started with RalmeMex ID. The native shell keeps that desk identity here alongside secure chat, WebSocket, and proxy settings.",
            TextWrapping = TextWrapping.WrapWholeWords
        });
        connectionStack.Children.Add(ralmeMexIdBox);
        connectionStack.Children.Add(connectionSummaryText);
        connectionStack.Children.Add(secureConnectionToggle);
        connectionStack.Children.Add(webSocketToggle);
        connectionStack.Children.Add(useProxyToggle);
        connectionStack.Children.Add(proxyHostBox);
        connectionStack.Children.Add(proxyPortBox);
        connectionStack.Children.Add(proxyUserNameBox);
        connectionStack.Children.Add(proxyPasswordBox);
        connectionStack.Children.Add(proxyDomainBox);
        connectionStack.Children.Add(proxyValidationText);

        var topmostToggle = new ToggleSwitch
        {
            Header = "Pin window on top",
            IsOn = ViewModel.AlwaysOnTopEnabled
        };

        var focusModeToggle = new ToggleSwitch
        {
            Header = "Focus mode",
            IsOn = ViewModel.FocusModeEnabled
        };

        var workspaceStack = new StackPanel { Spacing = 10 };
        workspaceStack.Children.Add(new TextBlock { Text = "WORKSPACE SETTINGS" });
        workspaceStack.Children.Add(new TextBlock
        {
            Text = "A native replacement for desk-level utility toggles that used to be spread across WinForms surfaces.",
            TextWrapping = TextWrapping.WrapWholeWords
        });
        workspaceStack.Children.Add(presenceCombo);
        workspaceStack.Children.Add(notificationsToggle);
        workspaceStack.Children.Add(soundToggle);
        workspaceStack.Children.Add(aiAssistToggle);
        workspaceStack.Children.Add(focusModeToggle);
        workspaceStack.Children.Add(topmostToggle);

        var companyWebsiteButton = new Button
        {
            Content = "Open company site"
        };

        // UseShellExecute lets the shell open the site URL with its default handler. Exceptions
        // from Process.Start are not caught here.
        companyWebsiteButton.Click += (_, _) =>
        {
            Process.Start(new ProcessStartInfo(ViewModel.CompanyWebsite)
            {
                UseShellExecute = true
            });
        };

        var aboutStack = new StackPanel { Spacing = 8 };
        aboutStack.Children.Add(new TextBlock { Text = "ABOUT" });
        aboutStack.Children.Add(new TextBlock { Text = ViewModel.AboutConsoleName });
        aboutStack.Children.Add(new TextBlock { Text = ViewModel.AboutVersion });
        aboutStack.Children.Add(new TextBlock { Text = ViewModel.AboutDeveloper, TextWrapping = TextWrapping.WrapWholeWords });
        aboutStack.Children.Add(new TextBlock { Text = ViewModel.AboutCopyright, TextWrapping = TextWrapping.WrapWholeWords });
        aboutStack.Children.Add(companyWebsiteButton);

        var licenseStack = new StackPanel { Spacing = 8 };
        licenseStack.Children.Add(new TextBlock { Text = ViewModel.LicenseHeadline });
        licenseStack.Children.Add(new TextBlock
        {
            Text = ViewModel.LicenseBody,
            TextWrapping = TextWrapping.WrapWholeWords
        });
        licenseStack.Children.Add(new TextBlock
        {
            Text = "Migration status: the WinUI shell now covers the main desk, while licensing, tray behavior, and deployment still depend on the legacy client.",
            TextWrapping = TextWrapping.WrapWholeWords
        });

        // Save is the default button, so Enter triggers validation. The scroll viewer caps the
        // height at 680 so the four sections scroll together.
        var dialog = new ContentDialog
        {
            Title = "Settings and desktop info",
            PrimaryButtonText = "Save settings",
            CloseButtonText = "Close",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = RootLayout.XamlRoot,
            Content = new ScrollViewer
            {
                Width = 560,
                MaxHeight = 680,
                Content = new StackPanel
                {
                    Spacing = 18,
                    Children =
                    {
                        new TextBlock
                        {
                            Text = "This native settings hub now covers the old connection options, about, and license utility surfaces.",
                            TextWrapping = TextWrapping.WrapWholeWords
                        },
                        connectionStack,
                        workspaceStack,
                        aboutStack,
                        licenseStack
                    }
                }
            }
        };

        // Connection options are validated and applied first. If they are rejected, args.Cancel
        // keeps the dialog open with the error shown, and none of the later settings are applied.
        // If they are accepted, presence, the four plain toggles and pin-on-top are applied in
        // that order.
        dialog.PrimaryButtonClick += (_, args) =>
        {
            // Hides any error from an earlier attempt before validating again.
            proxyValidationText.Visibility = Visibility.Collapsed;

            if (!ViewModel.TryApplyConnectionOptions(
                    ralmeMexIdBox.Text,
                    secureConnectionToggle.IsOn,
                    webSocketToggle.IsOn,
                    useProxyToggle.IsOn,
                    proxyHostBox.Text,
                    proxyPortBox.Text,
                    proxyUserNameBox.Text,
                    proxyPasswordBox.Password,
                    proxyDomainBox.Text,
                    out var connectionError))
            {
                proxyValidationText.Text = connectionError;
                proxyValidationText.Visibility = Visibility.Visible;
                args.Cancel = true;
                return;
            }

            // SetPresence is called only when a string is selected and it differs from the current
            // presence. This avoids a call when presence has not changed.
            if (presenceCombo.SelectedItem is string presence && presence != ViewModel.SelectedPresence)
            {
                ViewModel.SetPresence(presence);
            }

            // These four are written back every time, even if they did not change, so their
            // setters run on each save.
            ViewModel.NotificationsEnabled = notificationsToggle.IsOn;
            ViewModel.SoundEnabled = soundToggle.IsOn;
            ViewModel.AiAssistEnabled = aiAssistToggle.IsOn;
            ViewModel.FocusModeEnabled = focusModeToggle.IsOn;

            // The window change and the view-model record move together, and only when the value
            // really changed. This is the same pairing PinWindowButton_Click uses.
            if (topmostToggle.IsOn != ViewModel.AlwaysOnTopEnabled)
            {
                ApplyAlwaysOnTop(topmostToggle.IsOn);
                ViewModel.SetAlwaysOnTop(topmostToggle.IsOn);
            }
        };

        // When Close is chosen the primary handler never runs, so the view model keeps its old
        // values.
        await dialog.ShowAsync();
    }

    private void ResetWorkspaceFiltersButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ResetWorkspaceFilters();
    }

    private void QueueSweepButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.StartQueueSweep();
    }

    private void PrepareHybridDeskButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.PrepareHybridDesk();
    }

    private void ReviewFollowUpsButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ReviewFollowUps();
    }

    private void PinWindowButton_Click(object sender, RoutedEventArgs e)
    {
        // Toggle pattern: read the current flag, apply the opposite to the window, then record it.
        // If _appWindow is null the window stays as it is, but the view-model flag still flips.
        var nextValue = !ViewModel.AlwaysOnTopEnabled;
        ApplyAlwaysOnTop(nextValue);
        ViewModel.SetAlwaysOnTop(nextValue);
    }

    private void LockWorkspaceButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.LockWorkspace();
    }

    private void BackgroundModeButton_Click(object sender, RoutedEventArgs e)
    {
        // Same toggle pattern; enabling minimizes the window, and disabling restores and activates
        // it.
        var nextValue = !ViewModel.BackgroundModeEnabled;
        ApplyBackgroundMode(nextValue);
        ViewModel.SetBackgroundMode(nextValue);
    }

    private async void LogOffButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ContentDialog
        {
            Title = "Log off the shift?",
            PrimaryButtonText = "Log off",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = RootLayout.XamlRoot,
            Content = new TextBlock
            {
                Text = "This signs the desk out and leaves the WinUI shell open in review mode until you reconnect.",
                TextWrapping = TextWrapping.WrapWholeWords
            }
        };

        // Cancel, Escape or any result other than Primary leaves the session as it is.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        // Undoes the window effects before LogOff. Only the window is changed here; the view-model
        // flags are not set in this handler.
        if (ViewModel.AlwaysOnTopEnabled)
        {
            ApplyAlwaysOnTop(false);
        }

        if (ViewModel.BackgroundModeEnabled)
        {
            ApplyBackgroundMode(false);
        }

        ViewModel.LogOff();
    }

    private void UnlockWorkspaceButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.UnlockWorkspace();
    }

    private void PresencePresetButton_Click(object sender, RoutedEventArgs e)
    {
        // Preset buttons carry their presence value in Tag. A sender without a string Tag is
        // ignored.
        if (sender is FrameworkElement { Tag: string presence })
        {
            ViewModel.SetPresence(presence);
        }
    }

    private void QueueInspectButton_Click(object sender, RoutedEventArgs e)
    {
        // In the queue item template each button's DataContext is its QueueRequest. A sender with
        // any other DataContext does nothing.
        if (sender is FrameworkElement { DataContext: QueueRequest request })
        {
            ViewModel.InspectQueueRequest(request);
        }
    }

    private void QueueAcceptButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: QueueRequest request })
        {
            ViewModel.AcceptQueueRequest(request);
        }
    }

    private void AssignConversationButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.HighlightSelectedConversation();
    }

    private void FlagVisitorButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.FlagSelectedVisitor();
    }

    private void SaveInternalNoteButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.SaveInternalNote();
    }

    private void ShowVisitorMapButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ShowVisitorMap();
    }

    private void ShowCoBrowseButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ShowCoBrowsePreview();
    }

    private void ReplyPresetButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: SavedReply reply })
        {
            ViewModel.UseReplyPreset(reply);
        }
    }

    private void SendReplyButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.SendReply();
    }

    private void InsertEmojiSmileButton_Click(object sender, RoutedEventArgs e)
    {
        // Passes a single emoji string to the view model; the lightning emoji in the next handler
        // is passed the same way.
        ViewModel.InsertEmoji("😊");
    }

    private void InsertEmojiBuzzButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.InsertEmoji("⚡");
    }

    private void FormatBoldButton_Click(object sender, RoutedEventArgs e)
    {
        // Bold wraps the composer selection in double asterisks, and italic uses underscores; the
        // marker strings are passed as given.
        ViewModel.WrapComposerSelection("**", "**");
    }

    private void FormatItalicButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.WrapComposerSelection("_", "_");
    }

    private void ClearComposerButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ClearComposer();
    }

    private void TransferConversationButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.TransferSelectedConversation();
    }

    private void PushSelectedUrlButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.PushSelectedUrl();
    }

    private void ResendPushUrlButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ResendCoBrowseSession();
    }

    private void StopPushUrlButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.StopCoBrowseSession();
    }

    private void SavedUrlButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: SavedUrl savedUrl })
        {
            ViewModel.UseSavedUrl(savedUrl);
        }
    }

    private void OpenPushUrlButton_Click(object sender, RoutedEventArgs e)
    {
        // An empty or whitespace result means there is no URL to open, so nothing is launched.
        var targetUrl = ViewModel.GetOpenPushUrl();
        if (string.IsNullOrWhiteSpace(targetUrl))
        {
            return;
        }

        Process.Start(new ProcessStartInfo(targetUrl)
        {
            UseShellExecute = true
        });
    }

    private void InsertPushUrlIntoReplyButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.InsertPushUrlIntoReply();
    }

    private void SaveSessionMetadataButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.SaveSessionMetadata();
    }

    private async void ManageSessionNotesButton_Click(object sender, RoutedEventArgs e)
    {
        // Each note is copied into a new SessionNoteItem, so edits in the dialog do not touch the
        // view model's notes. Cancel discards the copies; Save hands the whole draft list over at
        // the end.
        var draftNotes = new ObservableCollection<SessionNoteItem>(
            ViewModel.GetSessionNotesForSelectedConversation()
                .Select(note => new SessionNoteItem
                {
                    Title = note.Title,
                    Content = note.Content,
                    UpdatedLabel = note.UpdatedLabel
                }));

        // When the conversation has no notes but a draft exists, the draft is offered as one "Desk
        // note" item. It is stored only if the dialog is saved.
        if (draftNotes.Count == 0 && !string.IsNullOrWhiteSpace(ViewModel.SessionNoteDraft))
        {
            draftNotes.Add(new SessionNoteItem
            {
                Title = "Desk note",
                Content = ViewModel.SessionNoteDraft,
                UpdatedLabel = $"Updated {DateTime.Now:g}"
            });
        }

        var selectedNote = draftNotes.FirstOrDefault();
        // The refreshing flag is true while the code fills controls itself. Without it, setting
        // titleBox.Text would fire TextChanged, overwrite the note's Updated label and call
        // RefreshNotesList again from inside itself.
        var refreshing = false;

        var notesList = new ListView
        {
            SelectionMode = ListViewSelectionMode.Single,
            Height = 360
        };

        var titleBox = new TextBox
        {
            Header = "Title"
        };

        var contentBox = new TextBox
        {
            Header = "Note content",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 220
        };

        var updatedLabel = new TextBlock
        {
            TextWrapping = TextWrapping.WrapWholeWords
        };

        var newNoteButton = new Button { Content = "New note" };
        var deleteNoteButton = new Button { Content = "Delete note" };

        // Loads a note, or null, into the editor and records it as selectedNote. Delete is
        // disabled when no note is loaded.
        void UpdateEditor(SessionNoteItem? note)
        {
            refreshing = true;
            selectedNote = note;
            titleBox.Text = note?.Title ?? string.Empty;
            contentBox.Text = note?.Content ?? string.Empty;
            updatedLabel.Text = note is null ? "No note selected." : note.UpdatedLabel;
            deleteNoteButton.IsEnabled = note is not null;
            refreshing = false;
        }

        // Rebuilds every list item from draftNotes, each tagged with its note object. It then
        // selects the item whose Tag is the same reference as focusNote, falls back to the first
        // item, and loads that note into the editor. An empty list selects nothing, clears the
        // editor and disables Delete.
        void RefreshNotesList(SessionNoteItem? focusNote = null)
        {
            refreshing = true;
            notesList.Items.Clear();

            foreach (var note in draftNotes)
            {
                var item = new ListViewItem
                {
                    Content = new StackPanel
                    {
                        Spacing = 2,
                        Children =
                        {
                            new TextBlock
                            {
                                Text = string.IsNullOrWhiteSpace(note.Title) ? "Untitled note" : note.Title,
                                FontWeight = FontWeights.SemiBold
                            },
                            new TextBlock
                            {
                                Text = note.UpdatedLabel,
                                TextWrapping = TextWrapping.WrapWholeWords
                            }
                        }
                    },
                    Tag = note
                };

                notesList.Items.Add(item);
            }

            var itemToSelect = notesList.Items
                .OfType<ListViewItem>()
                .FirstOrDefault(item => ReferenceEquals(item.Tag, focusNote))
                ?? notesList.Items.OfType<ListViewItem>().FirstOrDefault();

            notesList.SelectedItem = itemToSelect;
            // Reset before UpdateEditor, which sets and clears the flag itself.
            refreshing = false;
            UpdateEditor((notesList.SelectedItem as ListViewItem)?.Tag as SessionNoteItem);
        }

        // Skips selection changes caused by RefreshNotesList. Only user selections load a note
        // into the editor.
        notesList.SelectionChanged += (_, _) =>
        {
            if (refreshing)
            {
                return;
            }

            UpdateEditor((notesList.SelectedItem as ListViewItem)?.Tag as SessionNoteItem);
        };

        // A title change rebuilds the list so the item header updates, and it reselects the same
        // note by reference. A blank title is listed as "Untitled note".
        titleBox.TextChanged += (_, _) =>
        {
            if (refreshing || selectedNote is null)
            {
                return;
            }

            selectedNote.Title = titleBox.Text;
            selectedNote.UpdatedLabel = $"Updated {DateTime.Now:g}";
            RefreshNotesList(selectedNote);
        };

        // Content is not shown in the list, so only the note and the editor's label are updated
        // here, without a rebuild.
        contentBox.TextChanged += (_, _) =>
        {
            if (refreshing || selectedNote is null)
            {
                return;
            }

            selectedNote.Content = contentBox.Text;
            selectedNote.UpdatedLabel = $"Updated {DateTime.Now:g}";
            updatedLabel.Text = selectedNote.UpdatedLabel;
        };

        newNoteButton.Click += (_, _) =>
        {
            // The default title counts from the current size. With two notes the new one is "Note
            // 3"; after a deletion, a later note can repeat an existing number.
            var note = new SessionNoteItem
            {
                Title = $"Note {draftNotes.Count + 1}",
                Content = string.Empty,
                UpdatedLabel = $"Updated {DateTime.Now:g}"
            };

            // New notes go to the top and are selected at once, so typing goes straight into them.
            draftNotes.Insert(0, note);
            RefreshNotesList(note);
        };

        deleteNoteButton.Click += (_, _) =>
        {
            if (selectedNote is null)
            {
                return;
            }

            // After removal the first remaining note is selected; when none remain, the editor is
            // cleared.
            draftNotes.Remove(selectedNote);
            RefreshNotesList(draftNotes.FirstOrDefault());
        };

        // First fill; it selects the first draft note, or nothing when there are none.
        RefreshNotesList(selectedNote);

        var toolbar = new Grid
        {
            ColumnSpacing = 8
        };
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        toolbar.Children.Add(newNoteButton);
        toolbar.Children.Add(deleteNoteButton);
        Grid.SetColumn(deleteNoteButton, 1);

        var listColumn = new StackPanel
        {
            Spacing = 10,
            Children =
            {
                new TextBlock
                {
                    Text = "Saved notes",
                    FontWeight = FontWeights.SemiBold
                },
                notesList,
                toolbar
            }
        };

        var editorColumn = new StackPanel
        {
            Spacing = 10,
            Children =
            {
                new TextBlock
                {
                    Text = "A native replacement for the old customer-notes form. Use it to keep multiple note items for the active session.",
                    TextWrapping = TextWrapping.WrapWholeWords
                },
                titleBox,
                contentBox,
                updatedLabel
            }
        };

        // A fixed 240-pixel list column on the left, with the editor taking the remaining width of
        // the 760-pixel grid.
        var layout = new Grid
        {
            Width = 760,
            ColumnSpacing = 14,
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(240) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            }
        };
        layout.Children.Add(listColumn);
        layout.Children.Add(editorColumn);
        Grid.SetColumn(editorColumn, 1);

        var dialog = new ContentDialog
        {
            Title = "Customer notes",
            PrimaryButtonText = "Save notes",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = RootLayout.XamlRoot,
            Content = layout
        };

        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        // The draft list replaces the stored notes in full, so deleted items and the seeded desk
        // note are applied as they stand.
        ViewModel.ReplaceSessionNotesForSelectedConversation(draftNotes);
    }

    private void MonitorConversationButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.MonitorSelectedConversation();
    }

    private void SendNudgeButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.SendNudge();
    }

    private void AttachConversationFileButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.AttachDraftFile();
    }

    private void SaveTranscriptButton_Click(object sender, RoutedEventArgs e)
    {
        // An empty or whitespace path means nothing was saved. Otherwise the saved file is opened
        // with its default shell handler.
        var savedTo = ViewModel.SaveTranscript();
        if (string.IsNullOrWhiteSpace(savedTo))
        {
            return;
        }

        Process.Start(new ProcessStartInfo(savedTo)
        {
            UseShellExecute = true
        });
    }

    private void CopyTranscriptButton_Click(object sender, RoutedEventArgs e)
    {
        var transcriptText = ViewModel.GetTranscriptPlainText();
        if (string.IsNullOrWhiteSpace(transcriptText))
        {
            return;
        }

        // Puts the plain transcript on the clipboard only when there is text to copy.
        var package = new DataPackage();
        package.SetText(transcriptText);
        Clipboard.SetContent(package);
    }

    private void OpenVisitorPageButton_Click(object sender, RoutedEventArgs e)
    {
        var pageLink = ViewModel.GetSelectedVisitorPageLink();
        if (string.IsNullOrWhiteSpace(pageLink))
        {
            return;
        }

        Process.Start(new ProcessStartInfo(pageLink)
        {
            UseShellExecute = true
        });
    }

    private void CopyVisitorEmailButton_Click(object sender, RoutedEventArgs e)
    {
        var email = ViewModel.GetSelectedVisitorEmailAddress();
        if (string.IsNullOrWhiteSpace(email))
        {
            return;
        }

        var package = new DataPackage();
        package.SetText(email);
        Clipboard.SetContent(package);
    }

    private void ShareTranscriptButton_Click(object sender, RoutedEventArgs e)
    {
        // The returned link is opened by the shell, for example in a mail client. An empty result
        // skips the launch.
        var shareLink = ViewModel.ShareTranscriptByEmail();
        if (string.IsNullOrWhiteSpace(shareLink))
        {
            return;
        }

        Process.Start(new ProcessStartInfo(shareLink)
        {
            UseShellExecute = true
        });
    }

    private void EmailVisitorButton_Click(object sender, RoutedEventArgs e)
    {
        var emailLink = ViewModel.GetSelectedVisitorEmailLink();
        if (string.IsNullOrWhiteSpace(emailLink))
        {
            return;
        }

        Process.Start(new ProcessStartInfo(emailLink)
        {
            UseShellExecute = true
        });
    }

    private void OpenPageVisitButton_Click(object sender, RoutedEventArgs e)
    {
        // Page visit buttons sit in an item template whose DataContext is the visit. Any other
        // sender is ignored.
        if (sender is not FrameworkElement { DataContext: ConversationPageVisit visit })
        {
            return;
        }

        var pageUrl = ViewModel.GetOpenPageUrl(visit);
        if (string.IsNullOrWhiteSpace(pageUrl))
        {
            return;
        }

        Process.Start(new ProcessStartInfo(pageUrl)
        {
            UseShellExecute = true
        });
    }

    private void CloseConversationButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.CloseSelectedConversation();
    }

    private void OpenWebWorkspaceButton_Click(object sender, RoutedEventArgs e)
    {
        // A null ActiveWebUri means no visitor page is loaded, so there is nothing to open
        // externally.
        if (ViewModel.ActiveWebUri is null)
        {
            return;
        }

        Process.Start(new ProcessStartInfo(ViewModel.ActiveWebUri.ToString())
        {
            UseShellExecute = true
        });
    }

    /// <summary>
    /// Any activation state other than Deactivated clears background mode in the view model.
    /// ApplyBackgroundMode is not called, so the window is left as it is.
    /// </summary>
    private void MainWindow_Activated(object sender, WindowActivatedEventArgs args)
    {
        if (args.WindowActivationState != WindowActivationState.Deactivated && ViewModel.BackgroundModeEnabled)
        {
            ViewModel.SetBackgroundMode(false);
        }
    }

    /// <summary>
    /// Only ActiveWebUri changes matter here; all other properties reach the UI through bindings.
    /// </summary>
    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AgentWorkspaceViewModel.ActiveWebUri))
        {
            RefreshWebWorkspace();
        }
    }

    /// <summary>
    /// Detaches the handler so the view model no longer holds a reference to this window through
    /// its event.
    /// </summary>
    private void MainWindow_Closed(object? sender, WindowEventArgs args)
    {
        if (RootLayout.DataContext is AgentWorkspaceViewModel viewModel)
        {
            viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
    }

    /// <summary>
    /// Maps the native window handle to a WindowId and then to its AppWindow. A zero handle returns
    /// null.
    /// </summary>
    private AppWindow? TryGetAppWindow()
    {
        var handle = WindowNative.GetWindowHandle(this);
        if (handle == IntPtr.Zero)
        {
            return null;
        }

        var windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(handle);
        return AppWindow.GetFromWindowId(windowId);
    }

    /// <summary>
    /// Only an OverlappedPresenter exposes IsAlwaysOnTop; with any other presenter the call does
    /// nothing.
    /// </summary>
    private void ApplyAlwaysOnTop(bool enabled)
    {
        if (_appWindow?.Presenter is OverlappedPresenter overlapped)
        {
            overlapped.IsAlwaysOnTop = enabled;
        }
    }

    /// <summary>
    /// Enabling minimizes the window. Disabling restores it and calls Activate so it comes back to
    /// the front.
    /// </summary>
    private void ApplyBackgroundMode(bool enabled)
    {
        if (_appWindow?.Presenter is not OverlappedPresenter overlapped)
        {
            return;
        }

        if (enabled)
        {
            overlapped.Minimize();
            return;
        }

        overlapped.Restore();
        Activate();
    }

    /// <summary>
    /// With no ActiveWebUri an inline placeholder page is shown; otherwise the web view navigates
    /// to the view model's URI.
    /// </summary>
    private void RefreshWebWorkspace()
    {
        if (ViewModel.ActiveWebUri is null)
        {
            VisitorWebView.NavigateToString("<html><body style='font-family:Segoe UI;padding:24px;color:#17324A;background:#F7FBFF;'>Select a visitor to load the web workspace.</body></html>");
            return;
        }

        VisitorWebView.Source = ViewModel.ActiveWebUri;
    }
}

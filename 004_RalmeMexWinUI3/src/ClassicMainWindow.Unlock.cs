/*
 * Handles two window events: unlocking the locked console with a password, and opening a visitor's
 * details on double-tap. To unlock, the user is asked for a password, which is compared with the
 * stored login password, or checked by a fresh live sign-in when none is stored. The workspace is
 * unlocked only on a match.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;

namespace RalmeMex.WinUI3;

public sealed partial class ClassicMainWindow : Window
{
    private async void LockButton_Click(object sender, RoutedEventArgs e)
    {
        var passwordBox = new PasswordBox
        {
            PlaceholderText = "Password",
            MinWidth = 260
        };

        var dialog = new ContentDialog
        {
            Title = "Unlock console",
            Content = passwordBox,
            PrimaryButtonText = "Unlock",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = _rootGrid.XamlRoot
        };

        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        // An empty or cancelled entry returns silently and shows no mismatch message.
        var candidatePassword = passwordBox.Password ?? string.Empty;
        if (candidatePassword.Length == 0)
        {
            return;
        }

        bool passwordMatches;
        // A stored password is compared ordinally, so case and every character must match exactly.
        if (!string.IsNullOrEmpty(_loginContext.Password))
        {
            passwordMatches = string.Equals(candidatePassword, _loginContext.Password, StringComparison.Ordinal);
        }
        else
        {
            // With no stored password, the server decides: any exception from the sign-in, for
            // whatever reason, counts as a mismatch.
            try
            {
                // Only the check is wanted: the new sign-in's client is let go at once.
                (await LiveLoginService.LoginAsync(_loginContext.RalmeMexId, _loginContext.AgentName, candidatePassword, null)).Http.Dispose();
                passwordMatches = true;
            }
            catch
            {
                passwordMatches = false;
            }
        }

        if (passwordMatches)
        {
            ViewModel.UnlockWorkspace();
        }
        else
        {
            await ShowInfoDialogAsync("Unlock console", "That password did not match. The console stays locked.");
        }
    }

    private async void VisitorsListView_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        // Takes the visitor from the tapped element's DataContext; a tap outside an item falls
        // back to the current selection, if any.
        if ((e.OriginalSource as FrameworkElement)?.DataContext is VisitorSummary visitor)
        {
            ViewModel.SelectedVisitor = visitor;
        }

        if (ViewModel.SelectedVisitor is not null)
        {
            await ShowVisitorInfoDialogAsync(ViewModel.SelectedVisitor);
        }
    }
}

/*
 * Validates a registration form when the primary button is pressed, then opens the system browser
 * at a registration page with the email and names in the query string. Each failed check shows its
 * message in the info bar and cancels the click, so the dialog stays open for correction.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.System;

namespace RalmeMex.Views.Dialogs;

public sealed partial class RegisterDialog : ContentDialog
{
    public string SiteId { get; private set; } = "";
    public string AdminPassword { get; private set; } = "";

    public RegisterDialog()
    {
        InitializeComponent();
    }

    private async void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        ErrorInfoBar.IsOpen = false;

        var email = EmailBox.Text?.Trim() ?? "";
        var confirm = ConfirmEmailBox.Text?.Trim() ?? "";
        var password = PasswordBox.Password ?? "";
        var firstName = FirstNameBox.Text?.Trim() ?? "";
        var lastName = LastNameBox.Text?.Trim() ?? "";

        // The checks stop at the first failure, so only one message shows at a time.
        if (string.IsNullOrEmpty(email))
        {
            ShowError("Please enter an email address.");
            args.Cancel = true;
            return;
        }
        if (!string.Equals(email, confirm, StringComparison.OrdinalIgnoreCase))
        {
            ShowError("Email addresses do not match.");
            args.Cancel = true;
            return;
        }
        if (string.IsNullOrEmpty(password))
        {
            ShowError("Please enter a password.");
            args.Cancel = true;
            return;
        }
        // The password is not trimmed. A five-character password is rejected and a six-character
        // one passes.
        if (password.Length < 6)
        {
            ShowError("Password must be at least 6 characters.");
            args.Cancel = true;
            return;
        }

        // Defer so the async work can complete before we close
        var deferral = args.GetDeferral();

        // Offer to subscribe in the browser
        try
        {
            // EscapeDataString keeps spaces, & or = in a value from breaking the query. Launch
            // exceptions are swallowed, and the deferral completes in finally, so the dialog
            // closes either way.
            await Launcher.LaunchUriAsync(new Uri(
                $"https://ralmemex.com/register.aspx?email={Uri.EscapeDataString(email)}&fn={Uri.EscapeDataString(firstName)}&ln={Uri.EscapeDataString(lastName)}"));
        }
        catch { }
        finally
        {
            deferral.Complete();
        }
    }

    private void ShowError(string message)
    {
        ErrorInfoBar.Message = message;
        ErrorInfoBar.IsOpen = true;
    }
}

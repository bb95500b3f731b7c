/*
 * Collects a canned response's title, shortcut and message. The primary button is blocked until
 * both the title and the message are non-blank; the shortcut is never checked.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace RalmeMex.Views.Dialogs;

public sealed partial class CannedMessageDialog : ContentDialog
{
    public string ResponseTitle { get => TitleTextBox.Text; set => TitleTextBox.Text = value; }
    public string Shortcut { get => ShortcutTextBox.Text; set => ShortcutTextBox.Text = value; }
    public string MessageContent { get => MessageTextBox.Text; set => MessageTextBox.Text = value; }
    public bool IsEditMode { get; set; }

    public CannedMessageDialog()
    {
        InitializeComponent();
        ValidationInfoBar.IsOpen = false;
    }

    /// <summary>
    /// Prefills the fields with an existing response and changes the heading. Without this call
    /// IsEditMode stays false.
    /// </summary>
    public void SetEditMode(string title, string shortcut, string message)
    {
        IsEditMode = true;
        Title = "Edit Canned Response";
        ResponseTitle = title;
        Shortcut = shortcut;
        MessageContent = message;
    }

    private void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        ValidationInfoBar.IsOpen = false;

        if (string.IsNullOrWhiteSpace(TitleTextBox.Text))
        {
            ValidationInfoBar.Message = "Please enter a title for this canned response.";
            ValidationInfoBar.IsOpen = true;
            // Setting Cancel keeps the dialog open so the agent can correct the field. The title
            // is checked before the message, so only one warning shows at a time.
            args.Cancel = true;
            TitleTextBox.Focus(FocusState.Programmatic);
            return;
        }

        if (string.IsNullOrWhiteSpace(MessageTextBox.Text))
        {
            ValidationInfoBar.Message = "Please enter the message text before saving.";
            ValidationInfoBar.IsOpen = true;
            args.Cancel = true;
            MessageTextBox.Focus(FocusState.Programmatic);
            return;
        }
    }
}

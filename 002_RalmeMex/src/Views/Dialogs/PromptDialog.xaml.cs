/*
 * Shows a one-field text prompt from a single static call. ShowAsync creates the dialog, fills its
 * message, header, default text and optional remember check box, waits for the user, and returns
 * what was typed.
 */
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage.Pickers;

namespace RalmeMex.Views.Dialogs;

public sealed partial class PromptDialog : ContentDialog
{
    public string InputValue { get; private set; }
    /// <summary>
    /// IsChecked is a nullable bool, so an indeterminate null state counts as false.
    /// </summary>
    public bool RememberChoice => RememberCheckBox.IsChecked.GetValueOrDefault();

    public PromptDialog()
    {
        InitializeComponent();
    }

    public static async Task<string> ShowAsync(
        XamlRoot xamlRoot,
        string title,
        string message,
        string defaultValue = "",
        string inputHeader = "Value",
        string placeholderText = "",
        bool showRememberOption = false,
        bool rememberDefault = false,
        string rememberText = "Remember it next time")
    {
        var dialog = new PromptDialog
        {
            XamlRoot = xamlRoot,
            Title = title
        };

        dialog.MessageText.Text = message;
        dialog.InputTextBox.Header = inputHeader;
        dialog.InputTextBox.PlaceholderText = placeholderText;
        dialog.InputTextBox.Text = defaultValue;
        // The preset default is selected so that typing replaces it outright.
        dialog.InputTextBox.SelectAll();
        dialog.RememberCheckBox.Content = rememberText;
        dialog.RememberCheckBox.IsChecked = rememberDefault;
        dialog.RememberCheckBox.Visibility = showRememberOption ? Visibility.Visible : Visibility.Collapsed;

        var result = await dialog.ShowAsync();
        // Only the primary button returns the text, and every other result returns null. Null
        // therefore means the prompt was dismissed, while an empty string is a real answer.
        return result == ContentDialogResult.Primary ? dialog.InputTextBox.Text : null;
    }
}

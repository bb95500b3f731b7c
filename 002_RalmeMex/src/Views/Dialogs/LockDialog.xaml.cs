/*
 * Shows a password lock prompt labelled with the current user name from AppState.UserName. Callers
 * read EnteredPassword after the dialog closes and call ShowError or ClearError to report a wrong
 * attempt and reset the field.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace RalmeMex.Views.Dialogs;

public sealed partial class LockDialog : ContentDialog
{
    public string EnteredPassword => PasswordBox.Password;

    public LockDialog()
    {
        InitializeComponent();
        SetLockContext(AppState.UserName);
    }

    public void ShowError(string message = "Incorrect password")
    {
        ErrorInfoBar.Message = message;
        ErrorInfoBar.IsOpen = true;
    }

    public void ClearError()
    {
        ErrorInfoBar.IsOpen = false;
        // Clearing the password as well means each retry starts from an empty box.
        PasswordBox.Password = string.Empty;
    }

    public void SetLockContext(string agentName, string hintMessage = null)
    {
        AgentNameTextBox.Text = string.IsNullOrWhiteSpace(agentName) ? "-" : agentName;
        LockHintText.Text = string.IsNullOrWhiteSpace(hintMessage)
            ? "Console will remain locked until the correct password is entered."
            : hintMessage;
    }
}

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;
using Windows.System;
using RalmeMex;

namespace RalmeMex.Views.Windows;

public sealed partial class SendMailWindow : Window
{
    public SendMailWindow()
    {
        InitializeComponent();
        SystemBackdrop = new MicaBackdrop();
        Title = "Send Email";
        AppWindow.Resize(new SizeInt32(520, 580));
    }

    public void SetRecipient(string email) => ToBox.Text = email;

    public void SetSubject(string subject) => SubjectBox.Text = subject;

    public void SetBody(string body) => BodyBox.Text = body;

    private void SendButton_Click(object sender, RoutedEventArgs e)
    {
        var to = ToBox.Text?.Trim() ?? "";
        var subject = SubjectBox.Text?.Trim() ?? "";
        var fromName = FromBox.Text?.Trim() ?? "";
        var message = BodyBox.Text?.Trim() ?? "";

        if (string.IsNullOrEmpty(to))
        {
            ShowFeedback("Please enter a recipient email address.", InfoBarSeverity.Warning);
            return;
        }
        if (string.IsNullOrEmpty(subject))
        {
            ShowFeedback("Please enter a subject.", InfoBarSeverity.Warning);
            return;
        }
        if (string.IsNullOrEmpty(message))
        {
            ShowFeedback("Please enter a message.", InfoBarSeverity.Warning);
            return;
        }

        try
        {
            var client = AppState.AppClient;
            if (client is null)
            {
                ShowFeedback("Not connected to server.", InfoBarSeverity.Error);
                return;
            }

            // Fields are tab-joined in the order to, from name, subject, message; a tab typed in
            // any field shifts the fields after it. An empty from name still leaves its slot.
            var emailDetails = $"{to}\t{fromName}\t{subject}\t{message}";
            // Success is reported once the push returns, without waiting for any server reply;
            // Send is then disabled, so a second click cannot queue the same mail twice.
            client.PushCTSMessage("LSAGENT_COMMAND", null, ["SENDMAIL", emailDetails]);
            ShowFeedback("Email sent successfully.", InfoBarSeverity.Success);
            SendButton.IsEnabled = false;
        }
        catch (Exception ex)
        {
            // Send stays enabled after a failure so the agent can retry.
            ShowFeedback($"Failed to send: {ex.Message}", InfoBarSeverity.Error);
        }
    }

    private async void UseMailClientButton_Click(object sender, RoutedEventArgs e)
    {
        var to = ToBox.Text?.Trim() ?? "";
        var subject = SubjectBox.Text?.Trim() ?? "";
        var body = BodyBox.Text?.Trim() ?? "";
        // Each part is percent-escaped so '&', '?' or line breaks in the subject or body do not
        // break the mailto query. The from name has no mailto field and is left out.
        var mailto = $"mailto:{Uri.EscapeDataString(to)}?subject={Uri.EscapeDataString(subject)}&body={Uri.EscapeDataString(body)}";

        try
        {
            await Launcher.LaunchUriAsync(new Uri(mailto));
        }
        catch (Exception ex)
        {
            ShowFeedback($"Failed to open mail client: {ex.Message}", InfoBarSeverity.Error);
        }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// The InfoBar is reused, so each call replaces the previous message.
    /// </summary>
    private void ShowFeedback(string message, InfoBarSeverity severity)
    {
        FeedbackInfoBar.Message = message;
        FeedbackInfoBar.Severity = severity;
        FeedbackInfoBar.IsOpen = true;
    }
}

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace RalmeMex.Views.Windows;

public sealed partial class SendAnnouncementWindow : Window
{
    public SendAnnouncementWindow()
    {
        InitializeComponent();
        Title = "Send Announcement";
        ExtendsContentIntoTitleBar = false;
        SystemBackdrop = new MicaBackdrop();
    }

    private void SendButton_Click(object sender, RoutedEventArgs e)
    {
        var text = AnnouncementTextBox.Text?.Trim();
        if (string.IsNullOrEmpty(text)) return;

        // The same trimmed text is passed for both arguments.
        AppState.AppClient?.SendAnnouncement(text, text);
        // Cleared only after sending, so the window stays open for another announcement.
        AnnouncementTextBox.Text = "";
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
}

/*
 * Shows whisper chats keyed by target user id. A static registry keeps at most one window per id:
 * OpenOrActivate reuses a registered window or creates one, initializes it, sets its status,
 * registers it and activates it. The Closed handler removes the entry. SendMessage runs from Enter
 * or the button, passes the text to AppState.AppClient and echoes it locally as a bubble. Bubble
 * colors come from application resources, with fixed fallback colors.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Collections.Generic;

namespace RalmeMex.Views.Windows;

public sealed partial class WhisperWindow : Window, IComponentConnector
{
    #region Static Registry

    /// <summary>
    /// Shared by all instances. An entry leaves only through the Closed handler, so a closed window
    /// frees its id for a new one.
    /// </summary>
    private static readonly Dictionary<string, WhisperWindow> _openWindows = new();

    #endregion

    /// <summary>
    /// Empty until Initialize runs; the Closed handler removes the registry key held here.
    /// </summary>
    private string _targetUserId = "";
    private string _targetDisplayName = "";

    /// <summary>
    /// The target visitor/agent user ID for this whisper window.
    /// </summary>
    public string TargetUserId => _targetUserId;

    public WhisperWindow()
    {
        InitializeComponent();
        Title = "Whisper";
        ExtendsContentIntoTitleBar = false;
        SystemBackdrop = new MicaBackdrop();
        Closed += WhisperWindow_Closed;
    }

    /// <summary>
    /// Opens a whisper window or activates an existing one for the given user.
    /// </summary>
    public static WhisperWindow OpenOrActivate(string userId, string displayName, string status)
    {
        // An existing window keeps its original display name; only its status is refreshed.
        if (_openWindows.TryGetValue(userId, out var existing))
        {
            existing.Activate();
            existing.UpdateStatus(status);
            return existing;
        }

        var window = new WhisperWindow();
        window.Initialize(userId, displayName);
        window.UpdateStatus(status);
        // Registered after Initialize, so the key equals the _targetUserId that the Closed handler
        // later removes.
        _openWindows[userId] = window;
        window.Activate();

        return window;
    }

    /// <summary>
    /// Tries to get an existing whisper window for the given user.
    /// </summary>
    public static WhisperWindow? TryGet(string userId)
    {
        _openWindows.TryGetValue(userId, out var window);
        return window;
    }

    /// <summary>
    /// Initializes the window with the target user info.
    /// </summary>
    public void Initialize(string userId, string displayName)
    {
        _targetUserId = userId;
        _targetDisplayName = displayName;
        Title = $"Whisper - {displayName}";
        AgentNameText.Text = displayName;

        AddSystemMessage($"Whisper conversation with {displayName}");
    }

    /// <summary>
    /// Updates the agent/visitor online status indicator.
    /// </summary>
    public void UpdateStatus(string status)
    {
        AgentStatusText.Text = status;
        // Only "Online" or "Available", in any case, shows green; every other value, null
        // included, shows gray.
        bool isOnline = string.Equals(status, "Online", StringComparison.OrdinalIgnoreCase)
                      || string.Equals(status, "Available", StringComparison.OrdinalIgnoreCase);
        StatusDot.Fill = new SolidColorBrush(isOnline ? Colors.LimeGreen : Colors.Gray);
    }

    /// <summary>
    /// Adds a message to the conversation.
    /// </summary>
    public void AddMessage(string sender, string text, bool isFromMe)
    {
        // Incoming bubbles sit left with a small bottom-left corner and a sender label. Outgoing
        // bubbles sit right with a small bottom-right corner. A 60-pixel margin on the opposite
        // side keeps the two sides apart.
        var isReceiver = !isFromMe;

        var bubble = new Border
        {
            CornerRadius = isReceiver
                ? new CornerRadius(12, 12, 12, 4)
                : new CornerRadius(12, 12, 4, 12),
            Padding = new Thickness(12, 8, 12, 8),
            MaxWidth = 360,
            HorizontalAlignment = isReceiver ? HorizontalAlignment.Left : HorizontalAlignment.Right,
            Margin = isReceiver ? new Thickness(8, 4, 60, 4) : new Thickness(60, 4, 8, 4)
        };

        // Theme brushes are used when defined; otherwise fixed colors apply.
        if (isReceiver)
            bubble.Background = TryGetBrush("ChatBubbleReceiverBrush") ?? new SolidColorBrush(Colors.LightGray);
        else
            bubble.Background = TryGetBrush("ChatBubbleSenderBrush") ?? new SolidColorBrush(Colors.DodgerBlue);

        var content = new StackPanel { Spacing = 2 };

        // Only incoming messages show the sender's name.
        if (isReceiver)
        {
            content.Children.Add(new TextBlock
            {
                Text = sender,
                FontSize = 11,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                Foreground = TryGetBrush("ChatBubbleReceiverForegroundBrush") ?? new SolidColorBrush(Colors.Black),
                Opacity = 0.7
            });
        }

        content.Children.Add(new TextBlock
        {
            Text = text,
            TextWrapping = TextWrapping.Wrap,
            Foreground = TryGetBrush(isReceiver ? "ChatBubbleReceiverForegroundBrush" : "ChatBubbleSenderForegroundBrush")
                ?? new SolidColorBrush(isReceiver ? Colors.Black : Colors.White)
        });

        // The timestamp is the local time when the bubble is added, not when the message was sent.
        content.Children.Add(new TextBlock
        {
            Text = DateTime.Now.ToString("h:mm tt"),
            FontSize = 10,
            Opacity = 0.5,
            HorizontalAlignment = isReceiver ? HorizontalAlignment.Left : HorizontalAlignment.Right,
            Foreground = TryGetBrush(isReceiver ? "ChatBubbleReceiverForegroundBrush" : "ChatBubbleSenderForegroundBrush")
                ?? new SolidColorBrush(isReceiver ? Colors.Black : Colors.White)
        });

        bubble.Child = content;
        MessagesPanel.Children.Add(bubble);

        // Auto-scroll to bottom
        MessagesScrollViewer.UpdateLayout();
        MessagesScrollViewer.ChangeView(null, MessagesScrollViewer.ScrollableHeight, null);
    }

    /// <summary>
    /// Adds a system message (centered, gray).
    /// </summary>
    public void AddSystemMessage(string text)
    {
        var msg = new TextBlock
        {
            Text = text,
            Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
            Foreground = new SolidColorBrush(Colors.Gray),
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 8, 0, 8)
        };
        MessagesPanel.Children.Add(msg);
    }

    private void SendMessage()
    {
        // Null or whitespace-only input trims to empty and sends nothing.
        var text = MessageInputBox.Text?.Trim();
        if (string.IsNullOrEmpty(text)) return;

        // When AppClient is null, nothing is sent, but the message is still shown locally.
        AppState.AppClient?.SendWhisperMessage(_targetUserId, text, text);
        AddMessage("Me", text, isFromMe: true);
        MessageInputBox.Text = "";
    }

    private void SendButton_Click(object sender, RoutedEventArgs e)
    {
        SendMessage();
    }

    private void MessageInputBox_KeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        if (e.Key == global::Windows.System.VirtualKey.Enter)
        {
            // The key is marked handled before sending, so the input box does not process Enter
            // itself.
            e.Handled = true;
            SendMessage();
        }
    }

    private void WhisperWindow_Closed(object sender, WindowEventArgs args)
    {
        _openWindows.Remove(_targetUserId);
    }

    private Brush? TryGetBrush(string key)
    {
        // Returns null when the key is absent or its value is not a Brush, so every caller
        // supplies a fallback.
        if (Application.Current.Resources.TryGetValue(key, out var value))
        {
            return value as Brush;
        }

        return null;
    }
}

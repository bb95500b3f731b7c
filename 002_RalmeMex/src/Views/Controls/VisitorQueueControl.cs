/*
 * Defines plain data records for transcripts, canned messages and customer sessions, and a user
 * control that shows a view model's customer queue. SetViewModel binds the list to the queue
 * collection and subscribes to its changes. Each change refreshes the count badge and empty-state
 * visibility and, while auto-accept is checked, asks the view model to accept the first waiting
 * customer. The buttons, double-tap and the auto-accept toggle all lead into the view model's
 * accept methods.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using RalmeMex.ViewModels;
using System.Collections.Generic;

namespace RalmeMex.Views.Controls
{
public class TranscriptSummary
{
    public string Date { get; set; } = "";
    public string Duration { get; set; } = "";
    public string Agent { get; set; } = "";
    public string SessionId { get; set; } = "";
    /// <summary>The Transcripts list shows each as this text.</summary>
    public override string ToString() => $"{Date} - {Agent} ({Duration})";
}

public class TranscriptMessageItem
{
    public string Time { get; set; } = "";
    public string Sender { get; set; } = "";
    public string Text { get; set; } = "";
}

public class CannedMessageCategory
{
    public string Name { get; set; } = "";
    public List<CannedMessage> Messages { get; set; } = new();
}

public class CannedMessage
{
    public string Title { get; set; } = "";
    public string Text { get; set; } = "";
    public override string ToString() => Title;
}

public class CustomerSessionItem
{
    public string Date { get; set; } = "";
    public string Duration { get; set; } = "";
    public string Agent { get; set; } = "";
    public string Location { get; set; } = "";
    public string SessionId { get; set; } = "";
}

public sealed partial class VisitorQueueControl : UserControl
{
    private MainViewModel? _viewModel;

    public VisitorQueueControl()
    {
        this.InitializeComponent();
    }

    public void SetViewModel(MainViewModel viewModel)
    {
        _viewModel = viewModel;
        QueueListView.ItemsSource = viewModel.QueueItems;
        
        // The handler fires on every add or removal, and the count check stops an accept call once
        // the queue is empty.
        viewModel.QueueItems.CollectionChanged += (s, e) =>
        {
            UpdateQueueDisplay();
            if (AutoAcceptButton.IsChecked == true && _viewModel.QueueItems.Count > 0)
            {
                _viewModel.AcceptFirstInQueue();
            }
        };
        
        // The handler only reacts to later changes, so this sets the badge and visibility for the
        // items already queued.
        UpdateQueueDisplay();
    }

    private void UpdateQueueDisplay()
    {
        // With no view model set, the count falls back to 0, so only the empty state shows.
        var count = _viewModel?.QueueItems.Count ?? 0;
        QueueCountBadge.Value = count;
        EmptyState.Visibility = count == 0 ? Visibility.Visible : Visibility.Collapsed;
        QueueListView.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void AutoAcceptButton_Changed(object sender, RoutedEventArgs e)
    {
        // Only switching on acts. It accepts a waiting customer at once, since the collection
        // handler waits for the next change. Switching off does nothing here.
        if (AutoAcceptButton.IsChecked == true)
        {
            if (_viewModel?.QueueItems.Count > 0)
            {
                _viewModel.AcceptFirstInQueue();
            }
        }
    }

    private void AcceptFirstButton_Click(object sender, RoutedEventArgs e)
    {
        _viewModel?.AcceptFirstInQueue();
    }

    private void AcceptSelectedButton_Click(object sender, RoutedEventArgs e)
    {
        AcceptSelected();
    }

    private void QueueListView_DoubleTapped(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
    {
        AcceptSelected();
    }

    private void AcceptSelected()
    {
        // Nothing happens when no row is selected. Customers are accepted by their UserId.
        if (QueueListView.SelectedItem is QueueItem item)
        {
            _viewModel?.AcceptCustomer(item.UserId);
        }
    }
}
}

/*
 * Shows notifications in a list bound to an observable collection and keeps an empty-state panel
 * and a Clear All button matched to whether it has items; every collection change, including
 * swapping the collection through the property, reruns that update.
 */
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using RalmeMex.ViewModels;

namespace RalmeMex.Views.Controls;

public sealed partial class NotificationPanelControl : UserControl
{
    public ObservableCollection<NotificationItem> Notifications
    {
        get => _notifications;
        set
        {
            if (_notifications != value)
            {
                // Detaching from the old collection stops its later changes from toggling this
                // panel's visibility.
                _notifications.CollectionChanged -= OnCollectionChanged;
                _notifications = value;
                _notifications.CollectionChanged += OnCollectionChanged;
                NotificationListView.ItemsSource = _notifications;
                UpdateEmptyState();
            }
        }
    }

    private ObservableCollection<NotificationItem> _notifications = new();

    public NotificationPanelControl()
    {
        this.InitializeComponent();
        _notifications.CollectionChanged += OnCollectionChanged;
        NotificationListView.ItemsSource = _notifications;
        UpdateEmptyState();
    }

    public void AddNotification(NotificationItem item)
    {
        // Inserting at index 0 keeps the newest first, so trimming from the end drops the oldest;
        // adding to 100 items removes exactly one.
        _notifications.Insert(0, item);
        
        // Keep only last 100 notifications
        while (_notifications.Count > 100)
        {
            _notifications.RemoveAt(_notifications.Count - 1);
        }
    }

    private void ClearAll_Click(object sender, RoutedEventArgs e)
    {
        // Clear raises a collection reset, which reaches UpdateEmptyState through
        // OnCollectionChanged.
        _notifications.Clear();
    }

    private void OnCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        UpdateEmptyState();
    }

    private void UpdateEmptyState()
    {
        // Exactly one of the empty panel and the Clear All button is visible at a time.
        EmptyStatePanel.Visibility = _notifications.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        ClearAllButton.Visibility = _notifications.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }
}

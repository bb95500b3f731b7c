/*
 * Lets a bound list swap its whole content while listeners hear one refresh instead of one event
 * per item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace RalmeMex.Helpers;

/// <summary>
/// Bulk-replace ObservableCollection that fires a single Reset notification.
/// </summary>
public sealed class RangeObservableCollection<T> : ObservableCollection<T>
{
    private bool _suppressNotifications;

    public void ReplaceRange(IEnumerable<T> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        // Refuses to run while a CollectionChanged handler is still executing and more than one
        // handler is attached.
        CheckReentrancy();
        _suppressNotifications = true;
        try
        {
            Items.Clear();
            foreach (var item in items)
                Items.Add(item);
        }
        finally
        {
            _suppressNotifications = false;
        }
        // The flag is cleared first, so these three notifications reach listeners: Count, the
        // indexer and a Reset. They are sent even when the new sequence is empty.
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        if (_suppressNotifications) return;
        base.OnCollectionChanged(e);
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        if (_suppressNotifications) return;
        base.OnPropertyChanged(e);
    }
}

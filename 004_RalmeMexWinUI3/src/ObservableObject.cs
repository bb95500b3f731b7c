/*
 * Base class that raises PropertyChanged for derived view models; setters go through SetProperty,
 * which stores the value and notifies only when it changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalmeMex.WinUI3;

public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
    {
        // The default comparer decides equality; an equal value returns false and raises no event.
        if (EqualityComparer<T>.Default.Equals(storage, value))
        {
            return false;
        }

        storage = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        return true;
    }

    /// <summary>
    /// For notifying properties whose value is computed rather than stored in a field.
    /// </summary>
    protected void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

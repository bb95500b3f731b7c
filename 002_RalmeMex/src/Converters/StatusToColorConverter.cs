/*
 * Maps a presence status string to one of four cached, fully opaque brushes for XAML bindings, and
 * works in one direction only.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace RalmeMex.Converters;

public class StatusToColorConverter : IValueConverter
{
    /// <summary>
    /// The brushes are static, so every converter instance returns the same brush objects instead
    /// of allocating new ones.
    /// </summary>
    private static readonly Microsoft.UI.Xaml.Media.SolidColorBrush OnlineBrush = new(Windows.UI.Color.FromArgb(255, 46, 204, 64));
    private static readonly Microsoft.UI.Xaml.Media.SolidColorBrush AwayBrush = new(Windows.UI.Color.FromArgb(255, 255, 133, 27));
    private static readonly Microsoft.UI.Xaml.Media.SolidColorBrush BusyBrush = new(Windows.UI.Color.FromArgb(255, 255, 65, 54));
    private static readonly Microsoft.UI.Xaml.Media.SolidColorBrush OfflineBrush = new(Windows.UI.Color.FromArgb(255, 153, 153, 153));

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Matching is case-insensitive, so "ready" becomes "READY" and gets the online brush. Null
        // or any status not listed falls to the offline brush.
        var status = value?.ToString()?.ToUpperInvariant();
        return status switch
        {
            "ONLINE" or "READY" => OnlineBrush,
            "AWAY" => AwayBrush,
            "BUSY" => BusyBrush,
            "OFFLINE" or "APPEAR OFFLINE" => OfflineBrush,
            _ => OfflineBrush
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}

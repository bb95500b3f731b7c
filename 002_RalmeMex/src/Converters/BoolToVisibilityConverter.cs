/*
 * Turns a bool into Visible or Collapsed for XAML bindings. IsInverted flips the result in both
 * directions, so ConvertBack returns the bool that Convert started from.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace RalmeMex.Converters;

public class BoolToVisibilityConverter : IValueConverter
{
    public bool IsInverted { get; set; }

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Null or any non-bool value counts as false.
        bool isVisible = value is bool b && b;
        
        if (IsInverted)
            isVisible = !isVisible;

        return isVisible ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        bool isVisible = (Visibility)value == Visibility.Visible;
        return IsInverted ? !isVisible : isVisible;
    }
}

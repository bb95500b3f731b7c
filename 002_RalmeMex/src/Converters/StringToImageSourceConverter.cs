/*
 * Turns a URL string into a BitmapImage for image bindings, in one direction only.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace RalmeMex.Converters;

public class StringToImageSourceConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Null, non-string or blank input yields no image.
        if (value is not string url || string.IsNullOrWhiteSpace(url))
            return null!;

        try
        {
            // The Uri constructor rejects relative or malformed strings, and the catch turns that
            // into no image as well.
            return new BitmapImage(new Uri(url));
        }
        catch { return null!; }
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}

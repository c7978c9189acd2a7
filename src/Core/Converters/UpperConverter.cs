using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace Gml.Launcher.Core.Converters;

/// <summary>
/// The bound text in upper case (the app-level "Upper" resource).
/// </summary>
public class UpperConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value?.ToString()?.ToUpper(culture);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/*
 * Two binding converters over any IEnumerable: one tells whether it has an element, the other
 * gives its first element. Each is also a markup extension that returns itself, so XAML can create
 * it inline. Both work one way only.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;

namespace Gml.Launcher.Core.Converters;

/// <summary>
/// True when the bound collection is non-null and has an element.
/// </summary>
public class HasElementsConverter : MarkupExtension, IValueConverter
{
    public override object ProvideValue(IServiceProvider serviceProvider) => this;

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A null or non-enumerable value gives false. Any stops at the first element, so a long
        // sequence is not walked.
        return value is IEnumerable items && items.Cast<object>().Any();
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// The first element of the bound collection, or null.
/// </summary>
public class FirstElementConverter : MarkupExtension, IValueConverter
{
    public override object ProvideValue(IServiceProvider serviceProvider) => this;

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null when the value is not enumerable or is empty. A collection whose first element is
        // null also gives null.
        return value is IEnumerable items ? items.Cast<object>().FirstOrDefault() : null;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

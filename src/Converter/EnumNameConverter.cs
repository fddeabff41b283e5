/*
 * Two Avalonia binding converters that show an enum value as its display name, giving an empty
 * string for null; converting back always returns an empty string.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;
using UapkiNet;

namespace UapkiClient.Converter;

public class UapkiEnumNameConverter : IValueConverter
{
    object? IValueConverter.Convert(object? value, Type _, object? __, CultureInfo ___)
    {
        // A non-null value that is not an enum makes the cast throw InvalidCastException.
        return value is not null ? UapkiNet.Extensions.DisplayName((Enum)value) : "";
    }

    object? IValueConverter.ConvertBack(object? value, Type _, object? __, CultureInfo ___)
    {
        return "";
    }
}

public class EnumNameConverter : IValueConverter
{
    object? IValueConverter.Convert(object? value, Type _, object? __, CultureInfo ___)
    {
        return value is not null ? ((Enum)value).DisplayName() : "";
    }

    object? IValueConverter.ConvertBack(object? value, Type _, object? __, CultureInfo ___)
    {
        return "";
    }
}

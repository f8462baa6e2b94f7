/*
 * Declared as a converter from bool to System.Drawing.Color, but Convert and ConvertBack both
 * throw NotImplementedException whenever a binding calls them, so no value is ever produced.
 */
using System;
using System.Windows.Data;
using Color = System.Drawing.Color;

namespace ProcessDocumentor.Metro.Converters
{
    [ValueConversion(typeof(bool), typeof(Color))]
    public class MetroIconIsEnabledColorConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

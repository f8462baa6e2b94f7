/*
 * Turns a positive offset into a Thickness whose one side is the negated offset, pulling an
 * element by that amount on the side named by the converter parameter. It serves one-way bindings
 * only, as ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ProcessDocumentor.Metro.Converters
{
    public class PanelMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double and the parameter non-null, or the cast or ToString
            // throws.
            double offset = (double) value;
            string param = parameter.ToString();
            // Example: offset 20 with "X" gives Thickness(-20,0,0,0) and with "-Y" gives
            // Thickness(0,0,0,-20). Zero or negative offsets and any other parameter give a zero
            // Thickness.
            if (offset > 0)
            {
                switch (param)
                {
                    case "-X":
                        return new Thickness(0, 0, offset * -1, 0);
                    case "X":
                        return new Thickness(offset * -1, 0 , 0, 0);
                    case "-Y":
                        return new Thickness(0, 0, 0, offset * -1);
                    case "Y":
                        return new Thickness(0, offset * -1, 0, 0);
                }
            }

            return new Thickness(0, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

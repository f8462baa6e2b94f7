using System;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;

namespace ProcessDocumentor.Metro.Converters
{
    /// <summary>
    /// Null or an empty string gives an empty FlowDocument. Any other value must be a XAML string
    /// whose root is a FlowDocument, or the cast or the parse throws.
    /// </summary>
    [ValueConversion(typeof(string), typeof(FlowDocument))]
    public class FlowDocumentToXamlConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var doc = new FlowDocument();

            if (!string.IsNullOrEmpty((string) value))
            {
                var xaml = (string) value;
                doc = (FlowDocument) XamlReader.Parse(xaml);
            }

            return doc;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null goes back as an empty string, never as null.
            if (value == null)
                return string.Empty;

            var doc = (FlowDocument)value;
            return XamlWriter.Save(doc);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Windows.Media;
using PD.Controls;

namespace ProcessDocumentor.Metro
{
    /// <summary>
    /// Fixed values of the UI. Fonts is a property so that this class holds no WPF field.
    /// </summary>
    public static class UIConstants
    {
        public static readonly TimeSpan AppNotificationTime = TimeSpan.FromSeconds(5);

        public static readonly TimeSpan NotificationBeforeExpirationPeriod = TimeSpan.FromDays(14);

        public static readonly double[] DrawingsFontSize = { 8, 9, 10, 11, 12, 14, 16, 18, 20, 24, 28, 36, 48, 72 };

        /// <summary>
        /// Options a tool starts with the first time it is chosen, keyed by the tool name.
        /// </summary>
        public static readonly IDictionary<string, Tuple<ShapeOptions, FontOptions>> DefaultDrawingOptions =
            new Dictionary<string, Tuple<ShapeOptions, FontOptions>>
                {
                    { "line", Tuple.Create(new ShapeOptions { ArrowStyle = ArrowStyle.None }, (FontOptions)null) },
                    { "arrow", Tuple.Create(new ShapeOptions { ArrowStyle = ArrowStyle.End }, (FontOptions)null) },
                    { "rectangle", Tuple.Create(new ShapeOptions(), (FontOptions)null) },
                    { "ellipse", Tuple.Create(new ShapeOptions(), (FontOptions)null) },
                    { "text", Tuple.Create((ShapeOptions)null, new FontOptions()) }
                };

        public static IEnumerable<FontFamily> Fonts
        {
            get { return System.Windows.Media.Fonts.SystemFontFamilies; }
        }
    }
}

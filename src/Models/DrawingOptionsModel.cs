using Bobasoft;
using PD.Controls;

namespace ProcessDocumentor.Metro.Models
{
    /// <summary>
    /// The chosen drawing tool and the options new drawings get. PropertyChanged is raised for
    /// DrawingTool; the sub-models raise their own.
    /// </summary>
    public class DrawingOptionsModel : ObservableObject
    {
        private DrawingTool _drawingTool;

        public DrawingOptionsModel()
        {
            ShapeOptions = new ShapeOptionsModel();
            FontOptions = new FontOptionsModel();
        }

        public DrawingTool DrawingTool
        {
            get { return _drawingTool; }
            set { SetProperty(ref _drawingTool, value, "DrawingTool"); }
        }

        public ShapeOptionsModel ShapeOptions { get; private set; }

        public FontOptionsModel FontOptions { get; private set; }
    }

    public class ShapeOptionsModel : ObservableObject
    {
        private string _color = "#FFFF0000";
        private double _lineWidth = 3;
        private ArrowStyle _arrowStyle;

        public string Color
        {
            get { return _color; }
            set { SetProperty(ref _color, value, "Color"); }
        }

        public double LineWidth
        {
            get { return _lineWidth; }
            set { SetProperty(ref _lineWidth, value, "LineWidth"); }
        }

        public ArrowStyle ArrowStyle
        {
            get { return _arrowStyle; }
            set { SetProperty(ref _arrowStyle, value, "ArrowStyle"); }
        }

        public PD.Controls.ShapeOptions Map()
        {
            return new PD.Controls.ShapeOptions { Color = Color, LineWidth = LineWidth, ArrowStyle = ArrowStyle };
        }

        /// <summary>
        /// Null leaves the options as they are.
        /// </summary>
        public void Map(PD.Controls.ShapeOptions options)
        {
            if (options == null) return;
            Color = options.Color;
            LineWidth = options.LineWidth;
            ArrowStyle = options.ArrowStyle;
        }
    }

    public class FontOptionsModel : ObservableObject
    {
        private string _fontFamily = "Segoe UI";
        private double _fontSize = 16;
        private bool _isBold;
        private bool _isItalic;
        private bool _isUnderline;
        private string _color = "#FF000000";

        public string FontFamily
        {
            get { return _fontFamily; }
            set { SetProperty(ref _fontFamily, value, "FontFamily"); }
        }

        public double FontSize
        {
            get { return _fontSize; }
            set { SetProperty(ref _fontSize, value, "FontSize"); }
        }

        public bool IsBold
        {
            get { return _isBold; }
            set { SetProperty(ref _isBold, value, "IsBold"); }
        }

        public bool IsItalic
        {
            get { return _isItalic; }
            set { SetProperty(ref _isItalic, value, "IsItalic"); }
        }

        public bool IsUnderline
        {
            get { return _isUnderline; }
            set { SetProperty(ref _isUnderline, value, "IsUnderline"); }
        }

        public string Color
        {
            get { return _color; }
            set { SetProperty(ref _color, value, "Color"); }
        }

        public PD.Controls.FontOptions Map()
        {
            return new PD.Controls.FontOptions
                       {
                           FontFamily = FontFamily,
                           FontSize = FontSize,
                           IsBold = IsBold,
                           IsItalic = IsItalic,
                           IsUnderline = IsUnderline,
                           Color = Color
                       };
        }

        /// <summary>
        /// Null leaves the options as they are.
        /// </summary>
        public void Map(PD.Controls.FontOptions options)
        {
            if (options == null) return;
            FontFamily = options.FontFamily;
            FontSize = options.FontSize;
            IsBold = options.IsBold;
            IsItalic = options.IsItalic;
            IsUnderline = options.IsUnderline;
            Color = options.Color;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PD.Controls;

namespace PD.Core.BaseImageOperations
{
    /// <summary>
    /// Renders an image with its drawings into a file. DrawAnnotations is the one place that draws
    /// the drawing models; the slide view draws with it too.
    /// </summary>
    public class ImageAnnotationsRenderer
    {
        private static readonly ImageAnnotationsRenderer _instance = new ImageAnnotationsRenderer();

        public static ImageAnnotationsRenderer Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Draws the image at its pixel size with the drawings on top and saves it as PNG.
        /// </summary>
        public void RenderImage(string srcPath, string destPath, IEnumerable<GraphicsBase> drawings)
        {
            // WPF rendering wants an STA thread; a call from a worker thread renders on one.
            if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            {
                Exception error = null;
                var thread = new Thread(() =>
                    {
                        try
                        {
                            RenderImage(srcPath, destPath, drawings);
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                    });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
                if (error != null)
                    throw error;
                return;
            }

            var image = BitmapSourceFileProvider.LoadImage(srcPath);
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                dc.DrawImage(image, new Rect(0, 0, image.Width, image.Height));
                DrawAnnotations(dc, image, drawings);
            }
            var target = new RenderTargetBitmap(image.PixelWidth, image.PixelHeight, 96, 96, PixelFormats.Pbgra32);
            target.Render(visual);
            BitmapSourceFileProvider.SaveImage(destPath, target);
        }

        /// <summary>
        /// Draws the drawings in order (the first is the bottom one) in image pixel coordinates.
        /// A blur takes its pixels from the image.
        /// </summary>
        public static void DrawAnnotations(DrawingContext dc, BitmapSource image, IEnumerable<GraphicsBase> drawings)
        {
            foreach (var g in drawings)
            {
                var shape = g.ShapeOptions ?? ShapeOptions.Default;
                var pen = new Pen(ToBrush(shape.Color), shape.LineWidth) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                var line = g as GraphicsLine;
                if (line != null)
                {
                    DrawLine(dc, pen, line, shape.ArrowStyle);
                    continue;
                }
                var area = (GraphicsRectangleBase)g;
                var rect = new Rect(area.Left, area.Top, Math.Max(0, area.Width), Math.Max(0, area.Height));
                if (g is GraphicsBlur)
                    DrawBlur(dc, image, rect);
                else if (g is GraphicsEllipse)
                    dc.DrawEllipse(null, pen, new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2), rect.Width / 2, rect.Height / 2);
                else if (g is GraphicsText)
                    DrawText(dc, (GraphicsText)g, rect);
                else
                    dc.DrawRectangle(null, pen, rect);
            }
        }

        public static Brush ToBrush(string color)
        {
            try
            {
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            }
            catch (Exception)
            {
                return Brushes.Red;
            }
        }

        private static void DrawLine(DrawingContext dc, Pen pen, GraphicsLine line, ArrowStyle style)
        {
            var start = new Point(line.X1, line.Y1);
            var end = new Point(line.X2, line.Y2);
            dc.DrawLine(pen, start, end);
            if (style == ArrowStyle.End || style == ArrowStyle.Both)
                DrawArrowHead(dc, pen, start, end);
            if (style == ArrowStyle.Start || style == ArrowStyle.Both)
                DrawArrowHead(dc, pen, end, start);
        }

        /// <summary>
        /// A filled head at tip, pointing away from "from"; its length grows with the line width.
        /// </summary>
        private static void DrawArrowHead(DrawingContext dc, Pen pen, Point from, Point tip)
        {
            var dir = tip - from;
            if (dir.Length < 0.1) return;
            dir.Normalize();
            var length = Math.Max(10, pen.Thickness * 4);
            var back = tip - dir * length;
            var side = new Vector(-dir.Y, dir.X) * length / 2;
            var figure = new PathFigure(tip, new[] { new LineSegment(back + side, true), new LineSegment(back - side, true) }, true);
            dc.DrawGeometry(pen.Brush, null, new PathGeometry(new[] { figure }));
        }

        /// <summary>
        /// The region is shrunk eightfold and stretched back, which smears its detail.
        /// </summary>
        private static void DrawBlur(DrawingContext dc, BitmapSource image, Rect rect)
        {
            if (image == null) return;
            rect.Intersect(new Rect(0, 0, image.PixelWidth, image.PixelHeight));
            if (rect.IsEmpty || rect.Width < 1 || rect.Height < 1) return;
            var crop = new Int32Rect((int)rect.X, (int)rect.Y, Math.Max(1, (int)rect.Width), Math.Max(1, (int)rect.Height));
            var scale = Math.Max(1.0 / crop.Width, Math.Max(1.0 / crop.Height, 1.0 / 8));
            var small = new TransformedBitmap(new CroppedBitmap(image, crop), new ScaleTransform(scale, scale));
            dc.DrawImage(small, new Rect(crop.X, crop.Y, crop.Width, crop.Height));
        }

        private static void DrawText(DrawingContext dc, GraphicsText text, Rect rect)
        {
            if (string.IsNullOrEmpty(text.Text)) return;
            var font = text.FontOptions ?? FontOptions.Default;
            var typeface = new Typeface(new FontFamily(font.FontFamily), font.IsItalic ? FontStyles.Italic : FontStyles.Normal,
                font.IsBold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
            var formatted = new FormattedText(text.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface,
                font.FontSize, ToBrush(font.Color), 1.0);
            if (rect.Width > 0)
                formatted.MaxTextWidth = rect.Width;
            if (font.IsUnderline)
                formatted.SetTextDecorations(TextDecorations.Underline);
            dc.DrawText(formatted, rect.TopLeft);
        }
    }
}

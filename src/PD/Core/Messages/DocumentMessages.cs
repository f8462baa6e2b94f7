using System.Collections.Generic;
using PD.Controls;

namespace PD.Core.Messages.Document
{
    /// <summary>
    /// Crop of the selected slide's image. The rectangle is kept as four numbers, so only the Rect
    /// getter (and the Rect constructor) touch WPF.
    /// </summary>
    public class DoCropMessage : BaseMessage
    {
        public DoCropMessage(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public DoCropMessage(System.Windows.Rect rect)
            : this(rect.X, rect.Y, rect.Width, rect.Height)
        {
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public System.Windows.Rect Rect
        {
            get { return new System.Windows.Rect(X, Y, Width, Height); }
        }
    }

    public class DoDrawMessage : BaseMessage
    {
        public GraphicsBase Graphics { get; set; }
        /// <summary>
        /// The drawing sits at the bottom of the z-order (a blur), not on top.
        /// </summary>
        public bool ToBottom { get; set; }
    }

    public class DoRemoveDrawingsMessage : BaseMessage
    {
        public IEnumerable<GraphicsBase> Graphics { get; set; }
    }

    /// <summary>
    /// Drawings already moved by (Dx, Dy) on the selected slide.
    /// </summary>
    public class DrawingsMovedMessage : BaseMessage
    {
        public int[] DrawingIds { get; set; }
        public double Dx { get; set; }
        public double Dy { get; set; }
    }

    public class DoDrawingsArrangeMessage : BaseMessage
    {
        public enum ArrangeAction
        {
            BringToFront,
            SendToBack
        }

        public ArrangeAction Action { get; set; }
        public int[] DrawingIds { get; set; }
    }
}

namespace PD.Core.Messages.Drawings
{
    /// <summary>
    /// Moves every drawing of the shown slide by an offset; kept as two numbers, so only the
    /// Point members touch WPF.
    /// </summary>
    public class DoRepositionDrawingsMessage : BaseMessage
    {
        public DoRepositionDrawingsMessage(System.Windows.Point offset)
        {
            OffsetX = offset.X;
            OffsetY = offset.Y;
        }

        public double OffsetX { get; set; }
        public double OffsetY { get; set; }

        public System.Windows.Point Offset
        {
            get { return new System.Windows.Point(OffsetX, OffsetY); }
        }
    }

    public class DrawingsChangedMessage : BaseMessage
    {
        public DrawingsChangedMessage(int slideId)
        {
            SlideId = slideId;
        }

        public int SlideId { get; protected set; }
    }
}

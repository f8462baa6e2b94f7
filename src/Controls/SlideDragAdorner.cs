using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro.Controls
{
    /// <summary>
    /// The floating preview of the dragged slides, drawn in the adorner layer over the list with the
    /// given template. It is not hit-test visible, so the drag events reach the list below it.
    /// </summary>
    public class SlideDragAdorner : Adorner
    {
        private readonly ContentPresenter _presenter;
        private readonly AdornerLayer _layer;
        private double _left;
        private double _top;

        public SlideDragAdorner(SlideDragContext<SlideModel> dragContext, DataTemplate template, UIElement adornedElement, AdornerLayer layer)
            : base(adornedElement)
        {
            _layer = layer;
            _presenter = new ContentPresenter { Content = dragContext, ContentTemplate = template };
            IsHitTestVisible = false;
            AddVisualChild(_presenter);
            if (_layer != null)
                _layer.Add(this);
        }

        /// <summary>
        /// Moves the preview; left and top are relative to the adorned element.
        /// </summary>
        public void UpdatePosition(double left, double top)
        {
            _left = left;
            _top = top;
            if (_layer != null)
                _layer.Update(AdornedElement);
        }

        public void Destroy()
        {
            if (_layer != null)
                _layer.Remove(this);
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(_left, _top));
            return result;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _presenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _presenter.Measure(constraint);
            return _presenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _presenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}

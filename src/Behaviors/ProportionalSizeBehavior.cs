/*
 * Keeps an element's height, or failing that its width, proportional to its other dimension. The
 * two nullable dependency properties default to null, so nothing is resized until one is set.
 * OnAttached subscribes to SizeChanged and also applies the ratio at once, and every later resize
 * applies it again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace ProcessDocumentor.Metro.Behaviors
{
    public class ProportionalSizeBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty WidthMultiplierProperty =
         DependencyProperty.Register("WidthMultiplier",
         typeof(double?),
         typeof(ProportionalSizeBehavior),
         new PropertyMetadata(null));

        public static readonly DependencyProperty HeightMultiplierProperty =
         DependencyProperty.Register("HeightMultiplier",
         typeof(double?),
         typeof(ProportionalSizeBehavior),
         new PropertyMetadata(null));

        public double? HeightMultiplier
        {
            get
            {
                return (double?)GetValue(HeightMultiplierProperty);
            }
            set
            {
                SetValue(HeightMultiplierProperty, value);
            }
        }

        public double? WidthMultiplier
        {
            get
            {
                return (double?)GetValue(WidthMultiplierProperty);
            }
            set
            {
                SetValue(WidthMultiplierProperty, value);
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SizeChanged += OnSizeChanged;
            // Run once right away so the ratio holds before any resize happens; the handler never
            // reads its event args, so passing null is harmless.
            OnSizeChanged(AssociatedObject, null);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SizeChanged -= OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // HeightMultiplier wins when both are set. For example, ActualWidth 200 with
            // HeightMultiplier 0.5 gives Height 100, while ActualHeight 90 with only
            // WidthMultiplier 2 gives Width 180.
            if (HeightMultiplier != null)
                AssociatedObject.Height = AssociatedObject.ActualWidth *
                 HeightMultiplier.Value;
            else if (WidthMultiplier != null)
                AssociatedObject.Width = AssociatedObject.ActualHeight *
                 WidthMultiplier.Value;
        }
    }
}

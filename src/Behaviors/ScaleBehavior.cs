using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace ProcessDocumentor.Metro.Behaviors
{
    /// <summary>
    /// Invoke does nothing; sizing runs on Scale, image size and Source changes.
    /// </summary>
    public class ScaleBehavior : TargetedTriggerAction<Image>
    {
        #region Dependency Properties

        /// <summary>
        /// With the default 0, DoScale leaves the image untouched until a Scale is set.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("Scale", typeof (double), typeof (ScaleBehavior),
                new PropertyMetadata(0.0d,
                    (o, args) => ((ScaleBehavior) o).OnScaleChanged((double) args.OldValue, (double) args.NewValue)));

        #endregion

        #region Properties

        /// <summary>
        ///     Percents
        /// </summary>
        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        #endregion

        protected override void OnAttached()
        {
            base.OnAttached();
            Target.SizeChanged += OnSizeChanged;
            // A new picture of the same displayed size raises no SizeChanged.
            DependencyPropertyDescriptor.FromProperty(Image.SourceProperty, typeof(Image)).AddValueChanged(Target, OnSourceChanged);
        }

        protected override void OnDetaching()
        {
            Target.SizeChanged -= OnSizeChanged;
            DependencyPropertyDescriptor.FromProperty(Image.SourceProperty, typeof(Image)).RemoveValueChanged(Target, OnSourceChanged);
            // DoScale subscribed to the scroll viewer above the image.
            for (var view = Target.Parent as FrameworkElement; view != null; view = view.Parent as FrameworkElement)
                view.SizeChanged -= OnSizeChanged;
            base.OnDetaching();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DoScale();
        }

        private void OnSourceChanged(object sender, EventArgs e)
        {
            DoScale();
        }

        protected override void Invoke(object parameter)
        {
        }

        private void OnScaleChanged(double oldValue, double newValue)
        {
            DoScale();
        }

        /// <summary>
        /// 100 fits the image into the scroll viewer that shows it (a small image is not enlarged).
        /// The size is measured afresh in that view, not read from the size set last time, so
        /// scales don't compound.
        /// </summary>
        protected void DoScale()
        {
            var view = Target.Parent as FrameworkElement;
            while (view != null && !(view is ScrollViewer))
                view = view.Parent as FrameworkElement;
            // With no ScrollViewer above the image, or a zero Scale, the current size is kept.
            if (view == null || Scale == 0) return;
            // A resized view fits again.
            view.SizeChanged -= OnSizeChanged;
            view.SizeChanged += OnSizeChanged;

            // The fitted size is measured without enlarging; the scaled size is then drawn at any
            // scale, larger than the image's own pixels too.
            Target.Width = Target.Height = double.NaN;
            Target.StretchDirection = StretchDirection.DownOnly;
            Target.Measure(new Size(view.ActualWidth, view.ActualHeight));
            var desiredWidth = Target.DesiredSize.Width;
            var desiredHeight = Target.DesiredSize.Height;

            // A zero fitted size, for instance with no Source, leaves the image cleared to its
            // unsized, DownOnly state.
            if (desiredWidth == 0 || desiredHeight == 0) return;
            Target.SizeChanged -= OnSizeChanged;

            // Scale is a percentage: fitted 400×300 at 50 gives 200×150, at 200 gives 800×600.
            var factor = Scale/100;

            var width = factor*desiredWidth;
            var height = factor*desiredHeight;

            // Both lets a scale above 100 draw beyond the image's own pixel size.
            Target.StretchDirection = StretchDirection.Both;
            Target.Width = width;
            Target.Height = height;

            Target.SizeChanged += OnSizeChanged;
        }
    }
}

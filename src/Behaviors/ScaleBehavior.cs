using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace ProcessDocumentor.Metro.Behaviors
{
    public class ScaleBehavior : TargetedTriggerAction<Image>
    {
        #region Dependency Properties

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
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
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

        protected void DoScale()
        {
            Target.SizeChanged -= OnSizeChanged;
            var desiredWidth = Target.DesiredSize.Width;
            var desiredHeight = Target.DesiredSize.Height;

            if (desiredWidth == 0 || desiredHeight == 0 || Scale == 0) return;

            var factor = Scale/100;

            var width = factor*desiredWidth;
            var height = factor*desiredHeight;

            Target.Width = width;
            Target.Height = height;

            Target.SizeChanged += OnSizeChanged;
        }
    }
}

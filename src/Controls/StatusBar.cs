/*
 * A templated control whose Text dependency property is forwarded to a StatusBarViewModel used as
 * the DataContext of the template part named Root. OnApplyTemplate finds that part, marks the
 * control ready and installs a fresh model, then replays any Text set earlier. Before the template
 * is applied, text changes are ignored because there is no model to receive them.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Bobasoft.Presentation.MVVM;

namespace ProcessDocumentor.Metro.Controls
{
    public class StatusBar : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty
            .Register("Text", typeof(string), typeof(StatusBar), new PropertyMetadata(null, (o, args) =>
                ((StatusBar)o).OnTextChanged((string)args.OldValue, (string)args.NewValue)));

        protected FrameworkElement _rootElement;
        protected bool _isInitialized;

        static StatusBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(StatusBar), new FrameworkPropertyMetadata(typeof(StatusBar)));
        }

        [Category("Status bar")]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The new model is attached to this control before it becomes the DataContext, and the
        /// previous one is detached; assigning the same instance does nothing.
        /// </summary>
        protected StatusBarViewModel Model
        {
            get { return (StatusBarViewModel)_rootElement.DataContext; }
            set
            {
                if (_rootElement.DataContext != value)
                {
                    var old = _rootElement.DataContext as StatusBarViewModel;
                    if (value != null)
                    {
                        value.Control = this;
                        value.InitializeInternal();
                    }

                    if (old != null) old.Control = null;

                    _rootElement.DataContext = value;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no FrameworkElement named Root, this is null and the Model
            // assignment below throws.
            _rootElement = GetTemplateChild<FrameworkElement>("Root");

            _isInitialized = true;

            Model = new StatusBarViewModel();

            // Text set before the template existed was ignored by OnTextChanged, so it is pushed
            // to the new model here.
            if (Text != null)
                OnTextChanged(null, Text);
        }

        protected T GetTemplateChild<T>(string childName) where T : class
        {
            return GetTemplateChild(childName) as T;
        }

        private void OnTextChanged(string oldValue, string newValue)
        {
            if (!_isInitialized) return;
            Model.OnTextChanged(newValue);
        }
    }
}

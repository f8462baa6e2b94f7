/*
 * Serves as the base for toolbar actions that toggle one format on a RichTextBox selection and
 * mirror that state on the ToggleButton they are attached to. The subclass reads the state in
 * IsTextFormatted, and in ApplyFormatting it flips the state and reports the result. Each
 * selection change and text change re-reads the state into the button's IsChecked. Invoking the
 * trigger flips the format, sets IsChecked from the result and returns focus to the text box.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interactivity;

namespace ProcessDocumentor.Metro.Behaviors
{
    public abstract class FormatTextToggleAction<TTarget> : TargetedTriggerAction<TTarget>
        where TTarget : RichTextBox
    {
        private ToggleButton _toggleButton;
        private RichTextBox _target;

        protected abstract bool IsTextFormatted(TextSelection selection);

        protected abstract bool ApplyFormatting(TextSelection selection);

        protected override void OnAttached()
        {
            base.OnAttached();
            _toggleButton = this.AssociatedObject as ToggleButton;
            // The target may not be resolved yet at attach time; in that case OnTargetChanged
            // hooks it once it arrives.
            if (TargetObject == null) return;
            _target = Target;
            _target.SelectionChanged += OnSelectionChanged;
            _target.TextChanged += OnTextChanged;
        }

        protected override void OnTargetChanged(TTarget oldTarget, TTarget newTarget)
        {
            // Once a text box is hooked, later target changes leave the event handlers on it.
            if (_target != null) return;
            _target = Target;
            _target.SelectionChanged += OnSelectionChanged;
            _target.TextChanged += OnTextChanged;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var isChecked = IsTextFormatted(_target.Selection);
            UpdateButton(isChecked);
        }

        protected override void OnDetaching()
        {
            if (_target != null)
            {
                _target.SelectionChanged -= OnSelectionChanged;
                _target.TextChanged -= OnTextChanged;
            }
            _target = null;
            _toggleButton = null;
        }

        protected override void Invoke(object parameter)
        {
            ToggleFormatting();
            if (_target != null)
            {
                // Clicking the button takes focus, so focus is handed back here and the user can
                // keep typing with the new format.
                _target.Focus();
            }
        }

        void OnSelectionChanged(object sender, System.Windows.RoutedEventArgs routedEventArgs)
        {
            var isChecked = IsTextFormatted(_target.Selection);
            UpdateButton(isChecked);
        }

        void ToggleFormatting()
        {
            var isChecked = ApplyFormatting(_target.Selection);
            UpdateButton(isChecked);
        }

        protected void UpdateButton(bool isChecked)
        {
            _toggleButton.IsChecked = isChecked;
        }
    }
}

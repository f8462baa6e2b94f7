/*
 * Keeps a font size in step with the selection of the RichTextBox it is attached to, in both
 * directions. Moving the selection reads the selected text's size into FontSize, and setting
 * FontSize from outside applies that size to the selected text. The box is held in a field that is
 * set on attach and cleared on detach, and neither path does anything while that field is null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interactivity;

namespace ProcessDocumentor.Metro.Behaviors
{
    /// <summary>
    /// Font size behavior
    /// </summary>
    public class FormatTextFontSizeBehavior : Behavior<RichTextBox>
    {
        //
        // FontSize Dependency Property
        //
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register(
                name: "FontSize",
                propertyType: typeof(double),
                ownerType: typeof(FormatTextFontSizeBehavior),
                typeMetadata: new PropertyMetadata(
                    defaultValue: 11d,
                    propertyChangedCallback: (d, e) => ((FormatTextFontSizeBehavior)d).OnFontSizeChanged((double)e.NewValue)));

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        //
        // Private Fields
        //
        RichTextBox _target;

        //
        // Behavior Methods
        //

        protected override void OnAttached()
        {
            _target = AssociatedObject;
            if (_target != null)
            {
                // From here on, every selection move pushes the selected text's size into
                // FontSize, which the UI can bind to.
                _target.SelectionChanged += OnSelectionChanged;
            }
        }

        /// <summary>
        /// Unhooks the handler before the field is cleared, so the behavior no longer holds the
        /// box's event once it is detached.
        /// </summary>
        protected override void OnDetaching()
        {
            if (_target != null)
            {
                _target.SelectionChanged -= OnSelectionChanged;
            }
            _target = null;
        }

        /// <summary>
        /// Selection of text changed
        /// </summary>
        private void OnSelectionChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            if (_target == null) return;

            var fontSize = _target.Selection.GetPropertyValue(TextElement.FontSizeProperty);
            // A selection with mixed sizes gives DependencyProperty.UnsetValue, which is not a
            // double, so FontSize keeps its last value.
            if (fontSize is double)
            {
                // This fires OnFontSizeChanged, which writes the same size back to the selection;
                // a value equal to the current one raises no callback.
                FontSize = (double)fontSize;
            }
        }

        /// <summary>
        /// Rich text font size changed - update rich text selection
        /// </summary>
        private void OnFontSizeChanged(double fontSize)
        {
            // A value set before the behaviour is attached, or after it is detached, has no box to go to.
            if (_target == null) return;

            ApplyFontSize(fontSize);
        }

        private void ApplyFontSize(double fontSize)
        {
            TextSelection selection = _target.Selection;
            // With only a caret and no selected text, nothing is applied, so the new size does not
            // reach the insertion point.
            if (selection.Text.Length > 0)
                selection.ApplyPropertyValue(TextElement.FontSizeProperty, fontSize);
        }
    }
}

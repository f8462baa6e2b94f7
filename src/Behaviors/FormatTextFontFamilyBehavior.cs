/*
 * Keeps a FontFamily dependency property and a RichTextBox selection in step in both directions,
 * so a bound font picker both shows and changes the selection's font. Selection changes copy the
 * selection's family into the property, and property changes push a non-null family onto a
 * selection that holds text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace ProcessDocumentor.Metro.Behaviors
{
    public class FormatTextFontFamilyBehavior : Behavior<RichTextBox>
    {
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(FormatTextFontFamilyBehavior),
                                                                                                   new PropertyMetadata(null, (d, e) => ((FormatTextFontFamilyBehavior)d).OnFontFamilyChanged((FontFamily)e.NewValue)));

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        private RichTextBox _target;

        protected override void OnAttached()
        {
            _target = AssociatedObject;
            if (_target != null)
            {
                _target.SelectionChanged += OnSelectionChanged;
            }
        }

        protected override void OnDetaching()
        {
            if (_target != null)
            {
                _target.SelectionChanged -= OnSelectionChanged;
            }
            _target = null;
        }

        private void OnSelectionChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            if (_target == null) return;

            var currentFamily = _target.Selection.GetPropertyValue(TextElement.FontFamilyProperty);

            // GetPropertyValue yields a FontFamily only when the whole selection shares one
            // family. A mixed selection yields a different value, which is mapped to null here.
            if (currentFamily is FontFamily)
            {
                // When this value differs from the current one, setting it runs
                // OnFontFamilyChanged, which applies the same family back onto the selection if it
                // holds text.
                FontFamily = (FontFamily)currentFamily;
            }
            else
            {
                FontFamily = null;
            }
        }

        protected void OnFontFamilyChanged(FontFamily fontFamily)
        {
            // Null (a mixed selection) is no font to apply: ApplyPropertyValue throws on it.
            if (_target == null || fontFamily == null) return;

            ApplyFontFamily(FontFamily);
        }
        private void ApplyFontFamily(FontFamily fontFamily)
        {
            TextSelection selection = _target.Selection;
            // A bare caret with no selected text is left unchanged, so picking a font with nothing
            // selected does not format anything.
            if (selection.Text.Length > 0)
            {
                selection.ApplyPropertyValue(TextElement.FontFamilyProperty, fontFamily);
            }
        }
    }
}

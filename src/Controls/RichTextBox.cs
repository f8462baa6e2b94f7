/*
 * Exposes the box's document as a XAML string in Text. Setting Text parses that string into a new
 * FlowDocument, and a string that is not XAML becomes a single plain paragraph. When focus leaves
 * and Text is bound two-way, the document is serialized back into Text. The _isChanging flag stops
 * that write-back from re-parsing the string and replacing the document that is being edited.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;

namespace ProcessDocumentor.Metro.Controls
{
    /// <summary>
    /// RichText box
    /// </summary>
    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof (string), typeof (RichTextBox),
                                        new PropertyMetadata(null,
                                                                     (o, args) =>
                                                                         ((RichTextBox) o).OnTextChanged
                                                                             ((string) args.OldValue,
                                                                              (string) args.NewValue)));


        /// <summary>
        /// Constructor      
        /// </summary>
        public RichTextBox()
        {
        }

        /// <summary>
        /// Rich text content
        /// </summary>
        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// This flag is true only while the box writes its own serialized document into Text, and
        /// OnTextChanged skips parsing during that time.
        /// </summary>
        bool _isChanging;

        private void OnTextChangedInternal(object sender, TextChangedEventArgs e)
        {
            BindingExpression be = GetBindingExpression(TextProperty);
            if (be != null && be.ParentBinding.Mode == BindingMode.TwoWay)
            {
                var text = XamlWriter.Save(Document);
                _isChanging = true;
                Text = text;
                _isChanging = false;
            }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            BindingExpression be = GetBindingExpression(TextProperty);
            // The write-back happens only for two-way bindings; a one-way or missing binding
            // leaves Text as it was last set.
            if (be != null && be.ParentBinding.Mode == BindingMode.TwoWay)
            {
                var text = XamlWriter.Save(Document);
                _isChanging = true;
                Text = text;
                _isChanging = false;
            }
        }

        [DebuggerStepThrough]
        private void OnTextChanged(string oldValue, string newValue)
        {
            // Without this guard, every write-back would rebuild the document from its own XAML
            // and discard the caret and selection.
            if (_isChanging) return;

            // A null value leaves this empty document, which clears the box.
            var document = new FlowDocument();

            if (newValue != null)
            {
                try
                {
                    document = (FlowDocument)XamlReader.Parse(newValue);
                }
                catch (XamlParseException)
                {
                    // Input such as "Hello" throws a XamlParseException and is shown as one
                    // paragraph holding "Hello" verbatim.
                    document.Blocks.Add(new Paragraph(new Run(newValue)));
                }
            }         

            Document = document;
        }
    }
}

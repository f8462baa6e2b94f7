/*
 * Toggles underline on a RichTextBox selection. It treats text as formatted when it carries any
 * decoration, and then clears the decorations; otherwise it sets an underline. The return value
 * reports whether the underline was applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ProcessDocumentor.Metro.Behaviors
{
    /// <summary>
    /// Toggle underline
    /// </summary>
    public class FormatTextUnderlineAction : FormatTextToggleAction<RichTextBox>
    {
        protected override bool ApplyFormatting(TextSelection selection)
        {
            // Applying null removes every decoration, strikethrough included, not only the
            // underline.
            TextDecorationCollection newTextDecoration = IsTextFormatted(selection)
                ? null : TextDecorations.Underline;
            selection.ApplyPropertyValue(Inline.TextDecorationsProperty, newTextDecoration);
            // The result is true only in the underline branch, because the null branch never
            // equals the underline collection.
            return Equals(newTextDecoration, TextDecorations.Underline);
        }

        protected override bool IsTextFormatted(TextSelection selection)
        {
            var propertyValue = selection.GetPropertyValue(Inline.TextDecorationsProperty);
            // Mixed decorations across the selection read as UnsetValue, so the toggle then
            // underlines all of it.
            if (propertyValue == DependencyProperty.UnsetValue)
            {
                return false;
            }

            if (propertyValue is TextDecorationCollection)
            {
                var textDecorations = propertyValue as TextDecorationCollection;
                return textDecorations.Count > 0;
            }
            return false;
        }
    }
}

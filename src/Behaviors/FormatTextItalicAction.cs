/*
 * Toggles italic on a RichTextBox selection for the base toggle action. If the whole selection
 * already reads as italic, it applies Normal; otherwise it applies Italic. The return value tells
 * whether italic is now on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ProcessDocumentor.Metro.Behaviors
{
    /// <summary>
    /// Toggle italic
    /// </summary>
    public class FormatTextItalicAction : FormatTextToggleAction<RichTextBox>
    {
        protected override bool ApplyFormatting(TextSelection selection)
        {
            FontStyle newFontStyle = IsTextFormatted(selection) ? FontStyles.Normal : FontStyles.Italic;
            selection.ApplyPropertyValue(TextElement.FontStyleProperty, newFontStyle);
            return newFontStyle == FontStyles.Italic;
        }

        protected override bool IsTextFormatted(TextSelection selection)
        {
            object propertyValue = selection.GetPropertyValue(TextElement.FontStyleProperty);
            // Mixed styles read as UnsetValue, which counts as not italic, so toggling a partly
            // italic selection makes all of it italic.
            return propertyValue is FontStyle && (FontStyle)propertyValue == FontStyles.Italic;
         
        }
    }
}

/*
 * Toggles bold on a RichTextBox selection. Bold text becomes normal, and anything else becomes
 * bold, including a mixed selection whose weight is not a single FontWeight.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ProcessDocumentor.Metro.Behaviors
{
    public class FormatTextBoldAction : FormatTextToggleAction<RichTextBox>
    {
        protected override bool IsTextFormatted(TextSelection selection)
        {
            var currentWeight = selection.GetPropertyValue(TextElement.FontWeightProperty);
            return currentWeight is FontWeight && (FontWeight)currentWeight == FontWeights.Bold;
        }

        protected override bool ApplyFormatting(TextSelection selection)
        {
            var weight = IsTextFormatted(selection) ? FontWeights.Normal : FontWeights.Bold;
            selection.ApplyPropertyValue(TextElement.FontWeightProperty, weight);

            // True means the selection is now bold, and the base class copies that to the toggle
            // button's IsChecked.
            return weight == FontWeights.Bold;
        }
    }
}

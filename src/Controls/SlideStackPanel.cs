using System.Windows.Controls;

namespace ProcessDocumentor.Metro.Controls
{
    /// <summary>
    /// Adds nothing to VirtualizingStackPanel, so items are still realized only near the viewport.
    /// </summary>
    public class SlideStackPanel : VirtualizingStackPanel
    {
        public SlideStackPanel()
        {

        }
    }
}

/*
 * Adds nothing to SlideModel; its constructor only runs the base one.
 */
using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro.Controls
{
   public class SlideEmptyModel : SlideModel
    {
        public SlideEmptyModel()
            : base()
        {
        }
    }
}

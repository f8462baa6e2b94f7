/*
 * Stores the status text under the "text" key for the template to bind; StatusBar sets Control.
 */
using Bobasoft.Presentation.MVVM;

namespace ProcessDocumentor.Metro.Controls
{
    public class StatusBarViewModel : ModelBase
    {
        private const string ValueText = "text";
        
        public void OnTextChanged(string newValue)
        {
            this.SetValue(ValueText, newValue);
        }

        protected internal StatusBar Control { get; set; }
    }
}

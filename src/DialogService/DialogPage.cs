using Bobasoft.Presentation.MVVM;
using PD.Core.DialogService;

namespace ProcessDocumentor.Metro.DialogService
{
    /// <summary>
    /// Base of every dialog page. Setting Model hands it this page's navigation before it initializes.
    /// </summary>
    public class DialogPage : PageBase
    {
        private IDialogNavigation _navigation;

        public IDialogNavigation Navigation
        {
            get { return _navigation; }
            set
            {
                _navigation = value;
                if (Model != null)
                    Model.Navigation = value;
            }
        }

        public new DialogPageModel Model
        {
            get { return (DialogPageModel)base.Model; }
            set
            {
                if (value != null)
                    value.Navigation = _navigation;
                base.Model = value;
            }
        }
    }
}

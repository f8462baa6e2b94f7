using Bobasoft.Presentation.MVVM;
using PD.Core.DialogService;

namespace ProcessDocumentor.Metro.DialogService
{
    /// <summary>
    /// Model of a dialog page. SharedContext is kept by the dialog, so all its pages see the same one.
    /// </summary>
    public abstract class DialogPageModel : PageModel
    {
        private object _sharedContext;

        public IDialogNavigation Navigation { get; set; }

        public new DialogPage Page
        {
            get { return (DialogPage)base.Page; }
        }

        /// <summary>
        /// Without a navigation (a page built outside a dialog) the context stays with this model.
        /// </summary>
        public object SharedContext
        {
            get { return Navigation != null ? Navigation.SharedContext : _sharedContext; }
            set
            {
                if (Navigation != null)
                    Navigation.SharedContext = value;
                else
                    _sharedContext = value;
                RaisePropertyChanged("SharedContext");
            }
        }

        /// <summary>
        /// Called each time the dialog shows this page, with the options it was opened or moved on with.
        /// </summary>
        protected internal virtual void OnNavigatedTo(NavigationContext context)
        {
        }
    }
}

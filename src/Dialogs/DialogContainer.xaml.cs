using System.Windows;
using PD.Core.DialogService;

namespace ProcessDocumentor.Metro.Dialogs
{
    /// <summary>
    /// The window that hosts a dialog's pages; UIDialogContext sets the shown page as its content.
    /// </summary>
    public partial class DialogContainer : Window, IDialog
    {
        public DialogContainer()
        {
            InitializeComponent();
        }
    }
}

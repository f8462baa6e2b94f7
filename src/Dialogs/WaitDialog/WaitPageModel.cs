/*
 * An empty model for the wait dialog page, so all of its behavior comes from DialogPageModel.
 */
using System.Windows;

using Bobasoft;
using ProcessDocumentor.Metro.DialogService;

namespace ProcessDocumentor.Metro.Dialogs.WaitDialog
{
    public class WaitPageModel : DialogPageModel
    {
        public WaitPageModel()
        {
        }
    }
}

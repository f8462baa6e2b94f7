/*
 * Page model whose only member exposes the shared dialog context as an
 * AccountConnectionDialogContext; the cast throws if another context type is set.
 */
using ProcessDocumentor.Metro.DialogService;

namespace ProcessDocumentor.Metro.Dialogs.AccountConnect
{
  public class FinishPageModel : DialogPageModel
  {
    public new AccountConnectionDialogContext SharedContext
    {
      get { return (AccountConnectionDialogContext)base.SharedContext; }
      set { base.SharedContext = value; }
    }
  }
}

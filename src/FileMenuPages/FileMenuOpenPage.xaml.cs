/*
 * Backs the File menu's Open pane with a single command. The command publishes a document open
 * request in New mode and does nothing more.
 */
using Bobasoft;
using Bobasoft.Presentation.MVVM;
using PD.Core.Messaging;
using static ProcessDocumentor.Metro.Messages.Document;

namespace ProcessDocumentor.Metro.FileMenuPages
{
    /// <summary>
    /// Holds no state; its one command is registered in Initialize.
    /// </summary>
    public class FileMenuOpenPageViewModel : PageModel
    {
        public const string CommandOpenDocument = "document.open";

        protected override void Initialize()
        {
            base.Initialize();
            // The handler of the New mode asks for the file.
            AddCommand(CommandOpenDocument, () => IoC.Resolve<IMessenger>().Publish("msg.document.doopen", new DoOpenMessage(DoOpenMessage.OpenMode.New)));
        }
    }

    /// <summary>
    /// Interaction logic for FileMenuOpenPage.xaml
    /// </summary>
    public partial class FileMenuOpenPage : PageBase
    {
        public FileMenuOpenPage()
        {
            InitializeComponent();
            Model = new FileMenuOpenPageViewModel();
        }
    }
}

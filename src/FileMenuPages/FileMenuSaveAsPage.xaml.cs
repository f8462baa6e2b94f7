using Bobasoft;
using Bobasoft.Presentation.MVVM;
using PD.Core.Messaging;
using static ProcessDocumentor.Metro.Messages.Document;

namespace ProcessDocumentor.Metro.FileMenuPages
{
    public class FileMenuSaveAsPageViewModel : PageModel
    {
        public const string CommandSaveAs = "document.saveas";

        protected override void Initialize()
        {
            base.Initialize();
            // ShowDialog makes the save handler ask for the file.
            AddCommand(CommandSaveAs, () => IoC.Resolve<IMessenger>().Publish("msg.document.dosave", new DoSaveMessage { ShowDialog = true }));
        }
    }

    /// <summary>
    /// Interaction logic for FileMenuSaveAsPage.xaml
    /// </summary>
    public partial class FileMenuSaveAsPage : PageBase
    {
        public FileMenuSaveAsPage()
        {
            InitializeComponent();
            Model = new FileMenuSaveAsPageViewModel();
        }
    }
}

/*
 * Shows the current document, taken anew on each visit. A separate element is visible only when no
 * document is open.
 */
using System.Windows;
using Bobasoft.Presentation.MVVM;
using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro.FileMenuPages
{
    /// <summary>
    /// Edits the current document's name, author and description.
    /// </summary>
    public class FileMenuInfoPageViewModel : PageModel
    {
        private DocumentModel _document;

        public DocumentModel Document
        {
            get { return _document; }
            set
            {
                SetProperty(ref _document, value);
                // NoDocumentVisibility follows the document, so its change is raised even when
                // SetProperty found the value unchanged.
                RaisePropertyChanged("NoDocumentVisibility");
            }
        }

        public Visibility NoDocumentVisibility
        {
            // Collapsed rather than Hidden, so the element takes no layout space while a document
            // is shown.
            get { return _document == null ? Visibility.Visible : Visibility.Collapsed; }
        }

        public override void OnNavigatedTo()
        {
            Document = Global.CurrentDocument;
        }
    }

    /// <summary>
    /// Interaction logic for FileMenuInfoPage.xaml
    /// </summary>
    public partial class FileMenuInfoPage : PageBase
    {
        public FileMenuInfoPage()
        {
            InitializeComponent();
            Model = new FileMenuInfoPageViewModel();
        }
    }
}

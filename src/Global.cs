using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro
{
    /// <summary>
    /// Application-wide state: the open document, the selected slide, the options and the two
    /// top-level pages.
    /// </summary>
    public static class Global
    {
        // Kept as object, so that code touching only the document state loads no WPF page type.
        private static object _mainPage;
        private static object _fileMenuPage;

        public static DocumentModel CurrentDocument { get; set; }
        public static SlideModel SelectedSlide { get; set; }
        public static AppOptionsModel Options { get; set; }

        public static MainPage MainPage
        {
            get { return (MainPage)_mainPage; }
            set { _mainPage = value; }
        }

        public static FileMenuPage FileMenuPage
        {
            get { return (FileMenuPage)_fileMenuPage; }
            set { _fileMenuPage = value; }
        }
    }

    public enum FileMenuPageType
    {
        Info,
        Open,
        SaveAs,
        Export,
        Share,
        Account
    }
}

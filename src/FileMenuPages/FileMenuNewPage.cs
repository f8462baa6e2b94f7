namespace ProcessDocumentor.Metro.FileMenuPages
{
    /// <summary>
    /// The File menu's New pane is the start page.
    /// </summary>
    public class FileMenuNewPage : StartupPage
    {
    }
}

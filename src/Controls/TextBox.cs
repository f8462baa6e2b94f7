namespace ProcessDocumentor.Metro.Controls
{
    /// <summary>
    /// Text box of the program's own views.
    /// </summary>
    public class TextBox : System.Windows.Controls.TextBox
    {
    }
}

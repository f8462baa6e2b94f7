namespace ProcessDocumentor.Metro.Controls
{
    /// <summary>
    /// Which side of the closest slide a dragged slide goes to.
    /// </summary>
    public enum SlideInsertLocation
    {
        AtTop,
        AtBottom
    }
}

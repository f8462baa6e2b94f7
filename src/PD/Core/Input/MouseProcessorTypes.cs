namespace PD.Core.Input
{
    /// <summary>
    /// What a recording session captures on each click.
    /// </summary>
    public enum MouseProcessorTypes
    {
        FullScreen,
        ActiveWindow,
        Region
    }
}

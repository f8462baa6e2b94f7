using System;

namespace ProcessDocumentor.Metro.Controls
{
    /// <summary>
    /// Where a click lies relative to the closest slide.
    /// </summary>
    [Flags]
    public enum Positions
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Left = 4,
        Right = 8,
        Middle = 16
    }
}

namespace PD.Core.BaseImageOperations
{
    /// <summary>
    /// Quality of the images written into an output; Original keeps the slide's image as it is.
    /// </summary>
    public enum ImageQuality
    {
        Low,
        Medium,
        High,
        Original
    }
}

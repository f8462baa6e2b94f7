namespace PD.Core.BaseImageOperations
{
    /// <summary>
    /// Quality of the images written into an output; High keeps the slide's image as it is unless it is scaled.
    /// </summary>
    public enum ImageQuality
    {
        Low,
        Medium,
        High
    }
}

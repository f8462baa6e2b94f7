/*
 * Image settings for exports and publishing jobs, defaulting to high quality at scale 1.
 */
using PD.Core.BaseImageOperations;

namespace PD.Outputs
{
    public class OutputDocumentOptions
    {
        public OutputDocumentOptions()
        {
            ImageQuality = ImageQuality.High;
            ImageScale = 1;
        }

        public ImageQuality ImageQuality { get; set; }
        public double ImageScale { get; set; }
    }
}

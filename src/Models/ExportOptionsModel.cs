/*
 * Holds the image export settings, quality level and scale factor. Since there is no constructor,
 * ImageScale starts at 0.0 and ImageQuality at its enum's default value.
 */
using Bobasoft;
using PD.Core.BaseImageOperations;

namespace ProcessDocumentor.Metro.Models
{
    public class ExportOptionsModel : ObservableObject
    {
        private ImageQuality _imageQuality;
        private double _imageScale;

        public ImageQuality ImageQuality
        {
            get { return _imageQuality; }
            set { SetProperty(ref _imageQuality, value); }
        }

        public double ImageScale
        {
            get { return _imageScale; }
            set { SetProperty(ref _imageScale, value); }
        }
    }
}

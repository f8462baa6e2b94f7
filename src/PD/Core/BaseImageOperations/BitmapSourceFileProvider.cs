using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace PD.Core.BaseImageOperations
{
    /// <summary>
    /// Reads and writes image files as BitmapSource.
    /// </summary>
    public static class BitmapSourceFileProvider
    {
        /// <summary>
        /// The whole file is read at once, so the file is not kept open. The result is frozen and
        /// at 96 dpi, so its Width and Height are its pixel size.
        /// </summary>
        public static BitmapSource LoadImage(string path)
        {
            var image = new BitmapImage();
            using (var stream = File.OpenRead(path))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            if (Math.Abs(image.DpiX - 96) < 0.01 && Math.Abs(image.DpiY - 96) < 0.01)
                return image;

            var stride = (image.PixelWidth * image.Format.BitsPerPixel + 7) / 8;
            var pixels = new byte[stride * image.PixelHeight];
            image.CopyPixels(pixels, stride, 0);
            var normal = BitmapSource.Create(image.PixelWidth, image.PixelHeight, 96, 96, image.Format, image.Palette, pixels, stride);
            normal.Freeze();
            return normal;
        }

        /// <summary>
        /// Writes the image as PNG, replacing an existing file.
        /// </summary>
        public static void SaveImage(string path, BitmapSource source)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (var stream = File.Create(path))
            {
                encoder.Save(stream);
            }
        }
    }
}

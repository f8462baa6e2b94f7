/*
 * Turns a System.Drawing image into a WPF BitmapSource by encoding it as PNG in memory and
 * decoding that stream.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace PD.Core.Capture.Screen
{
    public static class BitmapExt
    {
        /// <summary>
        /// A frozen copy of the image, safe to use on any thread.
        /// </summary>
        public static BitmapSource ToBitmapSource(this System.Drawing.Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;

                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the stream can be disposed
                // when the method returns.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;
using PD.Common.Logging;

namespace ProcessDocumentor.Metro.Helpers
{
    internal class ClipboardHelper
    {
        /// <summary>

        /// This copies an object to the clipboard for use with cut & paste

        /// </summary>

        /// <typeparam name="T"></typeparam>

        /// <param name="toSet">The object being copyed to the clipboard</param>

        public static void CopyObjectToClipboard<T>(T toSet)
        {
            // Clipboard access can throw, for example when another process holds the clipboard
            // open. The failure is logged and swallowed, so copying is best-effort and callers get
            // no error.
            try
            {
                Clipboard.SetDataObject(toSet);
            }
            catch (Exception e)
            {
                SystemLog.Instance.Warn("ClipboardHelper.CopyObjectToClipboard()");
                SystemLog.Instance.Error(e);
            }
        }

        /// <summary>

        /// This method will parse an object off of the generic Windows Clipboard

        /// </summary>

        /// <typeparam name="T">The Type that is being transfered over the Windows Clipboard.</typeparam>

        /// <returns>The Type that is read off the Windows clipboard or null.</returns>

        public static T GetObjectFromClipboard<T>() where T : class
        {
            IDataObject data;
            try
            {
                data = Clipboard.GetDataObject();
            }
            catch (Exception e)
            {
                SystemLog.Instance.Warn("ClipboardHelper.GetObjectFromClipboard()");
                SystemLog.Instance.Error(e);

                // T is constrained to class, so default(T) is null.
                return default(T);
            }

            // Only bitmap data is read. An empty clipboard, any other format, or a T that the
            // image cannot be cast to all give null.
            if (data != null && data.GetDataPresent(DataFormats.Bitmap))
            {
                var image = (Image) data.GetData(DataFormats.Bitmap);

                return image as T;
            }

            return default(T);
        }
    }
}

/*
 * Turns a capture request into a PNG in the temp folder. The CaptureType overload works out a
 * screen rectangle and hands it to the Rectangle overload, which copies the screen, may mark the
 * cursor and saves the file. A null path means nothing was captured; AddSlide ignores it, so
 * InitiateSingleCapture passes its result straight on.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Bobasoft;
using PD.Common.Logging;
using PD.Core.Input;
using PD.Core.Messaging;
using PD.Core.PDSettings;
using static PD.Core.CoreMessages.Models;
using static PD.Core.CoreMessages.Screenchots;

namespace PD.Core.Capture
{
    /// <summary>
    /// Screen capture with System.Drawing; the region is chosen on a Windows Forms overlay.
    /// </summary>
    public class ScreenShotCapture : IScreenshotCapture
    {
        public string DoSynchronusCapture(CaptureType captureType)
        {
            switch (captureType)
            {
                case CaptureType.Window:
                    NativeMethods.RECT windowRect;
                    if (!NativeMethods.GetWindowRect(NativeMethods.GetForegroundWindow(), out windowRect))
                        return null;
                    // Clipping to the virtual screen drops the parts of the window that lie
                    // off-screen; a window wholly off-screen gives an empty rectangle and so a
                    // null path.
                    return DoSynchronusCapture(Rectangle.Intersect(Rectangle.FromLTRB(windowRect.Left, windowRect.Top, windowRect.Right, windowRect.Bottom), SystemInformation.VirtualScreen));
                case CaptureType.Region:
                    var region = SelectRegion();
                    return region.HasValue ? DoSynchronusCapture(region.Value) : null;
                default:
                    // Screen, and any other value, captures the whole monitor under the cursor.
                    return DoSynchronusCapture(System.Windows.Forms.Screen.FromPoint(Cursor.Position).Bounds);
            }
        }

        public string DoSynchronusCapture(Rectangle region)
        {
            if (region.Width <= 0 || region.Height <= 0)
                return null;

            try
            {
                var settings = IoC.Resolve<ISettingsManager>();
                using (var bitmap = new Bitmap(region.Width, region.Height, PixelFormat.Format32bppArgb))
                {
                    using (var g = Graphics.FromImage(bitmap))
                    {
                        g.CopyFromScreen(region.Location, Point.Empty, region.Size);

                        var cursor = Cursor.Position;
                        if (settings.Get<AppSettings.Capturing>().HighlightCursor && region.Contains(cursor))
                        {
                            // Yellow with alpha 96 of 255, so the screen shows through.
                            using (var brush = new SolidBrush(Color.FromArgb(96, 255, 255, 0)))
                            {
                                // Screen coordinates become bitmap coordinates: with the region at
                                // (100,50) and the cursor at (130,70), the 32-pixel circle starts
                                // at (14,4) and is centred on the cursor.
                                g.FillEllipse(brush, cursor.X - region.X - 16, cursor.Y - region.Y - 16, 32, 32);
                            }
                        }
                    }

                    var path = settings.Get<AppSettings.General>().GenerateTempFileName("", "png");
                    bitmap.Save(path, ImageFormat.Png);
                    return path;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and turned into a null path, so the caller adds no slide.
                SystemLog.Instance.Warn("ScreenShotCapture.DoSynchronusCapture()");
                SystemLog.Instance.Error(ex);
                return null;
            }
        }

        public Rectangle? SelectRegion()
        {
            Rectangle? region;
            using (var form = new RegionSelectorForm())
            {
                // Only an OK result yields the overlay's Selection; the form is disposed before
                // the pause below.
                region = form.ShowDialog() == DialogResult.OK ? form.Selection : null;
            }

            // Lets the overlay leave the screen before anything is captured.
            Application.DoEvents();
            System.Threading.Thread.Sleep(150);
            return region;
        }

        public void InitiateSingleCapture(CaptureType captureType)
        {
            AddSlide(DoSynchronusCapture(captureType));
        }

        public void AddSlide(string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath))
                return;

            var slide = IoC.Resolve<ISlideFactory>().CreateSlide(imagePath);
            var messenger = IoC.Resolve<IMessenger>();
            // The slide is built before either message is sent, and ScreenshotCaptured goes out
            // before NewSlide.
            messenger.Publish(ScreenshotCaptured, new ScreenshotCapturedMessage { Path = imagePath });
            messenger.Publish(NewSlide, new NewSlideMessage { Slide = slide });
        }
    }
}

using System.Windows;
using System.Windows.Input;
using Bobasoft;
using PD.Core.DialogService;
using PD.Core.Input;
using PD.Core.PDSettings;
using static ProcessDocumentor.Metro.PDSettings.UISettings;

namespace ProcessDocumentor.Metro.Dialogs.Recording
{
    /// <summary>
    /// The small floating window shown while recording; it can be dragged, and keeps its place
    /// in Layout.StopRecordingWindowPosition.
    /// </summary>
    public class RecordingDialog : Window, IDialog
    {
        public RecordingDialog()
        {
            // No close button: the session ends with Stop, which closes this window (Alt+F4 still
            // closes it, and then ends the session too: see OnClosed).
            WindowStyle = WindowStyle.None;
            BorderThickness = new Thickness(1);
            BorderBrush = System.Windows.Media.Brushes.Gray;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;
            Title = "Recording";

            var position = IoC.Resolve<ISettingsManager>().Get<Layout>().StopRecordingWindowPosition;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = position.X;
            Top = position.Y;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        protected override void OnLocationChanged(System.EventArgs e)
        {
            base.OnLocationChanged(e);
            IoC.Resolve<ISettingsManager>().Get<Layout>().StopRecordingWindowPosition = new Point(Left, Top);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // Closed another way than by Stop (Alt+F4): the session ends as Stop ends it; after Stop this does nothing.
            IoC.Resolve<IRecordingController>().StopRecording();
        }
    }
}

/*
 * A translucent overlay over the whole desktop, shown as a modal dialog. A left press starts a
 * drag, each move rebuilds the rectangle and repaints it, and the release closes the dialog with
 * OK only when the rectangle is not empty. Any other button or Escape closes it with Cancel, and
 * Selection turns the client rectangle into screen coordinates.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PD.Core.Capture
{
    /// <summary>
    /// A dimmed overlay over every screen; the user drags the rectangle to capture, Escape cancels.
    /// </summary>
    internal class RegionSelectorForm : Form
    {
        /// <summary>
        /// Set by a left press and cleared on release; while it is null, moves and releases are
        /// ignored.
        /// </summary>
        private Point? _start;
        private Rectangle _selection;

        public RegionSelectorForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            // The virtual screen spans all monitors, so the overlay covers every one of them.
            Bounds = SystemInformation.VirtualScreen;
            ShowInTaskbar = false;
            TopMost = true;
            BackColor = Color.Black;
            Opacity = 0.35;
            Cursor = Cursors.Cross;
            DoubleBuffered = true;
            KeyPreview = true;
        }

        /// <summary>
        /// The chosen rectangle in screen coordinates.
        /// </summary>
        public Rectangle Selection
        {
            // Client coordinates are offset by the form's origin, which can be negative: with Left
            // = -1920, a client X of 2000 is screen X 80.
            get { return new Rectangle(_selection.X + Left, _selection.Y + Top, _selection.Width, _selection.Height); }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
                _start = e.Location;
            else
                DialogResult = DialogResult.Cancel;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!_start.HasValue)
                return;

            var start = _start.Value;
            // Min and Max make the rectangle the same for any drag direction: a drag from
            // (200,150) to (50,100) gives left 50, top 100, 150 wide and 50 high.
            _selection = Rectangle.FromLTRB(System.Math.Min(start.X, e.X), System.Math.Min(start.Y, e.Y), System.Math.Max(start.X, e.X), System.Math.Max(start.Y, e.Y));
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!_start.HasValue)
                return;

            _start = null;
            DialogResult = _selection.Width > 0 && _selection.Height > 0 ? DialogResult.OK : DialogResult.Cancel;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape)
                DialogResult = DialogResult.Cancel;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_selection.Width <= 0 || _selection.Height <= 0)
                return;

            e.Graphics.FillRectangle(Brushes.White, _selection);
            e.Graphics.DrawRectangle(Pens.Red, _selection);
        }
    }
}

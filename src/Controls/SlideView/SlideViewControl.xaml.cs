/*
 * Loads the current slide's image from its file and renders it with the slide's drawings, a live
 * preview and dashed selection frames into one DrawingImage, redrawn after each change. Its state
 * comes from the MainPageViewModel and its DrawingOptions, hooked once the DataContext arrives. A
 * press on the page starts a drag for the chosen tool, moves update the preview, frame or moved
 * drawings, and the release finishes it. The result is a selection change, a move, a crop, a new
 * shape or a text editor that later becomes a text drawing. The view adds new drawings and moves
 * selected ones itself; moves, crops, removals and arranging are published on the messenger for
 * the document to act on or record.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bobasoft;
using Bobasoft.Presentation;
using PD.Common.Logging;
using PD.Controls;
using PD.Core.BaseImageOperations;
using PD.Core.Messages.Document;
using PD.Core.Messages.Drawings;
using PD.Core.Messaging;
using PD.Core.PDSettings;
using ProcessDocumentor.Metro.Models;
using static ProcessDocumentor.Metro.Messages.UI;
using static ProcessDocumentor.Metro.PDSettings.UISettings;

namespace ProcessDocumentor.Metro.Controls.SlideView
{
    /// <summary>
    /// Shows the selected slide's image with its drawings, draws with the chosen tool and edits the
    /// slide's notes. Drawings are kept in image pixel coordinates. ScaleBehavior sizes the image by
    /// "status.scale" (100 fits it into the view).
    /// </summary>
    public partial class SlideViewControl : UserControl
    {
        /// <summary>
        /// In page coordinates: a line shorter than 3, or a box with either side under 3, is not
        /// made; a 10 by 2 drag makes no rectangle.
        /// </summary>
        private const double MinShapeSize = 3;

        private readonly IMessenger _messenger;
        private MainPageViewModel _model;
        private DrawingOptionsModel _options;
        private SlideModel _slide;
        private BitmapSource _bitmap;
        /// <summary>
        /// True only from a press on the page to the release, while the page holds the mouse
        /// capture; move and up do nothing without it.
        /// </summary>
        private bool _dragging;
        /// <summary>
        /// Where the press happened; shapes, frames and the crop always span from here to the
        /// current point.
        /// </summary>
        private Point _start;
        /// <summary>
        /// The point of the previous move, so a pointer drag moves the selection by the step since
        /// then and not since the press.
        /// </summary>
        private Point _last;
        /// <summary>
        /// Sum of all pointer steps of the current drag, published once on release as the move to
        /// record.
        /// </summary>
        private Vector _moved;
        /// <summary>
        /// The shape being dragged out; it is not in the slide's drawings and only Redraw adds it,
        /// on top.
        /// </summary>
        private GraphicsBase _preview;
        /// <summary>
        /// The dashed rectangle shown while a crop or text area is dragged.
        /// </summary>
        private Rect? _frame;
        /// <summary>
        /// The area the text editor was opened for; CommitText reads it to place the text drawing.
        /// </summary>
        private Rect _textRect;

        public SlideViewControl()
        {
            InitializeComponent();
            // Filled before the design-mode check, so the arrow style list has values in the
            // designer too.
            cbArrowStyle.ItemsSource = Enum.GetValues(typeof(ArrowStyle));
            if (ClientEnvironment.IsInDesignMode) return;

            // Everything below needs the running application, so the designer stops before it.
            _messenger = IoC.Resolve<IMessenger>();
            // Moves the drawings of Global.SelectedSlide, which may differ from the slide this
            // view holds.
            _messenger.Subscribe<DoRepositionDrawingsMessage>(this, "msg.drawings.dorepositiondrawings", OnRepositionDrawings);
            _messenger.Subscribe<DrawingsChangedMessage>(this, "msg.drawings.drawingsremoved", m => Redraw());
            // Undo of a move changes positions only and then asks for the slide to be selected.
            _messenger.Subscribe<DoSelectSlideMessage>(this, "msg.ui.doselectslide", m => Redraw());

            // SetModel only takes the first non-null model; a later DataContext is ignored.
            DataContextChanged += (s, e) => SetModel(DataContext as MainPageViewModel);
            // The selection frames keep their width on screen at any scale.
            image.SizeChanged += (s, e) => Redraw();
            // Focusing the page (for the Delete key) must not scroll the view to its corner.
            page.RequestBringIntoView += (s, e) => e.Handled = e.TargetObject == page;
        }

        #region Model

        private void SetModel(MainPageViewModel model)
        {
            // Once set, the model and its handlers stay for the life of the control.
            if (_model != null || model == null) return;
            _model = model;
            model.PropertyChanged += OnModelPropertyChanged;
            SetOptions(model.DrawingOptions);
            SetSlide(model.Slide);
            ApplyNotes();
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these three properties affect the view; any other name falls through.
            switch (e.PropertyName)
            {
                case "Slide":
                    SetSlide(_model.Slide);
                    break;
                case "DrawingOptions":
                    SetOptions(_model.DrawingOptions);
                    break;
                case "ShowNotes":
                    ApplyNotes();
                    break;
            }
        }

        private void SetOptions(DrawingOptionsModel options)
        {
            // The old options and their nested font and shape options are unhooked first, so they
            // no longer reach this view.
            if (_options != null)
            {
                _options.PropertyChanged -= OnToolChanged;
                _options.ShapeOptions.PropertyChanged -= OnShapeOptionsChanged;
                _options.FontOptions.PropertyChanged -= OnFontOptionsChanged;
            }
            _options = options;
            if (options == null) return;
            options.PropertyChanged += OnToolChanged;
            options.ShapeOptions.PropertyChanged += OnShapeOptionsChanged;
            options.FontOptions.PropertyChanged += OnFontOptionsChanged;
            // Puts the tool buttons on the current tool at once; the handler reads nothing from
            // its arguments.
            OnToolChanged(null, null);
        }

        /// <summary>
        /// Keeps the tool buttons on the tool in use; validation may switch line and arrow.
        /// </summary>
        private void OnToolChanged(object sender, PropertyChangedEventArgs e)
        {
            // A button's Tag must be the tool's name in lower case; DrawingTool.Arrow checks the
            // button tagged "arrow".
            var name = _options.DrawingTool.ToString().ToLowerInvariant();
            foreach (var button in toolsPanel.Children.OfType<RadioButton>())
                button.IsChecked = (string)button.Tag == name;
        }

        private void OnShapeOptionsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any shape option change is reported; a changed ArrowStyle also runs validation.
            _model.Events["drawings.onshapeoptionschanged"].Execute(null);
            if (e.PropertyName == "ArrowStyle")
                _model.Commands[MainPageViewModel.CommandToolsValidate].Execute(null);
        }

        private void OnFontOptionsChanged(object sender, PropertyChangedEventArgs e)
        {
            _model.Events["drawings.onfontoptionschanged"].Execute(null);
        }

        private void SetSlide(SlideModel slide)
        {
            if (_slide != null)
            {
                _slide.Image.PropertyChanged -= OnImageChanged;
                _slide.Drawings.CollectionChanged -= OnDrawingsChanged;
            }
            // A new slide closes an open text editor without turning its text into a drawing, and
            // drops any drag, preview and frame.
            textEditor.Visibility = Visibility.Collapsed;
            _dragging = false;
            _preview = null;
            _frame = null;
            _slide = slide;
            if (slide != null)
            {
                slide.Image.PropertyChanged += OnImageChanged;
                slide.Drawings.CollectionChanged += OnDrawingsChanged;
            }
            LoadImage();
        }

        private void OnImageChanged(object sender, PropertyChangedEventArgs e)
        {
            // The image may change off the UI thread, so loading is posted to the dispatcher.
            if (!Dispatcher.CheckAccess())
                Dispatcher.BeginInvoke((Action)LoadImage);
            else
                LoadImage();
        }

        private void OnDrawingsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Redraw();
        }

        /// <summary>
        /// A slide without an image, or whose file can't be read, shows nothing to draw on.
        /// </summary>
        private void LoadImage()
        {
            // Cleared first, so a missing or unreadable file never leaves the previous slide's
            // picture showing.
            _bitmap = null;
            var path = _slide == null ? null : _slide.Image.Path;
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                try
                {
                    _bitmap = BitmapSourceFileProvider.LoadImage(path);
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error(ex);
                }
            }
            viewbox.Visibility = _bitmap == null ? Visibility.Collapsed : Visibility.Visible;
            if (_bitmap != null)
            {
                // The page takes the bitmap's size, so positions read from the page are in the
                // same space as the bounds Redraw draws in.
                page.Width = _bitmap.Width;
                page.Height = _bitmap.Height;
            }
            Redraw();
        }

        private void ApplyNotes()
        {
            // Hidden notes leave an Auto row, so the collapsed panel takes no room; shown notes
            // get the saved height.
            var show = _model != null && _model.ShowNotes;
            notesPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            notesSplitter.Visibility = notesPanel.Visibility;
            notesRow.Height = show ? new GridLength(LayoutSettings.NotesHeight) : GridLength.Auto;
        }

        private void OnNotesResized(object sender, DragCompletedEventArgs e)
        {
            // Stored after each splitter drag and used the next time the notes are shown.
            LayoutSettings.NotesHeight = notesRow.ActualHeight;
        }

        private static Layout LayoutSettings
        {
            // Resolved from the container at every access rather than kept.
            get { return IoC.Resolve<ISettingsManager>().Get<Layout>(); }
        }

        #endregion

        #region Drawing

        private void Redraw()
        {
            // Messenger handlers may call this from another thread; it posts itself to the UI
            // thread and returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)Redraw);
                return;
            }
            if (_bitmap == null || _slide == null)
            {
                image.Source = null;
                return;
            }
            var bounds = new Rect(0, 0, _bitmap.Width, _bitmap.Height);
            var group = new DrawingGroup();
            using (var dc = group.Open())
            {
                dc.DrawImage(_bitmap, bounds);
                // A copy, so adding the preview leaves the slide's collection untouched; the
                // preview is drawn last, on top.
                var drawings = _slide.Drawings.ToList();
                if (_preview != null)
                    drawings.Add(_preview);
                ImageAnnotationsRenderer.DrawAnnotations(dc, _bitmap, drawings);

                // Screen width over image width; the pen width is divided by it so frames stay
                // about 1.5 on screen. A 1000-wide image shown 500 wide gives zoom 0.5 and a
                // 3-unit pen. Before layout the width is 0 and zoom is 1.
                var zoom = image.ActualWidth > 0 ? image.ActualWidth / _bitmap.Width : 1;
                var pen = new Pen(Brushes.DodgerBlue, 1.5 / zoom) { DashStyle = DashStyles.Dash };
                foreach (var d in _slide.Drawings.Where(d => d.IsSelected))
                    dc.DrawRectangle(null, pen, GetBounds(d));
                if (_frame != null)
                    dc.DrawRectangle(null, pen, _frame.Value);
            }
            // Drawings outside the image neither show nor grow the picture.
            group.ClipGeometry = new RectangleGeometry(bounds);
            image.Source = new DrawingImage(group);
        }

        /// <summary>
        /// Rect built from two points orders them, so a line drawn right to left still gets a
        /// positive box.
        /// </summary>
        private static Rect GetBounds(GraphicsBase drawing)
        {
            var line = drawing as GraphicsLine;
            if (line != null)
                return new Rect(new Point(line.X1, line.Y1), new Point(line.X2, line.Y2));
            // Any drawing that is not a line must derive from GraphicsRectangleBase, or the cast
            // throws; negative sizes become 0.
            var r = (GraphicsRectangleBase)drawing;
            return new Rect(r.Left, r.Top, Math.Max(0, r.Width), Math.Max(0, r.Height));
        }

        /// <summary>
        /// A line is hit near its segment, any other drawing anywhere inside its bounds.
        /// </summary>
        private static bool HitTest(GraphicsBase drawing, Point p)
        {
            // Boxes get 4 extra on each side; a line is hit within half its width plus 4 of the
            // segment.
            var line = drawing as GraphicsLine;
            if (line == null)
            {
                var bounds = GetBounds(drawing);
                bounds.Inflate(4, 4);
                return bounds.Contains(p);
            }
            var a = new Point(line.X1, line.Y1);
            var ab = new Point(line.X2, line.Y2) - a;
            // t is the projection of the point onto the segment, held to 0..1 so the ends count as
            // nearest. For (0,0)-(10,0) and the point (15,0), t is 1.5, held to 1, nearest point
            // (10,0), distance 5. A zero-length line measures from its start.
            var t = ab.LengthSquared > 0 ? Math.Max(0, Math.Min(1, ((p - a) * ab) / ab.LengthSquared)) : 0;
            // Width 3 when the line has no shape options; with width 3 the limit is 5.5, so
            // distance 5 is a hit.
            var width = line.ShapeOptions != null ? line.ShapeOptions.LineWidth : 3;
            return (a + t * ab - p).Length <= width / 2 + 4;
        }

        /// <summary>
        /// The drawing the chosen tool makes between two points, or null when it would be too small.
        /// </summary>
        private GraphicsBase CreateDrawing(Point a, Point b)
        {
            var tool = _options.DrawingTool;
            if (tool == DrawingTool.Line || tool == DrawingTool.Arrow)
            {
                if ((b - a).Length < MinShapeSize) return null;
                return new GraphicsLine { X1 = a.X, Y1 = a.Y, X2 = b.X, Y2 = b.Y, ShapeOptions = _options.ShapeOptions.Map() };
            }
            // The two points may be in any order; Rect orders them, so dragging up or left works.
            var rect = new Rect(a, b);
            if (rect.Width < MinShapeSize || rect.Height < MinShapeSize) return null;
            GraphicsRectangleBase drawing;
            // Any tool other than line, arrow, ellipse or blur that reaches here makes a
            // rectangle.
            if (tool == DrawingTool.Ellipse)
                drawing = new GraphicsEllipse();
            else if (tool == DrawingTool.Blur)
                drawing = new GraphicsBlur();
            else
                drawing = new GraphicsRectangle();
            drawing.Left = rect.X;
            drawing.Top = rect.Y;
            drawing.Width = rect.Width;
            drawing.Height = rect.Height;
            drawing.ShapeOptions = _options.ShapeOptions.Map();
            return drawing;
        }

        /// <summary>
        /// The view adds the drawing (a blur at the bottom, anything else on top) and selects it;
        /// the document records the addition for undo.
        /// </summary>
        private void AddDrawing(GraphicsBase drawing)
        {
            // Only the new drawing ends up selected.
            foreach (var d in _slide.Drawings)
                d.IsSelected = false;
            drawing.IsSelected = true;
            var toBottom = drawing is GraphicsBlur;
            if (toBottom)
                _slide.Drawings.Insert(0, drawing);
            else
                _slide.Drawings.Add(drawing);
            // Published after the drawing is in the collection; ToBottom tells the handler where
            // it was put.
            _messenger.Publish("msg.drawings.dodraw", new DoDrawMessage { Graphics = drawing, ToBottom = toBottom });
        }

        private void OnRepositionDrawings(DoRepositionDrawingsMessage e)
        {
            var slide = Global.SelectedSlide;
            if (slide == null) return;
            foreach (var d in slide.Drawings)
                d.Move(e.Offset.X, e.Offset.Y);
            Redraw();
        }

        #endregion

        #region Mouse and keys

        private void OnPageMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens unless the model's CanEdit value is true.
            if (_slide == null || _options == null || !_model.GetValue<bool>(MainPageViewModel.ValueCanEdit)) return;
            // A press anywhere first finishes any open text.
            CommitText();
            // Page focus lets the Delete key reach OnPageKeyDown.
            page.Focus();
            _start = _last = e.GetPosition(page);
            _moved = new Vector();
            if (_options.DrawingTool == DrawingTool.Pointer)
            {
                // The top drawing under the mouse; Ctrl adds it to or takes it from the selection.
                var hit = _slide.Drawings.LastOrDefault(d => HitTest(d, _start));
                // A plain press on an already selected drawing keeps the whole selection, so the
                // group can be dragged together; a press on empty space clears it.
                if (hit != null && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
                    hit.IsSelected = !hit.IsSelected;
                else if (hit == null || !hit.IsSelected)
                    foreach (var d in _slide.Drawings)
                        d.IsSelected = d == hit;
            }
            // Every tool starts a drag; capture keeps moves and the release coming when the
            // pointer leaves the page.
            _dragging = true;
            page.CaptureMouse();
            e.Handled = true;
            Redraw();
        }

        private void OnPageMouseMove(object sender, MouseEventArgs e)
        {
            if (!_dragging) return;
            var p = e.GetPosition(page);
            switch (_options.DrawingTool)
            {
                case DrawingTool.Pointer:
                    // Steps of (2,0) then (3,3) move the selection by each in turn and leave
                    // _moved at (5,3).
                    var delta = p - _last;
                    foreach (var d in _slide.Drawings.Where(d => d.IsSelected))
                        d.Move(delta.X, delta.Y);
                    _moved += delta;
                    break;
                case DrawingTool.Crop:
                case DrawingTool.Text:
                    _frame = new Rect(_start, p);
                    break;
                default:
                    // Null while the drag is too small, which hides the preview.
                    _preview = CreateDrawing(_start, p);
                    break;
            }
            _last = p;
            Redraw();
        }

        private void OnPageMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!_dragging) return;
            // Capture, preview and frame are cleared before the tool's result is handled.
            _dragging = false;
            page.ReleaseMouseCapture();
            var p = e.GetPosition(page);
            _preview = null;
            _frame = null;
            switch (_options.DrawingTool)
            {
                case DrawingTool.Pointer:
                    // The drawings have moved already; the document records the move.
                    var ids = _slide.Drawings.Where(d => d.IsSelected).Select(d => d.Id).ToArray();
                    // A plain click, or a drag with nothing selected, publishes nothing.
                    if (_moved.Length > 0 && ids.Length > 0)
                        _messenger.Publish("msg.drawings.drawingsmoved", new DrawingsMovedMessage { DrawingIds = ids, Dx = _moved.X, Dy = _moved.Y });
                    break;
                case DrawingTool.Crop:
                    // Corners are rounded to whole pixels and clipped to the bitmap's pixel size.
                    // A drag from (-5,10.4) to (50.6,80) gives (0,10) with size 51 by 70. No
                    // overlap gives an empty rect and no crop.
                    var rect = new Rect(new Point(Math.Round(_start.X), Math.Round(_start.Y)), new Point(Math.Round(p.X), Math.Round(p.Y)));
                    rect.Intersect(new Rect(0, 0, _bitmap.PixelWidth, _bitmap.PixelHeight));
                    if (!rect.IsEmpty && rect.Width >= 1 && rect.Height >= 1)
                        _messenger.Publish("msg.drawings.docrop", new DoCropMessage(rect));
                    break;
                case DrawingTool.Text:
                    // A plain click opens the editor 200 wide, as ShowTextEditor widens anything
                    // under 20.
                    ShowTextEditor(new Rect(_start, p));
                    break;
                default:
                    var drawing = CreateDrawing(_start, p);
                    if (drawing != null)
                        AddDrawing(drawing);
                    break;
            }
            Redraw();
        }

        private void OnPageKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                RemoveSelected();
                e.Handled = true;
            }
        }

        private void OnToolClick(object sender, RoutedEventArgs e)
        {
            if (_model == null || _options == null) return;
            CommitText();
            // The Tag is parsed ignoring case, then the same name goes to the tools-selected event
            // before validation.
            var name = (string)((FrameworkElement)sender).Tag;
            _options.DrawingTool = (DrawingTool)Enum.Parse(typeof(DrawingTool), name, true);
            _model.Events[MainPageViewModel.EventToolsSelected].Execute(name);
            _model.Commands[MainPageViewModel.CommandToolsValidate].Execute(null);
            Redraw();
        }

        private void OnDelete(object sender, RoutedEventArgs e)
        {
            RemoveSelected();
        }

        private void OnBringToFront(object sender, RoutedEventArgs e)
        {
            Arrange(DoDrawingsArrangeMessage.ArrangeAction.BringToFront);
        }

        private void OnSendToBack(object sender, RoutedEventArgs e)
        {
            Arrange(DoDrawingsArrangeMessage.ArrangeAction.SendToBack);
        }

        private void RemoveSelected()
        {
            if (_slide == null) return;
            var selected = _slide.Drawings.Where(d => d.IsSelected).ToArray();
            // The view does not remove them itself; it redraws when msg.drawings.drawingsremoved
            // arrives.
            if (selected.Length > 0)
                _messenger.Publish("msg.drawings.doremovedrawings", new DoRemoveDrawingsMessage { Graphics = selected });
        }

        /// <summary>
        /// Drawings that don't support arranging (a blur) stay where they are.
        /// </summary>
        private void Arrange(DoDrawingsArrangeMessage.ArrangeAction action)
        {
            if (_slide == null) return;
            var ids = _slide.Drawings.Where(d => d.IsSelected && d.ArrangeSupport).Select(d => d.Id).ToArray();
            if (ids.Length > 0)
                _messenger.Publish("msg.drawings.dodrawingsarrange", new DoDrawingsArrangeMessage { Action = action, DrawingIds = ids });
        }

        #endregion

        #region Text

        private void ShowTextEditor(Rect rect)
        {
            // A click or narrow drag gets a 200-wide editor; the height stays as dragged and is
            // only a minimum.
            if (rect.Width < 20)
                rect.Width = 200;
            _textRect = rect;
            var font = _options.FontOptions;
            // The editor takes the current font options, so typed text looks as the drawing will.
            textEditor.Text = string.Empty;
            textEditor.Width = rect.Width;
            textEditor.MinHeight = rect.Height;
            textEditor.FontFamily = new FontFamily(font.FontFamily);
            textEditor.FontSize = font.FontSize;
            textEditor.FontWeight = font.IsBold ? FontWeights.Bold : FontWeights.Normal;
            textEditor.FontStyle = font.IsItalic ? FontStyles.Italic : FontStyles.Normal;
            textEditor.Foreground = ImageAnnotationsRenderer.ToBrush(font.Color);
            // Placed on its canvas at the dragged area's top-left corner.
            Canvas.SetLeft(textEditor, rect.X);
            Canvas.SetTop(textEditor, rect.Y);
            textEditor.Visibility = Visibility.Visible;
            // Laid out right after being shown, so Focus is called on a measured, visible editor.
            textEditor.UpdateLayout();
            textEditor.Focus();
        }

        /// <summary>
        /// Turns the edited text into a text drawing; empty text makes none.
        /// </summary>
        private void CommitText()
        {
            // Hiding the editor first makes the call run once: the focus loss it causes, or a
            // LostFocus after Enter or Escape, finds it hidden and returns.
            if (textEditor.Visibility != Visibility.Visible) return;
            textEditor.Visibility = Visibility.Collapsed;
            if (string.IsNullOrWhiteSpace(textEditor.Text) || _slide == null) return;
            AddDrawing(new GraphicsText
                           {
                               Left = _textRect.X,
                               Top = _textRect.Y,
                               Width = _textRect.Width,
                               Height = Math.Max(_textRect.Height, textEditor.ActualHeight),
                               Text = textEditor.Text,
                               FontOptions = _options.FontOptions.Map(),
                               ShapeOptions = _options.ShapeOptions.Map()
                           });
            Redraw();
        }

        private void OnTextEditorLostFocus(object sender, RoutedEventArgs e)
        {
            CommitText();
        }

        private void OnTextEditorKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape clears the text first, so committing adds nothing and only closes the
                // editor.
                textEditor.Text = string.Empty;
                CommitText();
                e.Handled = true;
            }
            else if (e.Key == Key.Enter && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
            {
                CommitText();
                e.Handled = true;
            }
        }

        #endregion
    }
}

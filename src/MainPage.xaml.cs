using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bobasoft.Presentation.MVVM;
using ProcessDocumentor.Metro.Controls;

namespace ProcessDocumentor.Metro
{
    public partial class MainPage :PageBase
    {
        #region Methods (6) 

        // Public Methods (1) 

        public MainPage()
        {
            InitializeComponent();
            Model = new MainPageViewModel();
            // Preview mouse events tunnel, so the explorer scrolls even when a child of the slide
            // view handles the click.
            slideView.PreviewMouseDown+=OnSlideViewMouseDown;
            // A scale the user picks ends fit-to-window; a scale the model sets does not.
            slider.PreviewMouseDown += (s, e) => Model.Events["status.onscalechanged"].Execute(null);
            slider.PreviewKeyDown += (s, e) => Model.Events["status.onscalechanged"].Execute(null);
            cbKeepLast.Click += (s, e) => Model.Events["option.changed"].Execute(null);
        }

        // Private Methods (5) 

        private void OnRecordClick(object sender, RoutedEventArgs e)
        {
            Run("recording.session.", cbRecordingType);
        }

        private void OnCaptureClick(object sender, RoutedEventArgs e)
        {
            Run("recording.standalone.", cbCapturingType);
        }

        /// <summary>
        /// Runs the command for the capture type chosen in the box, e.g. "recording.session.window".
        /// </summary>
        private void Run(string prefix, ComboBox typeBox)
        {
            var value = typeBox.SelectedValue as string ?? "Screen";
            Model.Commands[prefix + value.ToLowerInvariant()].Execute(null);
        }

        /// <summary>
        /// The model reads both types at once, so it is told only when both boxes hold one.
        /// </summary>
        private void OnCaptureTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Model != null && cbRecordingType.SelectedValue != null && cbCapturingType.SelectedValue != null)
                Model.Events["ui.oncapturechanged"].Execute(null);
        }

        private void OnSlideViewMouseDown(object sender, MouseButtonEventArgs e)
        {
            slidesExplorer.ScrollToSelectedItem();
        }
        #endregion Methods 

    }
}

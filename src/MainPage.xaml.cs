using System.Windows.Input;
using Bobasoft.Presentation.MVVM;
using ProcessDocumentor.Metro.Controls;

namespace ProcessDocumentor.Metro
{
    public partial class MainPage :PageBase
    {
        #region Methods (2) 

        // Public Methods (1) 

        public MainPage()
        {
            InitializeComponent();
            Model = new MainPageViewModel();
            // Preview mouse events tunnel, so the explorer scrolls even when a child of the slide
            // view handles the click.
            slideView.PreviewMouseDown+=OnSlideViewMouseDown;
        }

        // Private Methods (1) 

        private void OnSlideViewMouseDown(object sender, MouseButtonEventArgs e)
        {
            slidesExplorer.ScrollToSelectedItem();
        }
        #endregion Methods 

    }
}

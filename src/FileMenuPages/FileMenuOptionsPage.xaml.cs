using Bobasoft;
using Bobasoft.Presentation.MVVM;
using PD.Core.Input;
using PD.Core.PDSettings;
using ProcessDocumentor.Metro.Helpers;
using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro.FileMenuPages
{
    /// <summary>
    /// Edits Global.Options; Save, or leaving the pane, writes them to the settings, stores them and
    /// registers the hotkeys again.
    /// </summary>
    public class FileMenuOptionsPageViewModel : PageModel
    {
        public const string CommandSave = "options.save";

        public AppOptionsModel Options
        {
            get { return Global.Options; }
        }

        protected override void Initialize()
        {
            base.Initialize();
            AddCommand(CommandSave, Save);
        }

        public override void OnNavigatedTo()
        {
            RaisePropertyChanged("Options");
        }

        public override void OnNavigatingFrom()
        {
            Save();
        }

        private void Save()
        {
            var settings = IoC.Resolve<ISettingsManager>();
            OptionsHelper.MapToSettings(Global.Options, settings);
            settings.Save();
            // The global hotkeys are registered again from the settings just written.
            ((InputCaptureManager)IoC.Resolve<IHotkeyController>()).RefreshHotkeys();
        }
    }

    /// <summary>
    /// Interaction logic for FileMenuOptionsPage.xaml
    /// </summary>
    public partial class FileMenuOptionsPage : PageBase
    {
        public FileMenuOptionsPage()
        {
            InitializeComponent();
            Model = new FileMenuOptionsPageViewModel();
        }
    }
}

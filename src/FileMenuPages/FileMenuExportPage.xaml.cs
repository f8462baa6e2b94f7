/*
 * Exports the current document to a Word, PDF, HTML or XML file through a template the user picks.
 * Choosing a format reloads that format's templates and preselects the one last used with it, and
 * each new choice is stored back in the exporting settings. The export command asks for a target
 * path. It then runs the export in the background with the chosen image quality and scale, keeps
 * the application busy until the export ends, and reports success or failure.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bobasoft;
using Bobasoft.Presentation.MVVM;
using Microsoft.Win32;
using PD.Common.Logging;
using PD.Core.BaseImageOperations;
using PD.Core.DialogService;
using PD.Core.Messaging;
using PD.Core.PDSettings;
using PD.Core.UI;
using PD.Outputs;
using ProcessDocumentor.Metro.Models;
using static ProcessDocumentor.Metro.Messages.Notifications;
using static ProcessDocumentor.Metro.PDSettings.UISettings;

namespace ProcessDocumentor.Metro.FileMenuPages
{
    /// <summary>
    /// Writes the current document to a file as Word, PDF, HTML or XML through a template; the template
    /// chosen for each format is remembered in UISettings.Exporting.
    /// </summary>
    public class FileMenuExportPageViewModel : PageModel
    {
        public const string CommandExport = "export.do";

        /// <summary>
        /// Parallel to Extensions and to the switch cases below: index 0 is Word, 1 PDF, 2 HTML and
        /// 3 XML.
        /// </summary>
        private static readonly string[] FormatNames = { "Word", "PDF", "HTML", "XML" };
        private static readonly string[] Extensions = { ".docx", ".pdf", ".html", ".xml" };

        private readonly IMessenger _messenger;
        private readonly IExportManager _exportManager;
        private readonly Exporting _exporting;
        private string _format;
        private ObservableCollection<TemplateInfoModel> _templates;
        private TemplateInfoModel _template;
        private ExportOptionsModel _exportOptions;

        public FileMenuExportPageViewModel()
        {
            _messenger = IoC.Resolve<IMessenger>();
            _exportManager = IoC.Resolve<IExportManager>();
            _exporting = IoC.Resolve<ISettingsManager>().Get<Exporting>();

            // Image quality and scale start at the export library's own defaults.
            var defaults = new OutputDocumentOptions();
            ExportOptions = new ExportOptionsModel { ImageQuality = defaults.ImageQuality, ImageScale = defaults.ImageScale };
        }

        public string[] Formats
        {
            get { return FormatNames; }
        }

        public ImageQuality[] Qualities
        {
            get { return (ImageQuality[])Enum.GetValues(typeof(ImageQuality)); }
        }

        public string Format
        {
            get { return _format; }
            set
            {
                // Only a real change reloads the templates and reselects one.
                if (SetProperty(ref _format, value))
                {
                    RefreshTemplates();
                }
            }
        }

        public ObservableCollection<TemplateInfoModel> Templates
        {
            get { return _templates; }
            private set { SetProperty(ref _templates, value); }
        }

        public TemplateInfoModel Template
        {
            get { return _template; }
            set
            {
                // A null selection, as when a format has no templates, leaves the stored name
                // untouched.
                if (SetProperty(ref _template, value) && value != null)
                {
                    RememberTemplate(value.Name);
                }
            }
        }

        public ExportOptionsModel ExportOptions
        {
            get { return _exportOptions; }
            set { SetProperty(ref _exportOptions, value); }
        }

        protected override void Initialize()
        {
            base.Initialize();
            AddCommand(CommandExport, DoExport);
            // Selecting Word here also loads its templates through the Format setter.
            Format = FormatNames[0];
        }

        public override void OnNavigatedTo()
        {
            // The list is reloaded on each visit, not only when the format changes.
            RefreshTemplates();
        }

        private int FormatIndex
        {
            // A format not in FormatNames, null included, gives -1, which falls back to 0 and is
            // treated as Word.
            get { return Math.Max(0, Array.IndexOf(FormatNames, _format)); }
        }

        /// <summary>
        /// DoExport also uses this to find the chosen template's full record.
        /// </summary>
        private TemplateInfo[] GetTemplates()
        {
            switch (FormatIndex)
            {
                case 1: return _exportManager.PdfTemplates;
                case 2: return _exportManager.HtmlTemplates;
                case 3: return _exportManager.XmlTemplates;
                default: return _exportManager.WordTemplates;
            }
        }

        private string GetLastTemplateName()
        {
            switch (FormatIndex)
            {
                case 1: return _exporting.LastPdfTemplateName;
                case 2: return _exporting.LastHtmlTemplateName;
                case 3: return _exporting.LastXmlTemplateName;
                default: return _exporting.LastWordTemplateName;
            }
        }

        private void RememberTemplate(string name)
        {
            switch (FormatIndex)
            {
                case 1: _exporting.LastPdfTemplateName = name; break;
                case 2: _exporting.LastHtmlTemplateName = name; break;
                case 3: _exporting.LastXmlTemplateName = name; break;
                default: _exporting.LastWordTemplateName = name; break;
            }
        }

        private void RefreshTemplates()
        {
            // When the stored name is not found, the first template is selected, and through the
            // Template setter it becomes the stored name for this format.
            string lastName = GetLastTemplateName();
            Templates = new ObservableCollection<TemplateInfoModel>(GetTemplates().Select(t => new TemplateInfoModel
            {
                Id = t.Id,
                Name = t.Name,
                Preview = t.ArticlePreviewPath
            }));
            // The last template of this format, else the first one.
            Template = Templates.FirstOrDefault(t => t.Name == lastName) ?? Templates.FirstOrDefault();
        }

        private void DoExport()
        {
            var current = Global.CurrentDocument;
            // Without an open document or a chosen template the command does nothing.
            if (current == null || Template == null)
            {
                return;
            }

            string extension = Extensions[FormatIndex];
            // The suggested name is the document name with characters invalid in file names
            // dropped, e.g. "Q1/Q2" gives "Q1Q2.pdf" for PDF. A null name becomes "Document".
            var dialog = new SaveFileDialog
            {
                FileName = String.Concat((current.Name ?? "Document").Split(Path.GetInvalidFileNameChars())) + extension,
                DefaultExt = extension,
                Filter = FormatNames[FormatIndex] + "|*" + extension
            };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // The model carries only the Id, so the full template is looked up again in the
            // current format's list.
            var template = GetTemplates().First(t => t.Id == Template.Id);
            // Scale goes out rounded to two places, e.g. 1.256 becomes 1.26.
            var options = new OutputDocumentOptions
            {
                ImageQuality = ExportOptions.ImageQuality,
                ImageScale = Math.Round(ExportOptions.ImageScale, 2)
            };

            // The busy state opened here is closed in the continuation on both outcomes.
            _messenger.Publish("msg.ui.globalbusybegin");
            // The continuation runs on the synchronization context of DoExport's caller, so the
            // message box and notification come from that context.
            _exportManager.ExportAsync(ModelMapper.Map(current), template, options, dialog.FileName)
                .ContinueWith(t =>
                {
                    _messenger.Publish("msg.ui.globalbusyend");
                    // On failure the innermost exception is logged and its message shown, and no
                    // notification is published.
                    if (t.IsFaulted)
                    {
                        SystemLog.Instance.Error(t.Exception.GetBaseException());
                        PDMessageBox.Error("Export", "The document could not be exported: " + t.Exception.GetBaseException().Message);
                        return;
                    }

                    // The path in the notification is the export's result, not the dialog's file
                    // name.
                    _messenger.Publish(NewNotification, new ApplicationNotificationMessage { Notification = "The document was exported to " + t.Result });
                },
                TaskScheduler.FromCurrentSynchronizationContext());
        }
    }

    /// <summary>
    /// Interaction logic for FileMenuExportPage.xaml
    /// </summary>
    public partial class FileMenuExportPage : PageBase
    {
        public FileMenuExportPage()
        {
            InitializeComponent();
            Model = new FileMenuExportPageViewModel();
        }
    }
}

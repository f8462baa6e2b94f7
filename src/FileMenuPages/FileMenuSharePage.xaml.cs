using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Bobasoft.Presentation.MVVM;
using PD.Core.BaseImageOperations;
using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro.FileMenuPages
{
    /// <summary>
    /// Interaction logic for FileMenuSharePage.xaml: raises the model's events and shows the panels of
    /// the chosen option and step.
    /// </summary>
    public partial class FileMenuSharePage : PageBase
    {
        public FileMenuSharePage()
        {
            InitializeComponent();
            quality.ItemsSource = Enum.GetValues(typeof(ImageQuality));

            var model = new FileMenuSharePageViewModel();
            Model = model;
            model.PropertyChanged += OnModelPropertyChanged;
            UpdatePanels();
        }

        private FileMenuSharePageViewModel ShareModel
        {
            get { return Model as FileMenuSharePageViewModel; }
        }

        private void OnOptionChecked(object sender, RoutedEventArgs e)
        {
            if (ShareModel == null)
            {
                return;
            }

            ShareModel.SetOption(sender == confluenceOption
                ? FileMenuSharePageViewModel.SharingOption.Confluence
                : FileMenuSharePageViewModel.SharingOption.EasyDITA);
            RaiseEvent("share.changed", null);
        }

        private void OnAccountChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a chosen account is checked: switching the option clears the list while Options is
            // still the other option's, and the check would cast it to the new option's type.
            if (ShareModel != null && e.AddedItems.Count > 0)
            {
                ShareModel.Commands["check.canbeshared"].Execute(null);
            }
        }

        private void OnTemplateChanged(object sender, SelectionChangedEventArgs e)
        {
            RaiseEvent("publish.options.changed", null);
        }

        private void OnScaleChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can come before the two-way binding writes the value back, and the model
            // would then show the previous percentage.
            if (ShareModel != null)
            {
                ShareModel.ExportOptions.ImageScale = e.NewValue;
            }
            RaiseEvent("export.options.changed", null);
        }

        private void OnRecentFolderSelected(object sender, SelectionChangedEventArgs e)
        {
            var folder = recentFolders.SelectedItem as PublishFolderModel;
            if (folder != null)
            {
                RaiseEvent("easydita.folder.selected", folder);
            }
        }

        private void RaiseEvent(string key, object parameter)
        {
            if (ShareModel != null && ShareModel.Events.ContainsKey(key))
            {
                ShareModel.Events[key].Execute(parameter);
            }
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Option" || e.PropertyName == "Step")
            {
                UpdatePanels();
            }
        }

        private void UpdatePanels()
        {
            bool confluence = ShareModel.Option == FileMenuSharePageViewModel.SharingOption.Confluence;
            easyDitaPanel.Visibility = publishEasyDita.Visibility = confluence ? Visibility.Collapsed : Visibility.Visible;
            confluencePanel.Visibility = publishConfluence.Visibility = confluence ? Visibility.Visible : Visibility.Collapsed;
            sharedPanel.Visibility = ShareModel.Step == FileMenuSharePageViewModel.PublishingStep.Shared ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

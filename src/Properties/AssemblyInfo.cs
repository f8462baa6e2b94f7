using System.Windows;

// Themes/Generic.xaml holds the templates of the program's own controls.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

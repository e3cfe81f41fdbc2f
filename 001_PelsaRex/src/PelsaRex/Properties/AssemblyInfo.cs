using System.Windows;

// The styles of the app's own controls, which name their types as their default style keys, are in
// Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

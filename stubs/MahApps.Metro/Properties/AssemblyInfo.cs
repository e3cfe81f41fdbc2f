// Stand-in for MahApps.Metro: the controls' XAML namespace, and the theme dictionary
// (Themes/Generic.xaml) that gives the window, flyouts, hamburger menu and dialogs their plain looks.
using System.Windows;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

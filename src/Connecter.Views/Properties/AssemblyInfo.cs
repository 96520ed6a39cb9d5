using System.Windows;

// The theme manager looks for the one loaded assembly marked as the views assembly and loads
// its themes (component/Themes/<name>.xaml) from it.
[assembly: Connecter.ViewsAssembly]

// Controls that set their own default style key (ChromelessWindow, ColorPicker, SplitContainer...)
// find their default style in this assembly's Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

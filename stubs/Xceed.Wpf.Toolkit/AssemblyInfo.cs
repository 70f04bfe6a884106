// Stand-in for the toolkit's XAML namespace mapping (http://schemas.xceed.com/wpf/xaml/toolkit).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

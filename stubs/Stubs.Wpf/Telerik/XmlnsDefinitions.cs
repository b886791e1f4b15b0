// Stand-in for Telerik UI for WPF (not served here): the XAML namespace its views use,
// xmlns:telerik="http://schemas.telerik.com/2008/xaml/presentation". Only an assembly the views reference can map it.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsPrefix("http://schemas.telerik.com/2008/xaml/presentation", "telerik")]

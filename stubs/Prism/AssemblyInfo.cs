// Stand-in for Prism's XAML namespace (the Prism library is not served by the package registry here): lets views write xmlns:prism="http://prismlibrary.com/" for prism:RegionManager.RegionName.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

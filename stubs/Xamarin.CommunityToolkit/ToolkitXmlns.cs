// Stand-in for Xamarin.CommunityToolkit's XAML namespace: maps
// http://xamarin.com/schemas/2020/toolkit to the namespaces of the views and behaviors XAML uses.
using Xamarin.CommunityToolkit;
using Xamarin.Forms;

[assembly: XmlnsDefinition(ToolkitXmlns.Uri, "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsDefinition(ToolkitXmlns.Uri, "Xamarin.CommunityToolkit.Behaviors")]

namespace Xamarin.CommunityToolkit
{
    public static class ToolkitXmlns
    {
        public const string Uri = "http://xamarin.com/schemas/2020/toolkit";
    }
}

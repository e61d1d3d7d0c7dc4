// Stand-in for the namespace Xamarin.CommunityToolkit.Extensions of the toolkit; nothing in it is
// used, and a namespace exists only with a type in it.
namespace Xamarin.CommunityToolkit.Extensions
{
    public static class ToolkitExtensions
    {
    }
}

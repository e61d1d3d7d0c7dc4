// Stand-in for Xamarin.CommunityToolkit's tab strip placement option: whether a TabView shows
// its tab strip above or below the selected tab's content.
namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    public enum TabStripPlacement
    {
        Top,
        Bottom
    }
}

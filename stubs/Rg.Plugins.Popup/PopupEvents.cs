// Stand-in for the namespace Rg.Plugins.Popup.Events, which MyTripsViewModel imports; nothing in
// it is used, and a namespace exists only with a type in it.
namespace Rg.Plugins.Popup.Events
{
    public static class PopupEvents
    {
    }
}

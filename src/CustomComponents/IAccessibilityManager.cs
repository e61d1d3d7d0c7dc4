/*
 * Contract for sending a text string as an accessibility announcement.
 */
namespace TelteRex.CustomComponents
{
    public interface IAccessibilityManager
    {
        void sendAccessibility(string speakText);
    }
}

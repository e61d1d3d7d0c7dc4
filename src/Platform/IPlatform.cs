/*
 * Contract for reporting the current platform's name as a string.
 */
namespace TelteRex.Platform
{
    public interface IPlatform
    {
        string GetName();
    }
}

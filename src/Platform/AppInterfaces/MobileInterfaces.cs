namespace TelteRex.Platform.AppInterfaces
{
    /// <summary>
    /// Imported with "using static" by the tabbed trips page, which uses nothing of it.
    /// </summary>
    public static class MobileInterfaces
    {
    }
}

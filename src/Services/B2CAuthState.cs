namespace TelteRex.Services
{
    /// <summary>
    /// Imported with "using static" by the login view model, which uses nothing of it.
    /// </summary>
    public static class B2CAuthState
    {
    }
}

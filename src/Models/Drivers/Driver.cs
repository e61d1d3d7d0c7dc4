namespace TelteRex.Models.Drivers
{
    /// <summary>
    /// The driver of a trip's vehicle. A "*" in the name marks a made-up driver.
    /// </summary>
    public class Driver
    {
        public string name { get; set; }
        public string phone { get; set; }
    }
}

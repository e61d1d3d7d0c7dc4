/*
 * A second traveler shape in TelteRex.Models. It differs from Travelers.Traveler by using a typed
 * vehicle requirement and an untyped contractingParties, and it has no organization id, trip flag
 * or friendly name.
 */
namespace TelteRex.Models
{
    public class Travler
    {
        public int id { get; set; }
        public string givenName { get; set; }
        public string surname { get; set; }
        public string personalNumber { get; set; }
        public string phone { get; set; }
        public string additionalInformation { get; set; }
        public object[] places { get; set; }
        public object[] extraServices { get; set; }
        public Vehiclerequirement vehicleRequirement { get; set; }
        public int numberOfFollowers { get; set; }
        public bool isChild { get; set; }
        public string samtransId { get; set; }
        public bool protectedIdentity { get; set; }
        public int[] organizationIds { get; set; }
        public object[] cancellationPeriods { get; set; }
        public bool userHasAccess { get; set; }
        /// <summary>
        /// contractingParties is a plain object here, while Travelers.Traveler types it as a string
        /// array.
        /// </summary>
        public object contractingParties { get; set; }
    }

    /// <summary>
    /// Vehicle requirement with a numeric id, a samtransId string and a description.
    /// </summary>
    public class Vehiclerequirement
    {
        public int id { get; set; }
        public string samtransId { get; set; }
        public string description { get; set; }
    }
}

/*
 * Data model of a traveler with identity, contact details, organization links and access flags.
 * Several collections are typed as object, so their items keep whatever untyped form they are
 * given.
 */
namespace TelteRex.Models.Travelers
{
    public class Traveler
    {
        public int id { get; set; }
        public string givenName { get; set; }
        public string surname { get; set; }
        public string personalNumber { get; set; }
        public string phone { get; set; }
        public string additionalInformation { get; set; }
        public object[] places { get; set; }
        public object[] extraServices { get; set; }
        public object vehicleRequirement { get; set; }
        public int numberOfFollowers { get; set; }
        public bool isChild { get; set; }
        public string samtransId { get; set; }
        public bool protectedIdentity { get; set; }
        /// <summary>
        /// organizationIds lists several organizations, while travelerOrganizationId below holds a
        /// single one.
        /// </summary>
        public int[] organizationIds { get; set; }
        public object[] cancellationPeriods { get; set; }
        public bool userHasAccess { get; set; }
        public string[] contractingParties { get; set; }
        public int travelerOrganizationId { get; set; }

        public bool showTrips { get; set; }

        public string friendlyName { get; set; }
        
    }
}

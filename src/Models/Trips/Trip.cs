/*
 * Models a booked trip and the helpers that turn its state into display text and flags.
 * getFriendlyState and setFriendlyState map the numeric state to a Swedish label. SetState works
 * differently: it first resets a group of boolean flags through setAllStateFalse, then reads
 * currentState.stateDescription by substring. SetTripInfo joins the traveler name, date,
 * addresses, times and status into one sentence, so the friendly date and time fields and the
 * referenced objects must be filled first. The read-only properties at the end report whether
 * extra services or additional information exist, and copy the extra services into a list.
 */
using TelteRex.Events;
using TelteRex.Models.Drivers;
using TelteRex.Models.States;
using TelteRex.Models.Vehicles;
using TelteRex.ViewModels;
using System;
using System.Text.Json.Serialization;
using TelteRex.Pages;
using TelteRex.Services;
using System.Collections.Generic;
using System.Linq;

namespace TelteRex.Models.Trips
{
    public class Extraservice
    {
        public string samtransId { get; set; }
        public string description { get; set; }
    }

    public class Travelerinfo
    {
        public string samtransId { get; set; }
        public string additionalInformation { get; set; }
    }

    /// <summary>
    /// Latest state of a trip, read with PascalCase JSON names. updated is nullable, so a missing
    /// timestamp stays null. SetState matches on stateDescription.
    /// </summary>
    public class TripState
    {
        [JsonPropertyName("Id")]
        public int id { get; set; }

        [JsonPropertyName("UpdatedByUser")]
        public string updatedByUser { get; set; }

        [JsonPropertyName("UpdatedByUserRole")]
        public string updatedByUserRole { get; set; }

        [JsonPropertyName("StateDescription")]
        public string stateDescription { get; set; }

        [JsonPropertyName("Updated")]
        public DateTimeOffset? updated { get; set; }
    }

    /// <summary>
    /// Holds the raw booking data together with display strings such as colors, glyph, friendly
    /// texts and a visibility flag.
    /// </summary>
    public class Trip
    {

        public int id { get; set; }
        public string samtransId { get; set; }
        public Pickup pickup { get; set; }
        public Dropoff dropOff { get; set; }
        public DateTime time { get; set; }
        public bool isCancelled { get; set; }
        public bool isBooked { get; set; }
        public Extraservice[] extraServices { get; set; }
        public Travelerinfo travelerInfo { get; set; }

        public string registrationNumber { get; set; }
        public int vehicleId { get; set; }
        public DateTime pickupDateTime { get; set; }

        public DateTime dropOffDateTime { get; set; }
        public string pickupTime { get; set; }
        public string dropoffTime { get; set; }
        public string orderedTime { get; set; }
        public string samtransVehicleId { get; set; }
        public string vehicleTypeName { get; set; }

        public string vehicleTypeId { get; set; }
        public string travelerGivenName { get; set; }
        public string travelerSurname { get; set; }

        public Driver driver { get; set; }
        public TripState currentState { get; set; }
        public string borderColor { get; set; }

        public string iconColor { get; set; }
        public string iconGlyph { get; set; }
        public string headerColor { get; set; }
        public string bodyColor { get; set; }
        /// <summary>
        /// Numeric state read by getFriendlyState and setFriendlyState. It is independent of
        /// currentState, which SetState reads instead.
        /// </summary>
        public int state { get; set; }
        public string friendlyDate { get; set; }
        public string friendlyPickupTime { get; set; }
        public string friendlyDropoffTime { get; set; }

        public string friendlyState { set; get; }
        public string friendlyVehicleId { set; get; }
        public string friendlyVehicle { get; set; }
        public int travelerId { get; set; }
        public TravelerViewModel traveler { get; set; }
        public bool isVisible { get; set; }

        public DateTime lastUpdated { get; set; }
        public string tripInfo { get; set; }

        
        /// <summary>
        /// Returns a label for state. 0 and 5 both give "Avbokad", 2 gives "Bil är på väg", 3 gives
        /// "Försenad" and 4 gives "Genomförd". State 1, or any other value, falls through to the
        /// default "Bokad"; for example, state 7 returns "Bokad". The checks are separate ifs, but
        /// since state has one value, at most one of them matches.
        /// </summary>
        public string getFriendlyState()
        {
            string friendlyState = "Bokad";
            if (state == 0)
            {
                friendlyState = "Avbokad";
            }
            if (state == 2)
            {
                friendlyState = "Bil är på väg";
            }
            if (state == 3)
            {
                friendlyState = "Försenad";
            }
            if (state == 4)
            {
                friendlyState = "Genomförd";
            }
            if (state == 5)
            {
                friendlyState = "Avbokad";
            }

            return friendlyState;
        }

        /// <summary>
        /// Uses the same mapping as getFriendlyState but stores the label in the friendlyState
        /// property instead of returning it. The local variable shadows the property, which is why
        /// the final assignment uses this.
        /// </summary>
        public void setFriendlyState()
        {
            string friendlyState = "Bokad";
            if (state == 0)
            {
                friendlyState = "Avbokad";
            }
            if (state == 2)
            {
                friendlyState = "Bil är på väg";
            }
            if (state == 3)
            {
                friendlyState = "Försenad";
            }
            if (state == 4)
            {
                friendlyState = "Genomförd";
            }
            if (state == 5)
            {
                friendlyState = "Avbokad";
            }

            this.friendlyState = friendlyState;
        }

        /// <summary>
        /// Flags filled by SetState from the state description. The substring tests are
        /// independent, so more than one flag can be true at once.
        /// </summary>
        public bool isStateBooked { get; set; }
        public bool isStateCancelled { get; set; }

        public bool isStatePickedUp { get; set; }
        public bool isStateDropOff { get; set; }
        public bool isStateBom { get; set; }
        public bool isStateInCar { get; set; }
        public bool isStateDefault { get; set; }

        public bool isStateOnTheWayToTraveler { get; set; }
        public bool isStateLateCancelled { get; set; }
        public bool isStateUnknown { get; set; }



       
        /// <summary>
        /// Resets every flag, then, if currentState exists, lowercases stateDescription and tests
        /// it for substrings. Negative checks separate overlapping words: "avbokad" contains
        /// "bokad", "ej genomförd" contains "genomförd", "sent" marks a late cancellation, and
        /// "bil" means in the car unless "väg" is also present. When currentState is null, all
        /// flags stay as setAllStateFalse left them.
        /// </summary>
        public void SetState()
        {
            setAllStateFalse();

            if (this.currentState != null)
            {
                
                // stateDescription must not be null, because calling ToLower on null throws a
                // NullReferenceException.
                if (this.currentState.stateDescription.ToLower().Contains("bokad") && !this.currentState.stateDescription.ToLower().Contains("avbokad"))
                {
                    this.isStateBooked = true;
                }

                if (this.currentState.stateDescription.ToLower().Contains("upphämtad"))
                {
                    this.isStatePickedUp = true;
                }

                if (this.currentState.stateDescription.ToLower().Contains("avlämnad"))
                {
                    this.isStateDropOff = true;
                }

                // Example: "Ej genomförd" lowercases to text containing both "genomförd" and "ej
                // genomförd", so this test fails and the next one sets isStateBom instead.
                if (this.currentState.stateDescription.ToLower().Contains("genomförd") && !this.currentState.stateDescription.ToLower().Contains("ej genomförd"))
                {
                    this.isStateDropOff = true;
                }

                if (this.currentState.stateDescription.ToLower().Contains("ej genomförd"))
                {
                    this.isStateBom = true;
                }


                if (this.currentState.stateDescription.ToLower().Contains("bom"))
                {
                    this.isStateBom = true;
                }

                // Example: "Sent avbokad" contains "avbokad" but also "sent", so it skips
                // isStateCancelled, and the later "sent" check sets isStateLateCancelled.
                if (this.currentState.stateDescription.ToLower().Contains("avbokad") && !this.currentState.stateDescription.ToLower().Contains("sent"))
                {
                    this.isStateCancelled = true;
                }

                // Example: "Bil är på väg" contains both "bil" and "väg", so it skips this flag
                // and sets isStateOnTheWayToTraveler in the next test.
                if (this.currentState.stateDescription.ToLower().Contains("bil") && !this.currentState.stateDescription.ToLower().Contains("väg"))
                {
                    this.isStateInCar = true;
                }

                if (this.currentState.stateDescription.ToLower().Contains("bil") && this.currentState.stateDescription.ToLower().Contains("väg"))
                {
                    this.isStateOnTheWayToTraveler = true;
                }

                if (this.currentState.stateDescription.ToLower().Contains("sent"))
                {
                    this.isStateLateCancelled = true;
                }

                if (this.currentState.stateDescription.ToLower().Contains("ej känd"))
                {
                    this.isStateUnknown = true;
                }

                // Clears the default flag that setAllStateFalse set, so isStateDefault stays true
                // only when currentState is null.
                this.isStateDefault = false;
            }
            
        }

        /// <summary>
        /// Builds one line from traveler.FriendlyName, friendlyDate, the pickup and drop-off
        /// streets with their friendly times, and the state description, then stores it in
        /// tripInfo. traveler, pickup, dropOff and currentState must be non-null, or the member
        /// access throws. Unfilled friendly strings appear as empty text.
        /// </summary>
        public void SetTripInfo()
        {
            string info = "";

            info += this.traveler.FriendlyName + " ";
            info += this.friendlyDate + " ";
            
            // The space after friendlyDate plus the leading space here gives two spaces before the
            // comma.
            info += " , från " + this.pickup.street + " klockan " + this.friendlyPickupTime;

            info += " , till " + this.dropOff.street + " klockan " + this.friendlyDropoffTime;

            info += " , status " + this.currentState.stateDescription;

            info += " , klicka för mer information";

            this.tripInfo = info;
        }
        /// <summary>
        /// Sets every flag to false and isStateDefault to true. SetState calls it first so that
        /// flags from an earlier description do not carry over.
        /// </summary>
        private void setAllStateFalse()
        {
            this.isStateBom = false;
            this.isStateBooked = false;
            this.isStateCancelled = false;
            this.isStateDropOff = false;
            this.isStatePickedUp = false;
            this.isStateInCar = false;
            this.isStateOnTheWayToTraveler = false;
            this.isStateLateCancelled = false;
            this.isStateUnknown = false;
            this.isStateDefault = true;
        }

        /// <summary>
        /// True only for a non-null, non-empty extraServices array; null and an array of length
        /// zero both give false.
        /// </summary>
        public bool HasExtraSerices
        {
            get
            {
                if (extraServices != null && extraServices.Length > 0)
                    return true;
                else
                    return false;
            }
        }
        
        /// <summary>
        /// True only when travelerInfo exists and its additionalInformation is a non-empty string.
        /// A string of only spaces still counts as present.
        /// </summary>
        public bool HasAdditionalInformation
        {
            get
            {
                if (travelerInfo != null)
                {
                    if (travelerInfo.additionalInformation != null && travelerInfo.additionalInformation.Length > 0)
                        return true;
                    else
                        return false;
                }

                else
                    return false;
            }
        }

        /// <summary>
        /// Builds a new list on each get, copying the array's references in order. A null or empty
        /// extraServices gives an empty list rather than null, and adding to or removing from the
        /// list leaves the array unchanged.
        /// </summary>
        public List<Extraservice> ExtraServicesList
        {
            get
            {
                var list = new List<Extraservice>();


                if (extraServices != null && extraServices.Length > 0)
                {
                    foreach (var item in this.extraServices)
                    {

                        list.Add(item);
                    }

                }

                return list;
            }
        }

    }

   
}

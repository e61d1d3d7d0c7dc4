/*
 * Holds the trip card colours as mutable static hex strings that start with the light palette.
 * SetTripColors overwrites all six at once. TripDetailViewModel copies them when it assigns
 * headerColor, so a later switch does not change colours it has already read.
 */
using System;
namespace TelteRex.Theme
{
    public static class StyleConstants
    {
        public static string TripHeaderColor = "#D7F2E3";
        public static string TripIconColor = "#74CF9C";
        public static string TripBodyColor = "#ffffff";

        public static string TripHeaderColorCancel = "#F7DEE4";
        public static string TripIconColorCancel = "#E891A5";
        public static string TripBodyColorCancel = "#ffffff";
        public static void SetTripColors(String requestedTheme)
        {


            // Any theme name containing "light", in any case, picks the light palette. Every other
            // value picks the dark one, and null throws.
            if (requestedTheme.ToLower().Contains("light"))
            {
                TripHeaderColor = "#D7F2E3";
                TripIconColor = "#74CF9C";
                TripBodyColor = "#ffffff";

                TripHeaderColorCancel = "#F7DEE4";
                TripIconColorCancel = "#E891A5";
                TripBodyColorCancel = "#ffffff";
            }
            else
            {
                TripHeaderColor = "#24465E";
                TripIconColor = "#70E181";
                TripBodyColor = "#ffffff";

                TripHeaderColorCancel = "#24465E";
                TripIconColorCancel = "#EB6666";
                TripBodyColorCancel = "#ffffff";
            }
        }
    }
}

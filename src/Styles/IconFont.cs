/*
 * Gathers icon glyphs as named string constants, each holding a single escaped character.
 * TripDetailViewModel sets one as the Glyph of a FontImageSource whose FontFamily is
 * "FontAwesome", so a constant draws the intended icon only when that font is loaded under that
 * family name. Because they are const, the strings are inlined into every place that uses them,
 * and changing one needs those callers rebuilt.
 */
using System;
namespace TelteRex.Styles
{
    /// <summary>
    /// Instances hold nothing; all members are constants reached through the type name, as in
    /// IconFont.ThumbsUp.
    /// </summary>
    public class IconFont
    {
        public const String Ad = "\uf641";

        public const String AddressBook = "\uf2b9";
        public const String Ambulance = "\uf0f9";
        public const String Taxi = "\uf1ba";
        public const String Stop = "\uf04d";
        public const String ArrowRight = "\uf061";
        public const String CarAlt = "\uf5de";
        public const String Backward = "\uf04a";
        public const String Cog = "\uf013";
        public const String User = "\uf007";
        public const String Check = "\uf00c";
        public const String ThumbsUp = "\uf164";
        public const String ThumbsDown = "\uf165";
        public const String CarSide = "\uf5e4";
        public const String CalendarCheck = "\uf274";
        public const String CheckCircle = "\uf058";
        public const String TimesCircle = "\uf057";
        public const String Times = "\uf00d";
        public const String Ban = "\uf05e";
        public const String Info = "\uf05a";
        public const String History = "\uf1da";
        public const String ShippingFast = "\uf48b";
        public const String Unlink = "\uf127";
        public const String Edit = "\uf044";
        public const String Route = "\uf4d7";
        public const String LogOut = "\uf2f5";
        public const String UsersCog = "\uf509";
        public const String Help = "\uf059";
        public const String Gavel = "\uf0e3";
        public const String ExclamationCircle = "\uf06a";
        public const String Filter = "\uf0b0";

        public const String MapSigns = "\uf277";
        public const String MapMarkerAlt = "\uf3c5";
        public const String AngleDown = "\uf107";
        public const String AngleUp = "\uf106";

        public const String Bug = "\uf188";
        public const String ExternalLink = "\uf35d";
    }
}

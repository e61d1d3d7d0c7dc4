/*
 * Three empty classes, TripBom, TripDropoff and TripPickUp, each with only a parameterless
 * constructor and no members.
 */
using TelteRex.Data;

namespace TelteRex.Resolvers
{
    public class TripBom
    {
        public TripBom()
        {
        }
    }


    public class TripDropoff
    {
        public TripDropoff()
        {

        }

    }


    public class TripPickUp
    {
        public TripPickUp()
        {

        }
    }
}

/*
 * Pairs a message name with a payload of any object type.
 */
namespace TelteRex.ViewModels
{
    public class MyEventMessage
    {
        public string Name { get; set; }

        public object Data { get; set; }
    }

   
}

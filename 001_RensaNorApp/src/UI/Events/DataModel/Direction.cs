/*
 * Integer codes for an event's direction: received is 0 and sent is 1.
 */
namespace RensaNor.App.UI.Events.DataModel
{
    public static class Direction
    {
        public const int Received = 0;
        public const int Sent = 1;
    }
}

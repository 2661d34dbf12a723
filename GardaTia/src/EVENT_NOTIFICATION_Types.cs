/*
 * Notification kinds for card seating and swipes, with zero meaning unknown.
 */
namespace GardaTia
{
    public enum EVENT_NOTIFICATION_Types
    {
        EVENT_NOTIFICATION_UNKNOWN = 0,
        EVENT_NOTIFICATION_ICC_Card_Not_Seated = 1,
        EVENT_NOTIFICATION_ICC_Card_Seated = 2,
        EVENT_NOTIFICATION_MSR_Swipe_Card = 3
    }
}

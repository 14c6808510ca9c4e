/*
 * Realtime notification whose payload holds an alert id and Displayed flag.
 */
namespace QUALARA.Core.Models.Messages
{
    public class AlertRaisedMessage : RealtimeNotification<AlertRaisedMessagePayload>
    {
    }
}

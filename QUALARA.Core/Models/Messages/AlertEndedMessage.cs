/*
 * Realtime notification whose payload is a single int value.
 */
namespace QUALARA.Core.Models.Messages
{
    public class AlertEndedMessage : RealtimeNotification<int>
    {
    }
}

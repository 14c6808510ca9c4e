/*
 * Realtime notification whose payload is one ChatMessagePayload chat entry.
 */
namespace QUALARA.Core.Models.Messages
{
    public class ChatMessage : RealtimeNotification<ChatMessagePayload>
    {
    }
}

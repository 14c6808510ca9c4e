/*
 * Message carrying an id and whether it came from a notification; the one-argument constructor
 * leaves FromNotification false.
 */
namespace QUALARA.Core.Models.Messages
{
    public class ShowChatMessage : MessageBase
    {
        public int Id { get; }

        public bool FromNotification { get; }

        public ShowChatMessage(int id)
            => Id = id;

        public ShowChatMessage(int id, bool fromNotification)
        {
            Id = id;
            FromNotification = fromNotification;
        }
    }
}

/*
 * Message named for closing a delay, carrying a fixed alert id.
 */
namespace QUALARA.Core.Models.Messages
{
    public class CloseDelayMessage : MessageBase
    {
        public CloseDelayMessage(int alertId)
            => AlertId = alertId;

        public int AlertId { get; }
    }
}

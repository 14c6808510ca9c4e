/*
 * Empty message type named for hiding the chat.
 */
namespace QUALARA.Core.Models.Messages
{
    public class HideChatMessage : MessageBase
    {
    }
}

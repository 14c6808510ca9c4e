/*
 * Empty message type signalling a logout; carries no data.
 */
namespace QUALARA.Core.Models.Messages
{
    public class LogoutMessage : MessageBase
    {
        
    }
}

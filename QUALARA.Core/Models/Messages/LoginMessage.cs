/*
 * Empty message type signalling a login; carries no data.
 */
namespace QUALARA.Core.Models.Messages
{
    public class LoginMessage : MessageBase
    {
        
    }
}

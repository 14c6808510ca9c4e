/*
 * Shared abstract base for every message type here; adds no members.
 */
namespace QUALARA.Core.Models.Messages
{
    public abstract class MessageBase
    {
    }
}

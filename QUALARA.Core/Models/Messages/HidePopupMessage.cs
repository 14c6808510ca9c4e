/*
 * Empty message type named for hiding a popup.
 */
namespace QUALARA.Core.Models.Messages
{
    public class HidePopupMessage : MessageBase
    {
    }
}

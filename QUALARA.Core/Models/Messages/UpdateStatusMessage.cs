/*
 * Message carrying an optional update flag, null when unset.
 */
namespace QUALARA.Core.Models.Messages
{
    public class UpdateStatusMessage : MessageBase
    {
        public bool? IsUpdateOn { get; set; }
    }
}

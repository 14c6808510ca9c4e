/*
 * Message signalling that alerts changed, with an Active flag.
 */
namespace QUALARA.Core.Models.Messages
{
    public class AlertsChangedMessage : MessageBase
    {
        public bool Active { get; set; }
    }
}

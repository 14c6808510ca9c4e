/*
 * Payload pairing an alert id with a Displayed flag.
 */
namespace QUALARA.Core.Models.Messages
{
    public class AlertRaisedMessagePayload
    {
        public int AlertId { get; set; }
        public bool Displayed { get; set; }
    }
}

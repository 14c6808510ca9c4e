/*
 * Message carrying the text explaining why raising an alert failed.
 */
namespace QUALARA.Core.Models.Messages
{
    public class AlertRaisingFailedMessage : MessageBase
    {
        public string Message { get; set; }
    }
}

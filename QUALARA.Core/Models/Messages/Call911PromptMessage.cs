/*
 * Message carrying the emergency phone number for a 911 call prompt.
 */
namespace QUALARA.Core.Models.Messages
{
    public class Call911PromptMessage : MessageBase
    {
        public string EmergencyNumber { get; set; }
    }
}

/*
 * Message carrying a footer's text, set through Content.
 */
namespace QUALARA.Core.Models.Messages
{
    public class FooterMessage : MessageBase
    {
        public string Content { get; set; }
    }
}

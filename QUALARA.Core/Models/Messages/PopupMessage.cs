/*
 * Message carrying a popup's title and content text.
 */
namespace QUALARA.Core.Models.Messages
{
    public class PopupMessage : MessageBase
    {
        public string Title { get; set; }
        public string Content { get; set; }
    }
}

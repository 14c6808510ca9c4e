/*
 * Message carrying a URL and a web-panel flag that starts true.
 */
namespace QUALARA.Core.Models.Messages
{
    public class OpenUrlMessage : MessageBase
    {
        public string Url { get; set; }

        public bool IsWebPanel { get; set; } = true;
    }
}

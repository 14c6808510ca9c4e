/*
 * Request body carrying the text of one chat message.
 */
using Newtonsoft.Json;

namespace QUALARA.Core.Models.DTO
{
    public class ChatMessageRequest
    {
        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
